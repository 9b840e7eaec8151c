using System;
using System.Windows;
using PrireNia.Common.Services;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Common.Services.Ipc;
using PrireNia.Common.Services.Ipc.NamedPipes;
using PrireNia.Dashboard.Helpers;

namespace PrireNia.Dashboard
{
    /// <summary>
    /// The start: asks a running dashboard through the peer pipe before the main window is built;
    /// if one answers, that one shows its panel and this one quits.
    /// </summary>
    public partial class App : Application
    {
        public static readonly ILogService Log = new LogService();

        protected override void OnStartup(StartupEventArgs e)
        {
            var isAlreadyStarted = IsAlreadyStarted();
            Properties["IsAlreadyStarted"] = isAlreadyStarted;
            if (isAlreadyStarted)
            {
                Shutdown();
                return;
            }

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (!(bool)Properties["IsAlreadyStarted"])
                ViewModelLocator.Cleanup();

            base.OnExit(e);
        }

        private static bool IsAlreadyStarted()
        {
            try
            {
                new IpcTransmitter(new NamedPipeClient("PrireNiaPeerListener")).SendMessage("IsAlreadyStarted");
                return true;
            }
            catch (Exception)
            {
                // no running dashboard answered
                return false;
            }
        }
    }
}
