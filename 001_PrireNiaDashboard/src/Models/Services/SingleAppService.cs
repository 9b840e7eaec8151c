/*
 * Decides at startup whether this dashboard instance may run. If it may, it starts a peer IPC
 * engine, whose already-started notices are re-raised as IsAlreadyStartedReceived. Dispose undoes
 * this by stopping the engine and detaching the handler, logging errors instead of throwing them.
 */
using System;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;

namespace PrireNia.Dashboard.Models.Services
{
    public class SingleAppService : ISingleAppService, IDisposable
    {
        #region Fields

        private bool _disposed;
        private readonly ILogService _logService;
        private readonly IPeerIpcEngine _peerIpcEngine;
        #endregion

        #region Events

        public event EventHandler IsAlreadyStartedReceived;

        #endregion


        #region Construction

        public SingleAppService(ILogService logService, IPeerIpcEngine peerIpcEngine)
        {
            _logService = logService;
            _peerIpcEngine = peerIpcEngine;
        }
        #endregion

        #region Methods

		public InitializeResult Initialize()
		{
			try
			{
				_logService.TraceInfo("Starting...");
				// The flag comes from application properties; if it is absent, unboxing null to
				// bool throws, and Initialize returns Error.
				if ((bool)App.Current.Properties["IsAlreadyStarted"])
				{
					_logService.Trace("PrireNia engine dashboard is already started, new instance couldn't be starting");
					return InitializeResult.AlreadyStarted;
				}

				// The handler is attached before Start so it is in place for notices the running
				// engine raises.
				_peerIpcEngine.IsAlreadyStartedReceived += OnIsAlreadyStartedReceived;
				_peerIpcEngine.Start();

				_logService.Trace("PrireNia engine dashboard started successfully");
				return InitializeResult.Success;
			}
			catch (Exception e)
			{
				_logService.Error(e, "SingleAppService.Initialize() error");
				return InitializeResult.Error;
			}
		}
        #endregion

        #region OnEvents

        private void OnIsAlreadyStartedReceived(object sender, EventArgs e)
        {
            // The event is re-raised with this service as sender, so subscribers need no reference
            // to the engine.
            IsAlreadyStartedReceived?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region IDisposable

        protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				try
				{
					// If Stop throws, the unsubscribe is skipped, but _disposed is still set
					// afterwards.
					_peerIpcEngine.Stop();
					_peerIpcEngine.IsAlreadyStartedReceived -= OnIsAlreadyStartedReceived;
					_logService.Trace("SingleAppService disposed successfully\r\n");
				}
				catch (Exception e)
				{
					_logService.Error(e, "SingleAppService.Dispose() error\r\n");
				}
			}
            
            _disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        #endregion
    }
}
