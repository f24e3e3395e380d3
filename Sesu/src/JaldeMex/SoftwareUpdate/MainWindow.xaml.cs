using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Win32;
using JaldeMex.SesuBrick;
using JaldeMex.SoftwareUpdate.Popups;
using JaldeMex.SoftwareUpdate.ViewModels;
using JaldeMex.SoftwareUpdate.ViewModels.TabHiddenUpdates;
using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;
using JaldeMex.SoftwareUpdate.Properties;
using System.Windows.Threading;
using System.Threading;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.ServiceModel;

namespace JaldeMex.SoftwareUpdate
{
    public partial class MainWindow : Window, ISesuMainWindow
    {
        #region Private Fields
        private TabUpdatesViewModel _updateViewModel;
        private TabSettingsViewModel _settingsViewModel;
        private TabHiddenUpdatesViewModel _hiddenUpdatesViewModel;
        private bool _settingTabWasSelcetedLast = false;
        private static DateTime _lastUnexpectedPingErrorUpload = DateTime.MinValue;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Singleton instance of this class.
        /// It is initialized as soon as MainWindow is loaded.
        /// </summary>
        internal static MainWindow Instance { get; private set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Create an instance of MainWindow.
        /// It also does the initial setup for Products and starts the
        /// check for updates.
        /// It also registers callbacks for download complete and inform on update.
        /// </summary>
        public MainWindow()
        {
            // Runs before any other initialization. On a detected mismatch or an exception it
            // shows a dialog and ends the process with exit code -2, so the constructor never
            // completes.
            DllIntegrityCheck();

            // Counters are initialized before InitializeComponent, so they exist before any event
            // handler below can fire.
            DataCollectorSut.InitializeProductCounters();

            // This is copied here from "BrandIdentity/Generated/Resources.xaml:1" as well,
            // because the VS2013 designer sometimes refuses to draw the GUI and the error
            // "An object reference is required for the non-static field, method, or property" is gone afterwards.
            // Reference: https://stackoverflow.com/questions/21478556
            Resources = Application.LoadComponent(new Uri("/BrandIdentity;component/Themes/Resources.xaml", UriKind.Relative)) as ResourceDictionary;
            InitializeComponent();

            // Routed through HandlerMainWindowClosing, which cancels the close and decides between
            // hiding the window and restarting hidden.
            Closing += HandlerMainWindowClosing;

            // SystemEvents handlers are static events and keep this window referenced for the
            // whole process lifetime.
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            SystemEvents.SessionEnded += SystemEvents_SessionEnded;
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        private void DllIntegrityCheck()
        {
            bool couldNotCheckIntegrityOfUsedDlls = false;

            try
            {
                var maliciousDlls = IntegrityCheckForUsedDlls.DllIntegrityCheck();
                if (maliciousDlls.Count > 0)
                {
                    ErrorDialog.ShowDllIntegrityErrorDialog(maliciousDlls);
                    Global.Log.Fatal("Application was killed, because integrity check for used Dll´s failed.");
                    foreach (var maliciousDll in maliciousDlls)
                    {
                        Global.Log.Fatal("Malicious Dll: " + maliciousDll);
                    }
                    couldNotCheckIntegrityOfUsedDlls = true;
                }
            }
            catch (Exception ex)
            {
                ErrorDialog.ShowUnhandledExceptionDialog();
                Global.Log.Fatal("Application was killed, because integrity check failed, with an exception." + ex);
                couldNotCheckIntegrityOfUsedDlls = true;
            }

            if (couldNotCheckIntegrityOfUsedDlls)
            {
                Environment.Exit(-2); // force application exit, because integrity was not validated for all Dll´s
            }
        }
        #endregion Constructors

        #region SystemEvents

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Global.Log.Info("+-+-+-+-+- PowerModeChanged: Mode=" + e.Mode);

            if (e.Mode == PowerModes.Suspend || e.Mode == PowerModes.Resume)
            {
                // Only suspend and resume are forwarded; other power modes are just logged.
                DownloadManager.RefreshHibernateEventTime(e.Mode);
            }
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            Global.Log.Info("SessionEnding: Reason=" + e.Reason + ", Cancel=" + e.Cancel);

            // Handle Session Ending events which may occur because of a user logoff or system shutdown.
            // The System allows up to 10 seconds to Handle a Session Ending event.
            // The Windows Server 2008 WS03 family and Vista have a hard timeout of 20 seconds.
            // Servers can extend their timeout to 60 seconds by Calling the Win32 API call ShutdownBlockReasonCreate().
            // Even with the 60 second timeout there is no guarantee that handling will always be allowed to complete.
            // NT services (Windows NT 4.0 and above) are allowed 20 seconds before they need to handle session or system ending events.
            // Windows 95 and above give user-mode application 5 seconds to handle the event.
            // Reference: http://msdn.microsoft.com/en-us/library/microsoft.win32.systemevents.sessionending.aspx
            DownloadManager.StopAllDownloads();

            // Waits at most about 1.5 s, polling every 100 ms, so a download that does not stop
            // cannot block logoff. IsBusy may therefore still be true when the wait ends, which
            // the log line below records.
            var start = DateTime.Now;
            while (DownloadManager.IsBusy)
            {
                // This blocks the thread raising SessionEnding while it waits.
                System.Threading.Thread.Sleep(100);

                if ((DateTime.Now - start).TotalMilliseconds > 1500)
                {
                    break;
                }
            }
            Global.Log.Info("SessionEnding: DownloadManager.IsBusy=" + DownloadManager.IsBusy);
        }

        private void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            Global.Log.Info("SessionEnded: Reason=" + e.Reason);
        }

        #endregion SystemEvents

        public IntPtr GetWindowHandle()
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            return helper.Handle;
        }


        public void ShowWindow(bool setAllUpdatesToAlreadySeen)
        {
            Global.Log.Info("Opening MainWindow, setAllUpdatesToAlreadySeen=" + setAllUpdatesToAlreadySeen);

            if (setAllUpdatesToAlreadySeen)
            {
                UpdateManagerPersistent.SetAllUpdatesToAlreadySeen();
                SystrayManager.HideIcon();
            }
            // Always switches to the first tab, the updates tab, on every open.
            SesuTabControl.SelectedIndex = 0;
            // The update state is rebuilt only when the window was hidden, so an already open
            // window keeps its current view models and selections.
            if (!this.IsVisible)
            {
                Global.Log.Info("MainWindow was not open, create new UpdateViewModels");
                _updateViewModel.UpdateCurrentState(true);
            }
            else
            {
                Global.Log.Info("MainWindow was already open, do not create new UpdateVieModels");
            }

            this.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Normal;
            this.ShowInTaskbar = true;
            // Setting Visible and Normal alone may not raise the window over others, so a native
            // call forces it to the front.
            NativeMethods.BringToForeground(this);    // Bring Window to the Front even if Application.ActivateApplication was done
        }

        public void UnhideTestTab()
        {
            TestsTab.Visibility = Visibility.Visible;
            // Removed first, so that calling this again keeps a single subscription.
            KeyboardGrabber.SpecialKeyPressed -= HandlerKeyboardGrabberSpecialKeyPressed;
            KeyboardGrabber.SpecialKeyPressed += HandlerKeyboardGrabberSpecialKeyPressed;
        }

        public void UnhideHiddenUpdateTab()
        {
            this.HiddenUpdatesTab.Visibility = Visibility.Visible;
        }

        public void HideHiddenUpdateTab()
        {
            this.HiddenUpdatesTab.Visibility = Visibility.Collapsed;
            // Moves the selection away in case the collapsed hidden-updates tab was the one
            // selected.
            this.UpdatesTab.IsSelected = true;
        }

        public void ShowAbout()
        {
            ShowWindow(false);
            SettingsTab.IsSelected = true;
            // Content and its DataContext may not be set yet. Each cast is checked, and the
            // request is silently dropped when either is missing.
            UserControl data = SettingsTab.Content as UserControl;
            if (data != null)
            {
                TabSettingsViewModel viewModel = data.DataContext as TabSettingsViewModel;
                if (viewModel != null)
                {
                    viewModel.ShowAbout();
                }
            }
        }

        public void ShowProxySettings()
        {
            ShowWindow(false);
            SettingsTab.IsSelected = true;
            UserControl data = SettingsTab.Content as UserControl;
            if (data != null)
            {
                TabSettingsViewModel viewModel = data.DataContext as TabSettingsViewModel;
                if (viewModel != null)
                {
                    viewModel.ShowProxySettings();
                }
            }
        }

        public void ShowDownloadSettings()
        {
            ShowWindow(false);
            SettingsTab.IsSelected = true;
            UserControl data = SettingsTab.Content as UserControl;
            if (data != null)
            {
                TabSettingsViewModel viewModel = data.DataContext as TabSettingsViewModel;
                if (viewModel != null)
                {
                    viewModel.ShowDownloadSettings();
                }
            }
        }

        public void StartDownload()
        {            
            // Passing true marks all updates as seen and hides the tray icon before the download
            // is queued.
            ShowWindow(true);
            UpdatesTab.IsSelected = true;
            UserControl data = UpdatesTab.Content as UserControl;
            if (data != null)
            {
                var viewModel = data.DataContext as TabUpdatesViewModel;
                if (viewModel != null)
                {                   
                    viewModel.AddUpdatesToQueueAndStartDownload();
                }
            }
        }

        public void StartInstall(string updateId)
        {
            // Unlike the other entry points, this does not call ShowWindow, so the install can
            // start while the window stays hidden.
            UpdatesTab.IsSelected = true;

            ForcedUpdateViewModel forcedViewModel = null;
            if (TabUpdatesViewModel.Instance != null)
            {
                // A current forced update takes precedence. The requested id must match it, or
                // nothing is installed.
                forcedViewModel = TabUpdatesViewModel.Instance.GetForcedUpdateViewModelIfCurrent;
                if (forcedViewModel != null)
                {
                    if (forcedViewModel.ForcedUpdate.Id != updateId)
                    {
                        Global.Log.Error("StartInstall: unexpected Update Ids, param=" + updateId + ", in ForcedUpdateVM=" + forcedViewModel.ForcedUpdate.Id);
                        return;
                    }

                    if (forcedViewModel.StartInstall.CanExecute(null) == false)
                    {
                        Global.Log.Error("StartInstall: CanExecute is false for ForcedUpdate");
                        return;
                    }
                    forcedViewModel.StartInstall.Execute(null);
                    return;
                }
            }

            // TabUpdatesViewModel.Instance is used here without the null check above, so this path
            // assumes it exists.
            var availableUpdates = TabUpdatesViewModel.Instance.GetUpdatesAvailableViewModel;
            UpdateViewModel updateViewModel = null;
            foreach (UpdateViewModel viewModel in availableUpdates.AvailableUpdates)
            {
                // Matches only on the first UpdateInfo entry of each view model, which has to be
                // non-empty.
                if (viewModel.UpdateInfo[0].Id == updateId)
                {
                    updateViewModel = viewModel;
                    break;
                }
            }
            if (updateViewModel == null)
            {
                Global.Log.Error("StartInstall: no UpdateViewModel found for updateId=" + updateId);
                return;
            }

            if (updateViewModel.Install.CanExecute(null) == false)
            {
                Global.Log.Error("StartInstall: CanExecute is false for UpdateViewModel with updateId=" + updateId);
                return;
            }
            updateViewModel.Install.Execute(null);
        }

        public void CheckAgainForUpdates()
        {
            ShowWindow(true);
            UpdatesTab.IsSelected = true;
            UserControl data = UpdatesTab.Content as UserControl;
            if (data != null)
            {
                var viewModel = data.DataContext as TabUpdatesViewModel;
                // The recheck runs only if a check is allowed right now; otherwise the window just
                // opens on the updates tab.
                if ((viewModel != null) && viewModel.CanReCheckForUpdates())
                {
                    viewModel.ReCheckForUpdates.Execute(null);
                }
            }
        }

        /// <summary>
        /// Checks whether the Sesu window is open. This states also true, if it is open and busy.
        /// Used by UpdateManager.
        /// Important: reentrant safe, because UpdateManager may be called from BackgroundWorker of UpdateManager
        /// </summary>
        public static bool IsMainWindowClosed {
            get
            {
                // Defaults to closed, so with no Instance yet the getter reports closed without
                // touching the dispatcher.
                bool isClosed = true;
                if (Instance != null)
                {
                    // Visibility and tab selection are read on the UI thread. When no Application
                    // exists, as in unit tests, the lambda runs inline on the calling thread. A
                    // window showing the Tests tab counts as closed, so background checks and
                    // automatic downloads still run while testing.
                    Action act = () => { isClosed = !Instance.IsVisible || Instance.TestsTab.IsSelected; };
                    if (Application.Current != null)
                    {
                        // Invoke blocks the calling worker until the UI thread has evaluated the
                        // lambda, so isClosed is set before it is returned.
                        Application.Current.Dispatcher.Invoke(act);
                    }
                    else
                    {
                        act();
                    }
                }
                return isClosed;
            }
        }

        public bool IsBackgroundCheckForUpdatesAllowed()
        {
            // Background checks are skipped while the window is open or a download is running.
            return IsMainWindowClosed && (! DownloadManager.IsBusy);
        }

        public CultureInfo GetPreferredGuiCulture()
        {
            var ls = new LanguageSetting();
            return ls.Language;
        }

        #region Event-Callbacks from other Classes

        public void CallHandlerMainWindowLoadedForUnitTestsOnly()   // should be private (temporary test variant)
        {
            HandlerMainWindowLoaded(null, null);
        }

        #endregion

        #region Event-Handlers

        private void HandlerKeyboardGrabberSpecialKeyPressed(object sender, EventArgs e)
        {
            ShowWindow(false);
        }

        /// <summary>
        /// Gets called when the user closed the main window: close via the X (that is always possible)
        /// instead of the windows close button (which may be disabled)
        /// </summary>
        internal void HandlerMainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled first, so that if anything below throws, the window stays alive
            // instead of closing the application. Only RestartOrHideSesu can let the close go
            // through.
            e.Cancel = true;

            try
            {
                // Reloads the persisted value, falling back to "3", so that an unsaved invalid
                // edit in the settings view is validated against what is stored rather than what
                // was typed.
                TabSettingsViewModel.Instance.DownloadSettings.MinimumDiskSpace = RegistryUtilities.ReadSettingFromRegistry(RegistryKeys.RegistryKeyMinimumFreeDiskSpaceSetting, "3");
                TabSettingsViewModel.Instance.ShowNotificationSettings();

                bool result = TabSettingsViewModel.Instance.DownloadSettings.ValidateInput(TabSettingsViewModel.Instance.DownloadSettings.MinimumDiskSpace);

                if (result == false)
                {
                    TabSettingsViewModel.Instance.ShowDownloadSettings();
                    bool revertMinimumDiskSpace = WarningDialog.ShowInvalidSettingWarningDialog();

                    // If the user declines the revert, e.Cancel stays true and the window stays
                    // open on the download settings so the value can be corrected.
                    if (revertMinimumDiskSpace)
                    {
                        // Write back the default value
                        TabSettingsViewModel.Instance.DownloadSettings.ResetSettings();
                        e.Cancel = RestartOrHideSesu();
                    }

                }
                else
                {
                    e.Cancel = RestartOrHideSesu();
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("Failed to read/write the current minimum disk space setting after closing the main window. Exception:", ex);
            }


            if (DownloadManager.IsBusy)
            {
                Global.Log.Info("Close MainWindow during ongoing download");
            }
            else
                if (UpdateManager.IsCheckForUpdatesOngoing && (Application.Current != null))
            {
                Global.Log.Info("Close MainWindow during checking for updates");
            }
        }

        private bool RestartOrHideSesu()
        {
            bool doCancelClosingOfMainWindow = true;

            // Only when the last check found updates does the window really close, after starting
            // a hidden restart. In every other case it hides, so background tasks keep running.
            if (UpdateManager.LastCheckForUpdatesResult == CheckForUpdatesResult.Succeeded && UpdateManager.AvailableUpdates.Count > 0)
            {
                // Restart SESU with command line hidden
                RestartSesu.RestartSesuWithArguments(LaunchManager.ArgumentHidden);
                // Returning false lets the pending close proceed while the restarted instance
                // takes over.
                doCancelClosingOfMainWindow = false;
            }
            else
            {
                // Hide this window, but continue to live so other tasks continue to be executed
                Hide();
            }
            // True keeps the close cancelled, because the window was only hidden.
            return doCancelClosingOfMainWindow;
        }

        private void HandlerMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Keeps the window hidden during startup; ShowWindow later makes it visible on
            // request.
            this.Visibility = Visibility.Hidden;   // this is needed until the application sets it to Visible

            if (Application.Current != null)
            {
                // The empty delegate at Background priority blocks until the dispatcher has
                // drained all higher-priority work, such as layout and render of the hidden
                // window, before startup continues.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(
                    delegate
                    {
                    }
                    ));
            }

            // Whilst running, this MainWindow object is not garbage collected, because it is run via App.xaml:Startup which does the same as
            // Application.Run(window).
            LogEnvironment();

            // Activate some Http settings.
            // Note that this wrapper initializes a static property of that class, too.
            // !Important: This have to be once and before SOAP or any other HTTPS like WebClient.DownloadString(...) is used in Sesu.
            InternetUtilities.EnableTls12();

            // Tab view models are singletons. The data contexts are assigned here, on load, rather
            // than in XAML.
            _updateViewModel = TabUpdatesViewModel.Instance;                        // this initialization is needed in UnitTests, not in Sesu
            TestsTab.DataContext = new TabTestsViewModel();
            TestsTab.Visibility = Visibility.Collapsed;
            HiddenUpdatesTab.Visibility = Visibility.Collapsed;
            UpdatesTab.DataContext = _updateViewModel;
            Popups.PopupViewModel.Instance.MainWindow = this;

            SystrayManager.MainWindow = this;
            SystrayManager.InitializeEvents();

            LaunchManager.MainWindow = this;

            UpdateManager.MainWindow = this;
            // Instance is set before SendCommandLineToBackgroundSesu and the event subscriptions,
            // so IsMainWindowClosed already sees this window when callbacks fire.
            if (Instance != null)
            {
                Global.Log.Error("HandlerMainWindowLoaded: Instance of MainWindow should not be set twice");
            }
            Instance = this;

            // before any additional processes of a cli is started, check whether an instance of SESU is already running
            // and relay the startup parameters to it ...
            var result = LaunchManager.SendCommandLineToBackgroundSesu();
            Global.Log.Info("HandlerMainWindowLoaded: result from SendCommandLineToBackgroundSesu was " + result);
            // Another running instance received this command line. Exit code 1 ends this process
            // before any update check or cyclic timer is started.
            if (result == SendCommandLineResult.InstanceOfSESUFound)
            {
                // .. and then quit:
                Global.Log.Info("HandlerMainWindowLoaded: exiting now ...");
                Environment.Exit(1);
            }

            // Command line contains the first parameter as the path to the executable!
            LaunchManager.EvaluateCommandLine(Environment.GetCommandLineArgs());

            // Handlers are attached before the first check starts, so an early InformOnUpdate or
            // failure event is not missed.
            DownloadManager.DownloadWorkerCompleted += HandlerDownloadManagerDownloadWorkerCompleted;
            UpdateManager.InformOnUpdate += HandlerUpdateManagerInformOnUpdate;
            UpdateManager.InformOnCheckForUpdatesFailed += HandlerUpdateManagerInformOnCheckForUpdatesFailed;

            UpdateManager.UseConfiguredProducts();
            UpdateManager.StartNewCheckForUpdates();

            _settingsViewModel = TabSettingsViewModel.Instance;
            SettingsTab.DataContext = _settingsViewModel;

            LanguageSetting.LanguageChanged += LanguageSetting_LanguageChanged;

            // Needs _settingsViewModel, so it has to follow the assignment from
            // TabSettingsViewModel.Instance above.
            UpdateManager.StartCyclicCheckForUpdates(_settingsViewModel.NotificationSettings, _settingsViewModel.DownloadBehaviour);

            TabTestsViewModel viewModelTest = TestsTab.DataContext as TabTestsViewModel;
            if (viewModelTest != null)
            {
                viewModelTest.RefreshCycleTime();
            }
            // Hidden Updates
            _hiddenUpdatesViewModel = TabHiddenUpdatesViewModel.Instance;
            HiddenUpdatesTab.DataContext = _hiddenUpdatesViewModel;

            SetWindowTitle();
        }

        public static void LogEnvironment()
        {
            // Pads each value to 50 characters so the log lines form aligned columns.
            const int maxColumnLengthOfLogInfoName = 50;

            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            Global.Log.Info("----------------------------------------------------------------------");
            Global.Log.Info("Sesu.exe version:   " + assembly.Version.ToString().PadRight(maxColumnLengthOfLogInfoName));
            Global.Log.Info("OS version:         " + Environment.OSVersion.ToString().PadRight(maxColumnLengthOfLogInfoName));
            Global.Log.Info("OS friendly name:   " + RegistryUtilities.GetFriendlyOperatingSystemName().PadRight(maxColumnLengthOfLogInfoName));
            Global.Log.Info("64 Bit OS:          " + Environment.Is64BitOperatingSystem.ToString().PadRight(maxColumnLengthOfLogInfoName));
            Global.Log.Info("CLR version:        " + Environment.Version.ToString().PadRight(maxColumnLengthOfLogInfoName));
            Global.Log.Info("User name:          " + Environment.UserName.PadRight(maxColumnLengthOfLogInfoName));
            Global.Log.Info("User domain:        " + Environment.UserDomainName.PadRight(maxColumnLengthOfLogInfoName));
            Global.Log.Info("Current culture:    " + Thread.CurrentThread.CurrentCulture.ToString().PadRight(maxColumnLengthOfLogInfoName));
            // A failure reading the connection details is logged as an error and does not stop
            // startup. The remaining directory lines and the closing separator are then skipped.
            try
            {
                using (var sesu = new SesuConnect(new System.IO.DirectoryInfo(JaldeMex.SesuBrick.Constants.FncStoragePath)))
                {
                    Global.Log.Info("FNC client Id:      " + sesu.ClientId.PadRight(maxColumnLengthOfLogInfoName));
                    Global.Log.Info("FNC API version:    " + sesu.Version.PadRight(maxColumnLengthOfLogInfoName));
                    Global.Log.Info("FNC storage path:   " + sesu.StoragePath.PadRight(maxColumnLengthOfLogInfoName));
                }
                Global.Log.Info("Current directory:  " + Environment.CurrentDirectory.PadRight(maxColumnLengthOfLogInfoName));
                Global.Log.Info("Assembly directory: " + Global.GetExecutingAssemblyDirectory().PadRight(maxColumnLengthOfLogInfoName));
                Global.Log.Info("----------------------------------------------------------------------");
            }
            catch (Exception e)
            {
                Global.Log.Error(e.Message);
            }
        }

        private void LanguageSetting_LanguageChanged(object sender, EventArgs e)
        {            
        }

        private void SetWindowTitle()
        {
            string title = SoftwareUpdate.Properties.Resources.General_SesuProductName;
            NotificationServer server = UpdateManager.Server;
            var fncServer = SesuConnect.GetServerUrl(server);
            // Marks non-production servers in the title. Any URL other than the two known ones is
            // shown in full, in parentheses.
            if (fncServer.Equals(SesuConnect.GetServerUrl(NotificationServer.Preproduction), StringComparison.OrdinalIgnoreCase))
            {
                title += " (PreProduction)";
            }
            else if (!fncServer.Equals(SesuConnect.GetServerUrl(NotificationServer.Production), StringComparison.OrdinalIgnoreCase))  //Not necessary. It should always be the default url.
            {
                title += " (" + fncServer + ")";
            }
            this.Title = title;
        }

        private void HandlerUpdateManagerInformOnUpdate(object sender, InformOnUpdateEventArgs e)
        {
            //Do nothing, If the GUI is not closed or there are no downloads
            Global.Log.Info("HandlerUpdateManagerInformOnUpdate: Kind=" + e.Kind);
            // Without an Application, as in unit tests, the event is only logged.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(
                    delegate
                    {
                        // Popups appear only while the window counts as closed, which includes the
                        // Tests tab being shown.
                        if (IsMainWindowClosed)
                        {
                            PopupManager.Instance.InformOnUpdates(e.Kind, TabSettingsViewModel.Instance.DownloadBehaviour.IsCheckedAutomaticDownload);
                        }
                    }
                ));
            }
        }

        private void HandlerUpdateManagerInformOnCheckForUpdatesFailed(object sender, EventArgs e)
        {
            Global.Log.Info("HandlerUpdateManagerInformOnCheckForUpdatesFailed");
            // Like the other handlers, this one skips the popup when there is no application.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    PopupManager.Instance.ShowCheckForUpdatesFailed();
                }));
            }
        }

        /// <summary>
        /// If the GUI is closed, downloads will be started for all allowed implicit downloads of the currently available Updates.
        /// (which are all in this Sesu Client, not only the currently displayed ones).
        /// </summary>
        /// <returns>true, if downloads for all allowed implicit download found Updates were started, false otherwise</returns>
        public bool StartAllImplicitAllowedDownloads()
        {
            bool anyDownloadWasStarted = false;

            if (IsMainWindowClosed)
            {
                // Check for valid connection before automatic download
                string warning;
                bool isFncServerReachable = InternetUtilities.IsProductionFncServerReachable(out warning);
                // The warning is uploaded at most once per 24 hours, counted in local time since
                // the last upload. _lastUnexpectedPingErrorUpload starts at MinValue, so the first
                // warning always qualifies.
                if (!string.IsNullOrEmpty(warning) && (DateTime.Now - _lastUnexpectedPingErrorUpload > new TimeSpan(24, 0, 0)) && (DataCollector.LastInstanciated != null))
                {
                    // This log is strangely missing, it is not contained in any dump, too, but as custom profile value
                    DataCollector.LastInstanciated.EnqueueRuntimeProfileValue(DataCollector.UnexpectedPingError, warning);
                    _lastUnexpectedPingErrorUpload = DateTime.Now;
                }
                // Automatic downloads start only when the server answers. An unreachable server
                // returns false without touching the view models.
                if (isFncServerReachable)
                {
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(
                            delegate
                            {
                                // View models are changed on the UI thread, because this method
                                // may be called from a background worker.
                                anyDownloadWasStarted = StartAllImplicitAllowedDownloadsInternal();
                            }));
                    }
                    else
                    {
                        anyDownloadWasStarted = StartAllImplicitAllowedDownloadsInternal();
                    }
                }
                else
                {
                    Global.Log.Info("StartAllImplicitAllowedDownloads: ProductionFncServer not reachable");
                }
            }
            else
            {
                Global.Log.Info("StartAllImplicitAllowedDownloads: GUI was open, so no downloads started");
            }

            return anyDownloadWasStarted;
        }

        private bool StartAllImplicitAllowedDownloadsInternal()
        {
            bool anyDownloadWasStarted = false;
            var availableUpdates = TabUpdatesViewModel.Instance.GetUpdatesAvailableViewModel;
            if (availableUpdates.CountAllUpdatesAllowedForImplicitDownload() > 0)
            {
                // Selects every update allowed for implicit download, across the whole client and
                // not only the updates on display, before the download button state is checked.
                availableUpdates.CheckAllUpdatesAllowedForImplicitDownload();
                if (TabUpdatesViewModel.Instance.CanExecuteDownloadButton())
                {
                    TabUpdatesViewModel.Instance.AddUpdatesToQueueAndStartDownload();
                    anyDownloadWasStarted = true;
                }
                else
                {
                    Global.Log.Error("StartAllImplicitAllowedDownloadsInternal: CanExecute was false for StartDownload");
                }
            }
            else
            {
                Global.Log.Info("StartAllImplicitAllowedDownloadsInternal: no Updates found that can be downloaded implicitly");
            }

            return anyDownloadWasStarted;
        }

        private void HandlerDownloadManagerDownloadWorkerCompleted(object sender, EventArgs e)
        {
            // If the Sesu window is hidden here, a download for an implicit download was started: It finished now.
            // The GUI update of this '(available) updates have been changed' event is handled below inside this
            // Download-finished-event handler.
            if (UpdateManager.IsWaitingForImplicitDownloadToFinishCyclicCheck)                
            {
                UpdateManager.FinalizeCyclicCheckForUpdates();
            }
        }

        public void MainWindowTabEnable(bool enable)
        {
            if(enable == false)
            {
                // Disabling leaves the Settings tab usable, so the user can still reach and
                // correct the settings.
                foreach (TabItem tab in SesuTabControl.Items)
                {
                    if (tab != SettingsTab)
                        tab.IsEnabled = false;
                }
            }
            else
            {
                foreach (TabItem tab in SesuTabControl.Items)
                {
                    tab.IsEnabled = true;
                }
            }
        }

        #endregion Event-Handlers

        /// <summary>
        /// Called when <see cref="TabControl"/> selection changed.
        /// </summary>
        /// /// <remarks> We neeed to validate the <see cref="SettingsBaseViewModel.IsInputValid"/> every time we move to the Settings tab.</remarks>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Reassigning the current settings view to itself is what triggers the input
            // validation each time the Settings tab is entered.
            if (SettingsTab.IsSelected && (_settingTabWasSelcetedLast == false))
            {
                SettingsBaseViewModel viewModel = TabSettingsViewModel.Instance.CurrentSettingsView;
                TabSettingsViewModel.Instance.CurrentSettingsView = viewModel;
            }

            // Leaving Settings for Updates rechecks the updates that failed for lack of disk
            // space, since the minimum free disk space setting may have changed.
            if (_settingTabWasSelcetedLast && UpdatesTab.IsSelected)
            {
                TabUpdatesViewModel.Instance.RecheckUpdatesWithDiskspaceErrors();
            }

            if (SettingsTab.IsSelected)
            {
                _settingTabWasSelcetedLast = true;
            }
            else
            {
                _settingTabWasSelcetedLast = false;
            }
        }
    }
}
