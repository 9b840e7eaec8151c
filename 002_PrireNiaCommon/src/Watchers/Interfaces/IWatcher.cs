/*
 * Disposable watcher with a settable Period and an optional start delay that defaults to zero. It
 * also offers a cancellable Refresh, plus stop and wait calls that report their outcome as a bool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrireNia.Common.Watchers.Interfaces
{
    public interface IWatcher : IDisposable
    {
        TimeSpan Period { get; set; }

        bool Started { get; }

        void Start(TimeSpan startDelay = new TimeSpan());

        Task Refresh(CancellationToken cancelToken);

        void Stop();

        bool StopAndWaitFinish();

        bool WaitFinish();
    }
}
