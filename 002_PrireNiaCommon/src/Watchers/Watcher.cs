/*
 * Runs an abstract action repeatedly on a background thread, with a pause between runs so that
 * each run starts about one period after the previous one began. Start creates a cancellation
 * source and the cycle thread, and Stop cancels that source. The cycle then ends on its own, and
 * WaitFinish polls for that end. Refresh cuts the current pause short and waits for the next run
 * to finish. Two reset events are shared between callers and the cycle: one wakes the pause and
 * the other reports that a run has ended.
 */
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
        /// <summary>
        /// Set by Refresh to end the pause between runs early; the loop resets it after each pause.
        /// </summary>
        private ManualResetEventSlim _waitHandler;
        /// <summary>
        /// Reset while an action runs and set when it ends or fails, which releases waiting Refresh
        /// callers.
        /// </summary>
        private ManualResetEventSlim _refreshHandler;
        /// <summary>
        /// True while no cycle is running. Start clears it, and only the cycle that owns the
        /// current cancel source sets it again.
        /// </summary>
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

        /// <summary>
        /// Does nothing if the watcher is already started. The default delay is zero, so the first
        /// run then begins at once.
        /// </summary>
        public void Start(TimeSpan startDelay = default(TimeSpan))
        {
            if (Disposed)
                throw new ObjectDisposedException("Watcher");

            CancellationTokenSource cancelSource;
            lock (_startLocker)
            {
                if (Started)
                {
                    return;
                }
                // Set here, before the start delay, so a second Start or a Stop during the delay
                // finds the watcher started.
                Started = true;
                _finished = false;
                cancelSource = _cancelSource = new CancellationTokenSource();
            }

            _startDelay = startDelay;
            _isFirstRun = true;
            // A background thread, so a running watcher does not keep the process alive after stop.
            new Thread(() => WatcherCycle(cancelSource)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Only cancels the token and does not wait. The cycle thread ends on its own later, so
        /// call WaitFinish to know when it has stopped.
        /// </summary>
        public void Stop()
        {
            lock (_startLocker)
            {
                if (!Started) 
                    return;
                _cancelSource?.Cancel();
                Started = false;
            }
        }

        public async Task Refresh(CancellationToken cancelToken)
        {
            await Task.Run(() =>
            {
                // Reset first, so this caller waits for a run that ends after the call.
                _refreshHandler.Reset();
                _waitHandler.Set();
                _refreshHandler.Wait(cancelToken);
            }, cancelToken);
        }

        public bool StopAndWaitFinish()
        {
            Stop();
            return WaitFinish();
        }

        /// <summary>
        /// Polls every 50 ms up to 100 times, so it gives up after about five seconds and returns
        /// false if the cycle is still running.
        /// </summary>
        public bool WaitFinish()
        {
            int ind = 0;
            while (!_finished && ind < 100)
            {
                Thread.Sleep(50);
                ind++;
            }

            return _finished;
        }

        /// <summary>
        /// Loops over one run and one pause until either step reports cancellation, then releases
        /// this cycle's cancel source.
        /// </summary>
        private async void WatcherCycle(CancellationTokenSource cancelSource)
        {
            if (_isFirstRun)
            {
                _isFirstRun = false;
                // A Stop during the start delay ends it, and the first step then ends the loop.
                try
                {
                    await Task.Delay(_startDelay, cancelSource.Token);
                }
                catch (OperationCanceledException)
                {
                }
            }

            while (true)
            {
                // Taken before the run, so the pause is measured from the run's start and the
                // run's own duration is subtracted from it.
                DateTime startTime = DateTime.Now;

                if (await ProcessLoopStep(cancelSource.Token))
                    break;
                if (ProcessLoopStepEnd(startTime, cancelSource.Token))
                    break;
            }

            lock (_startLocker)
            {
                cancelSource.Dispose();
                // After a Stop and a new Start, the new cycle owns _cancelSource and _finished.
                if (_cancelSource == cancelSource)
                {
                    _cancelSource = null;
                    _finished = true;
                }
            }
        }

        private async Task<bool> ProcessLoopStep(CancellationToken cancelToken)
        {
            try
            {
                cancelToken.ThrowIfCancellationRequested();
                // Reset before and set after the action, so a Refresh caller is released only once
                // a full run has completed, or has failed.
                _refreshHandler.Reset();
                await WatcherAction(cancelToken);
                _refreshHandler.Set();
            }
            catch (OperationCanceledException)
            {
                return true;
            }
            catch (Exception ex)
            {
                HandleWatchException(ex);
                // Dispose may already have released and cleared the handle after its wait ran out.
                _refreshHandler?.Set();
            }
            // A token canceled during a run that completed normally also ends the loop.
            return cancelToken.IsCancellationRequested;
        }

        private bool ProcessLoopStepEnd(DateTime startTime, CancellationToken cancelToken)
        {
            try
            {
                TimeSpan waitPeriod;
                lock (_periodLocker)
                {
                    // With a 10 s period and a 3 s run, this waits 7 s. With a 12 s run the value
                    // is negative, and the next run starts at once.
                    waitPeriod = _period - (DateTime.Now - startTime);
                }

                if (waitPeriod <= TimeSpan.Zero) 
                    return false;

                // Dispose clears this handle, and its absence ends the loop.
                if (_waitHandler == null) 
                    return true;
                // Returns early when Refresh sets the handle, and throws when the token is
                // canceled. The reset afterwards makes the next pause wait again.
                _waitHandler.Wait(waitPeriod, cancelToken);
                _waitHandler.Reset();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                HandleWatchException(ex);
            }
            return cancelToken.IsCancellationRequested;
        }

        /// <summary>
        /// Releases any waiting Refresh caller before stopping. It then waits up to the WaitFinish
        /// limit before disposing both handles.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Disposed)
                return;

            if (disposing)
            {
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
