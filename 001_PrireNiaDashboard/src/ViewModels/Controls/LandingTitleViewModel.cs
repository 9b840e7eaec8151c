/*
 * Backs the title bar over the landing page. It holds the account name and fax list handed in by
 * Initialize, and turns settings, logout and lock-screen clicks into navigation or lock-screen
 * service calls. Whether the lock button shows is computed from the lock-screen settings and the
 * service state, and the change events of both are turned into a property-change notification for
 * it. The handlers subscribed in the constructor stay attached until Cleanup runs.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Dashboard.Helpers.Interfaces;
using PrireNia.Dashboard.Models.Services;
using PrireNia.Dashboard.Models.Services.Interfaces;
using PrireNia.Dashboard.ViewModels.ListItems;

namespace PrireNia.Dashboard.ViewModels.Controls {
    public class LandingTitleViewModel : ViewModelBase {
        #region Private fields

        private readonly ILogService _logService;
        private readonly IFrameNavigationService _navigationService;
        private readonly ILoginService _loginService;
        private readonly ILockScreenSettings _lockScreenSettings;
        private readonly ILockScreenService _lockScreenService;
        private string _accountName;
        private ObservableCollection<FaxViewModel> _faxList;
        private FaxViewModel _selectedFax;
        /// <summary>
        /// Callback supplied by Initialize; ShowSettings and Logout pass false to it before
        /// navigating away. It stays null until Initialize runs.
        /// </summary>
        private Action<bool> _showFaxInfoAction;

        #endregion

        #region Constructors

        public LandingTitleViewModel(ILogService logService, IFrameNavigationService navigationService,
      ILoginService loginService, ILockScreenSettings lockScreenSettings, ILockScreenService lockScreenService) {
            _logService = logService;
            _navigationService = navigationService;
            _loginService = loginService;
            _lockScreenSettings = lockScreenSettings;
            // Cleanup removes both subscriptions; until then the settings and service objects hold
            // a reference to this view model.
            _lockScreenSettings.LockScreenEnabledChanged += OnLockScreenEnabledChanged;
            _lockScreenService = lockScreenService;
            _lockScreenService.ScreenStateChanged += OnScreenStateChanged;

            LogoutCommand = new RelayCommand(Logout);
            ShowSettingsCommand = new RelayCommand(ShowSettings);
            LockScreenCommand = new RelayCommand(LockScreen);
        }

        #endregion

        #region Properties

        public string AccountName {
            get => _accountName;
            set => Set(ref _accountName, value);
        }

        public ObservableCollection<FaxViewModel> FaxList {
            get => _faxList;
            // Initialize stores the caller's collection itself, not a copy, so items the caller
            // adds or removes appear here without another assignment.
            private set => Set(ref _faxList, value);
        }

        public FaxViewModel SelectedFax {
            get => _selectedFax;
            set => Set(ref _selectedFax, value);
        }

        /// <summary>
        /// There is no backing field, so both sources are read on each get. The view only refreshes
        /// when the two event handlers below raise PropertyChanged for it. For example, enabled
        /// with Unlocked gives true, and enabled with any other state gives false.
        /// </summary>
        public bool LockScreenButtonVisible =>
      _lockScreenSettings.LockScreenEnabled && _lockScreenService.State == LockScreenService.ScreenState.Unlocked;

        public RelayCommand LogoutCommand { get; }

        public RelayCommand ShowSettingsCommand { get; }

        public RelayCommand LockScreenCommand { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before ShowSettings or Logout. Set only raises PropertyChanged for values that
        /// differ from the current ones.
        /// </summary>
        public void Initialize(string accountName,
      ObservableCollection<FaxViewModel> faxCollection, FaxViewModel selectedFax, Action<bool> showFaxInfoAction) {
            AccountName = accountName;
            FaxList = faxCollection;
            SelectedFax = selectedFax;
            _showFaxInfoAction = showFaxInfoAction;
        }

        public void ShowSettings() {
            try {
                // If Initialize has not supplied the action, this call throws; the catch logs the
                // error and the navigation is skipped.
                _showFaxInfoAction.Invoke(false);
                _navigationService.NavigateTo("Settings");
            }
            catch (Exception ex) {
                _logService.TraceError(ex, "LandingTitleViewModel.ShowSettings() error");
            }
        }

        public void Logout() {
            try {
                // Logging out comes first, so a failure here leaves the user on the current page
                // with the error logged.
                _loginService.Logout();

                _showFaxInfoAction.Invoke(false);
                _navigationService.NavigateTo("Login");
            }
            catch (Exception ex) {
                _logService.TraceError(ex, "SettingsViewModel.Logout() error");
            }
        }

        public override void Cleanup() {
            base.Cleanup();
            _lockScreenSettings.LockScreenEnabledChanged -= OnLockScreenEnabledChanged;
            _lockScreenService.ScreenStateChanged -= OnScreenStateChanged;
        }

        #endregion

        #region Private Methods

        private void LockScreen() {
            try {
                _lockScreenService.LockScreen();
            }
            catch (Exception ex) {
                _logService.TraceError(ex, "LandingTitleViewModel.LockScreen() error");
            }
        }

        private void OnLockScreenEnabledChanged(object sender, bool e) {
            // BeginInvoke queues the notification on the application's dispatcher without waiting.
            // If there is no current application or dispatcher, the ?. chain stops and nothing is
            // raised.
            System.Windows.Application.Current?.Dispatcher?.BeginInvoke(
        new Action(() => RaisePropertyChanged(() => LockScreenButtonVisible)));
        }

        private void OnScreenStateChanged(object sender, EventArgs e) {
            System.Windows.Application.Current?.Dispatcher?.BeginInvoke(
        new Action(() => RaisePropertyChanged(() => LockScreenButtonVisible)));
        }

        #endregion
    }
}
