/*
 * Authenticates a user through the injected service, counts failed attempts and closes the
 * application once they run out. Login decrements the remaining count on each failure and asks the
 * quit manager to exit when it reaches zero. On success it saves or clears the stored user name,
 * following the caller's choice. IsLoggedIn raises LoggedInChanged only when its value actually
 * changes, so Login and Logout notify subscribers only on transitions.
 */
using System;
using System.Security;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Dashboard.Helpers.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;

namespace PrireNia.Dashboard.Models.Services
{
    public class LoginService : ILoginService
    {
        private const int MaxRetriesCount = 5;

        public event EventHandler<bool> LoggedInChanged;


        private readonly ILogService _logService;
        private readonly IQuitManager _quitManager;
        private readonly IPrireNiaService _prireNiaService;
        private readonly ILocalStorageService _localStorageService;
        private readonly IEncryptService _encryptService;

        /// <summary>
        /// Starts at MaxRetriesCount and is only ever decremented, so the limit spans the whole
        /// life of the service instance, and a successful login leaves it as it is.
        /// </summary>
        private int _retriesLeft;
        private bool _isLoggedIn;

        public LoginService(
            ILogService logService,
            IQuitManager quitManager,
            IPrireNiaService prireNiaService,
            ILocalStorageService localStorageService,
            IEncryptService encryptService)
        {
            _logService = logService;
            _quitManager = quitManager;
            _prireNiaService = prireNiaService;
            _localStorageService = localStorageService;
            _encryptService = encryptService;

            _retriesLeft = MaxRetriesCount;
            _isLoggedIn = false;
        }

        public string SavedUserName => _localStorageService.UserName;

        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            private set
            {
                if (_isLoggedIn == value)
                    return;

                _isLoggedIn = value;
                LoggedInChanged?.Invoke(this, _isLoggedIn);
            }
        }


        public (bool, int) Login(string userName, SecureString password, bool saveLogin)
        {
            // The SecureString is turned into plain text only for this call; assigning IsLoggedIn
            // raises LoggedInChanged when the result differs from the current state.
            IsLoggedIn = _prireNiaService.Authenticate(userName, _encryptService.GetPlainString(password));
            if (!IsLoggedIn)
            {
                _logService.Trace($"User {userName} is not logged in");
                _retriesLeft--;

                // Example: starting from 5, the fifth failure leaves 0, so this check fails,
                // QuitApplication is called and (false, 0) is still returned to the caller.
                if (_retriesLeft > 0)
                    return (false, _retriesLeft);

                _logService.Trace("Application will terminate after 5 unsuccessful logins");
                _quitManager.QuitApplication();

                return (false, _retriesLeft);
            }

            _logService.Trace($"User {userName} logged in successfully");

            // When saving is declined, a previously stored name is cleared, and storage is not
            // touched if none was saved.
            if (saveLogin)
            {
                _localStorageService.WriteUserName(userName);
                _logService.Trace($"User name {userName} saved to local storage");
            }
            else if (!string.IsNullOrEmpty(_localStorageService.UserName))
            {
                _localStorageService.ClearUserName();
                _logService.Trace($"User name {userName} removed from local storage");
            }

            return (true, _retriesLeft);
        }

        public void Logout()
        {
            IsLoggedIn = false;
        }
    }
}
