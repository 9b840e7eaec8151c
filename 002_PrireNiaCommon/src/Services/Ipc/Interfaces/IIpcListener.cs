/*
 * Named, disposable listener: it takes a string-to-string process function, starts and stops
 * listening, and raises ExceptionThrown.
 */
using System;

namespace PrireNia.Common.Services.Ipc.Interfaces
{
    public interface IIpcListener : IDisposable
    {
        string Name { get; }

        void SetProcessFunction(Func<string, string> processMessageFunc);

        void StartListen();

        void StopListen();

        event EventHandler<ExceptionThrownEventArgs> ExceptionThrown;
    }
}
