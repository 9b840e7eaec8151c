/*
 * Contract for locking and unlocking the screen, optionally with a PIN. The service is started and
 * stopped as a whole, is fed user input, and raises ScreenStateChanged.
 */
using System;
using System.Security;

namespace PrireNia.Dashboard.Models.Services.Interfaces
{
    public interface ILockScreenService: IDisposable
    {
        event EventHandler ScreenStateChanged;

        LockScreenService.ScreenState State { get; }

        void LockScreen();
        void UnlockScreen();
        void UnlockScreen(SecureString pin);

        void Start();
        void Stop();

        void HandleInput(bool fromKeyboard);
    }
}
