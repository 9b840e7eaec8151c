/*
 * Carries the exception a listener caught, for ExceptionThrown handlers to log.
 */
using System;

namespace PrireNia.Common.Services.Ipc
{
    public class ExceptionThrownEventArgs : EventArgs
    {
        public ExceptionThrownEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
