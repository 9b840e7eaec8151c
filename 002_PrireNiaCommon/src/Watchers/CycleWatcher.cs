/*
 * Adapts the abstract Watcher to a delegate. The base class gets the period and calls
 * WatcherAction and HandleWatchException, which pass the call on to the stored action and to the
 * log.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Watchers.Interfaces;

namespace PrireNia.Common.Watchers
{
    /// <summary>
    /// Runs its action every period and logs the action's errors under its name.
    /// </summary>
    public class CycleWatcher : Watcher, ICycleWatcher
    {
        private readonly ILogService _logService;
        private readonly string _name;
        private Func<CancellationToken, Task> _watcherAction;

        public CycleWatcher(ILogService logService, TimeSpan period, Func<CancellationToken, Task> watcherAction, string name)
            : base(period)
        {
            _logService = logService;
            _watcherAction = watcherAction;
            _name = name;
        }

        /// <summary>
        /// A new action takes effect at the next call of WatcherAction. A run already in progress
        /// keeps the task it started.
        /// </summary>
        public void SetAction(Func<CancellationToken, Task> watcherAction)
        {
            _watcherAction = watcherAction;
        }

        protected override Task WatcherAction(CancellationToken cancelToken)
        {
            return _watcherAction(cancelToken);
        }

        protected override void HandleWatchException(Exception ex)
        {
            // The exception goes with the message, which reads, for example, "TestWatcher
            // CycleWatcher error".
            _logService.Error(ex, _name + " CycleWatcher error");
        }
    }
}
