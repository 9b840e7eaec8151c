/*
 * Watcher whose work is supplied as an async, cancellable action through SetAction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrireNia.Common.Watchers.Interfaces
{
    public interface ICycleWatcher : IWatcher
    {
        void SetAction(Func<CancellationToken, Task> watcherAction);
    }
}
