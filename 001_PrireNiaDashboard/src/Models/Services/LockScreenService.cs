/*
 * Tracks whether the dashboard screen is unlocked, locked or frozen. It locks the screen after a
 * period without input and unlocks it when the PIN matches. Start launches a background watcher
 * that checks once a second against a deadline that HandleInput keeps pushing forward; when the
 * deadline passes, the watcher locks the screen and ends. Each wrong PIN uses up one retry, and
 * when none are left the screen is frozen for a fixed time on a separate task. State changes are
 * raised through ScreenStateChanged on whichever thread made them, and three separate lock objects
 * guard the start flag, the deadline and the freeze source.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Dashboard.Helpers.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;

namespace PrireNia.Dashboard.Models.Services
{
    public class LockScreenService : ILockScreenService, IDisposable
    {
        #region Const

        /// <summary>
        /// Number of wrong PINs allowed per lock before the freeze; both Lock and a successful
        /// unlock restore this count.
        /// </summary>
        public const int MaxPinRetries = 5;

        public const int LockScreenFreezeDuration = 5;  // in minutes
        #endregion

        #region Fields

        private readonly ILogService _logService;
        private readonly ILockScreenSettings _settingsService;
        private readonly IWindowManager _windowManager;
        private bool _disposed;
        private readonly object _startLocker;
        private readonly object _actionLocker;
        private readonly object _delayLocker;

        private bool _started;
        /// <summary>
        /// Cancels the current watcher; it is replaced on each Start and cleared by that watcher
        /// when it ends.
        /// </summary>
        private CancellationTokenSource _lockCancelSource;
        /// <summary>
        /// Cancels a running freeze; it is non-null only while a freeze task is pending.
        /// </summary>
        private CancellationTokenSource _delayCancelSource;
        /// <summary>
        /// Deadline after which the watcher locks the screen; it is read and written under
        /// _actionLocker.
        /// </summary>
        private DateTime _lockTime;
        private int _retriesLeft;
        private ScreenState _state;
        
        #endregion

        #region Events

        public event EventHandler ScreenStateChanged;

        #endregion

        #region Construction

        public LockScreenService(ILogService logService, IWindowManager windowManager, ILockScreenSettings settingsService)
        {
            _logService = logService;
            _windowManager = windowManager;
            _settingsService = settingsService;
            _startLocker = new object();
            _actionLocker = new object();
            _delayLocker = new object();
            _state = ScreenState.Unlocked;
        }
        
        #endregion

        #region enums

        public enum ScreenState
        {
            Unlocked = 0,
            Locked = 1,
            Frozen = 2
        }

        #endregion

        #region Methods

        public ScreenState State
        {
            get => _state;
            private set
            {
                // The event is raised only on a real change, so repeated Lock calls notify
                // subscribers once.
                if (_state == value)
                    return;
                _state = value;
                ScreenStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void LockScreen()
        {
            // Stopping first cancels the watcher and any pending freeze, so nothing else changes
            // the state right after this direct lock.
            Stop();
            Lock();
        }
        public void UnlockScreen()
        {
            _retriesLeft = MaxPinRetries;
            State = ScreenState.Unlocked;
            // The watcher is restarted only when the lock screen is enabled in settings, and Start
            // gives it a fresh deadline.
            if (_settingsService.LockScreenEnabled)
                Start();
        }

        public void UnlockScreen(SecureString pin)
        {
            if (Equals(_settingsService.LockScreenPin, pin))
            {
                UnlockScreen();
            }
            else
            {
                // With 5 retries, the first wrong PIN leaves 4 and shows a warning, and the fifth
                // leaves 0 and starts the freeze.
                _retriesLeft -= 1;
                if (_retriesLeft > 0)
                {
                    string info = $"Pin is invalid. Please try again. You have {_retriesLeft} retries left";
                    _windowManager.ShowWarning(info, "Warning", "Try again");
                }
                else
                {
                    _delayCancelSource = new CancellationTokenSource();
                    Task.Run(() =>
                    {
                        State = ScreenState.Frozen;
                        
                        // Blocks this pool task for the freeze length; a cancel from Stop ends the
                        // wait with an OperationCanceledException.
                        Task.Delay(TimeSpan.FromMinutes(LockScreenFreezeDuration), _delayCancelSource.Token).Wait(_delayCancelSource.Token);
                        _retriesLeft = MaxPinRetries;
                        State = ScreenState.Locked;

                        // The freeze source is disposed and cleared under _delayLocker once the
                        // freeze has run its full length.
                        lock (_delayLocker)
                        {
                            _delayCancelSource.Dispose();
                            _delayCancelSource = null;
                        }
                    }, _delayCancelSource.Token);
                }
            }
        }

        #pragma warning disable CA1416 // Platform compability
        public void Start()
        {
            // The flag is claimed under the lock so that concurrent calls start a single watcher.
            lock(_startLocker)
            {
                if(_started)
                    return;
                _started = true;
            }

            // The local copy ties this watcher to its own source, even if a later Start replaces
            // the field.
            var lockCancelSource = _lockCancelSource = new CancellationTokenSource();
            AdjustLockTime();
            Task.Run(() => WatcherAction(lockCancelSource), lockCancelSource.Token);
        }

        public void Stop()
        {
            lock(_startLocker)
            {
                // Stopping also cancels a pending freeze, even when no watcher runs.
                _delayCancelSource?.Cancel();
                if(!_started)
                    return;
                _lockCancelSource?.Cancel();
                _started = false;
            }
        }

        /// <summary>
        /// Any input, keyboard or not, pushes the deadline a full delay forward; with a 10-minute
        /// delay, input at minute 7 moves the lock to minute 17.
        /// </summary>
        public void HandleInput(bool fromKeyboard)
        {
            AdjustLockTime();
        }

        #endregion

        #region Privates

        /// <summary>
        /// Compares two PINs by copying each into an unmanaged BSTR, whose four bytes before the
        /// pointer hold its byte length, and then comparing them byte by byte; the finally block
        /// zeroes and frees both copies on every path.
        /// </summary>
        private static bool Equals(SecureString ss1, SecureString ss2)
        {
            IntPtr bstr1 = IntPtr.Zero;
            IntPtr bstr2 = IntPtr.Zero;
            try
            {
                bstr1 = Marshal.SecureStringToBSTR(ss1);
                bstr2 = Marshal.SecureStringToBSTR(ss2);
                int length1 = Marshal.ReadInt32(bstr1, -4);
                int length2 = Marshal.ReadInt32(bstr2, -4);
                if (length1 == length2)
                {
                    for (int x = 0; x < length1; ++x)
                    {
                        byte b1 = Marshal.ReadByte(bstr1, x);
                        byte b2 = Marshal.ReadByte(bstr2, x);
                        if (b1 != b2)
                            return false;
                    }
                    return true;
                }
                return false;
            }
            finally
            {
                if (bstr2 != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(bstr2);
                if (bstr1 != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(bstr1);
            }
        }

        private void WatcherAction(CancellationTokenSource lockCancelSource)
        {
            try
            {
                while (true)
                {
                    // Waking once a second means the lock can come up to a second after the
                    // deadline.
                    Task.Delay(TimeSpan.FromSeconds(1), lockCancelSource.Token)
                        .Wait(lockCancelSource.Token);
                    lockCancelSource.Token.ThrowIfCancellationRequested();
                    lock (_actionLocker)
                    {
                        DateTime current = DateTime.Now;
                        if (current > _lockTime)
                            break;
                    }
                }
                // A Stop that arrives after the deadline check still prevents the lock.
                lockCancelSource.Token.ThrowIfCancellationRequested();
                Lock();
            }
            catch (OperationCanceledException){}
            catch(Exception e)
            {
                // Failures other than cancellation are logged, and the watcher ends without
                // locking.
                _logService.TraceError(e, "LockScreenService.WatcherAction");
            }
            finally
            {
                // Clearing _started here lets UnlockScreen start a new watcher after this one has
                // locked. A watcher started after a Stop has its own source and keeps _started.
                lock (_startLocker)
                {
                    lockCancelSource.Dispose();
                    if (_lockCancelSource == lockCancelSource)
                    {
                        _lockCancelSource = null;
                        _started = false;
                    }
                }
            }
        }

#pragma warning restore CA1416

        private void Lock()
        {
            _retriesLeft = MaxPinRetries;
            State = ScreenState.Locked;
        }

        private void AdjustLockTime()
        {
            lock(_actionLocker)
            {
                // LockScreenDelay is taken as minutes and read on every call, so a changed setting
                // applies from the next input.
                _lockTime = DateTime.Now.AddMinutes(_settingsService.LockScreenDelay);
            }
        }

        #region IDisposable

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Disposing stops the watcher and any freeze; the _disposed flag turns later calls
                // into no-ops.
                Stop();
            }
            _disposed = true;
        }
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion
    }
}
