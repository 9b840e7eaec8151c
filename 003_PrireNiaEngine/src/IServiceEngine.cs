/*
 * Contract for a disposable engine that starts, stops and reports a version.
 */
using System;

namespace PrireNia.Engine
{
    public interface IServiceEngine : IDisposable
    {
        void Start();
        void Stop();
        Version GetVersion();
    }
}
