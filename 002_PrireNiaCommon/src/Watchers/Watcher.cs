using System;
using System.Threading;
using System.Threading.Tasks;
using PrireNia.Common.Watchers.Interfaces;

namespace PrireNia.Common.Watchers
{
    public abstract class Watcher : IWatcher
    {
        protected bool Disposed;
        private readonly object _startLocker;
        private readonly object _periodLocker;
        private TimeSpan _period;
        private TimeSpan _startDelay;
        private ManualResetEventSlim _waitHandler;
        private ManualResetEventSlim _refreshHandler;
        private bool _finished;
        private bool _isFirstRun;
        private CancellationTokenSource _cancelSource;

        protected Watcher(TimeSpan period)
        {
            _period = period;
            _startDelay = TimeSpan.MinValue;
            _periodLocker = new object();
            _startLocker = new object();
            _waitHandler = new ManualResetEventSlim(false);
            _refreshHandler = new ManualResetEventSlim(false);
            Started = false;
            _finished = true;
            _isFirstRun = true;
        }

        /// <summary>
        /// Watching action
        /// </summary>
        protected abstract Task WatcherAction(CancellationToken cancelToken);

        protected abstract void HandleWatchException(Exception ex);

        public TimeSpan Period
        {
            get { lock(_periodLocker){ return _period; } }
            set { lock (_periodLocker) { _period = value; } }
        }

        public bool Started { get; protected set; }

        public void Start(TimeSpan startDelay = default(TimeSpan))
        {
            if (Disposed)
                throw new ObjectDisposedException("Watcher");

            lock (_startLocker)
            {
                if (Started)
                {
                    return;
                }
            }

            _startDelay = startDelay;
            _isFirstRun = true;
            _cancelSource = new CancellationTokenSource();
            // A background thread, so a running watcher does not keep the process alive after stop.
            new Thread(WatcherCycle) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            lock (_startLocker)
            {
                if (!Started) 
                    return;
                // The same token reaches the action and the wait between runs, so either stage
                // ends promptly.
                _cancelSource?.Cancel();
                Started = false;
            }
        }

        public async Task Refresh(CancellationToken cancelToken)
        {
            await Task.Run(() =>
            {
                _waitHandler.Set();
                // The token only ends this caller's wait; it does not cancel the running action.
                _refreshHandler.Wait(cancelToken);
            }, cancelToken);
        }

        public bool StopAndWaitFinish()
        {
            Stop();
            return WaitFinish();
        }

        public bool WaitFinish()
        {
            int ind = 0;
            // Polls at most 100 times at 50 ms, so it gives up after about 5 s and returns false
            // if the cycle is still running.
            while (!_finished && ind < 100)
            {
                Thread.Sleep(50);
                ind++;
            }

            return _finished;
        }

        private async void WatcherCycle()
        {
            if (_isFirstRun)
            {
                _isFirstRun = false;
                await Task.Delay(_startDelay);
            }
            lock (_startLocker)
            {
                // Started becomes true only after the start delay has elapsed.
                Started = true;
                _finished = false;
            }

            while (true)
            {
                DateTime startTime = DateTime.Now;

                if (await ProcessLoopStep())
                    break;
                if (ProcessLoopStepEnd(startTime))
                    break;
            }

            lock (_startLocker)
            {
                _cancelSource.Dispose();
                _cancelSource = null;
                _finished = true;
            }
        }

        private async Task<bool> ProcessLoopStep()
        {
            try
            {
                // Reset before and set after the action, so a Refresh caller is released only once
                // a full run has completed.
                _refreshHandler.Reset();
                await WatcherAction(_cancelSource.Token);
                _refreshHandler.Set();
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the loop without being reported to HandleWatchException.
                return true;
            }
            catch (Exception ex)
            {
                HandleWatchException(ex);
            }
            return _cancelSource.Token.IsCancellationRequested;
        }

        private bool ProcessLoopStepEnd(DateTime startTime)
        {
            try
            {
                TimeSpan waitPeriod;
                lock (_periodLocker)
                {
                    // Remaining wait is the period minus the run's duration, e.g. a 10 s period
                    // after a 3 s run waits 7 s; a 12 s run gives a negative value and the next
                    // run starts at once.
                    waitPeriod = _period - (DateTime.Now - startTime);
                }

                if (waitPeriod <= TimeSpan.Zero) 
                    return false;

                if (_waitHandler == null) 
                    return true;
                // Refresh sets this handle to cut the wait short; resetting it afterwards keeps
                // the next wait from returning immediately.
                _waitHandler.Wait(waitPeriod, _cancelSource.Token);
                _waitHandler.Reset();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                HandleWatchException(ex);
            }
            return _cancelSource.Token.IsCancellationRequested;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (Disposed)
                return;

            if (disposing)
            {
                // Releases any Refresh waiter before the cycle is stopped and the handles are
                // disposed.
                _refreshHandler?.Set();
                StopAndWaitFinish();

                _refreshHandler?.Dispose();
                _refreshHandler = null;

                _waitHandler?.Dispose();
                _waitHandler = null;
            }
            Disposed = true;
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
