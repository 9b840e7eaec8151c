/*
 * Contract for querying the background service: whether it runs, fax UI settings, and starting a
 * resync.
 */
using System;
using PrireNia.Common.Dto;

namespace PrireNia.Dashboard.Models.Services.Interfaces
{
    public interface IServiceDataService
    {
        bool IsServiceStarted();
        FaxUiSettings GetFaxUiSettings(Guid faxDeviceId);
        void SetFaxUiSettings(FaxDeviceSettings faxSettings);

        string StartResync(Guid faxDeviceId);
    }
}
