/*
 * Holds a few small settings and display models, plus a static queue that downloads pending
 * updates one at a time on a BackgroundWorker. Callers add items with EnqueueUpdates and then call
 * StartDownloads, which raises the queue-changed event and starts the worker if it is idle.
 * OnDoWork dequeues each item and runs DownloadCurrentUpdate, which checks disk space and duration
 * and may count, report or prompt about errors. A failure that occurs during or just after system
 * sleep is retried with the same item. Power state arrives through OnPowerModeChanged and is read
 * by the worker thread. When the worker finishes, the state-changed event is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using App.Updates;
using Microsoft.Win32;
using JaldeMex.SesuBrick;
using JaldeMex.SoftwareUpdate;

/// <summary>
/// Pairs a display string with a ProductRemovalChoice; both can be set only from inside this
/// assembly.
/// </summary>
public sealed class DisplayModel
{
    public DisplayModel()
    {
    }

    public string DisplayValue
    {
        get
        {
            return displayValue;
        }
        internal set
        {
            displayValue = value;
        }
    }

    public ProductRemovalChoice GetCurrentDetail()
    {
        return currentDetail;
    }

    internal void SetCurrentDetail(ProductRemovalChoice detail)
    {
        currentDetail = detail;
    }

    private string displayValue;
    private ProductRemovalChoice currentDetail;
}

public sealed class EmptyValueRegistrySetting : JaldeMex.SoftwareUpdate.ViewModels.TabSettings.RegistrySetting
{
    public EmptyValueRegistrySetting() : base(AppKeys.LookupKey14, string.Empty)
    {
    }
}

public sealed class AcronymInterval
{
    public AcronymInterval()
    {
    }

    public string Acronym
    {
        get
        {
            return acronym;
        }
        set
        {
            acronym = value;
        }
    }

    public TimeSpan GetTimeout()
    {
        return timeout;
    }

    public void SetTimeout(TimeSpan value)
    {
        timeout = value;
    }

    private string acronym;
    private TimeSpan timeout;
}

/// <summary>
/// Passes a seven-day TimeSpan (7 days, 0 hours, 0 minutes, 0 seconds) to ScheduledTask under
/// AppKeys.LookupKey04.
/// </summary>
public sealed class WeeklyIntervalSetting : ScheduledTask
{
    public WeeklyIntervalSetting() : base(AppKeys.LookupKey04, new TimeSpan(7, 0, 0, 0))
    {
    }
}

public sealed class SeverityNotification : FilterItem
{
    public SeverityNotification()
    {
    }

    public SeverityType Severity
    {
        get
        {
            return severity;
        }
        set
        {
            severity = value;
        }
    }

    private SeverityType severity;
}

public static partial class UpdateDownloadQueue
{
    /// <summary>
    /// Forces one download at a time. Starting lastPowerEventTime at DateTime.MinValue keeps the
    /// 90- and 120-second "recent power event" checks inactive until a real event is recorded.
    /// </summary>
    static UpdateDownloadQueue()
    {
        BaseUpdate.MaxDownloadsInParallel = 1;
        worker.DoWork += new DoWorkEventHandler(OnDoWork);
        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWorkerCompleted);
        SetLastPowerEventTime(DateTime.MinValue);
    }

    public static bool HasPendingUpdates()
    {
        return pendingUpdates.Count > 0;
    }

    public static int GetPendingCount()
    {
        return pendingUpdates.Count;
    }

    public static bool IsDownloading()
    {
        return worker.IsBusy;
    }

    /// <summary>
    /// Records when and how power changed. The worker thread polls GetPowerMode while it waits out
    /// a suspend, so this is how that loop sees a resume.
    /// </summary>
    public static void OnPowerModeChanged(PowerModes mode)
    {
        SetLastPowerEventTime(DateTime.Now);
        SetPowerMode(mode);
        JaldeMex.SoftwareUpdate.Global.Log.Info(StringLookup.qh(1046475988) + GetLastPowerEventTime() + StringLookup.qh(1046475934) + mode);
    }

    public static DateTime GetLastPowerEventTime()
    {
        return lastPowerEventTime;
    }

    private static void SetLastPowerEventTime(DateTime time)
    {
        lastPowerEventTime = time;
    }

    public static PowerModes GetPowerMode()
    {
        return powerMode;
    }

    private static void SetPowerMode(PowerModes mode)
    {
        powerMode = mode;
    }

    public static ReadOnlyCollection<ISesuUpdate> GetCompletedUpdates()
    {
        return completedUpdates.AsReadOnly();
    }

    /// <summary>
    /// Lock-free subscribe. Delegates are immutable, so Combine builds a new one. If another thread
    /// replaced queueChanged between the read and the exchange, CompareExchange returns that newer
    /// value and the loop retries against it.
    /// </summary>
    public static void AddQueueChangedHandler(EventHandler handler)
    {
        EventHandler current = queueChanged;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref queueChanged, combined, previous);
        } while (current != previous);
    }

    public static void RemoveQueueChangedHandler(EventHandler handler)
    {
        EventHandler current = queueChanged;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref queueChanged, remaining, previous);
        } while (current != previous);
    }

    public static void AddStateChangedHandler(EventHandler handler)
    {
        EventHandler current = stateChanged;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref stateChanged, combined, previous);
        } while (current != previous);
    }

    public static void RemoveStateChangedHandler(EventHandler handler)
    {
        EventHandler current = stateChanged;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref stateChanged, remaining, previous);
        } while (current != previous);
    }

    /// <summary>
    /// Runs after OnDoWork returns. The dispatcher call is synchronous and makes WPF re-evaluate
    /// command CanExecute on the UI thread.
    /// </summary>
    private static void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        RaiseStateChanged();
        if (Application.Current != null)
        {
            Application.Current.Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
        }
    }

    /// <summary>
    /// Marks every queued item as InQueue, including earlier ones, not just the new batch. This
    /// does not start downloading; StartDownloads must follow.
    /// </summary>
    public static void EnqueueUpdates(IEnumerable<PendingUpdate> updates)
    {
        pendingUpdates.AddRange(updates);
        foreach (PendingUpdate update in pendingUpdates)
        {
            update.InQueue = true;
        }
    }

    public static void EnqueueUpdate(PendingUpdate update)
    {
        pendingUpdates.Add(update);
    }

    /// <summary>
    /// If the worker is already busy, no second run starts. The running loop still picks up the new
    /// items because it keeps going while the queue has items.
    /// </summary>
    public static void StartDownloads()
    {
        RaiseQueueChanged();
        if (!worker.IsBusy)
        {
            worker.RunWorkerAsync();
        }
    }

    /// <summary>
    /// Runs on the worker thread. Each pass takes a pending retry first, otherwise the next queued
    /// item. The loop ends when the queue is empty and no retry is pending, or when a cancel is
    /// seen.
    /// </summary>
    private static void OnDoWork(object sender, DoWorkEventArgs e)
    {
        // Cleared per run, so GetCompletedUpdates reflects only the latest run.
        completedUpdates.Clear();
        PendingUpdate retryUpdate = null;
        if (pendingUpdates.HasItems())
        {
            while (pendingUpdates.HasItems() || retryUpdate != null)
            {
                if (cancelRequested)
                {
                    // Drains only the items queued at this moment, calling ld on each non-null
                    // one, then leaves the loop. The flag is reset after the loop.
                    int count = pendingUpdates.Count;
                    JaldeMex.SoftwareUpdate.Global.Log.Info(StringLookup.qh(1046475920) + count);
                    for (int index = 0; index < count; index++)
                    {
                        PendingUpdate update = pendingUpdates.Dequeue();
                        if (update != null)
                        {
                            update.ld();
                        }
                    }

                    break;
                }

                if (retryUpdate != null)
                {
                    currentUpdate = retryUpdate;
                    retryUpdate = null;
                }
                else
                {
                    currentUpdate = pendingUpdates.Dequeue();
                }

                if (currentUpdate != null)
                {
                    DownloadCurrentUpdate();
                    string errors = currentUpdate.UpdateInfo[0].ErrorsDuringLastDownload;
                    // Errors that contain IgnoredErrorMessage never cause a retry.
                    if (!string.IsNullOrEmpty(errors) && !errors.Contains(IgnoredErrorMessage))
                    {
                        // Retries only while suspending or within 90 seconds of a power event.
                        // Example: a resume at 10:00:00 followed by a failure at 10:01:00 gives 60
                        // seconds, so the item is retried; a failure at 10:02:00 gives 120
                        // seconds, so it is not.
                        if (GetPowerMode() == PowerModes.Suspend || (DateTime.Now - GetLastPowerEventTime()).TotalSeconds < 90.0)
                        {
                            JaldeMex.SoftwareUpdate.Global.Log.Info(StringLookup.qh(1046476093));
                            // Waits 2 seconds, then polls every 100 ms up to 300 times, so at most
                            // about 32 seconds in total, for the mode to leave Suspend.
                            Thread.Sleep(2000);
                            for (int attempt = 0; attempt < 300; attempt++)
                            {
                                Thread.Sleep(100);
                                if (GetPowerMode() != PowerModes.Suspend)
                                {
                                    JaldeMex.SoftwareUpdate.Global.Log.Info(StringLookup.qh(1046476246) + GetPowerMode());
                                    break;
                                }
                            }

                            // If still suspended, the mode is reset to default(PowerModes), which
                            // is not Suspend. Later retries then depend only on the 90-second
                            // window.
                            if (GetPowerMode() == PowerModes.Suspend)
                            {
                                JaldeMex.SoftwareUpdate.Global.Log.Warn(StringLookup.qh(1046476188));
                                SetPowerMode(default(PowerModes));
                            }

                            JaldeMex.SoftwareUpdate.Global.Log.Info(StringLookup.qh(1046475342) + currentUpdate.UpdateInfo[0].Title);
                            retryUpdate = currentUpdate;
                        }
                    }
                }

                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
                }
            }

            // Runs whether the loop ended normally or by cancel, so StartDownloadAnyway covers
            // only one run.
            UpdateChecker.oa().StartDownloadAnyway = false;
            cancelRequested = false;
        }
    }

    private static void DownloadCurrentUpdate()
    {
        DownloadContext context = new DownloadContext();
        // Only the bytes not yet received are passed to the checks. Example: a size of 50,000,000
        // with 20,000,000 received passes 30,000,000.
        long remainingBytes = currentUpdate.UpdateInfo[0].DownloadSize - currentUpdate.BytesReceived;
        bool hasDiskSpace = UpdateChecker.oa().oa(remainingBytes);
        bool wouldTimeout = UpdateChecker.oa().ob(remainingBytes);
        context.Update = currentUpdate.UpdateInfo[0];
        DateTime startTime = DateTime.MinValue;
        // Starts only when hasDiskSpace is true and either wouldTimeout is false or
        // StartDownloadAnyway is set. When space is lacking, the disk-full branch wins even if the
        // duration check also fails.
        if ((hasDiskSpace && !wouldTimeout) || (hasDiskSpace && UpdateChecker.oa().StartDownloadAnyway))
        {
            startTime = DateTime.Now;
            currentUpdate.ll();
            UpdateChecker.oa().DialogTypeForUnitTest = DialogKind.WkAutomaticDownloadNone;
        }
        else
        {
            if (!hasDiskSpace)
            {
                JaldeMex.SoftwareUpdate.Global.Log.Error(StringLookup.qh(1046475296));
                currentUpdate.aoi(UpdateChecker.nh);
                UpdateChecker.oa().DialogTypeForUnitTest = DialogKind.WkAutomaticDownloadDiskFull;
            }
            else
            {
                JaldeMex.SoftwareUpdate.Global.Log.Error(StringLookup.qh(1046475472));
                currentUpdate.aoi(UpdateChecker.ni);
                UpdateChecker.oa().DialogTypeForUnitTest = DialogKind.WkAutomaticDownloadTimeout;
            }

            NotifyDownloadNotStarted();
        }

        // Added whether or not the download started.
        completedUpdates.Add(context.Update);
        bool inRunningTimeout = UpdatePolicy.aqp();
        // The single & evaluates both operands. When the download was not started, startTime stays
        // at DateTime.MinValue, so the elapsed time far exceeds 120 seconds and no error is
        // counted.
        if (!string.IsNullOrEmpty(context.Update.ErrorsDuringLastDownload) & inRunningTimeout)
        {
            if ((DateTime.Now - startTime).TotalSeconds < 120.0)
            {
                // Failures within 120 seconds of a power event are not counted, so errors caused
                // by sleep do not add up.
                if ((DateTime.Now - GetLastPowerEventTime()).TotalSeconds > 120.0 && UpdateChecker.oa().aoy())
                {
                    bool shouldReport;
                    bool shouldNotify;
                    // The persistent counter decides whether to report and whether to notify, and
                    // it is saved at once.
                    UpdateManagerPersistent.IncreaseImplicitDownloadErrors(context.Update, out shouldReport, out shouldNotify);
                    UpdateManagerPersistent.Save();
                    if (shouldReport && DataCollector.LastInstanciated != null)
                    {
                        ReportDownloadError(StringLookup.qh(1046476535), context.Update);
                    }

                    if (shouldNotify && Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(context.ib));
                    }
                }
            }
        }
    }

    private static void ReportDownloadError(string key, ISesuUpdate update)
    {
        // Joins ProductName, ProductVersion, Id, Title and the error text with the same separator.
        string value = update.ProductName + StringLookup.qh(1046473983) + update.ProductVersion + StringLookup.qh(1046473983) + update.Id + StringLookup.qh(1046473983) + update.Title + StringLookup.qh(1046473983) + update.ErrorsDuringLastDownload;
        DataCollector.LastInstanciated.EnqueueRuntimeProfileValue(key, value);
    }

    /// <summary>
    /// When aqp is true, the deferred prompt is limited to once per day, or once per minute in
    /// speedup mode. Example: after a prompt at 09:00, the next one can appear only after 09:00 the
    /// following day. lastDeferredPrompt starts at MinValue, so the first prompt always shows.
    /// Otherwise the immediate prompt shows every time.
    /// </summary>
    private static void NotifyDownloadNotStarted()
    {
        if (UpdatePolicy.aqp())
        {
            if (Application.Current != null)
            {
                TimeSpan interval = new TimeSpan(1, 0, 0, 0);
                if (JaldeMex.SoftwareUpdate.Global.AreSesuCyclesInSpeedupMode())
                {
                    interval = new TimeSpan(0, 0, 1, 0);
                }

                if (DateTime.Now > lastDeferredPrompt.Add(interval))
                {
                    // The delegate is created once and cached in a static field.
                    Application.Current.Dispatcher.Invoke(DispatcherActions.DeferredPromptAction ?? (DispatcherActions.DeferredPromptAction = new Action(DispatcherActions.Instance.hy)));
                    lastDeferredPrompt = DateTime.Now;
                }
            }
        }
        else if (Application.Current != null)
        {
            Application.Current.Dispatcher.Invoke(DispatcherActions.ImmediatePromptAction ?? (DispatcherActions.ImmediatePromptAction = new Action(DispatcherActions.Instance.hz)));
        }
    }

    /// <summary>
    /// The local copy keeps a concurrent remove from nulling the handler between the check and the
    /// call.
    /// </summary>
    private static void RaiseStateChanged()
    {
        EventHandler handler = stateChanged;
        if (handler != null)
        {
            handler(null, EventArgs.Empty);
        }
    }

    private static void RaiseQueueChanged()
    {
        EventHandler handler = queueChanged;
        if (handler != null)
        {
            handler(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Sets the flag, which the worker reads at the top of its next pass, and calls ld on the
    /// update in progress if its download is busy. Returns without waiting for the worker to stop.
    /// </summary>
    public static void CancelDownloads()
    {
        JaldeMex.SoftwareUpdate.Global.Log.Info(StringLookup.qh(1046475638) + IsDownloading());
        if (IsDownloading())
        {
            cancelRequested = true;
            if (currentUpdate != null && currentUpdate.UpdateInfo[0].IsDownloadBusy)
            {
                currentUpdate.ld();
            }
        }

        JaldeMex.SoftwareUpdate.Global.Log.Info(StringLookup.qh(1046475606) + IsDownloading());
    }

    /// <summary>
    /// Shared between callers and the worker thread.
    /// </summary>
    private static readonly PendingUpdateQueue pendingUpdates = new PendingUpdateQueue();
    private static readonly BackgroundWorker worker = new BackgroundWorker();
    /// <summary>
    /// Set by the worker and read by CancelDownloads.
    /// </summary>
    private static PendingUpdate currentUpdate;
    private static bool cancelRequested;
    /// <summary>
    /// Time of the last deferred prompt, used to limit how often it appears.
    /// </summary>
    private static DateTime lastDeferredPrompt = DateTime.MinValue;
    public static readonly string IgnoredErrorMessage = StringLookup.qh(1046476027);
    private static DateTime lastPowerEventTime;
    private static PowerModes powerMode;
    private static List<ISesuUpdate> completedUpdates = new List<ISesuUpdate>();
    private static EventHandler queueChanged;
    private static EventHandler stateChanged;

    [Serializable]
    private sealed partial class DispatcherActions
    {
        public DispatcherActions()
        {
        }

        public static Action DeferredPromptAction;
        public static Action ImmediatePromptAction;
        public static readonly DispatcherActions Instance = new DispatcherActions();
    }

    private sealed partial class DownloadContext
    {
        public DownloadContext()
        {
        }

        public ISesuUpdate Update;
    }
}
