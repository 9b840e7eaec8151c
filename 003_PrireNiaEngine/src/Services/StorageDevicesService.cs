/*
 * Keeps one storage device per distinct name and UNC flag, and re-raises each device's
 * FreeSpaceChanged through its own event. AddStorageDevice builds a device from a path,
 * initializes it, subscribes to it and starts a single watcher that calls CheckFreeSpaces every
 * second. CheckFreeSpaces refreshes the devices under a lock on the list. GetFreeSpace finds a
 * device by the name derived from a path, and Dispose stops the watcher and detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PrireNia.Common.Dto;
using PrireNia.Common.Helpers;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Watchers;
using PrireNia.Common.Watchers.Interfaces;
using PrireNia.Engine.Services.Interface;
// ReSharper disable LoopCanBeConvertedToQuery

namespace PrireNia.Engine.Services
{
    public class StorageDevicesService : IStorageDevicesService, IDisposable
    {
        #region Private members

        private readonly ILogService _logService;
        /// <summary>
        /// Also serves as the lock object shared by AddStorageDevice and CheckFreeSpaces.
        /// </summary>
        private readonly List<IStorageDevice> _storageDevices = new List<IStorageDevice>();
        private bool _disposed;
        private ICycleWatcher _watcher;

        #endregion
        #region Events

        public event EventHandler<StorageDeviceData> FreeSpaceChanged;

        #endregion
        #region Constructor / Dispose

        public StorageDevicesService(ILogService logService)
        {
            _logService = logService;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                // The watcher is stopped before the handlers are detached, so no refresh runs
                // against a half-torn-down service.
                _watcher?.StopAndWaitFinish();
                _watcher?.Dispose();

                _storageDevices.ForEach(sd => sd.FreeSpaceChanged -= OnStorageDeviceFreeSpaceChanged);
            }

            _disposed = true;
        }

        #endregion
        #region Public methods

        public void Initialize()
        {
            // Each device raises FreeSpaceChanged again, and the service forwards it because
            // AddStorageDevice attached the handler.
            _storageDevices.ForEach(sd => sd.Initialize());
        }

        /// <summary>
        ///     Register storage device
        /// </summary>
        /// <param name="storagePath">Storage device path</param>
        public void AddStorageDevice(string storagePath)
        {
            if (string.IsNullOrEmpty(storagePath)) return;
            var sd = GetStorageDevice(storagePath);
            // Uses StorageDevice value equality, so any path that maps to an existing name and UNC
            // flag is ignored.
            if (_storageDevices.Any(s => s.Equals(sd))) return; // already exists
            sd.Initialize();
            sd.FreeSpaceChanged += OnStorageDeviceFreeSpaceChanged;
            // Locked against the one-second watcher, which walks the list under the same lock.
            lock (_storageDevices)
                _storageDevices.Add(sd);
            // Only the first call creates the watcher; later calls return early.
            StartWatch();
            _logService.Trace($"Storage device {sd.Name} added successfully");
        }

        /// <summary>
        ///     Start watching free spaces
        /// </summary>
        public void StartWatch()
        {
            if (_watcher != null) return;
            _watcher = new CycleWatcher(_logService, TimeSpan.FromSeconds(1), CheckFreeSpaces, "StorageDevicesService");
            _watcher.Start();
        }

        /// <summary>
        ///     Get storage device free space
        /// </summary>
        /// <param name="storagePath">Storage device path</param>
        /// <returns>Free space in bytes</returns>
        public long GetFreeSpace(string storagePath)
        {
            // Gives the same negative value that unregistered and UNC devices report.
            if (string.IsNullOrEmpty(storagePath)) return -1073741824L;
            var name = CommonFn.GetStorageDeviceName(storagePath);
            var s = _storageDevices.FirstOrDefault(sd => sd.Name == name);
            return s != null ? s.FreeSpace : -1073741824L;
        }

        /// <summary>
        ///     Gets files count in folder
        /// </summary>
        /// <param name="storagePath">Storage device path</param>
        /// <returns>Files count</returns>
        public int GetFilesCount(string storagePath)
        {
            // Counts only files directly in the folder, not in subfolders; a missing folder gives
            // 0.
            return string.IsNullOrEmpty(storagePath) || !Directory.Exists(storagePath) ? 0 : Directory.EnumerateFiles(storagePath).Count();
        }

        #endregion
        #region Private methods

        /// <summary>
        ///     Task : Check free spaces of storage devices
        /// </summary>
        private Task CheckFreeSpaces(CancellationToken cancelToken)
        {
            lock (_storageDevices)
            {
                foreach (var sd in _storageDevices)
                {
                    sd.RefreshFreeSpace();
                    // Cancellation is checked after each device, so a stop request can leave later
                    // devices unrefreshed; the lock is released as the exception leaves the block.
                    cancelToken.ThrowIfCancellationRequested();
                }
            }

            return Task.CompletedTask;
        }

        private static IStorageDevice GetStorageDevice(string storagePath)
        {
            var name = CommonFn.GetStorageDeviceName(storagePath);
            // A path starting with two backslashes is treated as UNC, so its device never gets a
            // DriveInfo.
            return new StorageDevice(name, storagePath.StartsWith(@"\\"));
        }

        #endregion
        #region Event handling

        private void OnStorageDeviceFreeSpaceChanged(object sender, StorageDeviceData e)
        {
            // Passes the device as the sender, so subscribers can tell which device changed.
            FreeSpaceChanged?.Invoke(sender, e);
        }

        #endregion
        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
