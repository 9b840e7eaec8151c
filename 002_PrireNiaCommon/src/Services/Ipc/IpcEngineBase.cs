/*
 * Subclasses register command handlers on the shared IpcProcessor; Initialize attaches that
 * processor and the error log to the listener, and Start and Stop open and close listening.
 * Initialize must run before Start, or the listener has no process function. Handlers build
 * replies with GetOkResponse or GetErrorResponse, the latter logging under the engine's name.
 */
using System;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc.Interfaces;

namespace PrireNia.Common.Services.Ipc
{
    /// <summary>
    /// Answers the messages of one listener with the handlers a subclass registers.
    /// </summary>
    public abstract class IpcEngineBase : IIpcEngine
    {
        private readonly ILogService _logService;
        private readonly IIpcListener _ipcListener;
        private readonly string _name;
        private bool _disposed;

        protected readonly IpcProcessor IpcProcessor = new IpcProcessor();

        protected IpcEngineBase(ILogService logService, IIpcListener ipcListener, string name)
        {
            _logService = logService;
            _ipcListener = ipcListener;
            _name = name;
        }

        protected abstract void RegisterMessageHandlers();

        public void Initialize()
        {
            RegisterMessageHandlers();
            // Handlers are registered first, so no message can reach the processor before its
            // commands exist.
            _ipcListener.SetProcessFunction(IpcProcessor.ProcessMessage);
            _ipcListener.ExceptionThrown += OnExceptionThrown;
        }

        public void Start()
        {
            _ipcListener.StartListen();
        }

        public void Stop()
        {
            _ipcListener.StopListen();
        }

        protected IpcResponse GetOkResponse()
        {
            return new IpcResponse { Success = true };
        }

        protected IpcResponse GetErrorResponse(Exception ex, string methodName)
        {
            _logService.Error(ex, $"{_name} IPC engine {methodName}() error");
            // The exception's message becomes the response's error text, which ProcessResponse on
            // the sending side returns.
            return IpcResponse.Error(ex.Message);
        }

        protected IpcResponse GetErrorResponse(string errorMessage, string methodName)
        {
            _logService.Error($"{_name} IPC engine {methodName}() error. {errorMessage}");
            return IpcResponse.Error(errorMessage);
        }

        private void OnExceptionThrown(object sender, ExceptionThrownEventArgs e)
        {
            _logService.Error(e.Exception, $"{_name} IPC listener {_ipcListener.Name} error");
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // Dispose stops and unhooks only once; the listener itself is not disposed here.
            Stop();
            _ipcListener.ExceptionThrown -= OnExceptionThrown;
            _disposed = true;
        }
    }
}
