/*
 * A command name plus its JSON payload, as sent across the pipe.
 */
using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Common.Services.Ipc
{
    public class IpcMessage : IpcDataPack, IIpcMessage
    {
        public string Command { get; set; }
    }
}
