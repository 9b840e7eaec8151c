using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Common.Services.Ipc
{
    /// <summary>
    /// A failed response carries its error text as its string data.
    /// </summary>
    public class IpcResponse : IpcDataPack, IIpcResponse
    {
        public bool Success { get; set; }

        public static IpcResponse Error(string errorText)
        {
            var response = new IpcResponse { Success = false };
            response.SetData(errorText);
            return response;
        }
    }
}
