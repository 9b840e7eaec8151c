/*
 * Shared test helpers. FakeFaxService serves in-memory faxes in place of the fax provider and
 * records list calls, downloads and removals. DashboardPipe stands in for the dashboard by
 * listening on its pipe name and keeping every message. EngineHost builds and starts a
 * ServiceEngine wired to those pipe names, with static helpers for temp folders, a default line
 * and polling. Tests create DashboardPipe before EngineHost and read the fake's counters after the
 * host is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrireNia.Common;
using PrireNia.Common.Dto;
using PrireNia.Common.Services;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.NamedPipes;
using PrireNia.Engine;
using PrireNia.Engine.Services;
using Xunit;

// The tests share the machine's pipe names and settings file, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrireNia.Tests
{
    /// <summary>
    /// Test double of the fax provider: an account's inbound faxes held in memory.
    /// </summary>
    public class FakeFaxService : IPrireNiaService
    {
        /// <summary>
        /// Faxes is locked while read or changed, since the engine calls the fake from its own
        /// threads.
        /// </summary>
        public readonly List<FaxIdItem> Faxes = new List<FaxIdItem>();
        public readonly List<string> Removed = new List<string>();
        /// <summary>
        /// Starts set so list calls pass straight through; a test resets it to hold GetFaxList
        /// open.
        /// </summary>
        public readonly ManualResetEventSlim ListGate = new ManualResetEventSlim(true);
        /// <summary>
        /// Both counters are raised with Interlocked from the engine's threads.
        /// </summary>
        public int Downloads;
        public int ListCalls;

        public bool Authenticate(string userName, string password) => true;

        public (AccountInfo accountInfo, string error) GetAccountInfo(string userName, string password) =>
            (new AccountInfo { AccountName = "Account" }, null);

        public (FaxDevice[] list, string error) GetFaxDevicesList(string userName, string password) =>
            (new FaxDevice[0], null);

        public Task<(FaxDocument[] list, string error)> GetFaxList(string userName, string password, Guid faxDeviceId,
            DateTime startDate, bool inbound, CancellationToken cancelToken)
        {
            // As the REST client does, a call that returns after a cancel throws.
            Interlocked.Increment(ref ListCalls);
            // Blocks while the gate is reset; the cancel check comes after it, so a Stop during
            // the wait ends the call with OperationCanceledException.
            ListGate.Wait();
            cancelToken.ThrowIfCancellationRequested();
            lock (Faxes)
                return Task.FromResult((Faxes.Where(f => f.Date >= startDate).Select(f => new FaxDocument { ItemId = f }).ToArray(), (string)null));
        }

        public Task<(FaxPage[] pages, string error)> GetFaxDocumentFiles(string userName, string password, Guid faxDeviceId,
            FaxIdItem faxItemId, FaxFormat faxFormat, CancellationToken cancelToken)
        {
            Interlocked.Increment(ref Downloads);
            // Content is "%PDF-1.4 " plus the fax id, which tests read back from saved files; the
            // asked format is echoed back.
            var page = new FaxPage { Bytes = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 " + faxItemId.Id), Format = faxFormat };
            return Task.FromResult((new[] { page }, (string)null));
        }

        public Task<string> MarkFaxDocumentAsRemoved(string userName, string password, Guid faxDeviceId, FaxIdItem faxItemId,
            CancellationToken cancelToken)
        {
            lock (Faxes)
            {
                // List.Remove uses FaxIdItem's equality, so a fax leaves the list only if an equal
                // item is passed; Removed records the id either way.
                Faxes.Remove(faxItemId);
                Removed.Add(faxItemId.Id);
            }
            return Task.FromResult<string>(null);
        }
    }

    /// <summary>
    /// Listens on the dashboard's pipe and keeps every message the service sends there.
    /// </summary>
    public class DashboardPipe : IDisposable
    {
        private readonly NamedPipeListener _listener = new NamedPipeListener("PrireNiaDashboardListener");
        private readonly List<IpcMessage> _messages = new List<IpcMessage>();

        public DashboardPipe()
        {
            // Every incoming JSON is kept as an IpcMessage under the lock and answered with
            // success, so the engine's transmitter sees each send delivered.
            _listener.SetProcessFunction(json =>
            {
                lock (_messages)
                    _messages.Add(JsonConvert.DeserializeObject<IpcMessage>(json));
                return JsonConvert.SerializeObject(new IpcResponse { Success = true });
            });
            _listener.StartListen();
        }

        /// <summary>
        /// The first message of that command, whenever it came: the service sends each on its own
        /// connection, so they may arrive out of order.
        /// </summary>
        public IpcMessage WaitFor(string command)
        {
            IpcMessage found = null;
            // Polls every 100 ms for up to 20 seconds; found is set inside the lambda and returned
            // once the check succeeds.
            EngineHost.WaitUntil(() =>
            {
                lock (_messages)
                    return (found = _messages.FirstOrDefault(m => m.Command == command)) != null;
            });
            return found;
        }

        public void Dispose() => _listener.Dispose();
    }

    /// <summary>
    /// The engine as the service's Program joins it, with a fresh settings file and fax folders.
    /// </summary>
    public sealed class EngineHost : IDisposable
    {
        /// <summary>
        /// Tests delete this file to start clean and read it to check what was stored.
        /// </summary>
        public static readonly string SettingsFile = LocalStorageService.AppDataFolder + "\\settings.dat";
        public readonly ServiceEngine Engine;
        /// <summary>
        /// Sends on the pipe the engine's ServiceIpcEngine listens on.
        /// </summary>
        public readonly IpcTransmitter ServiceTransmitter = new IpcTransmitter(new NamedPipeClient("PrireNiaServiceListener"));

        public EngineHost(IPrireNiaService faxService)
        {
            ILogService log = new LogService();
            // The engine sends to the dashboard pipe name, where DashboardPipe listens, and
            // listens on the service pipe name, where ServiceTransmitter sends.
            Engine = new ServiceEngine(log, new LocalStorageService(log, new EncryptService()), new StorageDevicesService(log),
                faxService, new IpcTransmitter(new NamedPipeClient("PrireNiaDashboardListener")),
                new ServiceIpcEngine(log, new NamedPipeListener("PrireNiaServiceListener")));
            Engine.Start();
        }

        public static void DeleteSettings() => File.Delete(SettingsFile);

        public static string NewFolder()
        {
            // A new GUID-named folder under the temp path on each call, so tests never share fax
            // folders.
            var folder = Path.Combine(Path.GetTempPath(), "PrireNiaTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Both folders are fresh, the template is the default one and the format is PDF; removal
        /// is off unless asked.
        /// </summary>
        public static FaxDeviceSettings NewLine(bool saveEnabled, bool removeAfterSave = false) => new FaxDeviceSettings
        {
            DeviceId = Guid.NewGuid(),
            DeviceName = "Fax Line 1",
            DeviceToNumber = 3332223333,
            UserName = "user",
            Password = "secret",
            LastReadDate = DateTime.MinValue,
            LastCheckDate = DateTime.MinValue,
            IsSaveEnabled = saveEnabled,
            PrimaryFolder = NewFolder(),
            BackupFolder = NewFolder(),
            RemoveFaxAfterSave = removeAfterSave,
            FileNameTemplate = Constants.DefaultFileNameTemplate,
            FileFormat = FaxFormat.Pdf
        };

        /// <summary>
        /// Checks first, then sleeps 100 ms between checks, throwing TimeoutException once past the
        /// deadline; the default 20 seconds allows about 200 checks.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("The condition was not met in time");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // Stop runs before Dispose.
            Engine.Stop();
            Engine.Dispose();
        }
    }
}
