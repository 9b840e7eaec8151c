/*
 * IPC engine for peer messages that signals when an already-started notice arrives.
 */
using System;
using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Dashboard.Models.Services.Interfaces
{
    public interface IPeerIpcEngine : IIpcEngine, IDisposable
    {
        event EventHandler IsAlreadyStartedReceived;
    }
}
