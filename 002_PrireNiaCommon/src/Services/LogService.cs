/*
 * Writes timestamped, level-tagged lines: Trace and the Trace* methods go to trace.log, Error to
 * error.log, and TraceInfoError to both. Each write takes a process-wide lock, opens the file for
 * append, writes one UTF-8 line and closes it, so lines from different threads don't interleave.
 */
using System;
using System.IO;
using System.Text;
using PrireNia.Common.Services.Interfaces;

namespace PrireNia.Common.Services
{
    /// <summary>
    /// Appends timestamped lines to trace.log and error.log in the Logs folder under the common
    /// application data folder's PrireNia folder. Logging never throws.
    /// </summary>
    public class LogService : ILogService
    {
        public static readonly string LogsFolder = Environment.
            GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PrireNia\\Logs";

        /// <summary>
        /// Static, so all LogService instances in a process share one lock.
        /// </summary>
        private static readonly object Locker = new object();
        private readonly string _traceFileName = LogsFolder + "\\trace.log";
        private readonly string _errorFileName = LogsFolder + "\\error.log";

        public void Trace(string message) => Write(_traceFileName, "TRACE", message);

        public void Error(string message) => Write(_errorFileName, "ERROR", message);

        public void Error(Exception ex, string message = null) => Write(_errorFileName, "ERROR", Join(ex, message));

        public void TraceInfo(string message) => Write(_traceFileName, "INFO", message);

        public void TraceWarn(string message) => Write(_traceFileName, "WARN", message);

        public void TraceError(string message) => Write(_traceFileName, "ERROR", message);

        public void TraceError(Exception ex, string message = null) => Write(_traceFileName, "ERROR", Join(ex, message));

        public void TraceInfoError(string message = null)
        {
            TraceInfo(message);
            // The same text goes to the trace as INFO and to error.log as ERROR.
            Error(message);
        }

        public void TraceInfoError(Exception ex, string message = null)
        {
            TraceInfo(Join(ex, message));
            Error(ex, message);
        }

        private static string Join(Exception ex, string message)
        {
            // With no message only the exception text is kept; with both, the message comes first
            // and the exception on the next line. A null exception and a null message give null.
            return string.IsNullOrEmpty(message) ? ex?.ToString() : message + Environment.NewLine + ex;
        }

        private static void Write(string fileName, string level, string message)
        {
            // The line is built before the lock, e.g. a timestamp with milliseconds, then "[ERROR]
            // Save failed" and a newline.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}";
            try
            {
                lock (Locker)
                {
                    // Creating the folder on every write covers a folder deleted while running.
                    Directory.CreateDirectory(LogsFolder);
                    // Shared for writing, so the service and the dashboard append to the same files.
                    using (var stream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        var bytes = Encoding.UTF8.GetBytes(line);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception)
            {
                // a log line that can't be written is dropped
            }
        }
    }
}
