/*
 * Read-only lock screen settings with a change event for the enabled flag, supplied by
 * LocalStorageService.
 */
using System;
using System.Security;

namespace PrireNia.Dashboard.Models.Services.Interfaces
{
    public interface ILockScreenSettings
    {
        bool LockScreenEnabled { get; }
        int LockScreenDelay { get; }
        SecureString LockScreenPin { get; }

        event EventHandler<bool> LockScreenEnabledChanged;
    }
}
