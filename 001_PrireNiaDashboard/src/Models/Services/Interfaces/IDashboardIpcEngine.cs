/*
 * Contract for the engine that raises incoming dashboard messages as events: fax process info,
 * storage device data, and the start, progress, finish and error stages of a resync. It is
 * disposable, and it is disposed before its listener.
 */
using System;
using PrireNia.Common.Dto;
using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Dashboard.Models.Services.Interfaces
{
    public interface IDashboardIpcEngine : IIpcEngine, IDisposable
    {
        event EventHandler<FaxProcessInfo>    FaxProcessInfoReceived;
        event EventHandler<StorageDeviceData> StorageDeviceDataReceived;

        event EventHandler                       ResyncStarted;
        event EventHandler<ResyncProgressData>   ResyncProgressChanged;
        event EventHandler<ResyncFinishedData>   ResyncFinished;
        event EventHandler<string>               ResyncErrorOccured;
    }
}
