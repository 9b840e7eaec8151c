/*
 * Starts the built service under mono-service in the foreground with a lock file, polls the
 * service pipe with Ping until it answers, and stores a line. It then sends SIGTERM to the process
 * id in the lock file and expects the process to exit within 20 seconds, leaving the settings file
 * written. The finally block kills the process if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.NamedPipes;
using Xunit;

namespace PrireNia.Tests
{
    public class ServiceHostTests
    {
        [Fact]
        public void ServiceStartsUnderMonoServiceAnswersAndStopsOnSigterm()
        {
            EngineHost.DeleteSettings();
            var lockFile = Path.Combine(EngineHost.NewFolder(), "service.lock");
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrireNiaService.exe");
            var host = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:\"{lockFile}\" \"{exe}\"") { UseShellExecute = false });
            try
            {
                // Same pipe name the engine's ServiceIpcEngine listens on.
                var transmitter = new IpcTransmitter(new NamedPipeClient("PrireNiaServiceListener"));
                // A TimeoutException from the pipe client means the service is not listening yet,
                // so polling goes on.
                EngineHost.WaitUntil(() =>
                {
                    try
                    {
                        return transmitter.SendMessage("Ping").Success;
                    }
                    catch (TimeoutException)
                    {
                        return false;
                    }
                });
                // A stored line starts the free-space watcher, which must not keep the process alive.
                Assert.True(transmitter.SendMessage("SetFaxUiSettings", EngineHost.NewLine(saveEnabled: false)).Success);

                // The lock file holds the process id; SIGTERM goes to that process.
                Process.Start("kill", "-TERM " + File.ReadAllText(lockFile).Trim()).WaitForExit();
                Assert.True(host.WaitForExit(20000));
                Assert.True(File.Exists(EngineHost.SettingsFile));
            }
            finally
            {
                // Killing a process still running keeps it from holding the pipe name for later
                // tests.
                if (!host.HasExited)
                    host.Kill();
            }
        }
    }
}
