/*
 * Builds the service's object graph by hand and then hosts it either as a console program or under
 * the Windows service control manager. One shared log service is passed to every component. Local
 * storage gets an encryption service, and the API service gets a REST client using Json.NET. Two
 * named pipes are created, one to send to the dashboard and one to listen for incoming messages,
 * and all of these feed one ServiceEngine. Any exception thrown during setup or hosting is logged
 * and not rethrown.
 */
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;

using System;
using System.Configuration;
using System.ServiceProcess;

using PrireNia.Common;
using PrireNia.Common.Services;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.Interfaces;
using PrireNia.Common.Services.Ipc.NamedPipes;
using PrireNia.Engine;
using PrireNia.Engine.Services;
using PrireNia.Engine.Services.Interface;

namespace PrireNia.Service
{
    public static class Program
    {
        /// <summary>
        /// This is static and created outside the try, so both the catch block and the
        /// unhandled-exception handler can log through the same instance.
        /// </summary>
        private static readonly ILogService _logService = new LogService();

        public static void Main()
        {
            try
            {
                // The handlers are attached before anything else, so failures on other threads
                // during setup are still logged.
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                AppDomain.CurrentDomain.ProcessExit += OnProcessExit;

                IEncryptService encryptService = new EncryptService();
                ILocalStorageService localStorageService = new LocalStorageService(_logService, encryptService);
                IStorageDevicesService storageDevicesService = new StorageDevicesService(_logService);

                // The app setting overrides the built-in base URI, and a missing key falls back to
                // the constant.
                IRestClient restClient = new RestClient(ConfigurationManager.AppSettings["PrireNiaApiBaseUri"] ?? Constants.PrireNiaApiBaseUri);
                restClient.UseNewtonsoftJson();
                IPrireNiaService prireNiaService = new PrireNiaService(_logService, restClient);
                // The pipe names must match the ones the dashboard and its clients use, or
                // messages will not connect.
                IIpcClient ipcDashboardClient = new NamedPipeClient("PrireNiaDashboardListener");
                IIpcTransmitter ipcTransmitter = new IpcTransmitter(ipcDashboardClient);
                IIpcListener ipcListener = new NamedPipeListener("PrireNiaServiceListener");
                IServiceIpcEngine serviceIpcEngine = new ServiceIpcEngine(_logService, ipcListener);

                IServiceEngine engine = new ServiceEngine(_logService, localStorageService, storageDevicesService, prireNiaService, ipcTransmitter, serviceIpcEngine);

                Service service = new Service(engine);

                // When started from a console, UserInteractive is true. Under the service control
                // manager, ServiceBase.Run blocks until the service stops.
                if (Environment.UserInteractive)
                    service.RunAsConsoleApp();
                else
                    ServiceBase.Run(service);
            }
            catch (Exception ex)
            {
                _logService.TraceInfoError(ex, "Service.Main() error");
            }
        }

        static void OnUnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not derive from Exception, so both cases are logged.
            var ex = e.ExceptionObject as Exception;

            if (ex != null)
                _logService.TraceInfoError(ex, "Unhandled exception." + (e.IsTerminating ? " Terminating..." : ""));
            else
                _logService.TraceInfoError("Unhandled exception." + (e.IsTerminating ? " Terminating..." : ""));
        }

        static void OnProcessExit(Object sender, EventArgs e)
        {
        }
    }
}
