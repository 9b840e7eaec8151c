/*
 * Contract for one storage location that is initialized, reports and refreshes its free space, and
 * exposes a FreeSpaceChanged event.
 */
using System;
using PrireNia.Common.Dto;

namespace PrireNia.Engine.Services.Interface
{
    public interface IStorageDevice : IEquatable<StorageDevice>
    {
        string Name { get; }
        bool IsUnc { get; }
        long FreeSpace { get; }

        void Initialize();
        
        void RefreshFreeSpace();
        event EventHandler<StorageDeviceData> FreeSpaceChanged;
    }
}
