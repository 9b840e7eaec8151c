/*
 * Contract for signing in and out. Login returns a success flag with a fax count, and
 * LoggedInChanged reports changes in login state.
 */
using System;
using System.Security;

namespace PrireNia.Dashboard.Models.Services.Interfaces
{
    public interface ILoginService
    {
        string SavedUserName { get; }
        bool   IsLoggedIn { get; }

        (bool Success, int FaxCount) Login(string userName, SecureString password, bool saveLogin);
        void Logout();

        event EventHandler<bool> LoggedInChanged;
    }
}
