/*
 * Tests the dashboard's services against working counterparts. LoginService talks to a client from
 * FaxServerProcess, and LockScreenService runs on fixed settings. ServiceDataService and
 * DashboardIpcEngine exchange named-pipe messages with an EngineHost that plays the service. The
 * IPC tests clear stored settings first and wait on conditions rather than fixed sleeps, because
 * the replies and events arrive on other threads.
 */
using System;
using System.Collections.Generic;
using System.Security;
using PrireNia.Common.Dto;
using PrireNia.Common.Services;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.NamedPipes;
using PrireNia.Dashboard.Helpers.Interfaces;
using PrireNia.Dashboard.Models.Services;
using PrireNia.Dashboard.Models.Services.Interfaces;
using Xunit;
using DashboardStorage = PrireNia.Dashboard.Models.Services.LocalStorageService;

namespace PrireNia.Tests
{
    public class DashboardTests
    {
        /// <summary>
        /// Counts QuitApplication calls instead of ending the process.
        /// </summary>
        private class RecordingQuitManager : IQuitManager
        {
            public int Quits;

            public void QuitApplication() => Quits++;
        }

        /// <summary>
        /// Keeps the lock on, with delay 0 and PIN 1234. The changed event drops its handlers,
        /// since these values never change.
        /// </summary>
        private class LockSettings : ILockScreenSettings
        {
            public bool LockScreenEnabled => true;
            public int LockScreenDelay => 0;
            /// <summary>
            /// Each read builds a new SecureString.
            /// </summary>
            public SecureString LockScreenPin => Secure("1234");
            public event EventHandler<bool> LockScreenEnabledChanged { add { } remove { } }
        }

        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text)
                secure.AppendChar(c);
            return secure;
        }

        private static LoginService NewLoginService(FaxServerProcess server, RecordingQuitManager quitManager)
        {
            var encryptService = new EncryptService();
            return new LoginService(new LogService(), quitManager, server.NewClient(), new DashboardStorage(encryptService), encryptService);
        }

        [Fact]
        public void WrongPasswordsCountDownTheTriesAndTheFifthAsksToQuit()
        {
            using (var server = new FaxServerProcess())
            {
                var quitManager = new RecordingQuitManager();
                var loginService = NewLoginService(server, quitManager);

                // Each of four wrong passwords returns false with the tries left: 4, 3, 2, then 1.
                // None of them asks to quit.
                for (var retriesLeft = 4; retriesLeft > 0; retriesLeft--)
                    Assert.Equal((false, retriesLeft), loginService.Login("demo", Secure("wrong"), true));
                Assert.Equal(0, quitManager.Quits);

                // The fifth wrong try returns (false, 0) and calls QuitApplication once.
                Assert.Equal((false, 0), loginService.Login("demo", Secure("wrong"), true));
                Assert.Equal(1, quitManager.Quits);
                Assert.False(loginService.IsLoggedIn);
            }
        }

        [Fact]
        public void RightPasswordLogsInAndRemembersOrForgetsTheUserName()
        {
            using (var server = new FaxServerProcess())
            {
                var loginService = NewLoginService(server, new RecordingQuitManager());
                var changes = new List<bool>();
                loginService.LoggedInChanged += (s, loggedIn) => changes.Add(loggedIn);

                // A right password returns true with the full 5 tries. Passing true saves "demo"
                // as the user name.
                Assert.Equal((true, 5), loginService.Login("demo", Secure("demo-pass"), true));
                Assert.True(loginService.IsLoggedIn);
                Assert.Equal("demo", loginService.SavedUserName);

                loginService.Logout();
                // Logging in with false clears the saved name to an empty string, not null.
                Assert.True(loginService.Login("demo", Secure("demo-pass"), false).Item1);
                Assert.Equal("", loginService.SavedUserName);
                // The event sees the login, the logout and the second login, in that order.
                Assert.Equal(new[] { true, false, true }, changes);
            }
        }

        [Fact]
        public void IdleLockStillLocksWhenTheWatcherIsStoppedAndStartedAtOnce()
        {
            // Null is passed for the second dependency. LockSettings makes the screen due to lock
            // at once.
            using (var lockScreenService = new LockScreenService(new LogService(), null, new LockSettings()))
            {
                lockScreenService.Start();
                System.Threading.Thread.Sleep(200);
                // Stop and Start come back to back, yet the state must still reach Locked.
                lockScreenService.Stop();
                lockScreenService.Start();
                EngineHost.WaitUntil(() => lockScreenService.State == LockScreenService.ScreenState.Locked, 5);
            }
        }

        [Fact]
        public void ServiceDataServiceTalksToTheRunningService()
        {
            EngineHost.DeleteSettings();
            var serviceDataService = new ServiceDataService(new LogService(),
                new IpcTransmitter(new NamedPipeClient("PrireNiaServiceListener")));
            // No host is running yet, so the service must read as not started.
            Assert.False(serviceDataService.IsServiceStarted());

            var line = EngineHost.NewLine(saveEnabled: false);
            using (new EngineHost(new FakeFaxService()))
            {
                Assert.True(serviceDataService.IsServiceStarted());

                serviceDataService.SetFaxUiSettings(line);
                // The settings just sent must come back from the host, marked initialized and with
                // the same primary folder.
                var ui = serviceDataService.GetFaxUiSettings(line.DeviceId);
                Assert.True(ui.IsInitialized);
                Assert.Equal(line.PrimaryFolder, ui.PrimaryFolder);

                var unknown = Guid.NewGuid();
                // An unknown device id gets this exact error text, with the id in it.
                Assert.Equal($"Couldn't find watcher for fax device with ID {unknown}", serviceDataService.StartResync(unknown));
            }
        }

        [Fact]
        public void DashboardIpcEngineRaisesAnEventForWhatTheServiceSends()
        {
            EngineHost.DeleteSettings();
            var faxService = new FakeFaxService();
            // The fake service lists one fax, so the saved count, the resync total and the fax
            // count are each expected to be 1.
            faxService.Faxes.Add(new FaxIdItem { Id = "fax-1", Date = new DateTime(2026, 3, 4, 14, 5, 9) });
            var line = EngineHost.NewLine(saveEnabled: true);
            var received = new List<string>();
            // Events arrive on listener threads, so recording and checking share a lock.
            void Record(string what)
            {
                lock (received)
                    received.Add(what);
            }
            bool Received(string what)
            {
                lock (received)
                    return received.Contains(what);
            }

            // A stored line's folders are reported to the dashboard when the service starts again.
            using (var first = new EngineHost(new FakeFaxService()))
                first.ServiceTransmitter.SendMessage("SetFaxUiSettings", EngineHost.NewLine(saveEnabled: false));

            using (var dashboard = new DashboardIpcEngine(new LogService(), new NamedPipeListener("PrireNiaDashboardListener")))
            {
                dashboard.FaxProcessInfoReceived += (s, info) => Record("info " + info.SavedFilesCount);
                dashboard.StorageDeviceDataReceived += (s, data) => Record("storage " + data.Name);
                dashboard.ResyncStarted += (s, e) => Record("started");
                dashboard.ResyncProgressChanged += (s, data) => Record("progress " + data.Total);
                dashboard.ResyncFinished += (s, data) => Record("finished " + data.FaxCount);
                dashboard.Initialize();
                dashboard.Start();

                using (var host = new EngineHost(faxService))
                {
                    // Under the "/" row of the storage-name theory, the stored line's folders
                    // report root as their storage device.
                    EngineHost.WaitUntil(() => Received("storage /"));
                    host.ServiceTransmitter.SendMessage("SetFaxUiSettings", line);
                    // A count of 1 means the one fake fax was saved once the line was set with
                    // saving enabled.
                    EngineHost.WaitUntil(() => Received("info 1"));
                    host.ServiceTransmitter.SendMessage("StartResync", line.DeviceId);
                    // Resync must report its start, a progress total of 1 and a finish with 1 fax.
                    EngineHost.WaitUntil(() => Received("started") && Received("progress 1") && Received("finished 1"));
                }
            }
        }
    }
}
