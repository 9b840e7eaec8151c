/*
 * Exercises the shared library directly. It covers error replies from an EngineHost over a
 * FakeFaxService, the named-pipe client and listener on their own, the storage-name helper,
 * EncryptService, the split between LogService's trace and error files, and CycleWatcher timing.
 * The watcher tests count runs with Interlocked, because the actions run on other threads. They
 * then check the counts after fixed waits, so the periods, delays and sleeps are chosen together
 * and changing one can break the expected count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using PrireNia.Common.Helpers;
using PrireNia.Common.Services;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.NamedPipes;
using PrireNia.Common.Watchers;
using Xunit;

namespace PrireNia.Tests
{
    public class CommonTests
    {
        [Fact]
        public void UnknownCommandAndUnreadableDataGiveErrorResponses()
        {
            // Stored settings are cleared before the host starts, so lines saved by other tests
            // don't feed it.
            EngineHost.DeleteSettings();
            using (var host = new EngineHost(new FakeFaxService()))
            {
                var unknown = host.ServiceTransmitter.SendMessage("Bogus");
                Assert.False(unknown.Success);
                // The error text is "Unknown command " followed by the name that was sent.
                Assert.Equal("Unknown command Bogus", host.ServiceTransmitter.ProcessResponse(unknown));

                // Data that can't be read as a Guid must come back as a failed reply with a
                // message, not as a lost reply.
                var unreadable = host.ServiceTransmitter.SendMessage("GetFaxUiSettings", "not a guid");
                Assert.False(unreadable.Success);
                Assert.False(string.IsNullOrEmpty(unreadable.GetData<string>()));
            }
        }

        [Fact]
        public void SendWithNoListenerTimesOutShortly()
        {
            var watch = Stopwatch.StartNew();
            // Nobody serves this pipe name, so the client must give up with TimeoutException, and
            // within five seconds.
            Assert.Throws<TimeoutException>(() => new NamedPipeClient("PrireNiaNobodyListens").Send("{}"));
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
        }

        [Fact]
        public void ListenerAnswersAgainAfterARestart()
        {
            using (var listener = new NamedPipeListener("PrireNiaRestartTest"))
            {
                // The process function is set once, before the restart, so the "hi!" reply shows
                // it still applies after StopListen and StartListen.
                listener.SetProcessFunction(text => text + "!");
                listener.StartListen();
                listener.StopListen();
                listener.StartListen();
                Assert.Equal("hi!", new NamedPipeClient("PrireNiaRestartTest").Send("hi"));
            }
        }

        /// <summary>
        /// Null and empty give null, a UNC path gives its server and share, and a rooted path gives
        /// its root.
        /// </summary>
        [Theory]
        [InlineData(null, null)]
        [InlineData("", null)]
        [InlineData(@"\\server\share\faxes\primary", @"\\server\share")]
        [InlineData("/tmp/faxes/primary", "/")]
        public void StorageDeviceNameIsTheRootOrTheUncShare(string path, string expected)
        {
            Assert.Equal(expected, CommonFn.GetStorageDeviceName(path));
        }

        [Fact]
        public void EncryptionRoundTripsAndAnEmptyTextGivesAnEmptySecureString()
        {
            var encryptService = new EncryptService();
            var plain = new byte[] { 1, 2, 3, 4 };
            var encrypted = encryptService.Encrypt(plain);
            // Equal bytes would mean Encrypt returned its input unchanged.
            Assert.NotEqual(plain, encrypted);
            Assert.Equal(plain, encryptService.Decrypt(encrypted));

            var pin = new SecureString();
            foreach (var c in "1234")
                pin.AppendChar(c);
            var stored = encryptService.EncryptSecureString(pin);
            // The stored string must not hold the PIN as plain text, yet decrypting it must give
            // back "1234".
            Assert.DoesNotContain("1234", stored);
            Assert.Equal("1234", encryptService.GetPlainString(encryptService.DecryptSecureString(stored)));

            // An empty stored text must give an empty SecureString of length 0.
            Assert.Equal(0, encryptService.DecryptSecureString("").Length);
        }

        [Fact]
        public void TraceAndErrorLinesGoToTheirOwnLogs()
        {
            // A fresh Guid tags this run's lines, so text left in the log files by earlier runs
            // can't satisfy the asserts.
            var mark = Guid.NewGuid().ToString();
            ILogService log = new LogService();
            log.Trace("trace " + mark);
            log.Error("error " + mark);
            log.TraceInfoError("both " + mark);

            // The paths are joined with a backslash, as on Windows.
            var trace = File.ReadAllText(LogService.LogsFolder + "\\trace.log");
            var error = File.ReadAllText(LogService.LogsFolder + "\\error.log");
            Assert.Contains("trace " + mark, trace);
            Assert.DoesNotContain("error " + mark, trace);
            Assert.Contains("error " + mark, error);
            Assert.DoesNotContain("trace " + mark, error);
            // TraceInfoError must reach both files, while Trace and Error each reach only one.
            Assert.Contains("both " + mark, trace);
            Assert.Contains("both " + mark, error);
        }

        [Fact]
        public void CycleWatcherRunsEveryPeriodAndLogsErrorsUnderItsName()
        {
            var runs = 0;
            var log = new RecordingLog();
            // The action throws on every run. RecordingLog joins the message and ex.Message,
            // giving "TestWatcher CycleWatcher error boom", so both the watcher's name and the
            // exception text must appear.
            using (var watcher = new CycleWatcher(log, TimeSpan.FromMilliseconds(100), _ =>
                   {
                       Interlocked.Increment(ref runs);
                       throw new InvalidOperationException("boom");
                   }, "TestWatcher"))
            {
                watcher.Start();
                EngineHost.WaitUntil(() => runs >= 3, 5);
            }

            Assert.Contains(log.Errors, e => e.Contains("TestWatcher") && e.Contains("boom"));
        }

        [Fact]
        public void WatcherStartedTwiceOrStoppedDuringItsStartDelayRunsOnceOrNot()
        {
            var runs = 0;
            using (var watcher = new CycleWatcher(new LogService(), TimeSpan.FromSeconds(30), _ =>
                   {
                       Interlocked.Increment(ref runs);
                       return Task.CompletedTask;
                   }, "TestWatcher"))
            {
                // Two Starts within the 30 s period must give one run in the first second, so the
                // second Start adds no run.
                watcher.Start(TimeSpan.FromMilliseconds(300));
                watcher.Start(TimeSpan.FromMilliseconds(300));
                Thread.Sleep(1000);
                Assert.Equal(1, runs);

                // Stopping inside the 300 ms start delay must cancel that run: the count stays 1
                // after a further 600 ms.
                Assert.True(watcher.StopAndWaitFinish());
                watcher.Start(TimeSpan.FromMilliseconds(300));
                Assert.True(watcher.StopAndWaitFinish());
                Thread.Sleep(600);
                Assert.Equal(1, runs);
            }
        }

        [Fact]
        public void WatcherRestartedWhileItsActionFinishesRunsOneCycle()
        {
            var runs = 0;
            using (var watcher = new CycleWatcher(new LogService(), TimeSpan.FromSeconds(1), _ =>
                   {
                       Interlocked.Increment(ref runs);
                       Thread.Sleep(300);
                       return Task.CompletedTask;
                   }, "TestWatcher"))
            {
                // Each run takes 300 ms. The count reaches 1 as the first run begins, so Stop and
                // Start land while it is still sleeping.
                watcher.Start();
                EngineHost.WaitUntil(() => runs == 1, 5);
                watcher.Stop();
                watcher.Start();
                EngineHost.WaitUntil(() => runs >= 3, 5);
                // After the third run, the wait leaves room for an extra run from a leftover
                // cycle, which would push the count above 3.
                Thread.Sleep(300);
                Assert.Equal(3, runs);
                Assert.True(watcher.StopAndWaitFinish());
            }
        }

        [Fact]
        public async Task WatcherRefreshReturnsAfterTheNextRunEvenWhenItFails()
        {
            var runs = 0;
            using (var watcher = new CycleWatcher(new LogService(), TimeSpan.FromSeconds(30), _ =>
                   {
                       Thread.Sleep(300);
                       // Runs are counted after the 300 ms sleep, so the first run succeeds and
                       // every later one throws.
                       if (Interlocked.Increment(ref runs) > 1)
                           throw new InvalidOperationException("boom");
                       return Task.CompletedTask;
                   }, "TestWatcher"))
            {
                watcher.Start();
                EngineHost.WaitUntil(() => runs == 1, 5);
                Thread.Sleep(100);
                // Refresh is asked for 100 ms after the first run ended, well inside the 30 s
                // period. It must finish within 5 s, after exactly one more run, even though that
                // run fails.
                var refresh = watcher.Refresh(CancellationToken.None);
                Assert.Same(refresh, await Task.WhenAny(refresh, Task.Delay(5000)));
                Assert.Equal(2, runs);
            }
        }

        /// <summary>
        /// Only the explicit ILogService.Error(Exception, string) is replaced, so calls through the
        /// interface are recorded. Every other log call still goes to LogService.
        /// </summary>
        private class RecordingLog : LogService, ILogService
        {
            public readonly List<string> Errors = new List<string>();

            void ILogService.Error(Exception ex, string message)
            {
                // The lock guards the list, because the watcher logs from other threads.
                lock (Errors)
                    Errors.Add(message + " " + ex.Message);
            }
        }
    }
}
