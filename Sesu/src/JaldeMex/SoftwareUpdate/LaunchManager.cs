using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Windows;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Keeps one instance of SESU per user session. The first instance hosts IBackgroundSesu on a
    /// named pipe; a later start hands its command line to that instance and ends. The command
    /// line is carried out through the main window: "hidden" keeps the window hidden, "adgs" opens
    /// it with the Tests tab, no argument opens it.
    /// </summary>
    public static class LaunchManager
    {
        /// <summary>
        /// Runs SESU in the background, without opening the window.
        /// </summary>
        public const string ArgumentHidden = "hidden";

        /// <summary>
        /// Opens the window with the Tests tab.
        /// </summary>
        public const string ArgumentTestTab = "adgs";

        private static ServiceHost _serviceHost;
        private static string[] _ownCommandLine = new string[0];

        /// <summary>
        /// The window that carries out the command lines.
        /// </summary>
        public static ISesuMainWindow MainWindow { get; set; }

        /// <summary>
        /// The pipe of this user session's instance.
        /// </summary>
        private static string Address
        {
            get { return "net.pipe://localhost/JaldeMex/Sesu/Session" + Process.GetCurrentProcess().SessionId; }
        }

        /// <summary>
        /// Hands this start's command line to an instance that already runs; without one, this
        /// instance starts serving the pipe.
        /// </summary>
        public static SendCommandLineResult SendCommandLineToBackgroundSesu()
        {
            var factory = new ChannelFactory<IBackgroundSesu>(new NetNamedPipeBinding(), new EndpointAddress(Address));
            try
            {
                IBackgroundSesu runningSesu = factory.CreateChannel();
                if (runningSesu.Ping(Process.GetCurrentProcess().Id))
                {
                    bool taken = runningSesu.EvaluateCommandLine(Environment.GetCommandLineArgs());
                    Global.Log.Info("SendCommandLineToBackgroundSesu: command line handed to the running instance, differed from its own=" + taken);
                    ((IClientChannel)runningSesu).Close();
                    factory.Close();
                    return SendCommandLineResult.InstanceOfSESUFound;
                }
            }
            catch (EndpointNotFoundException)
            {
                Global.Log.Info("SendCommandLineToBackgroundSesu: no running instance found");
            }
            catch (Exception ex)
            {
                Global.Log.Error("SendCommandLineToBackgroundSesu: handing the command line failed", ex);
            }
            factory.Abort();

            return StartServer();
        }

        private static SendCommandLineResult StartServer()
        {
            try
            {
                _serviceHost = new ServiceHost(new BackgroundSesu());
                _serviceHost.AddServiceEndpoint(typeof(IBackgroundSesu), new NetNamedPipeBinding(), Address);
                _serviceHost.Open();
                Global.Log.Info("LaunchManager: serving " + Address);
                return SendCommandLineResult.NewServerCreated;
            }
            catch (Exception ex)
            {
                Global.Log.Error("LaunchManager: could not serve " + Address, ex);
                _serviceHost = null;
                return SendCommandLineResult.Failed;
            }
        }

        /// <summary>
        /// Stops serving the pipe, so that a new instance started now does not hand its command
        /// line back to this one.
        /// </summary>
        public static void StopServer()
        {
            if (_serviceHost != null)
            {
                _serviceHost.Abort();
                _serviceHost = null;
            }
        }

        /// <summary>
        /// Carries out this instance's own command line; the first element is the program's path.
        /// </summary>
        public static void EvaluateCommandLine(string[] args)
        {
            _ownCommandLine = args;
            CarryOut(args);
        }

        /// <summary>
        /// Carries out the command line handed over by a later start.
        /// </summary>
        /// <returns>true when it differs from this instance's own command line</returns>
        internal static bool EvaluateCommandLineOfOtherInstance(string[] args)
        {
            bool differs = !args.Skip(1).SequenceEqual(_ownCommandLine.Skip(1), StringComparer.OrdinalIgnoreCase);
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => CarryOut(args)));
            }
            else
            {
                CarryOut(args);
            }
            return differs;
        }

        private static void CarryOut(string[] args)
        {
            var arguments = args.Skip(1).ToList();
            Global.Log.Info("EvaluateCommandLine: arguments '" + string.Join(" ", arguments) + "'");
            if (MainWindow == null)
            {
                Global.Log.Error("EvaluateCommandLine: no main window");
                return;
            }

            if (arguments.Contains(ArgumentTestTab, StringComparer.OrdinalIgnoreCase))
            {
                MainWindow.UnhideTestTab();
                MainWindow.ShowWindow(false);
            }
            else if (!arguments.Contains(ArgumentHidden, StringComparer.OrdinalIgnoreCase))
            {
                MainWindow.ShowWindow(false);
            }
        }

        /// <summary>
        /// The service a later start of SESU calls on the pipe.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false)]
        internal sealed class BackgroundSesu : IBackgroundSesu
        {
            public bool Ping(int pid)
            {
                Global.Log.Info("BackgroundSesu: ping from process " + pid);
                return true;
            }

            public bool EvaluateCommandLine(string[] args)
            {
                return EvaluateCommandLineOfOtherInstance(args);
            }
        }
    }
}
