/*
 * View model for a settings screen. The constructor loads the lock-screen enabled flag, the delay
 * and the PIN from the local storage service into backing fields, and each property setter writes
 * its change straight back to storage. Commands re-save the PIN, open the support and help targets
 * through the shell, and navigate back to the landing page. The _isClosing flag is set only while
 * that navigation runs, so a PIN assigned during it is dropped rather than stored.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Dashboard.Helpers.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;
using PrireNia.Dashboard.ViewModels.Design;
using PrireNia.Dashboard.ViewModels.ListItems;

namespace PrireNia.Dashboard.ViewModels.Controls
{
    public class SettingsViewModel : ViewModelBase
    {
        private readonly ILogService _logService;
        private readonly ILocalStorageService _storageService;
        private readonly IFrameNavigationService _navigationService;
        private readonly MainViewModel _mainVm;

        private SecureString _lockPin;
        private bool _isLockScreenEnabled;
        private LockScreenDelayVm _selectedLockScreenDelay;
        /// <summary>
        /// Checked by the LockPin setter; it is true only between the two assignments in
        /// ToLandingPage.
        /// </summary>
        private bool _isClosing;

        public SettingsViewModel(ILogService logService, ILocalStorageService storageService, IFrameNavigationService navigationService, MainViewModel mainVm)
        {
            _logService = logService;
            _storageService = storageService;
            _navigationService = navigationService;
            _mainVm = mainVm;

            _isClosing = false;

            // Fills the backing fields directly, so loading raises no change notifications and
            // writes nothing back to storage.
            InitializeLockScreenSettings();

            SavePinCommand = new RelayCommand(WritePin);
            ToEmailSupportCommand = new RelayCommand(ToEmailSupport);
            ToUserGuideCommand = new RelayCommand(ToUserGuide);
            ToFaqCommand = new RelayCommand(ToFaq);
            CloseCommand = new RelayCommand(ToLandingPage);
        }

        public bool IsLockScreenEnabled
        {
            get { return _isLockScreenEnabled; }
            set
            {
                // An unchanged value returns early, so re-binding the same value neither notifies
                // nor writes to storage.
                if (_isLockScreenEnabled == value) return;
                _isLockScreenEnabled = value;
                RaisePropertyChanged(() => IsLockScreenEnabled);
                _storageService.WriteLockScreenEnabled(_isLockScreenEnabled);
            }
        }

        public LockScreenDelayVm[] LockScreenDelayList { get; private set; }

        public LockScreenDelayVm SelectedLockScreenDelay
        {
            get { return _selectedLockScreenDelay; }
            set
            {
                if (_selectedLockScreenDelay == value) return;
                _selectedLockScreenDelay = value;
                RaisePropertyChanged(() => SelectedLockScreenDelay);
                // Only the numeric Value is stored; InitializeLockScreenSettings matches it back
                // to a list entry on the next load.
                _storageService.WriteLockScreenDelay(_selectedLockScreenDelay.Value);
            }
        }

        public SecureString LockPin
        {
            get { return _lockPin; }
            set
            {
                // Unlike the other setters, there is no equality check, so every assignment
                // outside closing is written to storage, while assignments during navigation away
                // are ignored.
                if (_isClosing) return;
                _lockPin = value;
                RaisePropertyChanged(() => LockPin);
                _storageService.WritePin(_lockPin);
            }
        }

        public RelayCommand SavePinCommand { get; }
        public RelayCommand ToEmailSupportCommand { get; }
        public RelayCommand ToUserGuideCommand { get; }
        public RelayCommand ToFaqCommand { get; }
        public RelayCommand CloseCommand { get; }

        /// <summary>
        /// Writes the current PIN again on demand; any storage error is logged and not rethrown.
        /// </summary>
        private void WritePin()
        {
            try
            {
                _storageService.WritePin(_lockPin);

            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, "SettingsViewModel.WritePin() error");
            }
        }

        private void ToEmailSupport()
        {
            try
            {
                // Process.Start hands the stored string to the operating system shell, which opens
                // it with the default handler; a failure is only logged.
                Process.Start(_storageService.EmailSupportAddress);
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, "SettingsViewModel.ToEmailSupport() error");
            }
        }

        private void ToUserGuide()
        {
            try
            {
                Process.Start(_storageService.UserGuideUrl);
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, "SettingsViewModel.ToUserGuide() error");
            }
        }

        private void ToFaq()
        {
            try
            {
                Process.Start(_storageService.FaqUrl);
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, "SettingsViewModel.ToFaq() error");
            }
        }

        private void ToLandingPage()
        {
            try
            {
                // The flag brackets only the navigation call, so a LockPin assignment triggered
                // while the page is left is skipped.
                _mainVm.SetShowFaxInfo(true);
                _isClosing = true;
                FaxViewModel selectedFax = _mainVm.LandingTitleVm.SelectedFax;
                // The fax selected on the landing title is passed as the navigation parameter.
                _navigationService.NavigateTo("Landing", selectedFax);
                _isClosing = false;
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, "SettingsViewModel.ToLandingPage() error");
            }
        }

        private void InitializeLockScreenSettings()
        {
            try
            {
                LockScreenDelayList = CommonData.LockScreenDelayList;
                _isLockScreenEnabled = _storageService.LockScreenEnabled;
                int lockScreenDelay = _storageService.LockScreenDelay;
                // If no entry has the stored delay value, FirstOrDefault leaves the selection
                // null.
                _selectedLockScreenDelay = LockScreenDelayList.FirstOrDefault(d => d.Value == lockScreenDelay);
                _lockPin = _storageService.LockScreenPin;
            }
            catch (Exception ex)
            {
                // A failure leaves every field after the failing step at its default, and
                // construction still continues.
                _logService.TraceError(ex, "SettingsViewModel.InitializeLockScreenSettings() error");
            }
        }
    }
}
