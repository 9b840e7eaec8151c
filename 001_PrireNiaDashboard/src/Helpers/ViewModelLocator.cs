/*
 * Builds the application's service container and hands out view models from it. The constructor
 * registers services, IPC endpoints and page view models in SimpleIoc.Default. Most registrations
 * are factories that run lazily on the first GetInstance and are then cached, so each type
 * resolves to one shared instance. The static factory methods wire up instances that need extra
 * setup before use. Cleanup disposes the long-lived services at shutdown. The Main, Login,
 * Landing, Settings and ServiceNotRun properties fetch the cached instance on every read.
 */
using System;
using System.Configuration;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using PrireNia.Common;
using PrireNia.Common.Services;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.Interfaces;
using PrireNia.Common.Services.Ipc.NamedPipes;
using PrireNia.Dashboard.Helpers.Interfaces;
using PrireNia.Dashboard.Models;
using PrireNia.Dashboard.Models.Services;
using PrireNia.Dashboard.Models.Services.Interfaces;
using PrireNia.Dashboard.ViewModels;
using PrireNia.Dashboard.ViewModels.Controls;
using PrireNia.Dashboard.ViewModels.Dialogs;
using PrireNia.Dashboard.Views.Dialogs;

namespace PrireNia.Dashboard.Helpers
{
    public class ViewModelLocator
    {
        /// <summary>
        /// These keys tell apart the two IIpcListener registrations. The factories and Cleanup must
        /// resolve with the same key, or resolution fails.
        /// </summary>
        private const string DashboardKey = "Dashboard";
        private const string PeerKey      = "Peer";

        public ViewModelLocator()
        {
            // Points CommonServiceLocator at the same container, so code using
            // ServiceLocator.Current sees these registrations.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            //external services
            SimpleIoc.Default.Register<ILogService>(() => App.Log);
            SimpleIoc.Default.Register<IQuitManager, QuitManager>();
            SimpleIoc.Default.Register<IRestClient>(GetRestClient);
            SimpleIoc.Default.Register<IPrireNiaService, PrireNiaService>();
            //storage service
            SimpleIoc.Default.Register<LocalStorageService>();
            // Both interfaces resolve to the one cached LocalStorageService. Settings written
            // through ILocalStorageService are therefore seen by ILockScreenSettings readers, and
            // LockScreenEnabledChanged comes from that same object.
            SimpleIoc.Default.Register<ILockScreenSettings>(() => SimpleIoc.Default.GetInstance<LocalStorageService>());
            SimpleIoc.Default.Register<ILocalStorageService>(() => SimpleIoc.Default.GetInstance<LocalStorageService>());
            SimpleIoc.Default.Register<ILoginService, LoginService>();
            SimpleIoc.Default.Register<IEncryptService, EncryptService>();
            SimpleIoc.Default.Register<IServiceDataService, ServiceDataService>();
            SimpleIoc.Default.Register<ILockScreenService, LockScreenService>();
            //managers
            SimpleIoc.Default.Register<IWindowManager>(GetWindowManager);
            SimpleIoc.Default.Register<IFrameNavigationService>(GetNavigationService);
            //ipc 
            SimpleIoc.Default.Register<IIpcTransmitter>(
                () => new IpcTransmitter(new NamedPipeClient("PrireNiaServiceListener")));

            // This listener, keyed Dashboard, owns the pipe the dashboard receives on. The
            // transmitter registered above sends on a separate service pipe.
            SimpleIoc.Default.Register<IIpcListener>(
                () => new NamedPipeListener("PrireNiaDashboardListener"), DashboardKey);

            // The factory resolves the keyed listener itself. Registration order does not matter,
            // because factories run only when first resolved.
            SimpleIoc.Default.Register<IDashboardIpcEngine>(GetDashboardIpcEngine);

            // A second listener on its own pipe for peer messages; the peer engine and
            // SingleAppService build on it.
            SimpleIoc.Default.Register<IIpcListener>(
                () => new NamedPipeListener("PrireNiaPeerListener"), PeerKey);

            SimpleIoc.Default.Register<IPeerIpcEngine>(GetPeerIpcEngine);
            //other
            SimpleIoc.Default.Register<ISingleAppService>(GetSingleAppService);
            //page view models
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<ServiceNotRunViewModel>();
            SimpleIoc.Default.Register<LoginViewModel>();
            SimpleIoc.Default.Register<LandingViewModel>();
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<LandingTitleViewModel>();
        }

        /// <summary>
        /// Each read returns the container's cached MainViewModel, creating it and its constructor
        /// dependencies on first access.
        /// </summary>
        public MainViewModel Main => SimpleIoc.Default.GetInstance<MainViewModel>();

        public LoginViewModel Login => SimpleIoc.Default.GetInstance<LoginViewModel>();

        public LandingViewModel Landing => SimpleIoc.Default.GetInstance<LandingViewModel>();

        public SettingsViewModel Settings => SimpleIoc.Default.GetInstance<SettingsViewModel>();

        public ServiceNotRunViewModel ServiceNotRun => SimpleIoc.Default.GetInstance<ServiceNotRunViewModel>();


        /// <summary>
        /// Releases long-lived services at shutdown. The lock screen and view models go first, then
        /// each IPC engine before the listener it was built on, and the window manager last. Each
        /// GetInstance here returns the cached instance, or creates one if it was never resolved.
        /// </summary>
        public static void Cleanup()
        {
            var lockScreenService = SimpleIoc.Default.GetInstance<ILockScreenService>();
            lockScreenService.Dispose();

            var mainviewModel = SimpleIoc.Default.GetInstance<MainViewModel>();
            mainviewModel.Cleanup();

            var landingViewModel = SimpleIoc.Default.GetInstance<LandingViewModel>();
            landingViewModel.Cleanup();

            var dashboardIpcEngine = SimpleIoc.Default.GetInstance<IDashboardIpcEngine>();
            dashboardIpcEngine.Dispose();

            // Disposed after the engine built on it, reversing the order of construction.
            var dashboardIpcServer = SimpleIoc.Default.GetInstance<IIpcListener>(DashboardKey);
            dashboardIpcServer.Dispose();

            var peerIpcEngine = SimpleIoc.Default.GetInstance<IPeerIpcEngine>();
            peerIpcEngine.Dispose();

            var peerIpcListener = SimpleIoc.Default.GetInstance<IIpcListener>(PeerKey);
            peerIpcListener.Dispose();

            var windowManager = SimpleIoc.Default.GetInstance<IWindowManager>();
            windowManager.Dispose();
        }

        private static IRestClient GetRestClient()
        {
            // The base URI comes from the PrireNiaApiBaseUri app setting. When that key is absent,
            // AppSettings returns null and the built-in constant is used.
            var client = new RestClient(ConfigurationManager.AppSettings["PrireNiaApiBaseUri"] ?? Constants.PrireNiaApiBaseUri);
            // Switches RestSharp serialization to Json.NET for requests and responses.
            client.UseNewtonsoftJson();

            return client;
        }

        /// <summary>
        /// Creates the window manager and maps the two dialog view models to their windows. For
        /// example, showing an InfoMessageViewModel opens an InfoMessageView.
        /// </summary>
        private static IWindowManager GetWindowManager()
        {
            var logService = SimpleIoc.Default.GetInstance<ILogService>();
            var windowManager = new WindowManager(logService);

            windowManager.Register<InfoMessageViewModel, InfoMessageView>();
            windowManager.Register<ChooseFaxLineViewModel, ChooseFaxLineView>();

            return windowManager;
        }

        /// <summary>
        /// Maps page keys to relative XAML URIs. These key strings must match the ones passed to
        /// navigation calls.
        /// </summary>
        private static IFrameNavigationService GetNavigationService()
        {
            var navigationService = new FrameNavigationService();

            navigationService.Configure("Login", new Uri("../Views/Controls/LoginPage.xaml", UriKind.Relative));
            navigationService.Configure("Landing", new Uri("../Views/Controls/LandingPage.xaml", UriKind.Relative));
            navigationService.Configure("Settings", new Uri("../Views/Controls/SettingsPage.xaml", UriKind.Relative));
            navigationService.Configure("ServiceNotRun", new Uri("../Views/Controls/ServiceNotRunPage.xaml", UriKind.Relative));

            return navigationService;
        }

        /// <summary>
        /// Builds the engine on the Dashboard-keyed listener and calls Initialize before returning,
        /// so whoever first resolves it gets an engine that is already set up.
        /// </summary>
        private static IDashboardIpcEngine GetDashboardIpcEngine()
        {
            var logService = SimpleIoc.Default.GetInstance<ILogService>();
            var ipcServer  = SimpleIoc.Default.GetInstance<IIpcListener>(DashboardKey);

            var engine = new DashboardIpcEngine(logService, ipcServer);
            engine.Initialize();

            return engine;
        }

        /// <summary>
        /// Follows the same pattern as the dashboard engine, but on the Peer-keyed listener;
        /// SingleAppService resolves this engine.
        /// </summary>
        private static IPeerIpcEngine GetPeerIpcEngine()
        {
            var logService = SimpleIoc.Default.GetInstance<ILogService>();
            var ipcServer  = SimpleIoc.Default.GetInstance<IIpcListener>(PeerKey);

            var engine = new PeerIpcEngine(logService, ipcServer);
            engine.Initialize();

            return engine;
        }

        /// <summary>
        /// Runs the single-instance check when ISingleAppService is first resolved. If Initialize
        /// reports AlreadyStarted, the application is asked to shut down and the factory returns
        /// null. Success and Error both return the service.
        /// </summary>
        private static ISingleAppService GetSingleAppService()
        {
            var logService    = SimpleIoc.Default.GetInstance<ILogService>();
            var peerIpcEngine = SimpleIoc.Default.GetInstance<IPeerIpcEngine>();

            var singleApp = new SingleAppService(logService, peerIpcEngine);
            var initResult = singleApp.Initialize();
            if (initResult == InitializeResult.AlreadyStarted)
            {
                var quitManager = SimpleIoc.Default.GetInstance<IQuitManager>();
                quitManager.QuitApplication();

                return null;
            }

            return singleApp;
        }
    }
}
