/*
 * Runs a background engine that watches fax devices, keeps their settings in local storage and
 * reports activity to a dashboard over IPC. Start reads the saved settings, hands three callbacks
 * to the IPC engine, registers every primary and backup folder with the storage-devices service,
 * then creates one watcher per saved device. The IPC callbacks read and change the shared
 * _settings and _faxWatchers, and persist each change. Watcher and free-space events are forwarded
 * to the dashboard transmitter, and two of them also rewrite the settings file. Stop halts the
 * watchers and the IPC engine, while Dispose releases the watchers, storage service and IPC
 * engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PrireNia.Common.Dto;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.Interfaces;
using PrireNia.Common.Watchers.Interfaces;
using PrireNia.Engine.Dto;
using PrireNia.Engine.Services.Interface;
using PrireNia.Engine.Watchers;
using PrireNia.Engine.Watchers.Interfaces;
using IDisposable = System.IDisposable;

namespace PrireNia.Engine
{
    public class ServiceEngine : IServiceEngine, IDisposable
    {
        /// <summary>
        /// Printed with the assembly version in the first log line of Start.
        /// </summary>
        public const string EngineName = "PrireNia engine";

        private bool _disposed;
        /// <summary>
        /// Null until Start reads it; the IPC callbacks and event handlers all read it. Adding a
        /// device replaces the whole object, while editing a device changes its entry in place.
        /// </summary>
        private ServiceSettings _settings;

        private readonly ILogService _logService;
        private readonly ILocalStorageService _localStorageService;
        private readonly IStorageDevicesService _storageDevicesService;
        private readonly IPrireNiaService _prireNiaService;
        private readonly IServiceIpcEngine _serviceIpcEngine;
        private readonly IIpcTransmitter _dashboardTransmitter;

        /// <summary>
        /// Holds one watcher per device, added in Start or by SetFaxDeviceSettings; entries are
        /// never removed, and Stop leaves them here for Dispose.
        /// </summary>
        private readonly List<IFaxWatcher> _faxWatchers = new List<IFaxWatcher>();

        public ServiceEngine(
            ILogService logService,
            ILocalStorageService localStorageService,
            IStorageDevicesService storageDevicesService,
            IPrireNiaService prireNiaService,
            IIpcTransmitter dashboardTransmitter,
            IServiceIpcEngine serviceIpcEngine)
        {
            _logService = logService;
            _localStorageService = localStorageService;
            _storageDevicesService = storageDevicesService;
            _dashboardTransmitter = dashboardTransmitter;
            _serviceIpcEngine = serviceIpcEngine;
            _prireNiaService = prireNiaService;
        }

        public void Start()
        {
            // Every failure is caught and logged, so Start never throws; steps that finished
            // before the failure stay in effect.
            try
            {
                var engineVersion = GetVersion();

                _logService.TraceInfo($"{EngineName} v.{engineVersion}");
                _logService.Trace("Starting...");

                // Settings are read before the IPC handlers are installed, because those handlers
                // read _settings.
                _settings = _localStorageService.ReadSettings();

                _serviceIpcEngine.Initialize();
                _serviceIpcEngine.SetHandlers(GetFaxDeviceSettings, SetFaxDeviceSettings, StartResync);
                _serviceIpcEngine.Start();

                // Folders are registered with the storage service before the watchers that receive
                // that service are created.
                InitializeStorageDeviceService();
                StartFaxWatchers();

                _logService.TraceInfo("PrireNia engine started successfully");
            }
            catch (Exception ex)
            {
                _logService.TraceInfoError(ex, "PrireNia engine is not started due error(s)\r\n");
            }
        }

        public void Stop()
        {
            try
            {
                _logService.Trace("Start to stop the PrireNia engine...");

                // The watchers are stopped, and their handlers detached, so they neither poll nor
                // send dashboard messages or write settings after the stop.
                foreach (var faxWatcher in _faxWatchers)
                {
                    faxWatcher.Stop();
                    faxWatcher.FaxListProcessed -= OnFaxListProcessed;
                    faxWatcher.ResyncStarted -= OnResyncStarted;
                    faxWatcher.ResyncProgressChanged -= OnResyncFaxProcessed;
                    faxWatcher.ResyncErrorOccured -= OnResyncErrorOccured;
                    faxWatcher.ResyncFinished -= OnResyncFinished;
                }

                // The FreeSpaceChanged subscription is left in place here and is only detached in
                // Dispose.
                _serviceIpcEngine.Stop();

                _logService.TraceInfo("PrireNia engine stopped successfully");
            }
            catch (Exception ex)
            {
                _logService.TraceInfoError(ex, "PrireNia engine stopped with error(s)");
            }
        }

        public Version GetVersion()
        {
            // Reads the version of the assembly that contains this class.
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void InitializeStorageDeviceService()
        {
            // The subscription is made before the empty check, so it exists even when no devices
            // are saved.
            _storageDevicesService.FreeSpaceChanged += OnStorageDevicesFreeSpaceChanged;

            // With no saved devices, Initialize and StartWatch are skipped as well.
            if (_settings.FaxWatcherSettings.Length == 0)
            {
                _logService.Trace("No storage devices restored");

                return;
            }

            foreach (var fws in _settings.FaxWatcherSettings)
            {
                // Both folders of each device are registered, so a folder shared by two devices is
                // passed in twice.
                _storageDevicesService.AddStorageDevice(fws.PrimaryFolder);
                _storageDevicesService.AddStorageDevice(fws.BackupFolder);
            }

            _storageDevicesService.Initialize();
            _storageDevicesService.StartWatch();
        }

        private void StartFaxWatchers()
        {
            if (_settings.FaxWatcherSettings.Length == 0)
            {
                _logService.Trace("No fax watchers restored");

                return;
            }

            var random = new Random();
            // Example: a 60-second period gives random.Next(1, 59), which yields a delay of 1 to
            // 58 whole seconds. This spreads the watchers' first runs over one period.
            var maxDelay = (int)FaxWatcher.WatcherPeriod.TotalSeconds;

            foreach (var fws in _settings.FaxWatcherSettings)
            {
                AddFaxWatcher(fws, TimeSpan.FromSeconds(random.Next(1, maxDelay - 1)));
            }
        }

        /// <summary>
        /// The default TimeSpan is zero, so a watcher added through IPC starts at once.
        /// </summary>
        private void AddFaxWatcher(FaxDeviceSettings settings, TimeSpan startDelay = new TimeSpan())
        {
            // Each handler attached here is detached again in Stop.
            var watcher = new FaxWatcher(_logService, _prireNiaService, _storageDevicesService, settings);
            watcher.FaxListProcessed += OnFaxListProcessed;
            watcher.ResyncStarted += OnResyncStarted;
            watcher.ResyncProgressChanged += OnResyncFaxProcessed;
            watcher.ResyncErrorOccured += OnResyncErrorOccured;
            watcher.ResyncFinished += OnResyncFinished;

            _faxWatchers.Add(watcher);

            _logService.Trace($"Fax watcher for fax device {settings.DeviceName} created successfully");

            // A device with both saving and printing off still gets a watcher, which is created
            // but not started.
            StartOrStopFaxWatcher(watcher, settings, startDelay);
        }

        /// <summary>
        /// Makes the watcher's running state match the settings and does nothing if it already
        /// matches. Save on with print off starts a stopped watcher, both off stops a running one,
        /// and any other case leaves the watcher unchanged.
        /// </summary>
        private void StartOrStopFaxWatcher(IWatcher watcher, FaxDeviceSettings settings, TimeSpan startDelay = new TimeSpan())
        {
            if (settings.IsSaveEnabled || settings.IsPrintEnabled)
            {
                if (watcher.Started)
                {
                    return;
                }

                watcher.Start(startDelay);

                _logService.Trace($"Fax watcher for fax device {settings.DeviceName} started successfully");

                return;
            }

            if (!watcher.Started)
            {
                return;
            }

            watcher.Stop();

            _logService.Trace($"Fax watcher for fax device {settings.DeviceName} is stopped because saving and printing are turned off");
        }

        /// <summary>
        /// Serves the IPC settings query. It takes the first entry whose DeviceId matches, then
        /// asks the storage service for each folder's free space and the primary folder's file
        /// count.
        /// </summary>
        private (FaxDeviceSettings settings, long primaryFreeSpace, long backupFreeSpace, int primaryFilesCount) GetFaxDeviceSettings(Guid faxDeviceId)
        {
            var settings = _settings.FaxWatcherSettings.FirstOrDefault(fws => fws.DeviceId == faxDeviceId);

            if (settings == null)
            {
                // An unknown device gives null settings, the same negative constant for both
                // free-space values, and a file count of zero.
                return (null, -1073741824L, -1073741824L, 0);
            }

            var primaryFreeSpace = _storageDevicesService.GetFreeSpace(settings.PrimaryFolder);
            var backupFreeSpace = _storageDevicesService.GetFreeSpace(settings.BackupFolder);
            var primaryFilesCount = _storageDevicesService.GetFilesCount(settings.PrimaryFolder);

            return (settings, primaryFreeSpace, backupFreeSpace, primaryFilesCount);
        }

        /// <summary>
        /// Serves the IPC settings update. An unknown DeviceId adds a new device, and a known one
        /// is updated in place. Errors are logged and swallowed, so a failure partway can leave
        /// some fields changed without saving them.
        /// </summary>
        private void SetFaxDeviceSettings(FaxDeviceSettings settings)
        {
            try
            {
                var existSettings = _settings.FaxWatcherSettings.FirstOrDefault(fws => fws.DeviceId == settings.DeviceId);

                if (existSettings == null)
                {
                    // The watcher is created, and started if save or print is on, before the
                    // folders are registered and before the settings are saved.
                    AddFaxWatcher(settings);

                    _storageDevicesService.AddStorageDevice(settings.PrimaryFolder);
                    _storageDevicesService.AddStorageDevice(settings.BackupFolder);

                    // A new array is built with the device appended at the end, so the saved order
                    // follows the order in which devices were added.
                    _settings = new ServiceSettings(_settings.FaxWatcherSettings.Concat(new[] { settings }).ToArray());

                    _localStorageService.WriteSettings(_settings);

                    return;
                }

                // Only these fields are copied, so DeviceId and DeviceName keep their stored
                // values. Because existSettings is an element of _settings, writing _settings
                // below saves the changes.
                existSettings.IsSaveEnabled = settings.IsSaveEnabled;

                // A changed path is registered; AddStorageDevice skips an empty path and a device
                // it already has.
                if (existSettings.PrimaryFolder != settings.PrimaryFolder)
                {
                    _storageDevicesService.AddStorageDevice(settings.PrimaryFolder);
                }

                existSettings.PrimaryFolder = settings.PrimaryFolder;

                if (existSettings.BackupFolder != settings.BackupFolder)
                {
                    _storageDevicesService.AddStorageDevice(settings.BackupFolder);
                }

                existSettings.BackupFolder = settings.BackupFolder;
                existSettings.RemoveFaxAfterSave = settings.RemoveFaxAfterSave;
                existSettings.FileNameTemplate = settings.FileNameTemplate;
                existSettings.FileFormat = settings.FileFormat;

                existSettings.IsPrintEnabled = settings.IsPrintEnabled;
                existSettings.PrinterName = settings.PrinterName;

                // Re-checks whether the watcher should run, now that save or print may have been
                // switched.
                var watcher = _faxWatchers.FirstOrDefault(fw => fw.DeviceId == existSettings.DeviceId);

                if (watcher != null)
                {
                    StartOrStopFaxWatcher(watcher, existSettings);
                }

                _localStorageService.WriteSettings(_settings);
            }
            catch (Exception ex)
            {
                _logService.Error(ex, "ServiceEngine.SetFaxDeviceSettings() error");
            }
        }

        /// <summary>
        /// Serves the IPC resync request. It returns an empty string on success, or an error text
        /// if no watcher has that DeviceId or StartResync throws.
        /// </summary>
        private string StartResync(Guid faxDeviceId)
        {
            string errorMessage;

            try
            {
                var resyncer = _faxWatchers.FirstOrDefault(fw => fw.DeviceId == faxDeviceId);

                if (resyncer == null)
                {
                    errorMessage = $"Couldn't find watcher for fax device with ID {faxDeviceId}";

                    return errorMessage;
                }

                resyncer.StartResync();

                errorMessage = string.Empty;
            }
            catch (Exception ex)
            {
                _logService.Error(ex, "ServiceEngine.StartResync() error");

                errorMessage = ex.Message;
            }

            return errorMessage;
        }

        #region Send Message methods

        /// <summary>
        /// Sends a command with a payload. A failed response is turned into text by ProcessResponse
        /// and logged. Every exception is caught, so the async void handlers that await this never
        /// see one.
        /// </summary>
        private async Task SendMessageToDashboard<T>(string methodName, string commandName, T data)
        {
            try
            {
                var response = await _dashboardTransmitter.SendMessageAsync(commandName, data);

                if (response.Success)
                {
                    return;
                }

                var errorMessage = _dashboardTransmitter.ProcessResponse(response);

                _logService.Error($"{methodName}() error: {errorMessage}");
            }
            catch (TimeoutException)
            {
                //already logged
            }
            catch (Exception ex)
            {
                _logService.Error(ex, $"{methodName}() error");
            }
        }

        /// <summary>
        /// Works like the generic overload, but sends a command with no payload.
        /// </summary>
        private async Task SendMessageToDashboard(string methodName, string commandName)
        {
            try
            {
                var response = await _dashboardTransmitter.SendMessageAsync(commandName);

                if (response.Success)
                {
                    return;
                }

                var errorMessage = _dashboardTransmitter.ProcessResponse(response);

                _logService.Error($"{methodName}() error: {errorMessage}");
            }
            catch (TimeoutException)
            {
                //already logged
            }
            catch (Exception ex)
            {
                _logService.Error(ex, $"{methodName}() error");
            }
        }

        #endregion

        #region Event methods

        /// <summary>
        /// Saves the current settings before forwarding the processing info to the dashboard.
        /// </summary>
        private async void OnFaxListProcessed(object sender, FaxProcessInfo data)
        {
            _localStorageService.WriteSettings(_settings);

            await SendMessageToDashboard(nameof(ServiceEngine) + "." + nameof(OnFaxListProcessed), "FaxProcessInfoCmd", data);
        }

        /// <summary>
        /// Each handler passes its own qualified name, which appears in any logged send error.
        /// </summary>
        private async void OnResyncStarted(object sender, EventArgs e)
        {
            await SendMessageToDashboard(nameof(ServiceEngine) + "." + nameof(OnResyncStarted), NamedPipeConstants.ResyncStartedCmdName);
        }

        private async void OnResyncFaxProcessed(object sender, ResyncProgressData data)
        {
            await SendMessageToDashboard(nameof(ServiceEngine) + "." + nameof(OnResyncFaxProcessed), NamedPipeConstants.ResyncProgressChangedCmdName, data);
        }

        private async void OnResyncErrorOccured(object sender, string errorMessage)
        {
            await SendMessageToDashboard(nameof(ServiceEngine) + "." + nameof(OnResyncErrorOccured), NamedPipeConstants.ResyncErrorOccuredCmdName, errorMessage);
        }

        /// <summary>
        /// Like OnFaxListProcessed, it saves the settings before notifying the dashboard.
        /// </summary>
        private async void OnResyncFinished(object sender, ResyncFinishedData data)
        {
            _localStorageService.WriteSettings(_settings);

            await SendMessageToDashboard(nameof(ServiceEngine) + "." + nameof(OnResyncFinished), NamedPipeConstants.ResyncFinishedCmdName, data);
        }

        private async void OnStorageDevicesFreeSpaceChanged(object sender, StorageDeviceData data)
        {
            await SendMessageToDashboard(nameof(ServiceEngine) + "." + nameof(OnStorageDevicesFreeSpaceChanged), "StorageDeviceData", data);
        }

        #endregion

        #region IDispose

        /// <summary>
        /// Disposes the watchers first, then the storage service, then the IPC engine. _disposed is
        /// set even if one of these throws, so a second call does nothing and the rest are not
        /// retried. Stop is not called here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                try
                {
                    _faxWatchers.ForEach(fw => fw.Dispose());

                    _storageDevicesService.FreeSpaceChanged -= OnStorageDevicesFreeSpaceChanged;
                    _storageDevicesService.Dispose();

                    _serviceIpcEngine.Dispose();

                    _logService.TraceInfo("PrireNia engine disposed successfully\r\n");
                }
                catch (Exception ex)
                {
                    _logService.Error(ex, "ServiceEngine.Dispose() error\r\n");
                }
            }

            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);

            // No finalizer appears in this class, so this call only matters for a derived class
            // that adds one.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
