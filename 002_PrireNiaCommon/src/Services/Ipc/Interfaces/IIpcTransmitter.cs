/*
 * Sends a command, with or without typed data, and returns an IpcResponse synchronously or as a
 * task; ProcessResponse turns a response into a string.
 */
using System.Threading.Tasks;

namespace PrireNia.Common.Services.Ipc.Interfaces
{
    public interface IIpcTransmitter
    {
        IpcResponse SendMessage(string command);

        Task<IpcResponse> SendMessageAsync(string command);

        IpcResponse SendMessage<TIn>(string command, TIn data);

        Task<IpcResponse> SendMessageAsync<TIn>(string command, TIn data);

        string ProcessResponse(IpcResponse response);
    }
}
