/*
 * IPC engine contract whose SetHandlers receives the callbacks that fetch device settings with
 * storage figures, save device settings and start a resync.
 */
using System;
using PrireNia.Common.Dto;
using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Engine.Services.Interface
{
    public interface IServiceIpcEngine : IIpcEngine
    {
        void SetHandlers(Func<Guid, (FaxDeviceSettings settings, long primaryFreeSpace, long backupFreeSpace,
            int savedFaxFiles)> getFaxDeviceSettingsAction, Action<FaxDeviceSettings> setFaxDeviceSettingsAction,
            Func<Guid, string> resyncAction);
    }
}
