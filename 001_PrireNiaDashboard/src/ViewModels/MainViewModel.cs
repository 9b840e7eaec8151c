/*
 * Drives the main window. It shows and hides the control panel, enables the settings and pause
 * commands only while logged in, toggles pause on the landing view, and runs the lock screen
 * through a lock-screen service. The constructor subscribes to events from the local storage,
 * lock-screen, login, landing and single-instance services. Cleanup removes those subscriptions so
 * the services stop calling into this instance. When the view loads, it checks whether the
 * background service is running and navigates to the login or not-running page.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Security;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Dashboard.Helpers.Interfaces;
using PrireNia.Dashboard.Models.Services;
using PrireNia.Dashboard.Models.Services.Interfaces;
using PrireNia.Dashboard.ViewModels.Controls;

namespace PrireNia.Dashboard.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        private readonly ILogService _logService;
        private readonly ISingleAppService _singleAppService;
        private readonly IFrameNavigationService _navigationService;
        private readonly IServiceDataService _serviceDataService;
        private readonly ILocalStorageService _localStorageService;
        private readonly ILockScreenService _lockScreenService;
        private readonly ILoginService _loginService;
        private readonly LandingViewModel _landingVm;
        private bool _isControlPanelShown;
        private bool _showFaxInfo;
        /// <summary>
        /// PIN typed on the lock screen. It is replaced with an empty SecureString after each
        /// unlock call that does not throw.
        /// </summary>
        private SecureString _lockPin;

        public MainViewModel(
            ILogService logService,
            ISingleAppService singleAppService,
            IFrameNavigationService navigationService,
            IQuitManager quitManager,
            IServiceDataService serviceDataService,
            ILocalStorageService localStorageService,
            ILockScreenService lockScreenService,
            ILoginService loginService,
            LandingViewModel landingVm,
            LandingTitleViewModel landingTitleVm)
        {
            _logService = logService;
            _singleAppService = singleAppService;
            _navigationService = navigationService;
            _serviceDataService = serviceDataService;

            _localStorageService = localStorageService;
            // Every handler attached in this constructor is detached again in Cleanup.
            _localStorageService.LockScreenEnabledChanged += OnLockScreenEnabledChanged;

            _lockScreenService = lockScreenService;
            _lockScreenService.ScreenStateChanged += OnScreenStateChanged;

            _loginService = loginService;
            _loginService.LoggedInChanged += OnLoggedInChanged;

            _landingVm = landingVm;
            _landingVm.IsPausedChanged += OnPausedChanged;

            LandingTitleVm = landingTitleVm;

            _isControlPanelShown = true;
            _showFaxInfo = false;
            _singleAppService.IsAlreadyStartedReceived += OnIsAlreadyStartedReceived;

            ShowHideCommand = new RelayCommand(ShowHideControlPanel);
            // Settings and pause stay disabled until login. OnLoggedInChanged makes the UI
            // re-query these predicates.
            ShowSettingsCommand = new RelayCommand(ShowSettings, () => _loginService.IsLoggedIn);
            PauseResumeCommand = new RelayCommand(PauseResume, () => _loginService.IsLoggedIn);
            // Locking needs the feature to be enabled in local storage and the screen to be
            // currently unlocked. OnLockScreenEnabledChanged and OnScreenStateChanged both refresh
            // this availability.
            LockScreenCommand = new RelayCommand(LockScreen, () =>
                    _localStorageService.LockScreenEnabled && _lockScreenService.State == LockScreenService.ScreenState.Unlocked);
            CloseCommand = new RelayCommand(OnControlPanelClose);
            QuitApplicationCommand = new RelayCommand(quitManager.QuitApplication);
            LoadedCommand = new RelayCommand(LoadedCommandHandler);
            UnlockCommand = new RelayCommand(UnlockScreen);
            // Reports user activity to the lock-screen service, passing false for mouse input and
            // true for keyboard input.
            MouseInputCommand = new RelayCommand(() => _lockScreenService.HandleInput(false));
            KeyboardInputCommand = new RelayCommand(() => _lockScreenService.HandleInput(true));

            // Runs last, after the handlers are subscribed and the commands exist, so any
            // lock-screen state change it triggers reaches a fully built instance.
            Initialize();
        }

        public LandingTitleViewModel LandingTitleVm { get; }

        public string AdHtml { get; private set; }

        public bool ShowFaxInfo
        {
            get => _showFaxInfo;
            private set => Set(ref _showFaxInfo, value);
        }

        /// <summary>
        /// True for every state except Unlocked, so a Frozen screen also counts as locked.
        /// ScreenFrozen is true only for Frozen.
        /// </summary>
        public bool ScreenLocked => _lockScreenService.State != LockScreenService.ScreenState.Unlocked;

        public bool ScreenFrozen => _lockScreenService.State == LockScreenService.ScreenState.Frozen;

        /// <summary>
        /// The message is chosen from the same service state, so it must be re-raised together with
        /// ScreenLocked and ScreenFrozen.
        /// </summary>
        public string LockScreenMessage => _lockScreenService.State == LockScreenService.ScreenState.Frozen ?
                "You enter 5 invalid pins, please wait 5 min before try again" :
                "The screen has been locked";

        /// <summary>
        /// Raises a change notification on every assignment, even of the same instance, because it
        /// does not go through Set.
        /// </summary>
        public SecureString LockPin
        {
            get => _lockPin;
            set
            {
                _lockPin = value;
                RaisePropertyChanged(() => LockPin);
            }
        }

        public bool IsControlPanelShown
        {
            get => _isControlPanelShown;
            private set
            {
                // Set returns false when the value is unchanged, so the button text is re-raised
                // only on a real change.
                if (!Set(ref _isControlPanelShown, value)) return;
                RaisePropertyChanged(() => ShowHideCommandText);
            }
        }

        public string ShowHideCommandText => _isControlPanelShown ? "Hide panel" : "Show panel";

        public string PauseResumeCommandText => _landingVm.IsPaused ? "Resume" : "Pause";

        public RelayCommand LoadedCommand { get; }

        public RelayCommand ShowHideCommand { get; }

        public RelayCommand ShowSettingsCommand { get; }

        public RelayCommand PauseResumeCommand { get; }

        public RelayCommand LockScreenCommand { get; }

        public RelayCommand CloseCommand { get; }

        public RelayCommand QuitApplicationCommand { get; }

        public RelayCommand UnlockCommand { get; }

        public RelayCommand MouseInputCommand { get; }

        public RelayCommand KeyboardInputCommand { get; }

        /// <summary>
        /// Detaches exactly the five handlers the constructor attached.
        /// </summary>
        public override void Cleanup()
        {
            _singleAppService.IsAlreadyStartedReceived -= OnIsAlreadyStartedReceived;
            _localStorageService.LockScreenEnabledChanged -= OnLockScreenEnabledChanged;
            _lockScreenService.ScreenStateChanged -= OnScreenStateChanged;
            _loginService.LoggedInChanged -= OnLoggedInChanged;
            _landingVm.IsPausedChanged -= OnPausedChanged;
        }

        /// <summary>
        /// Lets other code show or hide the fax info area, since ShowFaxInfo has a private setter.
        /// </summary>
        public void SetShowFaxInfo(bool isVisible) => ShowFaxInfo = isVisible;

        /// <summary>
        /// Any exception is logged and swallowed. If reading fails, AdHtml stays null and the lock
        /// screen is left as it was.
        /// </summary>
        private void Initialize()
        {
            try
            {
                AdHtml = _localStorageService.ReadAdHtml();
                InitializeLockScreen(_localStorageService.LockScreenEnabled);
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, $"{nameof(MainViewModel)}.{MethodBase.GetCurrentMethod()?.Name}() error");
            }
        }

        /// <summary>
        /// When the feature is disabled, the screen is unlocked before the service is stopped, so a
        /// screen that is locked at that moment is released first.
        /// </summary>
        private void InitializeLockScreen(bool enabled)
        {
            if (enabled)
                _lockScreenService.Start();
            else
            {
                _lockScreenService.UnlockScreen();
                _lockScreenService.Stop();
            }
        }

        /// <summary>
        /// Navigates to "Login" if the service is running and to "ServiceNotRun" otherwise. If the
        /// check throws, the error is logged and no navigation happens.
        /// </summary>
        private void LoadedCommandHandler()
        {
            try
            {
                var serviceIsStarted = _serviceDataService.IsServiceStarted();
                _logService.TraceInfo($"PrireNia service is {(serviceIsStarted ? string.Empty : "not ")}started");
                _navigationService.NavigateTo(serviceIsStarted ? "Login" : "ServiceNotRun");
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, $"{nameof(MainViewModel)}.{MethodBase.GetCurrentMethod()?.Name}() error");
            }
        }

        private void ShowHideControlPanel()
        {
            try
            {
                // Flips the current visibility. The setter then refreshes ShowHideCommandText.
                IsControlPanelShown = !_isControlPanelShown;
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, $"{nameof(MainViewModel)}.{MethodBase.GetCurrentMethod()?.Name}() error");
            }
        }


        private void ShowSettings() => LandingTitleVm.ShowSettings();

        /// <summary>
        /// Toggles the landing view between paused and running. The button label updates through
        /// OnPausedChanged, not here.
        /// </summary>
        private void PauseResume()
        {
            if (_landingVm.IsPaused)
                _landingVm.Resume();
            else
                _landingVm.Pause();
        }

        private void LockScreen()
        {
            try
            {
                _lockScreenService.LockScreen();
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, $"{nameof(MainViewModel)}.{MethodBase.GetCurrentMethod()?.Name}() error");
            }
        }

        /// <summary>
        /// Passes the typed PIN to the service and then replaces it with a new empty SecureString,
        /// raising a change notification. If the call throws, the old PIN is kept and the error is
        /// logged.
        /// </summary>
        private void UnlockScreen()
        {
            try
            {
                _lockScreenService.UnlockScreen(LockPin);
                LockPin = new SecureString();
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, $"{nameof(MainViewModel)}.{MethodBase.GetCurrentMethod()?.Name}() error");
            }
        }

        /// <summary>
        /// Closing only hides the panel. The application keeps running until QuitApplicationCommand
        /// is used.
        /// </summary>
        private void OnControlPanelClose() => IsControlPanelShown = false;

        /// <summary>
        /// Re-shows the panel through BeginInvoke on the UI thread's dispatcher. If there is no
        /// current Application or dispatcher, nothing happens.
        /// </summary>
        private void OnIsAlreadyStartedReceived(object sender, EventArgs e)
        {
            // handle on UI thread
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() => IsControlPanelShown = true));
        }

        /// <summary>
        /// Refreshes the lock command's availability and then starts or stops the lock screen to
        /// match the new setting. Unlike the other service handlers, it does not go through the
        /// dispatcher.
        /// </summary>
        private void OnLockScreenEnabledChanged(object sender, bool enabled)
        {
            LockScreenCommand.RaiseCanExecuteChanged();
            InitializeLockScreen(enabled);
        }

        /// <summary>
        /// All three properties and the command's availability derive from the same service state,
        /// so they are refreshed together. This is queued on the UI thread.
        /// </summary>
        private void OnScreenStateChanged(object sender, EventArgs e)
        {
            // handle on UI thread
            Application.Current?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                RaisePropertyChanged(() => ScreenLocked);
                RaisePropertyChanged(() => ScreenFrozen);
                RaisePropertyChanged(() => LockScreenMessage);
                LockScreenCommand.RaiseCanExecuteChanged();
            }));
        }

        /// <summary>
        /// Re-queries the two commands whose availability depends on IsLoggedIn. The event argument
        /// is not used.
        /// </summary>
        private void OnLoggedInChanged(object sender, bool e)
        {
            ShowSettingsCommand.RaiseCanExecuteChanged();
            PauseResumeCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The label reads IsPaused directly, so the event argument is ignored.
        /// </summary>
        private void OnPausedChanged(object sender, bool e) => RaisePropertyChanged(() => PauseResumeCommandText);
    }
}
