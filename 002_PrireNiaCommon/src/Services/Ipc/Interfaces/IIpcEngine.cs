/*
 * Disposable engine with Initialize, Start and Stop steps.
 */
using System;

namespace PrireNia.Common.Services.Ipc.Interfaces
{
    public interface IIpcEngine : IDisposable
    {
        void Initialize();

        void Start();

        void Stop();
    }
}
