/*
 * Runs the statistics store as a Windows service. OnStart follows a fixed order: it checks the
 * libraries the service uses and aborts on any finding, switches logging, loads persisted data,
 * optionally shortens cycle times, starts DataManager's workers and finally starts a background
 * worker that opens the named-pipe WCF endpoint. OnStop and OnShutdown save the data and then set
 * a flag. The WCF worker polls that flag and closes the host when it sees it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;

using JaldeMex.SoftwareUpdate;
using JaldeMex.SutContracts;

namespace JaldeMex.SutService
{
    public class SutService : ServiceBase
    {
        /// <summary>
        /// Runs HandlerWcfServiceWorker off the service-control thread, so OnStart returns while
        /// the host stays open.
        /// </summary>
        private readonly static BackgroundWorker WcfServiceWorker = new BackgroundWorker();
        /// <summary>
        /// Set by OnStop and OnShutdown. The WCF worker checks it every 10 seconds, so closing the
        /// host can lag the stop request by up to that long.
        /// </summary>
        private bool _stopWcfServiceWorkerAsap;

        private ServiceHost serviceHost;

        private IContainer components;

        public SutService()
        {
            InitializeComponent();
            // CanShutdown makes the controller call OnShutdown when the system shuts down, and
            // CanHandlePowerEvent routes power changes to OnPowerEvent.
            CanShutdown = true;
            CanHandlePowerEvent = true;
        }

        /// <summary>
        /// Runs the start sequence outside the service controller with no arguments. It returns
        /// without blocking, so the caller must keep the process alive.
        /// </summary>
        public void RunForDebugging()
        {
            OnStart(null);
        }

        protected override void OnStart(string[] args)
        {
            // Any listed library stops the start by throwing, which the controller reports as a
            // failed start. This runs before the logging switch, so these lines go to the default
            // log.
            List<String> suspicousDlls = IntegrityCheckForUsedDlls.DllIntegrityCheck();

            if (suspicousDlls.Count > 0)
            {
                Global.Log.Fatal("SUT-Service was stopped, because integrity check for used Dll´s failed.");
                foreach (String dll in suspicousDlls)
                {
                    Global.Log.Info("Malicious Dll: " + dll);
                }

                throw new Exception("Stop the Service");
            }

            // use a logging config that creates a different log file
            string loggingConfigPath = Path.Combine(Global.GetExecutingAssemblyDirectory(), "LoggingSutService.config");
            Global.UseNonDefaultLoggingConfig(loggingConfigPath, "SutServiceLogger");
            LogEnvironment();
            InternetUtilities.EnableTls12();

            Global.Log.Info("OnStart: loading data ...");
            // Loading comes before the workers and the WCF host are started, so no client call
            // reaches the data before it is loaded.
            DataManager.Instance.LoadPersistentData();

            // Runs before StartBackgroundWorkers, so the cycle times are already set when the
            // workers are started.
            CheckForFasterBackgroundThreads();

            Global.Log.Info("OnStart: starting DataManager's worker threads  ...");
            DataManager.Instance.StartBackgroundWorkers();

            Global.Log.Info("OnStart: starting WcfServiceWorker ...");
            WcfServiceWorker.DoWork += new DoWorkEventHandler(HandlerWcfServiceWorker);
            // RunWorkerAsync returns at once. Failures inside the handler are logged there and are
            // not reported to OnStart.
            WcfServiceWorker.RunWorkerAsync();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus status)
        {
            Global.Log.Info("OnPowerEvent: status is " + status);
            return base.OnPowerEvent(status);
        }

        protected override void OnStop()
        {
            Global.Log.Info("OnStop: calling SaveBeforeShutdown");
            // The pipe endpoint is closed before the data is saved, so no client call changes it
            // after the save.
            _stopWcfServiceWorkerAsap = true;
            CloseServiceHost();
            DataManager.Instance.SaveBeforeShutdown();

            base.OnStop();
        }

        protected override void OnShutdown()
        {
            Global.Log.Info("OnShutdown: calling SaveBeforeShutdown");
            _stopWcfServiceWorkerAsap = true;
            CloseServiceHost();
            DataManager.Instance.SaveBeforeShutdown();

            base.OnShutdown();
        }

        /// <summary>
        /// Closes the host if the worker has opened it; the worker's own Close afterwards does
        /// nothing more.
        /// </summary>
        private void CloseServiceHost()
        {
            ServiceHost host = serviceHost;
            if (host != null && host.State == CommunicationState.Opened)
            {
                host.Close();
            }
        }

        private void CheckForFasterBackgroundThreads()
        {
            try
            {
                string iniPath = Path.Combine(SutGlobals.ServiceDataFolder, "SpeedupBackgroundThreads");
                // Only the file's presence matters; its content is never read.
                if (File.Exists(iniPath))
                {
                    DataManager.Instance.CycleTimeSaveWorker = 10 * 1000;
                    DataManager.Instance.CycleTimeUploadWorker = 15 * 1000;
                }
            }
            catch (Exception ex)
            {
                // A failure here only leaves the default cycle times in place, and the start
                // continues.
                Global.Log.Error("CheckForFasterBackgroundThreads: exception caught", ex);
            }
        }

        private void HandlerWcfServiceWorker(object sender, DoWorkEventArgs e)
        {
            try
            {
                Global.Log.Info("HandlerWcfServiceWorker: started, preparing to start WCF service");

                // let's have a look at some environment values, esp. our current working directory:
                string currentDir = Directory.GetCurrentDirectory();
                Global.Log.Info("HandlerWcfServiceWorker: current working dir is " + currentDir);

                // let's have a look where our executable was started from
                string executableFilePath = Assembly.GetExecutingAssembly().Location;
                string dir = Path.GetDirectoryName(executableFilePath);
                Global.Log.Info("HandlerWcfServiceWorker: executing exe dir is " + dir);

                // A local-machine named-pipe address. Clients must use this same URI with the
                // ISutService contract.
                string wcfUrlToHost = SutGlobals.ServiceAddress;
                var interfaceImpl = new SutServiceImpl();

                // Passing an instance requires the Single instance mode declared on
                // SutServiceImpl, so every client call reaches this one object.
                serviceHost = new ServiceHost(interfaceImpl);

                // Transport mode applies Windows authentication to the pipe connection.
                NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
                serviceHost.AddServiceEndpoint(typeof(ISutService), binding, wcfUrlToHost);

                Global.Log.Info("HandlerWcfServiceWorker: opening WCF service at " + wcfUrlToHost + " ...");
                serviceHost.Open();
                Global.Log.Info("HandlerWcfServiceWorker: WCF service is open now");

                // Keeps the worker thread alive while the host is open; OnStop and OnShutdown close
                // the host too, before they save.
                while (!_stopWcfServiceWorkerAsap)
                {
                    Thread.Sleep(10 * 1000);
                }

                Global.Log.Info("HandlerWcfServiceWorker: leaving while loop, now closing serviceHost ...");
                serviceHost.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including a failed Open, is only logged, and the service keeps
                // running without the endpoint.
                Global.Log.Error("HandlerWcfServiceWorker: exception caught", ex);
            }
        }

        private void LogEnvironment()
        {
            // Each value is padded to 50 characters, so the log lines have a uniform width.
            int PAD_VALUES_TO = 50;
            AssemblyName assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName();

            Global.Log.Info("--------------------------------------------------------------------------");
            Global.Log.Info("SutService.exe version: " + assemblyName.Version.ToString().PadRight(PAD_VALUES_TO));
            Global.Log.Info("OS version:             " + System.Environment.OSVersion.ToString().PadRight(PAD_VALUES_TO));
            Global.Log.Info("OS friendly name:       " + RegistryUtilities.GetFriendlyOperatingSystemName().PadRight(PAD_VALUES_TO));
            Global.Log.Info("64 Bit OS:              " + System.Environment.Is64BitOperatingSystem.ToString().PadRight(PAD_VALUES_TO));
            Global.Log.Info("CLR version:            " + System.Environment.Version.ToString().PadRight(PAD_VALUES_TO));

            Global.Log.Info("User name:              " + System.Environment.UserName.PadRight(PAD_VALUES_TO));
            Global.Log.Info("User domain:            " + System.Environment.UserDomainName.PadRight(PAD_VALUES_TO));
            Global.Log.Info("Current culture:        " + Thread.CurrentThread.CurrentCulture.ToString().PadRight(PAD_VALUES_TO));
            Global.Log.Info("Current directory:      " + System.Environment.CurrentDirectory.PadRight(PAD_VALUES_TO));
            Global.Log.Info("Assembly directory:     " + Global.GetExecutingAssemblyDirectory().PadRight(PAD_VALUES_TO));
            Global.Log.Info("--------------------------------------------------------------------------");
        }

        /// <summary>
        /// Disposes the container created in InitializeComponent before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = SutGlobals.SutServiceName;
        }
    }
}
