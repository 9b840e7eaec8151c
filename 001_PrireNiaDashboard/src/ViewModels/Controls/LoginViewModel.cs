/*
 * Drives the login screen: it holds the entered user name, password and save-name choice, and its
 * LoginCommand runs the whole sign-in and the hand-off to the landing page. A login first goes
 * through the login service, which tracks retries. Only on success does the view model fetch the
 * account info and the fax device list using the plain password, and attach per-device UI
 * settings. It then warns, goes straight to the landing page, or asks the user to pick a fax line.
 * Any exception along the way is logged and shown in an error dialog instead of escaping the
 * command.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PrireNia.Common.Dto;
using PrireNia.Common.Dto.PrireNia;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Dashboard.Helpers.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;
using PrireNia.Dashboard.ViewModels.Dialogs;
using PrireNia.Dashboard.ViewModels.ListItems;

namespace PrireNia.Dashboard.ViewModels.Controls
{
    public class LoginViewModel : ViewModelBase
    {
        private readonly ILogService _logService;
        private readonly ILoginService _loginService;
        private readonly MainViewModel _mainVm;
        private readonly LandingViewModel _landingVm;
        private readonly IWindowManager _windowManager;
        private readonly IFrameNavigationService _navigationService;
        private readonly IPrireNiaService _prireNiaService;
        private readonly IEncryptService _encryptService;
        private readonly IServiceDataService _serviceDataSource;


        private string _userName;
        private SecureString _password;
        /// <summary>
        /// Defaults to true, so the user name is saved unless the user opts out.
        /// </summary>
        private bool _saveUserName = true;

        public LoginViewModel(
            ILogService logService,
            ILoginService model,
            MainViewModel mainVm,
            LandingViewModel landingVm,
            IWindowManager windowManager,
            IFrameNavigationService navigationService,
            IPrireNiaService prireNiaService,
            IEncryptService encryptService,
            IServiceDataService serviceDataSource)
        {
            _logService = logService;
            _loginService = model;
            _mainVm = mainVm;
            _landingVm = landingVm;
            _windowManager = windowManager;
            _navigationService = navigationService;
            _prireNiaService = prireNiaService;
            _encryptService = encryptService;
            _serviceDataSource = serviceDataSource;

            LoginCommand = new RelayCommand(OnLoginCommand);
            // Pre-fills the field with the name saved by an earlier login; after ClearUserName
            // this is an empty string.
            UserName = _loginService.SavedUserName;
        }

        public string UserName
        {
            get { return _userName; }
            set { Set(ref _userName, value); }
        }

        public SecureString Password
        {
            get { return _password; }
            // Raises PropertyChanged on every assignment, even when the same instance is set
            // again.
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public bool SaveUserName
        {
            get { return _saveUserName; }
            set { Set(ref _saveUserName, value); }
        }

        public RelayCommand LoginCommand { get; }

        private void OnLoginCommand()
        {
            try
            {
                // A failed login has already shown its warning, so nothing more is done here.
                if (!Login())
                    return;

                NavigateToNextPage();
            }
            catch (Exception e)
            {
                _logService.TraceError(e, "LoginViewModel.OnLoginCommand() error");
                _windowManager.ShowError(e.Message, "Error", "OK");
            }
        }

        private bool Login()
        {
            var (isLogin, retriesLeft) = _loginService.Login(_userName, _password, _saveUserName);
            if (isLogin)
                return true;

            var message = $"Your login or password is invalid. Please try again. You have {retriesLeft} retries left before application closes.";
            _windowManager.ShowWarning(message, "Account Login", "Try again");
            return false;
        }

        private void NavigateToNextPage()
        {
            var plainPassword = _encryptService.GetPlainString(_password);
            var accountInfo = GetAccountInfo(plainPassword);
            var faxCollection = GetFaxObservableCollection(plainPassword);

            // GetFaxObservableCollection returns null only after showing its own error, so
            // navigation simply stops here.
            if (accountInfo is null || faxCollection is null)
                return;

            // A single device goes straight to the landing page with no selected fax. Two or more
            // devices open ChooseFaxLineViewModel as a dialog, and its SelectedFax is passed on to
            // the landing page.
            switch (faxCollection.Count)
            {
                case 0:
                    _windowManager.ShowWarning("Fax list is empty. Please login to another account.", "Warning", "OK");
                    break;
                case 1:
                    ToLandingPage(accountInfo.AccountName, faxCollection);
                    break;
                default:
                    var vm = new ChooseFaxLineViewModel(faxCollection);
                    _windowManager.ShowDialog(vm);
                    ToLandingPage(accountInfo.AccountName, faxCollection, vm.SelectedFax);
                    break;
            }
        }

        private AccountInfo GetAccountInfo(string password)
        {
            var (accountInfo, accountInfoService) = _prireNiaService.GetAccountInfo(_userName, password);
            // A null or empty error string means success. Otherwise the error is logged and shown,
            // but the account info returned alongside it is still passed back.
            if (string.IsNullOrEmpty(accountInfoService))
                return accountInfo;

            _logService.Error("LoginViewModel.GetAccountInfo() error. " + accountInfoService);
            _windowManager.ShowError(accountInfoService, "Error", "OK");

            return accountInfo;
        }

        private ObservableCollection<FaxViewModel> GetFaxObservableCollection(string password)
        {
            var faxDevices = GetFaxDeviceList(password);
            if (faxDevices is null)
                return null;

            var faxArray = faxDevices.Select(f => new FaxViewModel(f)).ToArray();
            // faxArray was built from faxDevices in the same order, so index i pairs each view
            // model with its own device when UI settings are loaded by device Id.
            for (var i = 0; i < faxDevices.Length; i++)
            {
                var faxDevice = faxDevices[i];
                faxArray[i].Settings = _serviceDataSource.GetFaxUiSettings(faxDevice.Id);
            }

            return new ObservableCollection<FaxViewModel>(faxArray);
        }

        private FaxDevice[] GetFaxDeviceList(string password)
        {
            var (faxDevices, faxListService) = _prireNiaService.GetFaxDevicesList(_userName, password);
            if (string.IsNullOrEmpty(faxListService))
                return faxDevices;

            _logService.Error("LoginViewModel.GetFaxObservableCollection() error. Couldn't get fax list. " + faxListService);
            _windowManager.ShowError(faxListService, "Error", "OK");

            return null;
        }

        private void ToLandingPage(string accountName, ObservableCollection<FaxViewModel> faxCollection, FaxViewModel selectedFax = null)
        {
            // SetShowFaxInfo is handed to the landing view model as a callback and then called
            // here with true. The frame then navigates to the "Landing" page with the selected
            // fax, which is null when there was only one device.
            _landingVm.Initialize(_userName, _password, accountName, faxCollection, selectedFax, _mainVm.SetShowFaxInfo);
            _mainVm.SetShowFaxInfo(true);
            _navigationService.NavigateTo("Landing", selectedFax);
        }
    }
}
