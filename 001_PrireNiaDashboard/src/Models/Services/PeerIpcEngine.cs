/*
 * Listens for the single "IsAlreadyStarted" IPC command and raises IsAlreadyStartedReceived when
 * it arrives. It replies OK, or with an error response if a subscriber throws. It follows the same
 * base-class pattern as the dashboard engine and passes the name "Peer" to the base constructor.
 */
using System;
using PrireNia.Common.Services;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;

namespace PrireNia.Dashboard.Models.Services
{
    public class PeerIpcEngine : IpcEngineBase, IPeerIpcEngine
    {
        public PeerIpcEngine(ILogService logService, IIpcListener ipcListener) : base(logService, ipcListener, "Peer")
        {
        }


        public event EventHandler IsAlreadyStartedReceived;


        protected override void RegisterMessageHandlers()
        {
            IpcProcessor.RegisterMessageHandler("IsAlreadyStarted", IsAlreadyStartedCmdHandler);
        }


        private IpcResponse IsAlreadyStartedCmdHandler(IpcMessage msg)
        {
            try
            {
                IsAlreadyStartedReceived?.Invoke(this, EventArgs.Empty);
                return GetOkResponse();
            }
            catch (Exception e)
            {
                return GetErrorResponse(e, nameof(IsAlreadyStartedCmdHandler));
            }
        }
    }
}
