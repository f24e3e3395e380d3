/*
 * Backs a WPF test tab that shows update-manager state and offers commands that change it by hand.
 * Read-only properties pull values from UpdateManager, UpdateManagerPersistent and
 * UpdateManagerStatistic on each get, so the view only sees a change when OnPropertyChanged is
 * raised for that property name. The constructor subscribes to the check-progress, check
 * start/stop and persistent-save events, and their handlers raise those notifications. Command
 * handlers raise their own notifications after each change. Several handlers write persistent
 * state and then call Save.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;
using JaldeMex.SesuBrick;
using JaldeMex.SesuDataCollectorBrick;

// ReSharper disable CheckNamespace

namespace JaldeMex.SoftwareUpdate.ViewModels
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Holds only the popup choices and the last progress values itself; every other value shown is
    /// read from the manager classes.
    /// </summary>
    class TabTestsViewModel : TabUpdates.BaseViewModel
    {
        public TabTestsViewModel()
        {
            // These handlers are the only route by which check progress and save events reach the
            // view's bindings.
            UpdateManager.StartOrStopCheckForUpdates += UpdateManager_StartOrStopCheckForUpdates;
            UpdateManager.ProgressCheckForUpdates += UpdateManager_ProgressCheckForUpdates;
            UpdateManagerPersistent.SavePerformed += UpdateManagerPersistent_SavePerformed;

            // Popup test defaults: the three kind filters start on, while
            // ShowPopupOnlyForDownloaded keeps its default of false.
            ShowPopupForNewCritical = ShowPopupForAvailableCritical = ShowPopupForNewNormal = true;
        }

        public bool IsCheckForUpdatesRunning => UpdateManager.IsCheckForUpdatesOngoing;

        /// <summary>
        /// No event refreshes this value; the view updates only after RefreshCycleTime. For a cycle
        /// time of 60 the text is "Cycle time: 60s".
        /// </summary>
        public string CycleTimeInSec => @"Cycle time: " + UpdateManager.CycleTimeInSec + @"s";

        public void RefreshCycleTime()
        {
            OnPropertyChanged("CycleTimeInSec");
        }

        /// <summary>
        /// The label names the opposite of the current timer state, so OnToggleCyclicTimer must
        /// raise a change for it after toggling.
        /// </summary>
        public string NextActionCyclicTimer => UpdateManager.IsCyclicTimerActive ? @"Stop cyclic timer" : @"Start cyclic timer";

        /// <summary>
        /// Set only by UpdateManager_ProgressCheckForUpdates; it keeps the last reported product
        /// until the next progress event.
        /// </summary>
        public string CurrentProduct
        {
            get;
            private set;
        }

        public int Progress
        {
            get;
            private set;
        }

        /// <summary>
        /// Invariant formatting keeps these timestamps in one culture-neutral form whatever the
        /// user's locale.
        /// </summary>
        public string LastNewCritical => UpdateManagerPersistent.LastInfoOnNewCriticalUpdates.ToString(CultureInfo.InvariantCulture);

        public string LastAvailableCritical => UpdateManagerPersistent.LastInfoOnAvailableCriticalUpdates.ToString(CultureInfo.InvariantCulture);

        public string LastNewNormal => UpdateManagerPersistent.LastInfoOnNewNormalUpdates.ToString(CultureInfo.InvariantCulture);

        public string LastSuccessfulCheck => UpdateManager.LastSuccessfulCheckForUpdatesEndTime.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// The setter saves at once, so a value entered in the view does not wait for some later
        /// save.
        /// </summary>
        public int FailedCounter
        {
            get { return UpdateManagerPersistent.CheckForUpdatesFailedCounter; }
            set
            {
                UpdateManagerPersistent.CheckForUpdatesFailedCounter = value;
                UpdateManagerPersistent.Save();
            }
        }

        /// <summary>
        /// Unparsable text is silently ignored and nothing is saved, so the getter keeps showing
        /// the old timestamp. Parsing uses the invariant culture the getter formats with.
        /// </summary>
        public string FailedLastIncreased
        {
            get { return UpdateManagerPersistent.CheckForUpdatesFailedLastIncreased.ToString(CultureInfo.InvariantCulture); }
            set
            {
                DateTime d;
                if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                {
                    UpdateManagerPersistent.CheckForUpdatesFailedLastIncreased = d;
                    UpdateManagerPersistent.Save();
                }
            }
        }

        /// <summary>
        /// Each read of a command property builds a new RelayCommand; the handlers keep no state,
        /// so every instance behaves the same.
        /// </summary>
        public ICommand ToggleCyclicTimer => new RelayCommand(OnToggleCyclicTimer);

        public ICommand ThrowUnhandledException => new RelayCommand(OnThrowUnhandledException);

        void OnThrowUnhandledException()
        {
            // Thrown on purpose and not caught here, so it propagates out of the command handler.
            throw new InvalidOperationException();
        }

        void OnToggleCyclicTimer()
        {
            UpdateManager.ToggleCyclicTimer();
            OnPropertyChanged("NextActionCyclicTimer");
        }

        public ICommand SetAllUpdatesToNew => new RelayCommand(OnSetAllUpdatesToNew);

        /// <summary>
        /// Order matters: persistent flags are reset first, then PrepareFetchedUpdatesForUse runs,
        /// and only then is the updates tab refreshed as if a new update were available; the last
        /// step selects the Tests tab.
        /// </summary>
        void OnSetAllUpdatesToNew()
        {
            UpdateManagerPersistent.SetAllUpdatesToNew();
            UpdateManager.PrepareFetchedUpdatesForUse();
            TabUpdatesViewModel.Instance.RefreshGui(CheckForUpdatesResult.NewUpdateAvailable);
            MainWindow.Instance.TestsTab.IsSelected = true;
        }

        public ICommand ClearDownloadPaths => new RelayCommand(OnClearDownloadPaths);

        /// <summary>
        /// This handler and the next two each change persistent data and then call Save so the
        /// change is stored.
        /// </summary>
        void OnClearDownloadPaths()
        {
            UpdateManagerPersistent.ClearLastSuccessfulDownloadPaths();
            UpdateManagerPersistent.Save();
        }

        public ICommand DeleteDownloadedFiles => new RelayCommand(OnDeleteDownloadedFiles);

        void OnDeleteDownloadedFiles()
        {
            UpdateManagerPersistent.DeleteDownloadedFiles();
            UpdateManagerPersistent.Save();
        }


        public ICommand ResetAllImplicitDownloadErrors => new RelayCommand(OnResetAllImplicitDownloadErrors);

        void OnResetAllImplicitDownloadErrors()
        {
            UpdateManagerPersistent.ResetAllImplicitDownloadErrors();
            UpdateManagerPersistent.Save();
        }

        public ICommand ResetLastSuccessfulCheckTime => new RelayCommand(OnResetLastSuccessfulCheckTime);

        void OnResetLastSuccessfulCheckTime()
        {
            // Only LastSuccessfulCheck is notified, because it is the one property that reads this
            // value.
            UpdateManager.ResetLastSuccessfulCheckForUpdatesEndTime();
            OnPropertyChanged("LastSuccessfulCheck");
        }

        public ICommand KillSesu => new RelayCommand(OnKillSesu);

        void OnKillSesu()
        {
            // Exit code 0 ends the whole application, not just this tab.
            Application.Current.Shutdown(0);
        }

        public ICommand RestartSesuCommand => new RelayCommand(OnRestartSesu);

        void OnRestartSesu()
        {
            RestartSesu.RestartSesuWithArguments(LaunchManager.ArgumentTestTab);
        }

        public ICommand ResetLastTime => new RelayCommand<string>(OnResetLastTime);

        /// <summary>
        /// "NC", "AC" or "NN" reset one timestamp, "ALL" matches all three checks, and any other
        /// value, including null, changes nothing. Each target is set to the same fixed early date,
        /// and its display property is notified.
        /// </summary>
        void OnResetLastTime(string which)
        {
            if (which == @"NC" || which == @"ALL")
            {
                UpdateManagerPersistent.LastInfoOnNewCriticalUpdates = new DateTime(1957, 2, 23);
                OnPropertyChanged("LastNewCritical");
            }
            if (which == @"AC" || which == @"ALL")
            {
                UpdateManagerPersistent.LastInfoOnAvailableCriticalUpdates = new DateTime(1957, 2, 23);
                OnPropertyChanged("LastAvailableCritical");
            }
            if (which == @"NN" || which == @"ALL")
            {
                UpdateManagerPersistent.LastInfoOnNewNormalUpdates = new DateTime(1957, 2, 23);
                OnPropertyChanged("LastNewNormal");
            }
        }

        public ICommand FireCyclicCheck => new RelayCommand(OnFireCyclicCheck);

        void OnFireCyclicCheck()
        {
            Global.Log.Info(@"OnFireCyclicCheck");
            // Runs the cyclic check at once, using the current notification and download settings
            // from the settings tab.
            UpdateManager.FireCyclicCheckTimerElapsed(TabSettings.TabSettingsViewModel.Instance.NotificationSettings, TabSettings.TabSettingsViewModel.Instance.DownloadBehaviour);
        }

        public ICommand ModifyFailedCounter => new RelayCommand<string>(OnModifyFailedCounter);

        /// <summary>
        /// "+" and "-" step the counter by one and "reset" sets it to zero; other text leaves the
        /// counter alone, but the change notification is still raised.
        /// </summary>
        void OnModifyFailedCounter(string how)
        {
            if (how == @"+")
            {
                UpdateManagerPersistent.CheckForUpdatesFailedCounter += 1;
            }
            if (how == @"-")
            {
                UpdateManagerPersistent.CheckForUpdatesFailedCounter -= 1;
            }
            if (how == @"reset")
            {
                UpdateManagerPersistent.CheckForUpdatesFailedCounter = 0;
            }
            OnPropertyChanged("FailedCounter");
        }

        public ICommand ModifyLastIncreased => new RelayCommand<string>(OnModifyLastIncreased);

        void OnModifyLastIncreased(string how)
        {
            try
            {
                // Shifting by one day throws ArgumentOutOfRangeException near DateTime.MinValue or
                // MaxValue; the catch logs it and the stored value stays unchanged.
                var differenceInDays = new TimeSpan(1, 0, 0, 0);
                if (how == @"+")
                {
                    UpdateManagerPersistent.CheckForUpdatesFailedLastIncreased += differenceInDays;
                }
                if (how == @"-")
                {
                    UpdateManagerPersistent.CheckForUpdatesFailedLastIncreased -= differenceInDays;
                }
                if (how == @"reset")
                {
                    UpdateManagerPersistent.CheckForUpdatesFailedLastIncreased = new DateTime(1957, 2, 23);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Warn(@"exception in OnModifyLastIncreased", ex);
            }

            // Raised even after a failure, so the view always rereads the stored value.
            OnPropertyChanged("FailedLastIncreased");
        }

        void UpdateManager_ProgressCheckForUpdates(object sender, ProgressCheckForUpdatesEventArgs eventArgs)
        {
            CurrentProduct = eventArgs.ProductDisplayName + @" - Version " + eventArgs.ProductVersion;
            // A total of 0 skips the division, and Progress keeps its previous value. Example:
            // product 2 of 8 gives 2/8 = 0.25, times 100, cast to 25.
            if (eventArgs.TotalNumberOfProducts > 0)
            {
                Progress = (int) (((double) eventArgs.CurrentProductNumber/eventArgs.TotalNumberOfProducts)*100);
            }
            OnPropertyChanged("CurrentProduct");
            OnPropertyChanged("Progress");
        }

        void UpdateManager_StartOrStopCheckForUpdates(object sender, StartOrStopCheckForUpdatesEventArgs e)
        {
            // The running flag changes on both start and stop; the timestamps are reread only once
            // a check has stopped.
            OnPropertyChanged("IsCheckForUpdatesRunning");
            if (e.WasStopped)
            {
                OnPropertyChanged("LastNewCritical");
                OnPropertyChanged("LastAvailableCritical");
                OnPropertyChanged("LastNewNormal");
                OnPropertyChanged("LastSuccessfulCheck");
            }
        }

        void UpdateManagerPersistent_SavePerformed(object sender, EventArgs e)
        {
            // LastSuccessfulCheck is not included because it is read from UpdateManager, not from
            // the persistent data.
            OnPropertyChanged("LastNewCritical");
            OnPropertyChanged("LastAvailableCritical");
            OnPropertyChanged("LastNewNormal");
        }

        public ICommand ShowAllUpdates => new RelayCommand(OnShowAllUpdates);

        void OnShowAllUpdates()
        {
            // Lists the available updates and then the hidden ones in a single message box.
            StringBuilder sb = new StringBuilder();
            sb.Append("\n--------- available Updates ----------\n");
            foreach (ISesuUpdate update in UpdateManager.AvailableUpdates)
            {
                AppendUpdateInfo(sb, update);
            }
            sb.Append("\n--------- hidden Updates ----------\n");
            foreach (ISesuUpdate update in UpdateManager.HiddenUpdates)
            {
                AppendUpdateInfo(sb, update);
            }
            MessageBox.Show(sb.ToString(), "All Updates", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        static void AppendUpdateInfo(StringBuilder sb, ISesuUpdate update)
        {
            // The month abbreviation uses the current culture, because no format provider is
            // passed.
            sb.Append(String.Format("\nId:{0}, Severity:{1}, AvailabilityDate:{2},",
                update.Id, update.Severity, update.AvailabilityDate.ToString("dd-MMM-yyyy")));
            sb.Append(String.Format("\n   Title:{0}",update.Title));
            sb.Append(String.Format("\n   IsNew:{0}, IsHidden:{1}, Size:{2},", 
                UpdateManagerPersistent.IsNew(update), UpdateManagerPersistent.IsHidden(update), update.DownloadSize));
            sb.Append(String.Format("\n   IsAllowedForImplicitDownload:{0}, ", 
                UpdateManagerPersistent.IsAllowedForImplicitDownload(update)));
            sb.Append(String.Format("\n   ProductDisplayName:{0},", update.ProductDisplayName));
            // History details are appended only when GetUpdateHistory returns one; otherwise the
            // entry ends after the product name.
            UpdateHistory updateHistory = UpdateManagerPersistent.GetUpdateHistory(update);
            if (updateHistory != null)
            {
                sb.Append(String.Format("\n   NumberImplicitDownloadErrors:{0},", updateHistory.NumberImplicitDownloadErrors));
                sb.Append(String.Format("\n   NumberNotFetchedDuringChecks:{0},", updateHistory.NumberNotFetchedDuringChecks));
                sb.Append(String.Format("\n   IsCancelledOrPausedByUser:{0}, IsPaused:{1},", updateHistory.IsCancelledOrPausedByUser, updateHistory.IsPaused));
                sb.Append(String.Format("\n   DownloadProgress:{0}, BytesDownloaded:{1},", updateHistory.DownloadProgress, updateHistory.BytesDownloaded));
                sb.Append(String.Format("\n   LastSuccessfulDownloadPath:{0}", updateHistory.LastSuccessfulDownloadPath));
            }
            sb.Append(String.Format("\n"));
        }

        public bool ShowPopupForNewCritical
        {
            get;
            set;
        }

        public bool ShowPopupForAvailableCritical
        {
            get;
            set;
        }

        public bool ShowPopupForNewNormal
        {
            get;
            set;
        }

        public bool ShowPopupOnlyForDownloaded
        {
            get;
            set;
        }

        public ICommand ShowPopupAvailableUpdates => new RelayCommand(OnShowPopupAvailableUpdates);

        void OnShowPopupAvailableUpdates()
        {
            // Starts with no kind flags, and each enabled option ORs in its flag. With all three
            // off, the popup is requested with a value of zero.
            InformOnUpdateKind informOnUpdateKind = 0;
            if (ShowPopupForNewCritical)
                informOnUpdateKind |= InformOnUpdateKind.NewCriticalUpdate;
            if (ShowPopupForAvailableCritical)
                informOnUpdateKind |= InformOnUpdateKind.AvailableCriticalUpdate;
            if (ShowPopupForNewNormal)
                informOnUpdateKind |= InformOnUpdateKind.NewNormalUpdate;

            PopupManager.Instance.InformOnUpdates(informOnUpdateKind, ShowPopupOnlyForDownloaded);
        }


        public ICommand ShowPopupCheckForUpdatesFailed => new RelayCommand(OnShowPopupCheckForUpdatesFailed);

        void OnShowPopupCheckForUpdatesFailed()
        {
            PopupManager.Instance.ShowCheckForUpdatesFailed();
        }

        public ICommand RefreshCheckForUpdatesFailed => new RelayCommand(OnRefreshCheckForUpdatesFailed);

        void OnRefreshCheckForUpdatesFailed()
        {
            // No event handler in this class notifies these two values, so this command makes the
            // view reread them.
            OnPropertyChanged("FailedCounter");
            OnPropertyChanged("FailedLastIncreased");
        }

        /// <summary>
        /// ToString with no provider formats in the current culture. The statistics are only reread
        /// through RefreshStatistics, or, for the upload time, SetBackLastUpload.
        /// </summary>
        public string CyclicChecksTotal
            => UpdateManagerStatistic.GetNumCyclicChecksTotal().ToString();

        public string CyclicChecksFailed
            => UpdateManagerStatistic.GetNumCyclicChecksFailed().ToString();

        /// <summary>
        /// "HH" is a 24-hour clock, so 09:00 and 21:00 read apart.
        /// </summary>
        public string LastStatisticUpload
            => UpdateManagerStatistic.GetLastStatisticUpload().ToString(@"dd-MMM HH:mm");

        public ICommand RefreshStatistics => new RelayCommand(OnRefreshStatistics);

        void OnRefreshStatistics()
        {
            OnPropertyChanged("CyclicChecksTotal");
            OnPropertyChanged("CyclicChecksFailed");
            OnPropertyChanged("LastStatisticUpload");
        }

        public ICommand SetBackLastUpload => new RelayCommand(OnSetBackLastUpload);

        void OnSetBackLastUpload()
        {
            UpdateManagerStatistic.SetBackLastStatisticUpload();
            OnPropertyChanged("LastStatisticUpload");
        }

        public ICommand InvalidateRedirectCaches => new RelayCommand(OnInvalidateRedirectCaches);

        void OnInvalidateRedirectCaches()
        {
            // Both caches are cleared together; ShowRedirectCaches reads the same two caches.
            RedirectHelperForSesuBrick.InvalidateCache();
            RedirectHelperForDataCollector.InvalidateCache();
        }

        public ICommand ShowRedirectCaches => new RelayCommand(OnShowRedirectCaches);

        void OnShowRedirectCaches()
        {
            // Both cache dumps are joined into one text, with a blank line between them.
            string message = 
                "SesuBrick Redirect Cache:\n" +
                RedirectHelperForSesuBrick.GetCacheContent();
            message += "\n\nDataCollector Redirect Cache:\n" +
                RedirectHelperForDataCollector.GetCacheContent();
            MessageBox.Show(message, "Redirect Caches", MessageBoxButton.OK, MessageBoxImage.Information);
        }

    }
}
