/*
 * Wraps commands and optional payloads as JSON messages, sends them through one IIpcClient and
 * reads the JSON reply back as an IpcResponse.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Common.Services.Ipc
{
    /// <summary>
    /// Sends commands through one client. A send with no listener on the other end throws the
    /// client's TimeoutException.
    /// </summary>
    public class IpcTransmitter : IIpcTransmitter
    {
        private readonly IIpcClient _ipcClient;

        public IpcTransmitter(IIpcClient ipcClient)
        {
            _ipcClient = ipcClient;
        }

        public IpcResponse SendMessage(string command)
        {
            return Send(new IpcMessage { Command = command });
        }

        public Task<IpcResponse> SendMessageAsync(string command)
        {
            // Async forms run the blocking send on the thread pool, so a timeout surfaces from the
            // awaited task.
            return Task.Run(() => SendMessage(command));
        }

        public IpcResponse SendMessage<TIn>(string command, TIn data)
        {
            var message = new IpcMessage { Command = command };
            message.SetData(data);
            return Send(message);
        }

        public Task<IpcResponse> SendMessageAsync<TIn>(string command, TIn data)
        {
            return Task.Run(() => SendMessage(command, data));
        }

        public string ProcessResponse(IpcResponse response)
        {
            // Empty text means success; otherwise it is the error text the responder set, e.g.
            // "Unknown command X" for an unregistered command.
            return response.Success ? string.Empty : response.GetData<string>();
        }

        private IpcResponse Send(IpcMessage message)
        {
            // Message and reply are both JSON text, so the two sides share only the IpcMessage and
            // IpcResponse shapes.
            var responseJson = _ipcClient.Send(JsonConvert.SerializeObject(message));
            return JsonConvert.DeserializeObject<IpcResponse>(responseJson);
        }
    }
}
