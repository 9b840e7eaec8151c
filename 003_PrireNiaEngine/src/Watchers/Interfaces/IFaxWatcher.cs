/*
 * Watcher contract for one fax device, identified by DeviceId, that raises events for processed
 * fax lists and for the start, progress, completion and errors of a resync begun by StartResync,
 * which returns a string.
 */
using System;
using PrireNia.Common.Dto;
using PrireNia.Common.Watchers.Interfaces;

namespace PrireNia.Engine.Watchers.Interfaces
{
    public interface IFaxWatcher : IWatcher
    {
        event EventHandler<FaxProcessInfo> FaxListProcessed;
        event EventHandler ResyncStarted;
        event EventHandler<ResyncProgressData> ResyncProgressChanged;
        event EventHandler<ResyncFinishedData> ResyncFinished;
        event EventHandler<string> ResyncErrorOccured;
        
        Guid DeviceId { get; }
        
        string StartResync();
    }
}
