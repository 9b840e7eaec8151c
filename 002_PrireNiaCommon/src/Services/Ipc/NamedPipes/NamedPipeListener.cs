using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Common.Services.Ipc.NamedPipes
{
    /// <summary>
    /// Serves one connection after another on a background thread: reads one length-prefixed
    /// message, answers it with the process function and closes the connection.
    /// </summary>
    public class NamedPipeListener : IIpcListener
    {
        private readonly object _locker = new object();
        // Mono has no pipe security; there the pipes keep their default access.
        private readonly PipeSecurity _pipeSecurity =
            Environment.OSVersion.Platform == PlatformID.Win32NT ? NewPipeSecurity() : null;
        private Func<string, string> _processMessageFunc;
        private Thread _thread;
        private volatile bool _listening;

        public event EventHandler<ExceptionThrownEventArgs> ExceptionThrown;

        public NamedPipeListener(string pipeName)
        {
            Name = pipeName;
        }

        public string Name { get; }

        public void SetProcessFunction(Func<string, string> processMessageFunc)
        {
            _processMessageFunc = processMessageFunc;
        }

        public void StartListen()
        {
            lock (_locker)
            {
                if (_listening)
                    return;

                _listening = true;
                _thread = new Thread(ListenCycle) { IsBackground = true, Name = Name };
                _thread.Start();
            }
        }

        public void StopListen()
        {
            lock (_locker)
            {
                if (!_listening)
                    return;

                _listening = false;
                // A connection of our own ends the wait for the next client.
                try
                {
                    using (var pipe = new NamedPipeClientStream(".", Name, PipeDirection.InOut))
                        pipe.Connect(500);
                }
                catch (Exception)
                {
                    // the listener is not waiting
                }

                _thread.Join(2000);
            }
        }

        private void ListenCycle()
        {
            NamedPipeServerStream pipe = null;
            while (_listening)
            {
                try
                {
                    pipe = pipe ?? NewPipe();
                    pipe.WaitForConnection();
                    // The next instance is opened before this one closes, so a client that
                    // connects meanwhile waits for it instead of being refused.
                    var next = NewPipe();
                    using (var current = pipe)
                    {
                        pipe = next;
                        if (!_listening)
                            break;

                        var message = new BinaryReader(current, Encoding.UTF8, true).ReadString();
                        var writer = new BinaryWriter(current, Encoding.UTF8, true);
                        writer.Write(_processMessageFunc(message));
                        writer.Flush();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionThrown?.Invoke(this, new ExceptionThrownEventArgs(ex));
                    pipe?.Dispose();
                    pipe = null;
                    // A pipe that can't be opened is not retried at once.
                    if (_listening)
                        Thread.Sleep(1000);
                }
            }

            pipe?.Dispose();
        }

        private NamedPipeServerStream NewPipe()
        {
            return _pipeSecurity == null
                ? new NamedPipeServerStream(Name, PipeDirection.InOut, 2, PipeTransmissionMode.Byte)
                : new NamedPipeServerStream(Name, PipeDirection.InOut, 2, PipeTransmissionMode.Byte,
                    PipeOptions.None, 0, 0, _pipeSecurity);
        }

        /// <summary>
        /// The service (LocalSystem) and the dashboard (the user) reach each other's pipes.
        /// </summary>
        private static PipeSecurity NewPipeSecurity()
        {
            var security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                PipeAccessRights.ReadWrite, AccessControlType.Allow));
            using (var identity = WindowsIdentity.GetCurrent())
                security.AddAccessRule(new PipeAccessRule(identity.User, PipeAccessRights.FullControl, AccessControlType.Allow));
            return security;
        }

        public void Dispose()
        {
            StopListen();
        }
    }
}
