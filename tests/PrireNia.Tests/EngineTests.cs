/*
 * Drives the service engine end to end through its named pipes. Each test builds an EngineHost
 * over a FakeFaxService, sends commands on the service pipe, and reads what the engine pushes to
 * the dashboard pipe through DashboardPipe. The constructor deletes the settings file so each test
 * starts with no stored line. Tests that watch the dashboard open DashboardPipe before the host,
 * so its listener is up when the engine reports. Checks on files and on the fake's counters come
 * after the host is disposed, once the engine has been stopped.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PrireNia.Common;
using PrireNia.Common.Dto;
using PrireNia.Common.Services.Ipc;
using Xunit;

namespace PrireNia.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Base time for the fake faxes, from which the expected file names are built; fax-2 one
        /// minute later gets a name differing only in the minutes field.
        /// </summary>
        private static readonly DateTime FaxDate = new DateTime(2026, 3, 4, 14, 5, 9);

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and drops
        /// lines stored by earlier ones.
        /// </summary>
        public EngineTests()
        {
            EngineHost.DeleteSettings();
        }

        [Fact]
        public void EngineAnswersPing()
        {
            using (var host = new EngineHost(new FakeFaxService()))
                Assert.True(host.ServiceTransmitter.SendMessage("Ping").Success);
        }

        [Fact]
        public void StoredLineComesBackWithFreeSpaceAndFileCountAndIsRestoredFromTheEncryptedFile()
        {
            // Saving is off here; the test checks only what the engine stores and reports for the
            // line.
            var line = EngineHost.NewLine(saveEnabled: false);
            // This single file is what SavedFaxFiles is expected to count as 1 below.
            File.WriteAllText(Path.Combine(line.PrimaryFolder, "old.pdf"), "x");
            line.PrinterName = "PDF";

            using (var host = new EngineHost(new FakeFaxService()))
            {
                Assert.True(host.ServiceTransmitter.SendMessage("SetFaxUiSettings", line).Success);

                // Only the device id is sent; the reply carries the stored settings plus figures
                // the engine adds: free space of both folders and the saved file count.
                var ui = host.ServiceTransmitter.SendMessage("GetFaxUiSettings", line.DeviceId).GetData<FaxUiSettings>();
                Assert.True(ui.IsInitialized);
                Assert.Equal(line.PrimaryFolder, ui.PrimaryFolder);
                Assert.Equal("PDF", ui.PrinterName);
                Assert.True(ui.PrimaryFolderFreeSpace > 0);
                Assert.True(ui.BackupFolderFreeSpace > 0);
                Assert.Equal(1, ui.SavedFaxFiles);
            }

            // The raw bytes are read as text; the device id not showing up in them goes with
            // EngineHost wiring LocalStorageService to an EncryptService.
            var fileText = Encoding.UTF8.GetString(File.ReadAllBytes(EngineHost.SettingsFile));
            Assert.DoesNotContain(line.DeviceId.ToString(), fileText);

            // A second host starts from the same settings file, so finding the line again shows
            // the engine reads back what the first host wrote.
            using (var host = new EngineHost(new FakeFaxService()))
            {
                var ui = host.ServiceTransmitter.SendMessage("GetFaxUiSettings", line.DeviceId).GetData<FaxUiSettings>();
                Assert.True(ui.IsInitialized);
                Assert.Equal(line.BackupFolder, ui.BackupFolder);
                // The template was left at NewLine's default, so the reloaded value must equal it.
                Assert.Equal(Constants.DefaultFileNameTemplate, ui.FileNameTemplate);
            }
        }

        [Fact]
        public void UnknownLineIsNotInitializedAndItsResyncAnswersAnError()
        {
            var id = Guid.NewGuid();
            using (var host = new EngineHost(new FakeFaxService()))
            {
                // For an id never stored the engine still answers, with IsInitialized false and
                // the asked id echoed back.
                var ui = host.ServiceTransmitter.SendMessage("GetFaxUiSettings", id).GetData<FaxUiSettings>();
                Assert.False(ui.IsInitialized);
                Assert.Equal(id, ui.Id);

                var response = host.ServiceTransmitter.SendMessage("StartResync", id);
                Assert.False(response.Success);
                // ProcessResponse gives the error text of the failed response, checked word for
                // word.
                Assert.Equal($"Couldn't find watcher for fax device with ID {id}", host.ServiceTransmitter.ProcessResponse(response));
            }
        }

        [Fact]
        public void NewFaxesAreSavedInBothFoldersAndRemovedAndExistingOnesSkipped()
        {
            var faxService = new FakeFaxService();
            // Two faxes one minute apart; fax-1's file already sits in both folders under the name
            // the engine would give it.
            faxService.Faxes.Add(new FaxIdItem { Id = "fax-1", Date = FaxDate });
            faxService.Faxes.Add(new FaxIdItem { Id = "fax-2", Date = FaxDate.AddMinutes(1) });
            var line = EngineHost.NewLine(saveEnabled: true, removeAfterSave: true);
            // Names follow the default template: direction, the line's number from NewLine, then
            // the fax's date and time.
            const string firstName = "Inbound-3332223333-2026-03-04-14_05_09.pdf";
            const string secondName = "Inbound-3332223333-2026-03-04-14_06_09.pdf";
            File.WriteAllText(Path.Combine(line.PrimaryFolder, firstName), "kept");
            File.WriteAllText(Path.Combine(line.BackupFolder, firstName), "kept");

            // The dashboard listener is opened before the host so the engine's report after its
            // first pass is not lost.
            using (var dashboard = new DashboardPipe())
            using (var host = new EngineHost(faxService))
            {
                host.ServiceTransmitter.SendMessage("SetFaxUiSettings", line);

                // One report covers the pass: fax-2 saved, fax-1 counted as already there, and
                // LastReadDate moved to the newest fax seen, fax-2's time.
                var info = dashboard.WaitFor("FaxProcessInfoCmd").GetData<FaxProcessInfo>();
                Assert.Equal(line.DeviceId, info.FaxDeviceId);
                Assert.Equal(1, info.SuccessCount);
                Assert.Equal(1, info.ExistCount);
                Assert.Equal(1, info.SavedFilesCount);
                Assert.Equal(FaxDate.AddMinutes(1), info.LastReadDate);
            }

            // Only fax-2 was downloaded, and fax-1's existing file keeps its "kept" content in
            // place of being overwritten.
            Assert.Equal(1, faxService.Downloads);
            Assert.Equal("kept", File.ReadAllText(Path.Combine(line.PrimaryFolder, firstName)));
            Assert.Equal("%PDF-1.4 fax-2", File.ReadAllText(Path.Combine(line.PrimaryFolder, secondName)));
            Assert.Equal("%PDF-1.4 fax-2", File.ReadAllText(Path.Combine(line.BackupFolder, secondName)));
            // Only the fax just saved is removed; fax-1, skipped as present, stays on the account.
            Assert.Equal(new[] { "fax-2" }, faxService.Removed);
        }

        [Fact]
        public void FaxesStayOnTheAccountUnlessRemovalIsAskedAndACopyIsSaved()
        {
            var faxService = new FakeFaxService();
            faxService.Faxes.Add(new FaxIdItem { Id = "fax-1", Date = FaxDate });
            // removeAfterSave is left at its default of false.
            var line = EngineHost.NewLine(saveEnabled: true);

            using (var dashboard = new DashboardPipe())
            using (var host = new EngineHost(faxService))
            {
                host.ServiceTransmitter.SendMessage("SetFaxUiSettings", line);
                Assert.Equal(1, dashboard.WaitFor("FaxProcessInfoCmd").GetData<FaxProcessInfo>().SuccessCount);
            }

            // With removal not asked, the saved fax stays on the fake account.
            Assert.Empty(faxService.Removed);
            Assert.Single(Directory.GetFiles(line.BackupFolder));

            // Clearing settings keeps the second host from also loading the first line.
            EngineHost.DeleteSettings();
            var unsaved = EngineHost.NewLine(saveEnabled: true, removeAfterSave: true);
            // Both folders point to a subfolder that does not exist, so no copy is written;
            // SavedFilesCount 0 and an empty Removed show removal needs a saved copy even when
            // asked.
            unsaved.PrimaryFolder = unsaved.BackupFolder = Path.Combine(unsaved.PrimaryFolder, "missing");
            using (var dashboard = new DashboardPipe())
            using (var host = new EngineHost(faxService))
            {
                host.ServiceTransmitter.SendMessage("SetFaxUiSettings", unsaved);
                Assert.Equal(0, dashboard.WaitFor("FaxProcessInfoCmd").GetData<FaxProcessInfo>().SavedFilesCount);
            }

            Assert.Empty(faxService.Removed);
        }

        [Fact]
        public void StoppedEngineStopsTheFaxPassThatIsRunning()
        {
            var faxService = new FakeFaxService();
            faxService.Faxes.Add(new FaxIdItem { Id = "fax-1", Date = FaxDate });
            // Resetting the gate makes the fake's GetFaxList block, holding the engine's pass
            // inside the list call.
            faxService.ListGate.Reset();

            using (var host = new EngineHost(faxService))
            {
                host.ServiceTransmitter.SendMessage("SetFaxUiSettings", EngineHost.NewLine(saveEnabled: true, removeAfterSave: true));
                // Waiting for the first list call makes sure the pass is under way before Stop.
                EngineHost.WaitUntil(() => faxService.ListCalls == 1);
                // Stop lands while the list call is blocked; setting the gate after it lets the
                // call wake into a cancelled token, which the fake throws on, so the pass must not
                // go on to download or remove.
                host.Engine.Stop();
                faxService.ListGate.Set();
            }

            // Gives any leftover work time to run before checking that none did.
            Thread.Sleep(500);
            Assert.Equal(0, faxService.Downloads);
            Assert.Empty(faxService.Removed);
        }

        [Fact]
        public void ResyncReportsStartProgressAndFinishToTheDashboard()
        {
            var faxService = new FakeFaxService();
            faxService.Faxes.Add(new FaxIdItem { Id = "fax-1", Date = FaxDate });
            // Two faxes a day apart, both expected in the resync.
            faxService.Faxes.Add(new FaxIdItem { Id = "fax-2", Date = FaxDate.AddDays(1) });
            var line = EngineHost.NewLine(saveEnabled: true);

            using (var dashboard = new DashboardPipe())
            using (var host = new EngineHost(faxService))
            {
                host.ServiceTransmitter.SendMessage("SetFaxUiSettings", line);
                // Waits for the first pass to end before asking for a resync.
                dashboard.WaitFor("FaxProcessInfoCmd");

                Assert.True(host.ServiceTransmitter.SendMessage("StartResync", line.DeviceId).Success);

                // Started, progress and finished each come on their own connection, so each is
                // picked by command, not by arrival order.
                dashboard.WaitFor(NamedPipeConstants.ResyncStartedCmdName);
                var progress = dashboard.WaitFor(NamedPipeConstants.ResyncProgressChangedCmdName).GetData<ResyncProgressData>();
                // Total counts both faxes.
                Assert.Equal(2, progress.Total);
                var finished = dashboard.WaitFor(NamedPipeConstants.ResyncFinishedCmdName).GetData<ResyncFinishedData>();
                Assert.Equal(2, finished.FaxCount);
            }
        }
    }
}
