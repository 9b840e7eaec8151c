using Newtonsoft.Json;
using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Common.Services.Ipc
{
    /// <summary>
    /// Holds the payload as JSON text, so any type crosses the pipe and is read back by type.
    /// </summary>
    public abstract class IpcDataPack : IIpcDataPack
    {
        public string Data { get; set; }

        public T GetData<T>()
        {
            return Data == null ? default(T) : JsonConvert.DeserializeObject<T>(Data);
        }

        public void SetData<T>(T data)
        {
            Data = JsonConvert.SerializeObject(data);
        }
    }
}
