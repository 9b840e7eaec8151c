/*
 * Adapts the engine to the Windows service lifecycle. OnStart and OnStop forward to the engine's
 * Start and Stop. RunAsConsoleApp drives the same pair from a console loop that waits for Enter.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;

using PrireNia.Engine;

namespace PrireNia.Service
{
    public class Service : ServiceBase
    {
        private readonly IServiceEngine _engine;
        private IContainer components = null;

        public Service(IServiceEngine engine)
        {
            this.InitializeComponent();
            _engine = engine;
        }

        public void RunAsConsoleApp()
        {
            var version = _engine.GetVersion();

            Console.WriteLine(string.Format("{0} v.{1}", "PrireNia engine", version));
            Console.WriteLine("Starting...");

            // Passing null is fine because the override ignores its arguments.
            OnStart(null);

            Console.WriteLine("PrireNia engine started");
            Console.WriteLine("Press <ENTER> to stop...");

            // Keys other than Enter are echoed by ReadKey and otherwise ignored, so only Enter
            // ends the loop.
            while (true)
            {
                var bQuit = false;
                ConsoleKeyInfo cki = Console.ReadKey();
                switch (cki.Key)
                {
                    case ConsoleKey.Enter:
                        bQuit = true;
                        break;
                }
                if (bQuit) break;
            }

            // The engine is stopped through the same override the service control manager uses, so
            // console and service shutdown take the same path.
            OnStop();
        }

        protected override void OnStart(string[] args)
        {
            _engine.Start();
        }

        protected override void OnStop()
        {
            _engine.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ServiceName must match the installed service's name. The Can* flags decide which control
        /// requests Windows forwards to this service.
        /// </summary>
        private void InitializeComponent()
        {
            this.CanHandlePowerEvent = true;
            this.CanPauseAndContinue = true;
            this.CanShutdown = true;
            this.ServiceName = "PrireNiaService";
        }
    }
}
