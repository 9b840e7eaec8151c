/*
 * Answers the service's IPC requests by mapping four message names to handlers that pass the real
 * work to callbacks supplied through SetHandlers. The base class is given the name "Service", and
 * RegisterMessageHandlers binds each message name to its handler. Each handler reads its payload
 * from the message, calls the matching callback, and wraps the outcome in an OK or error response.
 * The callback fields start out null, so until SetHandlers runs, every handler except Ping fails
 * with a null-reference exception, which its catch block turns into an error response.
 */
using System;
using PrireNia.Common;
using PrireNia.Common.Dto;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.Interfaces;
using PrireNia.Engine.Services.Interface;

namespace PrireNia.Engine.Services
{
    public class ServiceIpcEngine : IpcEngineBase, IServiceIpcEngine
    {
        public ServiceIpcEngine(ILogService logService, IIpcListener ipcListener) :
            base(logService, ipcListener, "Service")
        {
        }

        /// <summary>
        /// Stores the three callbacks and replaces any that were stored before, so a later call
        /// redirects all subsequent requests.
        /// </summary>
        public void SetHandlers(Func<Guid, (FaxDeviceSettings settings, long primaryFreeSpace, long backupFreeSpace, int savedFaxFiles
        )> getFaxDeviceSettingsAction, Action<FaxDeviceSettings> setFaxDeviceSettingsAction,
            Func<Guid, string> resyncAction)
        {
            _getFaxDeviceSettingsAction = getFaxDeviceSettingsAction;
            _setFaxDeviceSettingsAction = setFaxDeviceSettingsAction;
            _resyncAction = resyncAction;
        }

        protected override void RegisterMessageHandlers()
        {
            // Ping uses no callback, so it answers OK even before SetHandlers is called.
            IpcProcessor.RegisterMessageHandler("Ping", PingCmdHandler);
            IpcProcessor.RegisterMessageHandler("GetFaxUiSettings", GetFaxUiSettingsCmdHandler);
            // The wire name SetFaxUiSettings carries a FaxDeviceSettings payload and is served by
            // SetFaxDeviceSettingsCmdHandler.
            IpcProcessor.RegisterMessageHandler("SetFaxUiSettings", SetFaxDeviceSettingsCmdHandler);
            IpcProcessor.RegisterMessageHandler("StartResync", StartResyncCmdHandler);
        }

        private IpcResponse PingCmdHandler(IpcMessage arg)
        {
            return GetOkResponse();
        }

        private IpcResponse GetFaxUiSettingsCmdHandler(IpcMessage msg)
        {
            try
            {
                // The request payload is the device id as a Guid, and that id is echoed back in
                // the reply.
                var id = msg.GetData<Guid>();

                (FaxDeviceSettings settings, long primaryFreeSpace, long backupFreeSpace,
                    int savedFaxFiles) stuffTuple = _getFaxDeviceSettingsAction(id);

                // A null settings object yields IsInitialized false, DateTime.MinValue dates,
                // false flags, Pdf format and null strings, while the free-space figures and file
                // count still come straight from the tuple.
                var data = new FaxUiSettings
                {
                    Id = id,
                    IsInitialized = stuffTuple.settings != null,
                    LastCheckDate = stuffTuple.settings?.LastCheckDate ?? DateTime.MinValue,
                    IsSaveEnabled = stuffTuple.settings?.IsSaveEnabled ?? false,
                    PrimaryFolder = stuffTuple.settings?.PrimaryFolder,
                    PrimaryFolderFreeSpace = stuffTuple.primaryFreeSpace,
                    BackupFolder = stuffTuple.settings?.BackupFolder,
                    BackupFolderFreeSpace = stuffTuple.backupFreeSpace,
                    RemoveFaxAfterSave = stuffTuple.settings?.RemoveFaxAfterSave ?? false,
                    FileNameTemplate = stuffTuple.settings?.FileNameTemplate,
                    FileFormat = stuffTuple.settings?.FileFormat ?? FaxFormat.Pdf,
                    LastSaveDate = stuffTuple.settings?.LastSaveDate ?? DateTime.MinValue,
                    IsPrintEnabled = stuffTuple.settings?.IsPrintEnabled ?? false,
                    PrinterName = stuffTuple.settings?.PrinterName,
                    LastPrintDate = stuffTuple.settings?.LastPrintDate ?? DateTime.MinValue,
                    SavedFaxFiles = stuffTuple.savedFaxFiles
                };

                var response = GetOkResponse();
                response.SetData(data);
                return response;
            }
            catch (Exception exc)
            {
                // Any exception raised while reading the payload or running the callback becomes
                // an error response tagged with the handler name instead of escaping to the IPC
                // layer.
                return GetErrorResponse(exc, "GetFaxUiSettingsCmdHandler");
            }
        }

        private IpcResponse SetFaxDeviceSettingsCmdHandler(IpcMessage msg)
        {
            try
            {
                var dto = msg.GetData<FaxDeviceSettings>();
                // The deserialized settings go straight to the callback, and the OK response
                // carries no data.
                _setFaxDeviceSettingsAction(dto);

                return GetOkResponse();
            }
            catch (Exception exc)
            {
                return GetErrorResponse(exc, "SetFaxDeviceSettingsCmdHandler");
            }
        }

        private IpcResponse StartResyncCmdHandler(IpcMessage msg)
        {
            try
            {
                var deviceId = msg.GetData<Guid>();
                var error = _resyncAction(deviceId);

                // The resync callback reports failure as text: null or empty means success, and
                // any other string becomes the error message.
                return string.IsNullOrEmpty(error)
                    ? GetOkResponse()
                    : GetErrorResponse(error, "StartResyncCmdHandler");
            }
            catch (Exception exc)
            {
                return GetErrorResponse(exc, "StartResyncCmdHandler");
            }
        }


        /// <summary>
        /// Callback that builds the reply to GetFaxUiSettings; it is null until SetHandlers runs.
        /// </summary>
        private Func<Guid,
            (FaxDeviceSettings settings, long primaryFreeSpace, long backupFreeSpace, int savedFaxFiles)>
            _getFaxDeviceSettingsAction;

        private Action<FaxDeviceSettings> _setFaxDeviceSettingsAction;

        private Func<Guid, string> _resyncAction;
    }
}
