/*
 * Receives named IPC commands for the dashboard and turns each one into a .NET event.
 * RegisterMessageHandlers binds six command names to private handlers on the inherited
 * IpcProcessor. When a message arrives, its handler reads the payload with GetData into the type
 * the event carries, raises the event and returns the base class's OK response. Any exception is
 * caught and becomes an error response tagged with the handler's name, whether it comes from
 * reading the data or from an event subscriber, so a failure goes back as a reply instead of
 * propagating.
 */
using System;
using PrireNia.Common.Dto;
using PrireNia.Common.Services;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;

namespace PrireNia.Dashboard.Models.Services
{
    public class DashboardIpcEngine : IpcEngineBase, IDashboardIpcEngine
    {
        /// <summary>
        /// Passes the fixed name "Dashboard" to the base constructor along with the logger and
        /// listener; the class keeps no state of its own beyond its events.
        /// </summary>
        public DashboardIpcEngine(ILogService logService, IIpcListener ipcListener) : base(logService, ipcListener, "Dashboard")
        {
        }


        public event EventHandler<FaxProcessInfo> FaxProcessInfoReceived;

        public event EventHandler<StorageDeviceData> StorageDeviceDataReceived;

        public event EventHandler ResyncStarted;

        public event EventHandler<ResyncProgressData> ResyncProgressChanged;

        public event EventHandler<ResyncFinishedData> ResyncFinished;

        public event EventHandler<string> ResyncErrorOccured;


        /// <summary>
        /// The first two command names are literals written here, while the resync ones come from
        /// NamedPipeConstants; these strings are what tie each incoming command to its handler.
        /// </summary>
        protected override void RegisterMessageHandlers()
        {
            IpcProcessor.RegisterMessageHandler("FaxProcessInfoCmd", FaxProcessInfoCmdHandler);
            IpcProcessor.RegisterMessageHandler("StorageDeviceData", StorageDeviceDataCmdHandler);
            IpcProcessor.RegisterMessageHandler(NamedPipeConstants.ResyncStartedCmdName, ResyncStartedCmdHandler);
            IpcProcessor.RegisterMessageHandler(NamedPipeConstants.ResyncProgressChangedCmdName, ResyncProgressChangedCmdHandler);
            IpcProcessor.RegisterMessageHandler(NamedPipeConstants.ResyncErrorOccuredCmdName, ResyncErrorOccuredCmdHandler);
            IpcProcessor.RegisterMessageHandler(NamedPipeConstants.ResyncFinishedCmdName, ResyncFinishedCmdHandler);
        }


        private IpcResponse FaxProcessInfoCmdHandler(IpcMessage msg)
        {
            try
            {
                var data = msg.GetData<FaxProcessInfo>();
                // With no subscribers the null-conditional call does nothing and the handler still
                // replies OK; a subscriber that throws lands in the catch below.
                FaxProcessInfoReceived?.Invoke(this, data);

                return GetOkResponse();
            }
            catch (Exception e)
            {
                return GetErrorResponse(e, nameof(FaxProcessInfoCmdHandler));
            }
        }

        private IpcResponse StorageDeviceDataCmdHandler(IpcMessage msg)
        {
            try
            {
                var data = msg.GetData<StorageDeviceData>();
                StorageDeviceDataReceived?.Invoke(this, data);

                return GetOkResponse();
            }
            catch (Exception e)
            {
                return GetErrorResponse(e, nameof(StorageDeviceDataCmdHandler));
            }
        }

        private IpcResponse ResyncStartedCmdHandler(IpcMessage msg)
        {
            try
            {
                // A resync start carries no payload, so the message data is never read.
                ResyncStarted?.Invoke(this, EventArgs.Empty);

                return GetOkResponse();
            }
            catch (Exception e)
            {
                return GetErrorResponse(e, nameof(ResyncStartedCmdHandler));
            }
        }

        private IpcResponse ResyncProgressChangedCmdHandler(IpcMessage msg)
        {
            try
            {
                var data = msg.GetData<ResyncProgressData>();
                ResyncProgressChanged?.Invoke(this, data);

                return GetOkResponse();
            }
            catch (Exception e)
            {
                return GetErrorResponse(e, nameof(ResyncProgressChangedCmdHandler));
            }
        }

        private IpcResponse ResyncErrorOccuredCmdHandler(IpcMessage msg)
        {
            try
            {
                // The error payload is read as a plain string and passed to subscribers unchanged.
                var data = msg.GetData<string>();
                ResyncErrorOccured?.Invoke(this, data);
                return GetOkResponse();
            }
            catch (Exception e)
            {
                return GetErrorResponse(e, nameof(ResyncErrorOccuredCmdHandler));
            }
        }

        private IpcResponse ResyncFinishedCmdHandler(IpcMessage msg)
        {
            try
            {
                var data = msg.GetData<ResyncFinishedData>();
                ResyncFinished?.Invoke(this, data);
                return GetOkResponse();
            }
            catch (Exception e)
            {
                return GetErrorResponse(e, nameof(ResyncFinishedCmdHandler));
            }
        }
    }
}
