/*
 * Registers one handler for each command string and turns a JSON message string into a reply
 * string.
 */
namespace PrireNia.Common.Services.Ipc.Interfaces
{
    public interface IIpcProcessor
    {
        void RegisterMessageHandler(string command, System.Func<IpcMessage, IpcResponse> messageHandler);

        string ProcessMessage(string messageJson);
    }
}
