/*
 * Tracks the free space of one drive by name, reading it through DriveInfo for local drives and
 * reporting a fixed negative value for UNC paths or before Initialize creates the DriveInfo.
 * Initialize always raises FreeSpaceChanged, while RefreshFreeSpace raises it only when the
 * reading differs from the last stored one. Equality and hashing use only Name and IsUnc, so two
 * instances for the same drive compare equal.
 */
using System;
using System.IO;
using PrireNia.Common.Dto;
using PrireNia.Engine.Services.Interface;

namespace PrireNia.Engine.Services
{
    public class StorageDevice : IStorageDevice, IEquatable<StorageDevice>
    {
        private DriveInfo _driveInfo;
        private long _prevFreeSpace;
        public string Name { get; }
        public bool IsUnc { get; }
        /// <summary>
        /// Read live on each access, so two reads in a row can differ.
        /// </summary>
        public long FreeSpace => _driveInfo != null && !IsUnc ? _driveInfo.AvailableFreeSpace : -1073741824L;

        public event EventHandler<StorageDeviceData> FreeSpaceChanged;

        public StorageDevice(string deviceName, bool isUnc)
        {
            Name = deviceName;
            IsUnc = isUnc;
        }

        public void Initialize()
        {
            _driveInfo = IsUnc ? null : new DriveInfo(Name);
            _prevFreeSpace = FreeSpace;
            var d = new StorageDeviceData { Name = Name, FreeSpace = FreeSpace };
            FreeSpaceChanged?.Invoke(this, d);
        }

        public void RefreshFreeSpace()
        {
            // FreeSpace is queried again on the following lines, so the stored value and the value
            // sent can come from separate queries.
            if (_prevFreeSpace == FreeSpace) return;
            _prevFreeSpace = FreeSpace;
            var d = new StorageDeviceData { Name = Name, FreeSpace = FreeSpace };
            FreeSpaceChanged?.Invoke(this, d);
        }

        public bool Equals(StorageDevice other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Name is compared ordinally and case-sensitively, so names differing only in case
            // count as different devices.
            return string.Equals(Name, other.Name) && IsUnc == other.IsUnc;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((StorageDevice)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Name?.GetHashCode() ?? 0) * 397) ^ IsUnc.GetHashCode();
            }
        }
    }
}
