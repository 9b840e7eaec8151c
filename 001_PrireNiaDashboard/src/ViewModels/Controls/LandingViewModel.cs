/*
 * Drives the landing panel of the dashboard for the fax that the title view model has selected.
 * Most bindable properties read and write that fax's Settings object directly, and each user
 * change is pushed to the service through SaveFaxSettings. IPC events for process info, storage
 * free space and resync progress are marshalled onto the UI dispatcher, where they update fax
 * settings and status texts. A one-second cycle watcher refreshes the "since" texts. Initialize
 * must run before the panel is used, because it stores the credentials, sets up the title view
 * model and starts the IPC engine and the watcher; Cleanup stops and unhooks them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PrireNia.Common;
using PrireNia.Common.Dto;
using PrireNia.Common.Helpers;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Watchers;
using PrireNia.Common.Watchers.Interfaces;
using PrireNia.Dashboard.Helpers.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;
using PrireNia.Dashboard.ViewModels.ListItems;

namespace PrireNia.Dashboard.ViewModels.Controls
{
    public class LandingViewModel : ViewModelBase
    {
        #region Fields

        private readonly ILogService _logService;
        private readonly IWindowManager _windowsManager;
        private readonly IEncryptService _encryptService;
        private readonly IServiceDataService _serviceDataService;
        private readonly IDashboardIpcEngine _dashboardIpcEngine;
        private readonly ICycleWatcher _sinceTimesWatcher;
        private readonly LandingTitleViewModel _titleVm;

        private string _userName;
        /// <summary>
        /// Kept only so SaveFaxSettings can turn it back into a plain string for each settings
        /// snapshot.
        /// </summary>
        private SecureString _password;
        private string[] _printersList;
        /// <summary>
        /// Read by the ViewPrintQueueCommand can-execute check, so a second queue dialog cannot be
        /// opened while one is shown.
        /// </summary>
        private bool _isPrintQueueDialogShown;
        /// <summary>
        /// Guards the choose-folder, delete and resync options; it is changed only through IsResync
        /// so that the dependent commands and properties are re-evaluated.
        /// </summary>
        private bool _isResync;
        private string _sinceLastPrint;
        private bool _printerHasIssue;
        private string _sinceLastSave;

        /// <summary>
        /// Snapshot of the print and save switches, taken by Initialize and by Pause and written
        /// back by Resume; without it Resume could not tell which switches were on before the
        /// pause.
        /// </summary>
        private bool _prevIsPrintEnabled;
        private bool _prevIsSaveEnabled;

        #endregion

        #region Events

        /// <summary>
        /// Raised with the new paused state only when IsPaused actually changes; IsPaused itself
        /// raises no PropertyChanged notification.
        /// </summary>
        public event EventHandler<bool> IsPausedChanged;

        #endregion

        #region Constructors

        public LandingViewModel(
            ILogService logService,
            IWindowManager windowsManager,
            IEncryptService encryptService,
            IServiceDataService serviceDataService,
            IDashboardIpcEngine dashboardIpcEngine,
            LandingTitleViewModel titleVm)
        {
            _logService = logService;

            _windowsManager = windowsManager;
            _windowsManager.PrintQueueDialogOpened += OnPrintQueueDialogOpened;
            _windowsManager.PrintQueueDialogClosed += OnPrintQueueDialogClosed;

            _encryptService = encryptService;

            _serviceDataService = serviceDataService;

            _dashboardIpcEngine = dashboardIpcEngine;
            _dashboardIpcEngine.FaxProcessInfoReceived += OnFaxProcessInfoReceived;
            _dashboardIpcEngine.StorageDeviceDataReceived += OnStorageDeviceDataReceived;
            _dashboardIpcEngine.ResyncStarted += OnResyncStarted;
            _dashboardIpcEngine.ResyncProgressChanged += OnResyncProgressChanged;
            _dashboardIpcEngine.ResyncErrorOccured += OnResyncErrorOccured;
            _dashboardIpcEngine.ResyncFinished += OnResyncFinished;

            _titleVm = titleVm;
            _titleVm.PropertyChanged += OnTitleVmPropertyChanged;

            // Calls SetSinceTimes once a second so that relative texts such as "5m ago" keep
            // ageing without any incoming event.
            _sinceTimesWatcher = new CycleWatcher(
                _logService, TimeSpan.FromSeconds(1), SetSinceTimes, "SinceTimeWatcher");

            FileFormatList = new[]
            {
                FaxFormat.Tiff,
                FaxFormat.Pdf
            };
            RefreshPrintersListCommand = new RelayCommand(RefreshPrintersList);
            // RelayCommand does not re-query on its own. Every value read by a can-execute lambda
            // here has a setter that calls RaiseCanExecuteChanged on the command that uses it.
            ViewPrintQueueCommand = new RelayCommand(
                () => _windowsManager.ShowPrintQueueDialog(SelectedPrinter),
                () => !string.IsNullOrEmpty(SelectedPrinter) && !_isPrintQueueDialogShown);
            ChoosePrimaryFolderCommand = new RelayCommand(
                ChoosePrimaryFolder, () => !_isResync);
            ViewPrimaryFolderCommand = new RelayCommand(
                () => _windowsManager.ShowWindowsExplorer(PrimaryDriveFolder),
                () => !string.IsNullOrEmpty(PrimaryDriveFolder));
            ChooseBackupFolderCommand = new RelayCommand(
                ChooseBackupFolder, () => !_isResync);
            ViewBackupFolderCommand = new RelayCommand(
                () => _windowsManager.ShowWindowsExplorer(BackupDriveFolder),
                () => !string.IsNullOrEmpty(BackupDriveFolder));
            // Resync needs a selected fax and saving switched on, and no resync already running;
            // the IsSaveEnabled and IsResync setters and the SelectedFax change handler refresh
            // this check.
            ResyncCommand = new RelayCommand(StartResync,
                () => _titleVm.SelectedFax != null && !_isResync && IsSaveEnabled);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Refreshed by OnTitleVmPropertyChanged whenever the title view model switches faxes.
        /// </summary>
        public bool IsVisible => _titleVm.SelectedFax != null;

        #region IsPaused Property

        private bool _isPaused;
        public bool IsPaused
        {
            get { return _isPaused; }
            set
            {
                // The early return ensures that Pause or Resume setting the same value twice does
                // not raise IsPausedChanged twice.
                if (_isPaused == value)
                    return;
                _isPaused = value;

                IsPausedChanged?.Invoke(this, _isPaused);
            }
        }

        #endregion

        #region IsPrintEnabled Property

        public bool IsPrintEnabled
        {
            // A missing fax or missing settings reads as false rather than throwing.
            get => _titleVm.SelectedFax?.Settings?.IsPrintEnabled == true;
            set
            {
                // Writes are ignored when there are no settings to hold them, and equal values
                // return early so the service is not called again for nothing.
                if (_titleVm.SelectedFax?.Settings == null ||
                    _titleVm.SelectedFax.Settings.IsPrintEnabled == value)
                    return;

                _titleVm.SelectedFax.Settings.IsPrintEnabled = value;
                RaisePropertyChanged(() => IsPrintEnabled);

                SaveFaxSettings();

                // Paused is derived, not stored: it is true only when printing and saving are both
                // off. For example, turning printing off while saving is already off makes
                // IsPaused true.
                IsPaused = _titleVm.SelectedFax?.Settings?.IsPrintEnabled == false &&
                           _titleVm.SelectedFax?.Settings?.IsSaveEnabled == false;
            }
        }

        #endregion

        #region PrintersList Property

        public string[] PrintersList
        {
            get => _printersList;
            // May become null, because GetPrinterNamesList returns null when enumeration fails.
            private set => Set(ref _printersList, value);
        }

        #endregion

        #region SelectedPrinter Property

        public string SelectedPrinter
        {
            get => _titleVm.SelectedFax?.Settings?.PrinterName;
            set
            {
                if (_titleVm.SelectedFax?.Settings == null ||
                    _titleVm.SelectedFax.Settings.PrinterName == value)
                    return;

                _titleVm.SelectedFax.Settings.PrinterName = value;
                RaisePropertyChanged(() => SelectedPrinter);

                // The queue command's can-execute depends on a non-empty printer name, so it must
                // be re-evaluated after every printer change.
                ViewPrintQueueCommand.RaiseCanExecuteChanged();

                SaveFaxSettings();
            }
        }

        #endregion

        #region PrinterHasIssue Property

        public bool PrinterHasIssue
        {
            get => _printerHasIssue;
            private set => Set(ref _printerHasIssue, value);
        }

        #endregion

        #region SinceLastPrint Property

        public string SinceLastPrint
        {
            get => _sinceLastPrint;
            private set => Set(ref _sinceLastPrint, value);
        }

        #endregion

        #region IsPrintQueueDialogShown Property

        /// <summary>
        /// Set from the window manager's dialog opened and closed events; the public setter also
        /// allows a direct write.
        /// </summary>
        public bool IsPrintQueueDialogShown
        {
            get => _isPrintQueueDialogShown;
            set
            {
                if (_isPrintQueueDialogShown == value)
                    return;

                _isPrintQueueDialogShown = value;
                ViewPrintQueueCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region ViewPrintQueueCommand Property

        public RelayCommand ViewPrintQueueCommand { get; }

        #endregion

        #region IsSaveEnabled Property

        public bool IsSaveEnabled
        {
            get => _titleVm.SelectedFax?.Settings?.IsSaveEnabled == true;
            set
            {
                if (_titleVm.SelectedFax?.Settings == null ||
                    _titleVm.SelectedFax.Settings.IsSaveEnabled == value)
                    return;

                _titleVm.SelectedFax.Settings.IsSaveEnabled = value;
                RaisePropertyChanged(() => IsSaveEnabled);
                // Changing IsSaveEnabled also re-raises IsDeleteFaxEnabled and the resync check,
                // because the resync command requires saving to be enabled.
                RaisePropertyChanged(() => IsDeleteFaxEnabled);
                ResyncCommand.RaiseCanExecuteChanged();

                SaveFaxSettings();

                IsPaused = _titleVm.SelectedFax?.Settings?.IsPrintEnabled == false &&
                           _titleVm.SelectedFax?.Settings?.IsSaveEnabled == false;
            }
        }

        #endregion

        #region FileFormatList Property

        /// <summary>
        /// Fixed at construction to the two formats offered in the format picker.
        /// </summary>
        public FaxFormat[] FileFormatList { get; }

        #endregion

        #region SelectedFileFormat Property

        public FaxFormat SelectedFileFormat
        {
            // Without settings this falls back to the enum's zero value.
            get => _titleVm.SelectedFax?.Settings?.FileFormat ?? 0;
            set
            {
                if (_titleVm.SelectedFax?.Settings == null ||
                    _titleVm.SelectedFax.Settings.FileFormat == value)
                    return;

                _titleVm.SelectedFax.Settings.FileFormat = value;
                RaisePropertyChanged(() => SelectedFileFormat);

                SaveFaxSettings();
            }
        }

        #endregion

        #region PrimaryDriveFreeSpace Property

        public double PrimaryDriveFreeSpace
        {
            get
            {
                // The factor equals 1/1073741824, so the fallback for missing settings gives
                // exactly -1, and a stored value of 2147483648 gives 2.
                double rv = (_titleVm.SelectedFax?.Settings?.PrimaryFolderFreeSpace ?? -1073741824) * 9.313225746154785e-10;
                return rv;
            }
        }

        #endregion

        #region PrimaryDriveFolder Property

        public string PrimaryDriveFolder
        {
            get => _titleVm.SelectedFax?.Settings?.PrimaryFolder;
            // Written only through ChoosePrimaryFolder; the change notifies the view-folder
            // command, whose can-execute needs a non-empty path.
            private set
            {
                if (_titleVm.SelectedFax?.Settings == null ||
                    _titleVm.SelectedFax.Settings.PrimaryFolder == value)
                    return;

                _titleVm.SelectedFax.Settings.PrimaryFolder = value;
                RaisePropertyChanged(() => PrimaryDriveFolder);

                ViewPrimaryFolderCommand.RaiseCanExecuteChanged();

                SaveFaxSettings();
            }
        }

        #endregion

        #region BackupDriveFreeSpace Property

        public double BackupDriveFreeSpace
        {
            get
            {
                // Same scaling as the primary drive: missing settings give -1.
                double rv = (_titleVm.SelectedFax?.Settings?.BackupFolderFreeSpace ?? -1073741824) * 9.313225746154785e-10;
                return rv;
            }
        }

        #endregion

        #region BackupDriveFolder Property

        public string BackupDriveFolder
        {
            get => _titleVm.SelectedFax?.Settings?.BackupFolder;
            private set
            {
                if (_titleVm.SelectedFax?.Settings == null ||
                    _titleVm.SelectedFax.Settings.BackupFolder == value)
                    return;

                _titleVm.SelectedFax.Settings.BackupFolder = value;
                RaisePropertyChanged(() => BackupDriveFolder);
                ViewBackupFolderCommand.RaiseCanExecuteChanged();

                SaveFaxSettings();
            }
        }

        #endregion

        #region DeleteFaxAfterProcess Property

        public bool DeleteFaxAfterProcess
        {
            get => _titleVm.SelectedFax?.Settings?.RemoveFaxAfterSave == true;
            set
            {
                if (_titleVm.SelectedFax?.Settings == null ||
                    _titleVm.SelectedFax.Settings.RemoveFaxAfterSave == value)
                    return;

                // A confirmation is shown only when the option is being turned on; turning it off
                // needs none. If the user cancels, nothing is stored, raised or saved.
                if (value)
                {
                    const string WarningMessage = "Selecting this option will remove all inbound faxes documents from your account. The only copy of the fax will be on your computer. PrireNia cannot recover the remote fax once it is deleted.\r\nAre you sure you want to do this?";
                    bool confirmed = _windowsManager.ShowConfirm(WarningMessage, "Warning", "Yes", "Cancel");
                    if (!confirmed)
                        return;
                }

                _titleVm.SelectedFax.Settings.RemoveFaxAfterSave = value;
                RaisePropertyChanged(() => DeleteFaxAfterProcess);

                SaveFaxSettings();
            }
        }

        #endregion

        #region IsDeleteFaxEnabled Property

        /// <summary>
        /// Depends only on the resync flag, so IsResync and IsSaveEnabled both re-raise it.
        /// </summary>
        public bool IsDeleteFaxEnabled => !_isResync;

        #endregion

        #region SinceLastSave Property

        public string SinceLastSave
        {
            get => _sinceLastSave;
            private set => Set(ref _sinceLastSave, value);
        }

        #endregion

        #region IsResync Property

        public bool IsResync
        {
            get => _isResync;
            set
            {
                // Every write that changes the flag re-raises the two dependent properties and the
                // three commands that check it. Writes that leave the value unchanged notify
                // nothing.
                if (_isResync == value)
                    return;

                _isResync = value;
                RaisePropertyChanged(() => IsResync);
                RaisePropertyChanged(() => IsDeleteFaxEnabled);

                ChoosePrimaryFolderCommand.RaiseCanExecuteChanged();
                ChooseBackupFolderCommand.RaiseCanExecuteChanged();
                ResyncCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region RefreshPrintersListCommand Property

        public RelayCommand RefreshPrintersListCommand { get; }

        #endregion

        #region ChoosePrimaryFolderCommand Property

        public RelayCommand ChoosePrimaryFolderCommand { get; }

        #endregion

        #region ViewPrimaryFolderCommand Property

        public RelayCommand ViewPrimaryFolderCommand { get; }

        #endregion

        #region ChooseBackupFolderCommand Property

        public RelayCommand ChooseBackupFolderCommand { get; }

        #endregion

        #region ViewBackupFolderCommand Property

        public RelayCommand ViewBackupFolderCommand { get; }

        #endregion

        #region ResyncCommand Property

        public RelayCommand ResyncCommand { get; }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// When selectedFax is null the first element of faxCollection is used, so the collection
        /// must then hold at least one item. Credentials are stored first because the setters below
        /// may call SaveFaxSettings.
        /// </summary>
        public void Initialize(
            string userName,
            SecureString password,
            string accountName,
            ObservableCollection<FaxViewModel> faxCollection,
            FaxViewModel selectedFax,
            Action<bool> showFaxInfoAction)
        {
            _userName = userName;
            _password = password;

            _titleVm.Initialize(accountName, faxCollection, selectedFax ?? faxCollection[0], showFaxInfoAction);

            PrintersList = GetPrinterNamesList();
            // Keeps the stored printer only if it is still installed. If it is missing, or the
            // list is null, this writes null, and the setter saves that change. A match is equal
            // to the current value and saves nothing.
            SelectedPrinter = PrintersList?.FirstOrDefault(pn => pn == _titleVm.SelectedFax?.Settings?.PrinterName);
            PrinterHasIssue = false;

            // Gives Resume a baseline even if Pause has never been called.
            _prevIsPrintEnabled = IsPrintEnabled;
            _prevIsSaveEnabled = IsSaveEnabled;

            // The IPC engine and the watcher start last, after the selected fax and printer list
            // exist, because their handlers read both.
            _dashboardIpcEngine.Start();

            _sinceTimesWatcher.Start();
        }

        /// <summary>
        /// Both switches go through their setters, so each change is saved and IsPaused is worked
        /// out there. Example: print on, save off; the snapshot stores (true, false), turning print
        /// off makes IsPaused true, and turning save off is already a no-op.
        /// </summary>
        public void Pause()
        {
            if (IsPaused)
                return;

            _prevIsPrintEnabled = IsPrintEnabled;
            _prevIsSaveEnabled = IsSaveEnabled;

            IsPrintEnabled = false;
            IsSaveEnabled = false;
        }

        /// <summary>
        /// Restores the snapshot through the setters, so IsPaused clears as soon as either switch
        /// comes back on. If both were off before Pause, nothing changes and the panel stays
        /// paused.
        /// </summary>
        public void Resume()
        {
            if (!IsPaused)
                return;

            IsPrintEnabled = _prevIsPrintEnabled;
            IsSaveEnabled = _prevIsSaveEnabled;
        }

        /// <summary>
        /// The engine is stopped before its handlers are removed. The watcher is stopped and waited
        /// on before Dispose, so SetSinceTimes is not running while it is torn down.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            _dashboardIpcEngine.Stop();
            _dashboardIpcEngine.FaxProcessInfoReceived -= OnFaxProcessInfoReceived;
            _dashboardIpcEngine.StorageDeviceDataReceived -= OnStorageDeviceDataReceived;
            _dashboardIpcEngine.ResyncStarted -= OnResyncStarted;
            _dashboardIpcEngine.ResyncProgressChanged -= OnResyncProgressChanged;
            _dashboardIpcEngine.ResyncErrorOccured -= OnResyncErrorOccured;
            _dashboardIpcEngine.ResyncFinished -= OnResyncFinished;

            _windowsManager.PrintQueueDialogOpened -= OnPrintQueueDialogOpened;
            _windowsManager.PrintQueueDialogClosed -= OnPrintQueueDialogClosed;

            _sinceTimesWatcher.StopAndWaitFinish();
            _sinceTimesWatcher.Dispose();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Returns null instead of throwing when the installed-printer query fails; the error is
        /// logged, and callers use null-conditional access on the result.
        /// </summary>
        public string[] GetPrinterNamesList()
        {
            try
            {
                // Local printer names
                var rv = System.Drawing.Printing.PrinterSettings
                    .InstalledPrinters.Cast<string>().ToArray();

                return rv;
            }
            catch (Exception ex)
            {
                _logService.Error(ex, "LandingViewModel.GetPrinterNamesList() error");
                return null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only the list is replaced; the selected printer name stays as stored even if it is no
        /// longer installed.
        /// </summary>
        private void RefreshPrintersList()
        {
            PrintersList = GetPrinterNamesList();
        }

        private void ChoosePrimaryFolder()
        {
            // A cancelled dialog gives null or empty, and the stored folder is then left as it
            // was.
            string folderName = _windowsManager.ShowChooseFolderDialog();
            if (string.IsNullOrEmpty(folderName))
                return;

            PrimaryDriveFolder = folderName;
        }

        private void ChooseBackupFolder()
        {
            string folderName = _windowsManager.ShowChooseFolderDialog();
            if (string.IsNullOrEmpty(folderName))
                return;

            BackupDriveFolder = folderName;
        }

        private void StartResync()
        {
            try
            {
                const string WarningMessage = @"Resync will redownload all faxes on the remote fax server. This may take considerable time. Are you sure?";
                bool confirmed = _windowsManager.ShowConfirm(WarningMessage, "Warning", "Yes", "Cancel");
                if (!confirmed)
                    return;

                // The flag is set before the service call so that folder choice, deletion and a
                // second resync are disabled at once. It is cleared again on an error message or
                // an exception here, or later by OnResyncFinished or OnResyncErrorOccured.
                IsResync = true;
                SinceLastSave = "Start to resync...";

                // An empty message means the request was accepted. The flag then stays set until
                // the IPC engine reports that the resync finished or failed.
                string errorMessage = _serviceDataService.StartResync(_titleVm.SelectedFax.Id);
                if (string.IsNullOrEmpty(errorMessage))
                    return;

                // On a returned error or an exception the flag is cleared at once, because no
                // finished or error event will come for a resync that never started.
                _windowsManager.ShowError(errorMessage, "Error", "OK");

                IsResync = false;
            }
            catch (Exception ex)
            {
                _logService.Error(ex, "LandingViewModel.StartResync() error");
                _windowsManager.ShowError(ex.Message, "Error", "OK");

                IsResync = false;
            }
        }

        /// <summary>
        /// Runs on the watcher's cycle and also synchronously from OnFaxProcessInfoReceived; it
        /// returns completed tasks, so the Wait there does not block. The token is ignored.
        /// </summary>
        private Task SetSinceTimes(CancellationToken _)
        {
            var fax = _titleVm.SelectedFax;
            if (fax?.Settings == null)
                return Task.CompletedTask;

            // While a resync runs, SinceLastSave shows progress text from the resync handlers, and
            // the timer must not overwrite it every second.
            if (!_isResync)
                SinceLastSave = "Last Sync: " + GetSinceLastDate(fax.Settings.LastCheckDate);
            SinceLastPrint = GetSinceLastDate(fax.Settings.LastPrintDate);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Thresholds are checked from largest to smallest. MinValue yields "n/a". A 90-minute gap
        /// has TotalHours 1.5 and yields "1h 30m". A gap of 45 seconds yields "&lt;1m ago", and 5
        /// minutes yields "5m ago". Anything over a day yields "&gt;1d ago".
        /// </summary>
        private static string GetSinceLastDate(DateTime date)
        {
            if (date == DateTime.MinValue)
                return "n/a";

            TimeSpan diff = DateTime.Now - date;
            if (diff.TotalDays > 1)
                return ">1d ago";
            if (diff.TotalHours > 1)
                return $"{diff.Hours:D}h {diff.Minutes:D}m";
            return diff.TotalMinutes > 1
                ? $@"{diff.Minutes:D}m ago"
                : "<1m ago";
        }

        /// <summary>
        /// Sends a full snapshot of the selected fax's settings, not only the field that changed,
        /// so every call carries the current values of all UI-editable options. It requires a
        /// selected fax with settings; every caller checks this first.
        /// </summary>
        private void SaveFaxSettings()
        {
            var settings = new FaxDeviceSettings
            {
                DeviceId = _titleVm.SelectedFax.Id,
                DeviceName = _titleVm.SelectedFax.FaxName,
                DeviceToNumber = _titleVm.SelectedFax.Device.Number,
                UserName = _userName,
                Password = _encryptService.GetPlainString(_password),
                LastReadDate = DateTime.MinValue,
                LastCheckDate = DateTime.MinValue,

                IsSaveEnabled = _titleVm.SelectedFax.Settings.IsSaveEnabled,
                PrimaryFolder = _titleVm.SelectedFax.Settings.PrimaryFolder,
                BackupFolder = _titleVm.SelectedFax.Settings.BackupFolder,
                RemoveFaxAfterSave = _titleVm.SelectedFax.Settings.RemoveFaxAfterSave,
                FileNameTemplate = string.IsNullOrEmpty(_titleVm.SelectedFax.Settings.FileNameTemplate)
                    ? "Inbound-{ToNumber}-{Date}-{Time}"
                    : _titleVm.SelectedFax.Settings.FileNameTemplate,
                FileFormat = _titleVm.SelectedFax.Settings.FileFormat,
                LastSaveDate = _titleVm.SelectedFax.Settings.LastSaveDate,

                IsPrintEnabled = _titleVm.SelectedFax.Settings.IsPrintEnabled,
                PrinterName = _titleVm.SelectedFax.Settings.PrinterName,
                LastPrintDate = _titleVm.SelectedFax.Settings.LastPrintDate
            };

            _serviceDataService.SetFaxUiSettings(settings);
        }

        #endregion

        #region Event Handlers

        private void OnTitleVmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // After a fax switch, the settings-backed properties are re-raised, free space
                // excepted, so the view reads the new fax's values. The resync check is
                // re-evaluated as well.
                case nameof(LandingTitleViewModel.SelectedFax):
                    RaisePropertyChanged(() => IsVisible);
                    RaisePropertyChanged(() => IsPrintEnabled);
                    RaisePropertyChanged(() => SelectedPrinter);
                    RaisePropertyChanged(() => IsSaveEnabled);
                    RaisePropertyChanged(() => SelectedFileFormat);
                    RaisePropertyChanged(() => PrimaryDriveFolder);
                    RaisePropertyChanged(() => BackupDriveFolder);
                    RaisePropertyChanged(() => DeleteFaxAfterProcess);
                    ResyncCommand.RaiseCanExecuteChanged();
                    break;
            }
        }

        private void OnPrintQueueDialogOpened(object sender, EventArgs e)
        {
            // Invoke is synchronous, so the thread that raised the event waits until the flag is
            // set on the UI thread.
            Application.Current.Dispatcher.Invoke(() => IsPrintQueueDialogShown = true);
        }

        private void OnPrintQueueDialogClosed(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => IsPrintQueueDialogShown = false);
        }

        /// <summary>
        /// Every fax whose primary or backup folder is on the reported device is updated, not only
        /// the selected one. The free-space properties are raised for each match, though they show
        /// only the selected fax's values.
        /// </summary>
        private void OnStorageDeviceDataReceived(object sender, StorageDeviceData e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_titleVm.FaxList == null)
                    return;

                foreach (FaxViewModel fax in _titleVm.FaxList)
                {
                    if (fax.Settings == null)
                        continue;

                    // Both folders are checked on their own, because they may sit on the same
                    // device, in which case both values are updated.
                    string name = CommonFn.GetStorageDeviceName(fax.Settings.PrimaryFolder);
                    if (name == e.Name)
                    {
                        fax.Settings.PrimaryFolderFreeSpace = e.FreeSpace;
                        RaisePropertyChanged(() => PrimaryDriveFreeSpace);
                    }

                    name = CommonFn.GetStorageDeviceName(fax.Settings.BackupFolder);
                    if (name == e.Name)
                    {
                        fax.Settings.BackupFolderFreeSpace = e.FreeSpace;
                        RaisePropertyChanged(() => BackupDriveFreeSpace);
                    }
                }
            });
        }

        private void OnFaxProcessInfoReceived(object sender, FaxProcessInfo info)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The incoming fax is matched on Settings.Id. Its dates and count are updated even
                // when it is not the selected fax.
                var selectedFax = _titleVm.FaxList.FirstOrDefault(fvm => fvm.Settings?.Id == info.FaxDeviceId);
                if (selectedFax?.Settings == null)
                    return;

                selectedFax.Settings.LastCheckDate = info.LastCheckDate;
                selectedFax.Settings.LastSaveDate = info.LastSaveDate;
                selectedFax.Settings.LastPrintDate = info.LastPrintDate;
                selectedFax.UpdateSyncFaxesCount(info.SavedFilesCount, true);

                // The check below compares the selected fax's own Id, not Settings.Id. Status
                // texts and the printer warning are refreshed only for the fax shown in the panel.
                if (_titleVm.SelectedFax?.Id != info.FaxDeviceId)
                    return;

                // Refreshes the texts at once instead of waiting up to a second for the next
                // watcher cycle.
                SetSinceTimes(CancellationToken.None).Wait();
                PrinterHasIssue = info.PrintErrorOccurs;
            });
        }

        private void OnResyncStarted(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                SinceLastSave = "Resync started";
            });
        }

        private void OnResyncProgressChanged(object sender, ResyncProgressData data)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                SinceLastSave = $"Resync: fax {data.Processed} of {data.Total}";
            });
        }

        private void OnResyncErrorOccured(object sender, string errorMessage)
        {
            // The error is logged on the raising thread before the dispatcher call, so it is
            // recorded even if showing the dialog is delayed.
            _logService.Error("LandingViewModel.OnResyncErrorOccured() error. " + errorMessage);
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Clearing the flag re-enables folder choice, deletion and resync. SetSinceTimes
                // then resumes writing SinceLastSave.
                _windowsManager.ShowError(errorMessage, "Resync error", "OK");
                IsResync = false;
            });
        }

        private void OnResyncFinished(object sender, ResyncFinishedData data)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _windowsManager.ShowInfo("Resync finished successfully", "Confirmation", "OK");
                // The flag is cleared whether or not a fax is selected. The date and count below
                // are applied only to the selected fax, and the text is updated here at once
                // instead of on the next watcher cycle.
                IsResync = false;

                var fax = _titleVm.SelectedFax;
                if (fax?.Settings == null)
                    return;

                fax.Settings.LastCheckDate = data.LastCheckDate;
                SinceLastSave = "Last Sync: " + GetSinceLastDate(fax.Settings.LastCheckDate);

                fax.UpdateSyncFaxesCount(data.FaxCount, false);
            });
        }

        #endregion
    }
}
