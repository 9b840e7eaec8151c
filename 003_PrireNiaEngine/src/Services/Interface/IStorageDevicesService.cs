/*
 * Disposable contract for a service that takes storage paths, watches them after StartWatch, and
 * answers free-space and file-count queries by path.
 */
using System;
using PrireNia.Common.Dto;

namespace PrireNia.Engine.Services.Interface
{
    public interface IStorageDevicesService : IDisposable
    {
        void Initialize();
        void AddStorageDevice(string storagePath);
        void StartWatch();
        long GetFreeSpace(string storagePath);
        int GetFilesCount(string storagePath);
        event EventHandler<StorageDeviceData> FreeSpaceChanged;
    }
}
