/*
 * Maps command names to handlers and turns each JSON message into a JSON response string, the
 * function a listener calls per message.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Common.Services.Ipc
{
    public class IpcProcessor : IIpcProcessor
    {
        private readonly Dictionary<string, Func<IpcMessage, IpcResponse>> _handlers =
            new Dictionary<string, Func<IpcMessage, IpcResponse>>();

        public void RegisterMessageHandler(string command, Func<IpcMessage, IpcResponse> messageHandler)
        {
            // Registering a command again replaces its earlier handler.
            _handlers[command] = messageHandler;
        }

        /// <summary>
        /// Never throws: an unreadable message, an unknown command or a failing handler gives an
        /// error response.
        /// </summary>
        public string ProcessMessage(string messageJson)
        {
            IpcResponse response;
            try
            {
                var message = JsonConvert.DeserializeObject<IpcMessage>(messageJson);
                // A message that deserializes to null or has a null Command throws here and ends
                // as an error response with the exception's message.
                response = _handlers.TryGetValue(message.Command, out var handler)
                    ? handler(message)
                    : IpcResponse.Error($"Unknown command {message.Command}");
            }
            catch (Exception ex)
            {
                response = IpcResponse.Error(ex.Message);
            }

            return JsonConvert.SerializeObject(response);
        }
    }
}
