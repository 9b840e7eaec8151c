/*
 * Asks the background service for status and fax settings over IPC. Each method sends one named
 * message through the transmitter. It turns the reply, or any exception, into a plain return
 * value: false, null, nothing, or an error string. Failures are logged rather than thrown. No
 * state is kept beyond the injected logger and transmitter.
 */
using System;
using PrireNia.Common.Dto;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;

namespace PrireNia.Dashboard.Models.Services
{
    public class ServiceDataService : IServiceDataService
    {
        private readonly ILogService _logService;
        private readonly IIpcTransmitter _ipcTransmitter;

        public ServiceDataService(ILogService logService, IIpcTransmitter ipcTransmitter)
        {
            _logService     = logService;
            _ipcTransmitter = ipcTransmitter;
        }

        /// <summary>
        /// Sends Ping and returns the reply's Success flag. A TimeoutException is logged as the
        /// service not running; any exception yields false.
        /// </summary>
        public bool IsServiceStarted()
        {
            try
            {
                var response = _ipcTransmitter.SendMessage("Ping");
                return response.Success;
            }
            catch (Exception ex)
            {
                if (ex is TimeoutException)
                    _logService.Error("PrireNia Windows service is not started");
                else
                    _logService.Error(ex, "ServiceDataService.IsServiceStarted() error");

                return false;
            }
        }

        /// <summary>
        /// Returns the settings when the reply succeeds. On failure, the reply data is read as an
        /// error string and logged, and null is returned, as it also is for exceptions.
        /// </summary>
        public FaxUiSettings GetFaxUiSettings(Guid faxDeviceId)
        {
            try
            {
                var response = _ipcTransmitter.SendMessage("GetFaxUiSettings", faxDeviceId);
                if (response.Success)
                    return response.GetData<FaxUiSettings>();

                var error = response.GetData<string>();
                _logService.Error($"{nameof(ServiceDataService)}.{nameof(GetFaxUiSettings)}() error. Couldn't get fax device settings (ID: {faxDeviceId:D}). {error}");
            }
            catch (Exception ex)
            {
                _logService.Error(ex, "ServiceDataService.GetFaxUiSettings() error");
            }

            return null;
        }

        /// <summary>
        /// Returns nothing either way; a failed reply or an exception is only logged.
        /// </summary>
        public void SetFaxUiSettings(FaxDeviceSettings faxSettings)
        {
            try
            {
                var response = _ipcTransmitter.SendMessage("SetFaxUiSettings", faxSettings);
                if (response.Success)
                    return;

                var error = response.GetData<string>();
                _logService.Error($"{nameof(ServiceDataService)}.{nameof(SetFaxUiSettings)}() error. Couldn't set fax device settings  (ID: {faxSettings.DeviceId:D}. {error}");
            }
            catch (Exception ex)
            {
                _logService.Error(ex, "ServiceDataService.SetFaxUiSettings() error");
            }
        }

        /// <summary>
        /// An empty string means the resync was accepted. Otherwise the method returns the
        /// service's error data or the exception message.
        /// </summary>
        public string StartResync(Guid faxDeviceId)
        {
            try
            {
                var response = _ipcTransmitter.SendMessage("StartResync", faxDeviceId);
                if (response.Success)
                    return string.Empty;

                var error = response.GetData<string>();
                _logService.Error($"ServiceDataService.StartResync() error. {error}");
                return error;
            }
            catch (Exception ex)
            {
                _logService.Error(ex, "ServiceDataService.StartResync() error");
                return ex.Message;
            }
        }
    }
}
