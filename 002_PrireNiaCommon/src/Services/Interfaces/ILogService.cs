/*
 * Logging contract with plain and Trace-prefixed levels; the Exception overloads and both
 * TraceInfoError overloads take an optional message that defaults to null.
 */
using System;

namespace PrireNia.Common.Services.Interfaces
{
    public interface ILogService
    {
        void Trace(string message);

        void Error(string message);

        void Error(Exception ex, string message = null);

        void TraceInfo(string message);

        void TraceWarn(string message);

        void TraceError(string message);

        void TraceError(Exception ex, string message = null);

        void TraceInfoError(string message = null);

        void TraceInfoError(Exception ex, string message = null);
    }
}
