namespace JaldeMex.SoftwareUpdate
{
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Timers;
using JaldeMex.SesuBrick;

/// <summary>
/// More control logic around the SESU
/// </summary>
public static class UpdateManager
{
    /// <summary>
    /// The timer for the cyclic check for updates.
    /// </summary>
    private static readonly System.Timers.Timer _CyclicCheckTimer = new System.Timers.Timer();

    /// <summary>
    /// True if the finalize step must run when the check for updates is completed.
    /// </summary>
    private static bool _InformationInFinalize;

    /// <summary>
    /// The start time of the last check for updates started by the cyclic check.
    /// </summary>
    private static DateTime _LastCheckForUpdatesStartTime;

    /// <summary>
    /// The notification settings.
    /// </summary>
    private static INotificationSettings _NotificationSettings;

    /// <summary>
    /// The automatic download settings.
    /// </summary>
    private static IDownloadSettings _AutomaticDownloadSettings;

    /// <summary>
    /// The updates fetched during the last check for updates.
    /// </summary>
    private static readonly List<ISesuUpdate> _UpdatesFetchedNew = new List<ISesuUpdate>();

    /// <summary>
    /// The connection to the update server.
    /// </summary>
    private static readonly SesuConnect _SesuConnect = new SesuConnect();

    /// <summary>
    /// The lock object for starting and stopping the check for updates.
    /// </summary>
    private static readonly object _CheckForUpdatesStartStopLock = new object();

    /// <summary>
    /// The background worker for the check for updates.
    /// </summary>
    private static readonly BackgroundWorker _UpdateCheckerBackgroundWorker = new BackgroundWorker();

    /// <summary>
    /// True if the ongoing check for updates is cancelled.
    /// </summary>
    private static bool _CheckIsCancelled;

    /// <summary>
    /// The lock object for the config directory.
    /// </summary>
    private static readonly object _ConfigDirLockObject = new object();

    /// <summary>
    /// The background worker for the update validity check.
    /// </summary>
    private static readonly BackgroundWorker _UpdateValidityCheckWorker = new BackgroundWorker();

    /// <summary>
    /// Occurs on inform on update.
    /// </summary>
    public static event EventHandler<InformOnUpdateEventArgs> InformOnUpdate;

    /// <summary>
    /// Occurs on inform on change of "NoConnection".
    /// </summary>
    public static event EventHandler InformOnCheckForUpdatesFailed;

    /// <summary>
    /// Attaches the handlers of the background workers.
    /// </summary>
    static UpdateManager()
    {
        _UpdateCheckerBackgroundWorker.DoWork += _DoCheckForUpdateAndNotificationFileWork;
        _UpdateCheckerBackgroundWorker.RunWorkerCompleted += _UpdateCheckWorkerCompleted;
        _UpdateValidityCheckWorker.DoWork += _UpdateValidityCheckWorkerDoWork;
    }

    /// <summary>
    /// Resets the download settings so we can start CyclicCheckForUpdates again. Use with care ;-)
    /// </summary>
    public static void ResetDownloadSettings()
    {
        _AutomaticDownloadSettings = null;
    }

    /// <summary>
    /// Starts the cyclic check for updates using settings from registry.
    /// </summary>
    /// <param name="notificationSettings">The notification settings.</param>
    /// <param name="downloadSettings">If null no downloads happen, else it performs automatic downloads according to the downloadSettings.</param>
    /// <exception cref="System.ArgumentNullException">notificationSettings</exception>
    public static void StartCyclicCheckForUpdates(
        INotificationSettings notificationSettings,
        IDownloadSettings downloadSettings = null)
    {
        Global.Log.Info("Start Cyclic Check For Updates");

        if (notificationSettings == null)
        {
            throw new ArgumentNullException("notificationSettings");
        }

        // A new start (after a settings reset) replaces the handlers of the earlier one.
        if (_NotificationSettings != null)
        {
            _NotificationSettings.SettingsChanged -= UpdateSleepTimer;
        }

        _NotificationSettings = notificationSettings;
        _NotificationSettings.SettingsChanged += UpdateSleepTimer;

        _AutomaticDownloadSettings = downloadSettings;

        _CyclicCheckTimer.Interval = notificationSettings.SleepPeriod.TotalMilliseconds;
        _CyclicCheckTimer.Elapsed -= RunCyclicCheckTimerElapsed;
        _CyclicCheckTimer.Elapsed += new System.Timers.ElapsedEventHandler(RunCyclicCheckTimerElapsed);
        _CyclicCheckTimer.Start();

        Global.Log.Info("Cyclic of check for updates in seconds: " + (_CyclicCheckTimer.Interval / 1000).ToString());
    }

    /// <summary>
    /// Updates the sleep timer.
    /// </summary>
    private static void UpdateSleepTimer(object sender, EventArgs e)
    {
        _CyclicCheckTimer.Stop();
        _CyclicCheckTimer.Interval = _NotificationSettings.SleepPeriod.TotalMilliseconds;
        _CyclicCheckTimer.Start();
        Global.Log.Info("Cyclic of check for updates in seconds: " + (_CyclicCheckTimer.Interval / 1000).ToString());

        UpdateManagerPersistent.SetLastInfosToNowAndSave();
    }

    /// <summary>
    /// Fires the cyclic check timer elapsed. Use only for testing!
    /// </summary>
    /// <param name="notificationSettings">The notification settings.</param>
    /// <param name="downloadSettings">The download settings.</param>
    public static void FireCyclicCheckTimerElapsed(
        INotificationSettings notificationSettings,
        IDownloadSettings downloadSettings = null)
    {
        Global.Log.Info("Project Test | Fire Cyclic Check Timer Elapsed");
        if (notificationSettings != null)
        {
            _NotificationSettings = notificationSettings;
        }

        if (downloadSettings != null)
        {
            _AutomaticDownloadSettings = downloadSettings;
        }

        RunCyclicCheckTimerElapsed(null, null);
    }

    /// <summary>
    /// Sets the last info to now so that next cyclic check will fetch updates from server.
    /// </summary>
    public static void ForceCyclicCheck()
    {
        Global.Log.Info("Entered ForceCyclicCheck");
        if (_NotificationSettings != null && _AutomaticDownloadSettings != null)
        {
            UpdateManagerPersistent.LastCheckForUpdatesStartTime = DateTime.MinValue;
            RunCyclicCheckTimerElapsed(null, null);
        }
        else
        {
            Global.Log.Error("ForceCyclicCheck exited because settings were null");
        }
    }

    /// <summary>
    /// Runs the cyclic check timer.
    /// </summary>
    private static void RunCyclicCheckTimerElapsed(object sender, ElapsedEventArgs e)
    {
        InformOnUpdateKind informOnUpdateKind = InformOnUpdateKind.DoNotInform;

        Global.Log.Info("__________RUN CYCLIC CHECK__________");
        // Clears any cancel request left from an earlier run so the new check is not stopped at
        // its first product; a cancel of a check that is still running stays.
        if (!IsCheckForUpdatesOngoing)
        {
            _CheckIsCancelled = false;
        }

        DateTime nowStart = DateTime.Now;

        // True if no check for updates was started here
        bool uploadStatisticHere = true;
        if (MainWindow != null && MainWindow.IsBackgroundCheckForUpdatesAllowed())
        {
            informOnUpdateKind = CalculateInformKind();
            Global.Log.Info("informOnUpdateKind: " + informOnUpdateKind.ToString());

            // A zero persisted start time (as ForceCyclicCheck sets) makes this true, so a server
            // check is forced regardless of the inform periods.
            bool maxTimeToNextCheckForUpdatesReached = UpdateManagerPersistent.LastCheckForUpdatesStartTime + _NotificationSettings.MaxTimeToNextCheckForUpdates < nowStart;
            if (informOnUpdateKind != InformOnUpdateKind.DoNotInform || maxTimeToNextCheckForUpdatesReached)
            {
                if (maxTimeToNextCheckForUpdatesReached)
                {
                    Global.Log.Info("The maximum time since last check for updates has been exceeded, perform new check for updates. Last check for updates start time: " + UpdateManagerPersistent.LastCheckForUpdatesStartTime.ToString(CultureInfo.InvariantCulture));
                }

                UseConfiguredProducts();
                // This in-memory start time is what FinalizeCyclicCheckForUpdates writes into the
                // LastInfo values, so it must be set before the check begins.
                _LastCheckForUpdatesStartTime = DateTime.Now;
                bool startResult;
                // The start/stop lock (taken again by the start) is held until the flag is set, so
                // the completion handler of a check that ends at once still finds it.
                lock (_CheckForUpdatesStartStopLock)
                {
                    startResult = StartNewCheckForUpdates();
                    if (startResult)
                    {
                        // Set only when the worker actually started, so the completion handler runs
                        // FinalizeUpdatesCheck once for this cyclic check and not for checks started
                        // elsewhere.
                        _InformationInFinalize = true;
                    }
                }

                if (!startResult)
                {
                    Global.Log.Error("UpdateManager.RunCyclicCheckTimerElapsed could not start CheckForUpdates");
                }
                else
                {
                    // A started check reports statistics from FinalizeUpdatesCheck instead, so the
                    // upload here is skipped to avoid doing it twice.
                    uploadStatisticHere = false;
                }
            }
            else
            {
                Global.Log.Info("Go straight to checking implicit downloads");
                if (_AutomaticDownloadSettings != null && _AutomaticDownloadSettings.IsCheckedAutomaticDownload)
                {
                    MainWindow.StartAllImplicitAllowedDownloads();
                }
            }
        }
        else
        {
            Global.Log.Info("Entered cyclic check but did not perform any check because background check for updates is not allowed");
        }

        if (uploadStatisticHere)
        {
            UpdateManagerStatistic.UploadInternetConnectionStatisticIfNeeded();
        }
    }

    /// <summary>
    /// Calculates the inform kind.
    /// </summary>
    private static InformOnUpdateKind CalculateInformKind()
    {
        DateTime now = DateTime.Now;
        DateTime nextCheckToInform;
        InformOnUpdateKind calculatedInformKind = InformOnUpdateKind.DoNotInform;

        // A period of zero or less disables that notification kind, so its flag is never set.
        if (_NotificationSettings.NewCriticalUpdatePeriod.Ticks > 0)
        {
            nextCheckToInform = UpdateManagerPersistent.LastInfoOnNewCriticalUpdates + _NotificationSettings.NewCriticalUpdatePeriod;
            Global.Log.Info("Next expected check on new critical is " + nextCheckToInform.ToString(CultureInfo.InvariantCulture));
            // Example: last info at 08:00 with a 24 hour period gives 08:00 next day; any run at
            // or after that moment sets the flag.
            if (now >= nextCheckToInform)
            {
                // The kinds are combined bit flags, so several can be set in one result.
                calculatedInformKind |= InformOnUpdateKind.InformOnNewCritical;
            }
        }

        if (_NotificationSettings.AvailableCriticalUpdatePeriod.Ticks > 0)
        {
            nextCheckToInform = UpdateManagerPersistent.LastInfoOnAvailableCriticalUpdates + _NotificationSettings.AvailableCriticalUpdatePeriod;
            Global.Log.Info("Next expected check on available critical is " + nextCheckToInform.ToString(CultureInfo.InvariantCulture));
            if (now >= nextCheckToInform)
            {
                calculatedInformKind |= InformOnUpdateKind.InformOnAvailableCritical;
            }
        }

        if (_NotificationSettings.NewNormalUpdatePeriod.Ticks > 0)
        {
            nextCheckToInform = UpdateManagerPersistent.LastInfoOnNewNormalUpdates + _NotificationSettings.NewNormalUpdatePeriod;
            Global.Log.Info("Next expected check on new normal is " + nextCheckToInform.ToString(CultureInfo.InvariantCulture));
            if (now >= nextCheckToInform)
            {
                calculatedInformKind |= InformOnUpdateKind.InformOnNewNormal;
            }
        }

        return calculatedInformKind;
    }

    #region ImplicitDownloads

    /// <summary>
    /// Finalizes the check for updates, starting the implicit downloads first if they are allowed.
    /// </summary>
    private static void FinalizeUpdatesCheck()
    {
        Global.Log.InfoFormat("Enter FinalizeCyclicCheck for updates for !!!" + LastCheckForUpdatesResult.ToString());

        // Stays true unless implicit downloads started; in that case the finalize step is left for
        // the download completion to call.
        bool checkFinalize = true;

        // go straight to implicit download if no checks (done from GUI) are active but implicit download are
        if (LastCheckForUpdatesResult == CheckForUpdatesResult.Succeeded)
        {
            if (_AutomaticDownloadSettings != null && _AutomaticDownloadSettings.IsCheckedAutomaticDownload)
            {
                if (MainWindow.StartAllImplicitAllowedDownloads())
                {
                    checkFinalize = false;
                    // FinalizeCyclicCheckForUpdates clears this flag when it finally runs.
                    IsWaitingForImplicitDownloadToFinishCyclicCheck = true;
                    Global.Log.Info("Will wait until all implicit downloaded is finished");
                }
                else
                {
                    Global.Log.Info("No implicit download, go straight to FinalizeCyclicCheckImpl");
                }
            }
        }

        if (checkFinalize)
        {
            FinalizeCyclicCheckForUpdates();
        }

        UpdateManagerStatistic.IncreaseNumCyclicChecks(LastCheckForUpdatesResult == CheckForUpdatesResult.Succeeded);
        UpdateManagerStatistic.UploadInternetConnectionStatisticIfNeeded();
    }
    #endregion ImplicitDownloads

    #region ExtraFinalize

    /// <summary>
    /// Gets a value indicating whether [waiting for implicit download to finish cyclic check].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [waiting for implicit download to finish cyclic check]; otherwise, <c>false</c>.
    /// </value>
    public static bool IsWaitingForImplicitDownloadToFinishCyclicCheck { get; private set; }

    /// <summary>
    /// Finalizes the cyclic check for updates.
    /// </summary>
    public static void FinalizeCyclicCheckForUpdates()
    {
        Global.Log.InfoFormat("Enter FinalizeCyclicCheck LastCheckForUpdatesResult: " + LastCheckForUpdatesResult.ToString());
        Global.Log.InfoFormat("IsWaitingForImplicitDownloadToFinishCyclicCheck" + IsWaitingForImplicitDownloadToFinishCyclicCheck.ToString());

        // Calculate which notification kind to inform if any
        InformOnUpdateKind informOnUpdateKind = CalculateInformKind();
        Global.Log.InfoFormat("informOnUpdateKind: " + informOnUpdateKind.ToString());

        if (LastCheckForUpdatesResult == CheckForUpdatesResult.Succeeded)
        {
            // Update the inform setting here
            if ((informOnUpdateKind & InformOnUpdateKind.InformOnNewCritical) == InformOnUpdateKind.InformOnNewCritical)
            {
                // The start time of the check is stored, not the end time, so the next period is
                // counted from when the check began.
                UpdateManagerPersistent.LastInfoOnNewCriticalUpdates = _LastCheckForUpdatesStartTime;
            }

            if ((informOnUpdateKind & InformOnUpdateKind.InformOnAvailableCritical) == InformOnUpdateKind.InformOnAvailableCritical)
            {
                UpdateManagerPersistent.LastInfoOnAvailableCriticalUpdates = _LastCheckForUpdatesStartTime;
            }

            if ((informOnUpdateKind & InformOnUpdateKind.InformOnNewNormal) == InformOnUpdateKind.InformOnNewNormal)
            {
                UpdateManagerPersistent.LastInfoOnNewNormalUpdates = _LastCheckForUpdatesStartTime;
            }

            // Any success clears the failure count, so only consecutive failed periods lead to the
            // failure notification.
            if (UpdateManagerPersistent.CheckForUpdatesFailedCounter > 0)
            {
                // Reset the failed counter here since we managed to check for updates
                UpdateManagerPersistent.CheckForUpdatesFailedCounter = 0;
            }
        }
        else
        {
            // Here the check for updates have failed
            if (informOnUpdateKind != InformOnUpdateKind.DoNotInform)
            {
                // An update was supposed to be informed
                if (_LastCheckForUpdatesStartTime - UpdateManagerPersistent.CheckForUpdatesFailedLastIncreased > new TimeSpan(24, 0, 0))
                {
                    // the last increase was more than 24h ago (i.e there was a failed CyclicCheckForUpdates between the last)
                    UpdateManagerPersistent.CheckForUpdatesFailedCounter += 1;
                    UpdateManagerPersistent.CheckForUpdatesFailedLastIncreased = _LastCheckForUpdatesStartTime;

                    // We need to store the counter increase even if failure since we are called from the settings fetch sometimes
                    UpdateManagerPersistent.Save();

                    if (MustInformOnCheckForUpdatesFailed() && InformOnCheckForUpdatesFailed != null)
                    {
                        InformOnCheckForUpdatesFailed(null, null); // Inform the OK form
                        // After informing, the count starts over so the user is not told again on
                        // every following failure.
                        UpdateManagerPersistent.CheckForUpdatesFailedCounter = 0; // Set back the counter
                    }
                }
            }
        }

        // Store settings
        UpdateManagerPersistent.Save();

        // The update notification is raised only on success; failures are reported only through
        // the failure event above.
        if (LastCheckForUpdatesResult == CheckForUpdatesResult.Succeeded)
        {
            if (InformOnUpdate != null)
            {
                InformOnUpdate(null, new InformOnUpdateEventArgs(informOnUpdateKind));
            }
        }

        // Cleared last so callers waiting on implicit downloads see the whole finalize step done.
        IsWaitingForImplicitDownloadToFinishCyclicCheck = false;
    }

    /// <summary>
    /// Calculates if we have passed the limit for when we must inform the user that we get no reaction from the server.
    /// </summary>
    /// <returns>True if we must warn for lack of server contact</returns>
    public static bool MustInformOnCheckForUpdatesFailed()
    {
        bool mustInform = false;
        // If every notification period is disabled, the failure warning is never raised.
        if (_NotificationSettings.NewCriticalUpdatePeriod.TotalSeconds > 0 ||
            _NotificationSettings.AvailableCriticalUpdatePeriod.TotalSeconds > 0 ||
            _NotificationSettings.NewNormalUpdatePeriod.TotalSeconds > 0)
        {
            // Example: with a 24 hour gap per increase, more than 5 means at least six failed days
            // before the user is informed.
            if (UpdateManagerPersistent.CheckForUpdatesFailedCounter > 5)
            {
                mustInform = true;
            }
        }

        return mustInform;
    }
    #endregion ExtraFinalize

    #region TimerStuff
    /// <summary>
    /// Gets a value indicating whether Automatic Updates Check Settings Active.
    /// </summary>
    public static bool IsCyclicTimerActive
    {
        get { return _CyclicCheckTimer.Enabled; }
    }

    /// <summary>
    /// Gets the cycle time of the cyclic check timer in seconds.
    /// </summary>
    public static double CycleTimeInSec
    {
        get { return _CyclicCheckTimer.Interval / 1000; }
    }

    /// <summary>
    /// Toggles the automatic check for updates timer.
    /// </summary>
    public static void ToggleCyclicTimer()
    {
        Global.Log.Info(_CyclicCheckTimer.Enabled ? "Disable Automatic Check Timer" : "Enable Automatic Check Timer");
        _CyclicCheckTimer.Enabled = !_CyclicCheckTimer.Enabled;
    }
    #endregion TimerStuff

    #region Gui
    /// <summary>
    /// The AvailableUpdates.
    /// </summary>
    private static ReadOnlyCollection<ISesuUpdate> _AvailableUpdates = new List<ISesuUpdate>().AsReadOnly();

    /// <summary>
    /// Gets the available updates.
    /// </summary>
    /// <value>
    /// The available updates.
    /// </value>
    public static ReadOnlyCollection<ISesuUpdate> AvailableUpdates
    {
        get { return _AvailableUpdates; }
    }

    /// <summary>
    /// Method for setting the AvailableUpdates.
    /// </summary>
    /// <param name="updates">New value of AvailableUpdates.</param>
    private static void SetAvailableUpdates(ReadOnlyCollection<ISesuUpdate> updates)
    {
        _AvailableUpdates = updates;
    }
    #endregion

    #region Gui2
    /// <summary>
    /// The HiddenUpdates.
    /// </summary>
    private static ReadOnlyCollection<ISesuUpdate> _HiddenUpdates = new List<ISesuUpdate>().AsReadOnly();

    /// <summary>
    /// Gets the hidden updates.
    /// </summary>
    /// <value>
    /// The hidden updates.
    /// </value>
    public static ReadOnlyCollection<ISesuUpdate> HiddenUpdates
    {
        get { return _HiddenUpdates; }
    }

    /// <summary>
    /// Method for setting the HiddenUpdates.
    /// </summary>
    /// <param name="updates">New value of HiddenUpdates.</param>
    private static void SetHiddenUpdates(ReadOnlyCollection<ISesuUpdate> updates)
    {
        _HiddenUpdates = updates;
    }

    /// <summary>
    /// Removes the available update.
    /// </summary>
    /// <param name="updateToRemove">The update to remove.</param>
    public static void RemoveAvailableUpdate(ISesuUpdate updateToRemove)
    {
        if (updateToRemove == null)
        {
            throw new ArgumentNullException("updateToRemove");
        }

        // A new list is built and swapped in so readers holding the old collection never see it
        // change.
        List<ISesuUpdate> fetchedUpdates = new List<ISesuUpdate>();

        // Every entry sharing the Id of the removed update is dropped, not just the first.
        foreach (ISesuUpdate update in AvailableUpdates)
        {
            if (update.Id != updateToRemove.Id)
            {
                fetchedUpdates.Add(update);
            }
        }

        SetAvailableUpdates(fetchedUpdates.AsReadOnly());
    }
    #endregion Gui2

    #region ServerAndCritical
    /// <summary>
    /// Gets the server.
    /// </summary>
    /// <value>
    /// The server.
    /// </value>
    public static NotificationServer Server
    {
        get { return NotificationServer.Production; }
    }

    /// <summary>
    /// Gets a value indicating whether [has critical updates].
    /// </summary>
    /// <value>
    /// <c>true</c> if [has critical updates]; otherwise, <c>false</c>.
    /// </value>
    public static bool HasCriticalUpdates
    {
        get
        {
            bool hasCritical = false;

            foreach (ISesuUpdate update in AvailableUpdates)
            {
                if (update.Severity == SeverityType.Critical)
                {
                    hasCritical = true;
                    break;
                }
            }

            return hasCritical;
        }
    }

    /// <summary>
    /// Get the forced files from the supplied collection.
    /// </summary>
    /// <param name="collection">supplied collection</param>
    /// <returns>Forced updates</returns>
    public static ISesuUpdate GetForcedUpdateFromCollection(IEnumerable<ISesuUpdate> collection)
    {
        ISesuUpdate retVal = null;

        try
        {
            foreach (var item in collection)
            {
                // Ordinal, case-sensitive match on the install instructions; only the first forced
                // update in collection order is returned.
                if (string.Compare(item.AdditionalInstallInstructions, CommonConstants.FORCED_SETUP_PROPERTY, StringComparison.Ordinal) == 0)
                {
                    retVal = item;
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Global.Log.Error("Exception occured in UpdateManager.getForcedUpdateFromCollection:" + ex.ToString());
        }

        return retVal;
    }

    #endregion ServerAndCritical

    /// <summary>
    /// Gets or sets the main window.
    /// </summary>
    /// <value>
    /// The main window.
    /// </value>
    public static ISesuMainWindow MainWindow { get; set; }

    /// <summary>
    /// Get the current culture.
    /// </summary>
    /// <returns>Current CultureInfo</returns>
    private static CultureInfo GetCurrentCulture()
    {
        // Defaults to US English when there is no main window or the preferred neutral language is
        // not in the list.
        var culture = new CultureInfo(1033);

        if (MainWindow != null)
        {
            // The preferred culture's LCID is mapped to one specific culture per language;
            // unlisted values keep the default.
            switch (MainWindow.GetPreferredGuiCulture().LCID)
            {
                case 9: // English
                    culture = new CultureInfo(1033);
                    break;

                case 7: // German
                    culture = new CultureInfo(1031);
                    break;

                case 12: // French
                    culture = new CultureInfo(1036);
                    break;

                case 16: // Italian
                    culture = new CultureInfo(1040);
                    break;

                case 10: // Spanish
                    culture = new CultureInfo(1034);
                    break;

                case 22: // Portuguese
                    culture = new CultureInfo(1046);
                    break;

                case 17: // Japanese
                    culture = new CultureInfo(1041);
                    break;

                case 30724: // Chinese (Simplified)
                    culture = new CultureInfo(2052);
                    break;
            }
        }

        return culture;
    }

    #region CheckForUpdates
    /// <summary>
    /// Occurs when check for updates progress has changed.
    /// </summary>
    public static event EventHandler<ProgressCheckForUpdatesEventArgs> ProgressCheckForUpdates;

    /// <summary>
    /// Occurs when start/stop check process.
    /// </summary>
    public static event EventHandler<StartOrStopCheckForUpdatesEventArgs> StartOrStopCheckForUpdates;

    /// <summary>
    /// The LastCheckForUpdatesResult.
    /// </summary>
    private static CheckForUpdatesResult _LastCheckForUpdatesResult;

    /// <summary>
    /// Gets the last check for updates result.
    /// </summary>
    /// <value>
    /// The last check for updates result.
    /// </value>
    public static CheckForUpdatesResult LastCheckForUpdatesResult
    {
        get { return _LastCheckForUpdatesResult; }
    }

    /// <summary>
    /// Method for setting the LastCheckForUpdatesResult.
    /// </summary>
    /// <param name="result">New value of LastCheckForUpdatesResult.</param>
    private static void SetLastCheckForUpdatesResult(CheckForUpdatesResult result)
    {
        _LastCheckForUpdatesResult = result;
    }

    /// <summary>
    /// Gets the last successful check for updates date time.
    /// </summary>
    public static DateTime LastSuccessfulCheckForUpdatesEndTime
    {
        get
        {
            return UpdateManagerPersistent.Instance.LastSuccessfulCheckForUpdatesEndTimePersistent;
        }
    }

    /// <summary>
    /// Sets the date time of the last successfully performed check for needed updates. Time is stored.
    /// </summary>
    /// <param name="updateTime">The last successful check for updates time.</param>
    private static void SetLastSuccessfulCheckForUpdatesDateTime(DateTime updateTime)
    {
        UpdateManagerPersistent.Instance.LastSuccessfulCheckForUpdatesEndTimePersistent = updateTime;
        UpdateManagerPersistent.Save();
    }

    /// <summary>
    /// Resets the last successful check for updates end time.
    /// </summary>
    public static void ResetLastSuccessfulCheckForUpdatesEndTime()
    {
        SetLastSuccessfulCheckForUpdatesDateTime(new DateTime(1957, 2, 23));
    }

    /// <summary>
    /// The check for updates ongoing.
    /// </summary>
    private static bool _CheckForUpdatesOngoing;

    /// <summary>
    /// Gets a value indicating whether check for updates ongoing.
    /// </summary>
    /// <value>
    /// <c>true</c> if check for updates ongoing; otherwise, <c>false</c>.
    /// </value>
    public static bool IsCheckForUpdatesOngoing
    {
        get { return _CheckForUpdatesOngoing; }
    }

    /// <summary>
    /// Starts a new check for updates.
    /// </summary>
    /// <returns>true if the check could be started; false if already running</returns>
    public static bool StartNewCheckForUpdates()
    {
        bool didStart = false;

        // The ongoing flag is tested and set under the same lock the completion handler uses, so
        // two callers cannot both start the worker.
        lock (_CheckForUpdatesStartStopLock)
        {
            if (!_CheckForUpdatesOngoing)
            {
                _CheckForUpdatesOngoing = true;

                if (StartOrStopCheckForUpdates != null)
                {
                    Global.Log.Info("Update Manager - Start Check For Updates Event - Number of Listeners: " + StartOrStopCheckForUpdates.GetInvocationList().Length.ToString());
                    StartOrStopCheckForUpdates(null, new StartOrStopCheckForUpdatesEventArgs(true, false, LastCheckForUpdatesResult));
                }

                Global.Log.Info("DoCheckForUpdatesAndNotificationFile");
                // The worker runs asynchronously; _UpdateCheckWorkerCompleted clears the ongoing
                // flag when it ends.
                _UpdateCheckerBackgroundWorker.RunWorkerAsync();
                didStart = true;

                // Store the time of the check for updates start
                UpdateManagerPersistent.LastCheckForUpdatesStartTime = DateTime.Now;
                UpdateManagerPersistent.Save();
            }
            else
            {
                Global.Log.Info("DoCheckForUpdatesAndNotificationFile was not activated - Check For Updates already ongoing");
            }
        }

        return didStart;
    }

    /// <summary>
    /// Checks for updates for one ConfigFile.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="DoWorkEventArgs" /> instance containing the event data.</param>
    private static void _DoCheckForUpdateAndNotificationFileWork(object sender, DoWorkEventArgs e)
    {
        Global.Log.Info("ENTERED: " + DateTime.Now);

        // First filter out all products without registered version.
        List<ProductDescription> descriptions = new List<ProductDescription>();
        // Products flagged unmanaged or without a registry version are skipped before the server
        // is asked, and are not counted in progress.
        foreach (ProductDescription description in CheckedProducts)
        {
            if (UpdateManagerPersistent.IsProductVersionUnmanaged(description))
            {
                Global.Log.InfoFormat("Not eligible {0} {1} unmanaged", description.DisplayName, description.Version);
                continue;
            }

            if (description.VersionNotFoundInRegistry)
            {
                // Here we already know this so no use checking.
                Global.Log.InfoFormat("Not eligible {0} {1} version not found", description.DisplayName, description.Version);
                continue;
            }

            descriptions.Add(description);
        }

        try
        {
            int progressCounter = 0;
            int numberOfProgressSteps = descriptions.Count;

            // Reset to Succeeded up front; only a failure in this run changes it.
            _UpdatesFetchedNew.Clear();
            SetLastCheckForUpdatesResult(CheckForUpdatesResult.Succeeded);

            Global.Log.Info("Server is:" + SesuConnect.GetServerUrl(UpdateManager.Server));
            foreach (ProductDescription description in descriptions)
            {
                if (_CheckIsCancelled)
                {
                    break;
                }

                Global.Log.InfoFormat("Start setup search for {0} version {1}", description.Code.ToString("n"), description.Version);
                Global.Log.InfoFormat("Start setup search for {0}", description.DisplayName);

                if (ProgressCheckForUpdates != null)
                {
                    ProgressCheckForUpdates(null, new ProgressCheckForUpdatesEventArgs(progressCounter++, numberOfProgressSteps, description.DisplayName, description.Version));
                }

                // A true result means a connection, server URL or unknown failure, so the
                // remaining products are not queried.
                if (InternalCheckForUpdatesForOneConfigFile(description))
                {
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            Global.Log.Error("Exception in Check for update worker. ", ex);

            // This message text selects a dedicated result; any other exception becomes
            // UnexpectedError.
            if (ex.Message.Contains("Unable to find the specified service instance"))
            {
                SetLastCheckForUpdatesResult(CheckForUpdatesResult.NoSuchCollectionFncError);
            }
            else
            {
                SetLastCheckForUpdatesResult(CheckForUpdatesResult.UnexpectedError);
            }

            SetLastCheckForUpdatesError("Exception in Check for update worker: " + ex.Message);
        }

        // Fetched updates are published only on a full, uncancelled success, so a partial list
        // never replaces the shown updates.
        if ((LastCheckForUpdatesResult == CheckForUpdatesResult.Succeeded) && !_CheckIsCancelled)
        {
            UpdateManagerPersistent.RefreshUpdateHistories(_UpdatesFetchedNew);

            PrepareFetchedUpdatesForUse();
            SetLastSuccessfulCheckForUpdatesDateTime(DateTime.Now);
        }

        // Cleared at the end so a cancel request cannot outlive this run.
        _CheckIsCancelled = false;
        Global.Log.Info("LEAVING: " + DateTime.Now);
    }

    /// <summary>
    /// Check for updates for one ConfigFile.
    /// </summary>
    /// <param name="desc">The configuration.</param>
    /// <returns>True if the check must not continue with the remaining products</returns>
    private static bool InternalCheckForUpdatesForOneConfigFile(ProductDescription desc)
    {
        Exception serviceException = null;
        bool breakOut = false;

        try
        {
            CultureInfo culture = GetCurrentCulture();

            // Use the proxy detection to load the proxy description from the registry.
            _SesuConnect.SesuProxyDescription = RegistryUtilities.GetProxyDescription();

            Collection<ISesuUpdate> fetchedNotifications = _SesuConnect.GetUpdates(desc.Code, desc.Version, Server, culture);
            Global.Log.Info(fetchedNotifications.Count.ToString(CultureInfo.InvariantCulture) + " updates ready after internal Check For Updates");
            foreach (ISesuUpdate fetchedUpdate in fetchedNotifications)
            {
                Global.Log.Info("Adding Update with id: " + fetchedUpdate.Id + " Title: " + fetchedUpdate.Title);

                // In last moment we fetch and store the display name so it looks the same as in Scout
                MultiPlatformUpdate multiPlatform = fetchedUpdate as MultiPlatformUpdate;
                if (multiPlatform != null)
                {
                    multiPlatform.ProductNameFromLuSettingsFile = desc.DisplayName;
                }

                _UpdatesFetchedNew.Add(fetchedUpdate);
            }
        }
        catch (InvalidProductCodeException ex)
        {
            Global.Log.Error("Check updates failed, InvalidProductCodeException ", ex);
            SetLastCheckForUpdatesError("Invalid product code: " + ex.Message);
            // Invalid code or version errors keep the result at Succeeded and let the other
            // products still be checked.
            serviceException = ex.InnerException;
        }
        catch (InvalidProductVersionException ex)
        {
            Global.Log.Error("Check updates failed, InvalidProductVersionException ", ex);
            SetLastCheckForUpdatesError("Invalid product version: " + ex.Message);
            serviceException = ex.InnerException;
        }
        catch (NoConnectionException ex)
        {
            Global.Log.Error("Check updates failed, NoConnectionException ", ex);
            SetLastCheckForUpdatesResult(CheckForUpdatesResult.NoConnection);
            SetLastCheckForUpdatesError("No connection: " + ex.Message);
            serviceException = ex.InnerException;
            breakOut = true;
        }
        catch (WrongServerUrlException ex)
        {
            Global.Log.Error("Check updates failed, WrongServerUrlException ", ex);
            SetLastCheckForUpdatesResult(CheckForUpdatesResult.WrongServerUrl);
            SetLastCheckForUpdatesError("Wrong server URL: " + ex.Message);
            serviceException = ex.InnerException;
            breakOut = true;
        }
        catch (UnknownSesuException ex)
        {
            Global.Log.Error("Check updates failed, UnknownSesuException ", ex);
            SetLastCheckForUpdatesResult(CheckForUpdatesResult.UnexpectedError);
            SetLastCheckForUpdatesError("Unexpected error: " + ex.Message);
            serviceException = ex.InnerException;
            breakOut = true;
        }

        if (serviceException != null)
        {
            // The inner exception message is appended to whichever error text the catch block
            // above set.
            SetLastCheckForUpdatesError(LastCheckForUpdatesError + " - InnerException:" + serviceException.Message);
        }

        return breakOut;
    }

    internal static void CancelStartNewCheckForUpdates()
    {
        // A cancel request only takes effect while a check is running; otherwise the flag is
        // cleared.
        _CheckIsCancelled = IsCheckForUpdatesOngoing;
    }

    /// <summary>
    /// Prepares the fetched updates to be used by main Gui and implicit/dependent downloads.
    /// </summary>
    public static void PrepareFetchedUpdatesForUse()
    {
        // Sorted oldest availability first, so within each severity group the list keeps that
        // order.
        _UpdatesFetchedNew.Sort(delegate(ISesuUpdate first, ISesuUpdate other)
        {
            return first.AvailabilityDate.CompareTo(other.AvailabilityDate);
        });

        // _UpdatesFetchedNew is really (nearly) the notification file: No removal of not active updates is done like in Check For Files App
        List<ISesuUpdate> availableUpdates = new List<ISesuUpdate>();
        List<ISesuUpdate> hiddenUpdates = new List<ISesuUpdate>();

        // First add all critical (avoid "Forced contain partially installed")
        foreach (ISesuUpdate update in _UpdatesFetchedNew)
        {
            if (update.Severity == SeverityType.Critical)
            {
                if (UpdateManagerPersistent.IsHidden(update))
                {
                    AddIfNotAlreadyExists(update, hiddenUpdates);
                }
                else
                {
                    AddIfNotAlreadyExists(update, availableUpdates);
                }
            }
        }

        // Then add the rest
        foreach (ISesuUpdate update in _UpdatesFetchedNew)
        {
            if (update.Severity != SeverityType.Critical)
            {
                if (UpdateManagerPersistent.IsHidden(update))
                {
                    AddIfNotAlreadyExists(update, hiddenUpdates);
                }
                else
                {
                    AddIfNotAlreadyExists(update, availableUpdates);
                }
            }
        }

        SetAvailableUpdates(availableUpdates.AsReadOnly());

        // When a forced setup is available, hidden updates are emptied so nothing else is offered
        // alongside it.
        if (GetForcedUpdateFromCollection(AvailableUpdates) != null)
        {
            Global.Log.Info("Do force setup. Do not present any other updates currently");
            SetHiddenUpdates(new List<ISesuUpdate>().AsReadOnly());
        }
        else
        {
            SetHiddenUpdates(hiddenUpdates.AsReadOnly());
        }

        Global.Log.Info("Fetched and configured available updates:");
        foreach (ISesuUpdate update in AvailableUpdates)
        {
            DumpUpdate(update);
        }

        Global.Log.Info("Fetched and configured hidden updates:");
        foreach (ISesuUpdate update in HiddenUpdates)
        {
            DumpUpdate(update);
        }
    }

    /// <summary>
    /// Dump an update info
    /// </summary>
    /// <param name="update">update to be dumped</param>
    private static void DumpUpdate(ISesuUpdate update)
    {
        Global.Log.InfoFormat("DISPLAYED As Available: ID:{0} Severity:{1} Availability:{2}", update.Id, update.Severity, update.AvailabilityDate);
        Global.Log.InfoFormat("                     AS:" + update.Title);

        UpdateHistory history = UpdateManagerPersistent.GetUpdateHistory(update);
        if (history != null)
        {
            Global.Log.InfoFormat("                        IsNew:{0}, UserCancelledOrPaused:{1}, IsPaused:{2}", history.IsNew, history.IsCancelledOrPausedByUser, history.IsPaused);
            Global.Log.InfoFormat("                        DownloadPath:{0} BytesWhilePaused:{1}", history.LastSuccessfulDownloadPath, history.BytesDownloaded);
            Global.Log.InfoFormat("                        NumOfImplicitErrors:{0} NumNotFetchedDuringChecks:{1}", history.NumberImplicitDownloadErrors, history.NumberNotFetchedDuringChecks);
            Global.Log.InfoFormat("                        FirstTimeDetected:{0} DownloadProgress:{1}", history.FirstDetected, history.DownloadProgress);
        }
    }

    /// <summary>
    /// Adds an update to the list if no update with the same ID is already there.
    /// </summary>
    /// <param name="updateToTest">update to be tested for existence.</param>
    /// <param name="list">The list.</param>
    private static void AddIfNotAlreadyExists(ISesuUpdate updateToTest, List<ISesuUpdate> list)
    {
        bool foundNew = true;
        foreach (ISesuUpdate alreadyInListTest in list)
        {
            // Duplicates are judged by Id only; the first entry added wins.
            if (alreadyInListTest.Id == updateToTest.Id)
            {
                foundNew = false;
                break;
            }
        }

        if (foundNew)
        {
            list.Add(updateToTest);
        }
    }

    /// <summary>
    /// Finish and perfom cleanup after the Check for updates was executed in background.
    /// </summary>
    /// <param name="sender">Task sender.</param>
    /// <param name="e">DoWorkdEventArgs.</param>
    private static void _UpdateCheckWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        lock (_CheckForUpdatesStartStopLock)
        {
            _CheckForUpdatesOngoing = false;

            if (StartOrStopCheckForUpdates != null)
            {
                Global.Log.Info("Update Manager - Stop Check For Updates Event - Number of Listeners: " + StartOrStopCheckForUpdates.GetInvocationList().Length.ToString());
                StartOrStopCheckForUpdates(null, new StartOrStopCheckForUpdatesEventArgs(false, true, LastCheckForUpdatesResult));
            }

            // The flag is cleared before finalizing so the finalize step runs once per cyclic
            // check.
            if (_InformationInFinalize)
            {
                _InformationInFinalize = false;
                // Runs inside the start/stop lock, so a new check cannot start until the finalize
                // step returns.
                FinalizeUpdatesCheck();
            }
        }
    }
    #endregion CheckForUpdates

    #region ConfiguredProducts
    /// <summary>
    /// The _DescriptionsChecking.
    /// </summary>
    private static List<ProductDescription> _DescriptionsChecking;

    /// <summary>
    /// The _CheckedConfigFiles lock object.
    /// </summary>
    private static readonly object _DescriptionsCheckingLockObject = new object();

    /// <summary>
    /// Gets the checked products.
    /// </summary>
    /// <value>
    /// The checked products.
    /// </value>
    public static ReadOnlyCollection<ProductDescription> CheckedProducts
    {
        get
        {
            ReadOnlyCollection<ProductDescription> retVal = new List<ProductDescription>().AsReadOnly();

            lock (_DescriptionsCheckingLockObject)
            {
                if (_DescriptionsChecking != null)
                {
                    // Returns a copy, so the check's worker can enumerate it while products are
                    // added.
                    retVal = new List<ProductDescription>(_DescriptionsChecking).AsReadOnly();
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Gets the Number Of CheckedProducts.
    /// </summary>
    public static int NumberOfCheckedProducts
    {
        get
        {
            int retVal = 0;
            if (CheckedProducts != null)
            {
                foreach (ProductDescription description in CheckedProducts)
                {
                    if (description.IsInvalid == false && description.VersionNotFoundInRegistry == false)
                    {
                        retVal++;
                    }
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// The LastCheckForUpdatesError.
    /// </summary>
    private static string _LastCheckForUpdatesError;

    /// <summary>
    /// Gets the last check for updates error.
    /// </summary>
    /// <value>
    /// The last check for updates error.
    /// </value>
    public static string LastCheckForUpdatesError
    {
        get { return _LastCheckForUpdatesError; }
    }

    /// <summary>
    /// Sets the last check for updates error.
    /// </summary>
    /// <param name="error">The error.</param>
    private static void SetLastCheckForUpdatesError(string error)
    {
        _LastCheckForUpdatesError = error;
    }

    /// <summary>
    /// Occurs when configured products have been updated.
    /// </summary>
    public static event EventHandler ConfiguredProductsUpdated;

    /// <summary>
    /// Configured checked products to be used making sure such files and configuration is present.
    /// Must call this function before using UpdateManager logic.
    /// </summary>
    public static void UseConfiguredProducts()
    {
        List<ProductDescription> descriptions;

        lock (_ConfigDirLockObject)
        {
            if (!ConfigDirWatcher.IsInitialized)
            {
                ConfigDirWatcher.Initialize();
            }

            descriptions = ConfigFilesReader.FetchAllActiveConfigFiles();
        }

        lock (_DescriptionsCheckingLockObject)
        {
            // The whole list is replaced under the lock, so readers see either the old or the new
            // set.
            _DescriptionsChecking = descriptions;
        }

        if (ConfiguredProductsUpdated != null)
        {
            ConfiguredProductsUpdated(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Cleans the checked products.
    /// </summary>
    public static void CleanProductsToBeChecked()
    {
        lock (_DescriptionsCheckingLockObject)
        {
            _DescriptionsChecking = new List<ProductDescription>();
        }
    }

    /// <summary>
    /// Adds the product to be checked.
    /// </summary>
    /// <param name="description">The description.</param>
    public static void AddProductToBeChecked(ProductDescription description)
    {
        if (description == null)
        {
            throw new ArgumentNullException("description", "description");
        }

        if (description.IsInvalid)
        {
            throw new ArgumentException("description.IsInvalid", "description.IsInvalid");
        }

        bool alreadyExists = false;
        if (CheckedProducts.Count > 0)
        {
            foreach (ProductDescription desc in CheckedProducts)
            {
                // Same product code with a version equal ignoring case counts as a duplicate and
                // is not added again.
                if (desc.Code.Equals(description.Code) && desc.Version.Equals(description.Version, StringComparison.InvariantCultureIgnoreCase))
                {
                    alreadyExists = true;
                    break;
                }
            }
        }

        if (!alreadyExists)
        {
            lock (_DescriptionsCheckingLockObject)
            {
                // Requires a list to exist; call UseConfiguredProducts or CleanProductsToBeChecked
                // first.
                _DescriptionsChecking.Add(description);
            }
        }
    }

    #endregion ConfiguredProducts

    #region EndUpdateValidityCheck

    /// <summary>
    /// The event for end update validity check.
    /// </summary>
    public static event EventHandler<EndUpdateValidityCheckEventArgs> EndUpdateValidityCheck;

    /// <summary>
    /// Start validity check of the command line version
    /// </summary>
    /// <param name="updateToCheck">update to check validity for</param>
    public static void StartUpdateValidityCheck(ISesuUpdate updateToCheck)
    {
        Global.Log.Info("StartUpdateValidityCheck");
        // The worker is not started again while busy, so this must not be called before the last
        // validity check ends.
        _UpdateValidityCheckWorker.RunWorkerAsync(updateToCheck);
    }

    /// <summary>
    /// Method called by the background worker.
    /// </summary>
    /// <param name="sender">The sender of the event. </param>
    /// <param name="e">Event data.</param>
    private static void _UpdateValidityCheckWorkerDoWork(object sender, DoWorkEventArgs e)
    {
        ISesuUpdate updateToCheck = e.Argument as ISesuUpdate;
        if (updateToCheck == null)
        {
            throw new ArgumentException("In UpdateValidityCheckWorkerDoWork argument is not of updateToCheck type");
        }

        var descriptions = ConfigFilesReader.FetchAllActiveConfigFiles();

        bool updateStillValid = false;
        foreach (ProductDescription desc in descriptions)
        {
            // The update is valid only if its product code and exact version are still among the
            // active configured products.
            if (desc.Code.CompareTo(new Guid(updateToCheck.ProductCode)) == 0 && desc.Version == updateToCheck.ProductVersion)
            {
                updateStillValid = true;
                break;
            }
        }

        Global.Log.Info("StartUpdateValidityCheck Product Code/Version found in config :" + updateStillValid.ToString() + ", checking against " + updateToCheck.ProductCode + "/" + updateToCheck.ProductVersion);

        if (updateStillValid)
        {
            // Reset so that a server error or missing Id reports the update as not valid.
            updateStillValid = false;
            try
            {
                CultureInfo culture = GetCurrentCulture();

                // Use the proxy detection to load the proxy description from the registry.
                _SesuConnect.SesuProxyDescription = RegistryUtilities.GetProxyDescription();

                Collection<ISesuUpdate> fetchedNotifications = _SesuConnect.GetUpdates(new Guid(updateToCheck.ProductCode), updateToCheck.ProductVersion, Server, culture);
                foreach (ISesuUpdate fetchedUpdate in fetchedNotifications)
                {
                    // Still valid only if the server still lists an update with the same Id for
                    // that product and version.
                    if (fetchedUpdate.Id == updateToCheck.Id)
                    {
                        updateStillValid = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.Log.ErrorFormat("UpdateValidityCheckWorkerDoWork failed to contact server for product {0} message {1}", updateToCheck.ProductCode, ex.Message);
            }
        }

        Global.Log.Info("StartUpdateValidityCheck Validity of update with ID " + updateStillValid.ToString() + " Product Code/Version " + updateToCheck.ProductCode + "/" + updateToCheck.ProductVersion);

        // Raised on the worker thread, so handlers must marshal to the GUI thread themselves.
        if (EndUpdateValidityCheck != null)
        {
            EndUpdateValidityCheck(null, new EndUpdateValidityCheckEventArgs(updateStillValid));
        }
    }
    #endregion
}
}
