using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;
using JaldeMex.SesuBrick;
using JaldeMex.SoftwareUpdate.Dialog;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Runs one download at a time on a single background worker, taking updates in order from a
    /// shared queue. Downloads that failed around a suspend or hibernate are retried, and repeated
    /// failures are reported.
    /// </summary>
    public static class DownloadManager
    {
        private static readonly DownloadQueue DownloadQueue = new DownloadQueue();
        private static readonly BackgroundWorker DownloadWorker = new BackgroundWorker();

        private static UpdateViewModel _currentlyDownloading;
        /// <summary>
        /// Read by the worker loop and set by StopAllDownloads on another thread. When the loop
        /// sees it, it pauses everything still queued and stops.
        /// </summary>
        private static bool _cancelAllDownloadsAsap = false;

        /// <summary>
        /// MinValue lets the first disk-space popup show right away.
        /// </summary>
        private static DateTime _diskSpacePopupLastTimeShown = DateTime.MinValue;

        public static readonly string BadSignatureErrorText = "Signature didn't pass validation"; // from Updater
        private static List<ISesuUpdate> _lastDownloadedUpdates = new List<ISesuUpdate>();

        static DownloadManager()
        {
            // Must stay 1, because the worker loop blocks on one download at a time and tracks a
            // single _currentlyDownloading.
            BaseUpdate.MaxDownloadsInParallel = 1;

            DownloadWorker.DoWork += DownloadWorker_DoWork;
            DownloadWorker.RunWorkerCompleted += DownloadWorker_RunWorkerCompleted;
            // MinValue makes the "hibernate within the last N seconds" checks false until a real
            // power event arrives.
            LastHibernateEventTime = DateTime.MinValue;
        }

        public static bool ItemsInQueue
        {
            get { return DownloadQueue.Count > 0; }
        }

        public static int ItemsInQueueCount
        {
            get { return DownloadQueue.Count; }
        }

        public static bool IsBusy
        {
            get { return DownloadWorker.IsBusy; }
        }

        // HibernateFix: see RefreshHibernateEventTime in UpdateManagerPersistent
        public static void RefreshHibernateEventTime(PowerModes mode)
        {
            // Records when and which power event arrived so the worker can tell whether a failed
            // download was likely caused by sleep or hibernation rather than by the user.
            LastHibernateEventTime = DateTime.Now;
            LastTransmittedPowerMode = mode;
            Global.Log.Info("DownloadManager: LastHibernateEventTime set to " + LastHibernateEventTime + ", mode=" + mode);
        }

        public static DateTime LastHibernateEventTime { get; private set; }

        public static PowerModes LastTransmittedPowerMode { get; private set; }

        public static ReadOnlyCollection<ISesuUpdate> LastDownloadedUpdates
        {
            get { return _lastDownloadedUpdates.AsReadOnly(); }
        }

        // Propagates the start of the DownloadManager
        public static event EventHandler DownloadWorkerStarted;

        // Propagates the completion of a whole download queue
        public static event EventHandler DownloadWorkerCompleted;

        /// <summary>
        /// Runs once the whole queue has been worked through or cancelled. Requery is marshalled to
        /// the UI thread so the command buttons update their enabled state.
        /// </summary>
        private static void DownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnDownloadWorkerCompleted();

            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Input.CommandManager.InvalidateRequerySuggested);
            }

            // Items queued after the loop found the queue empty, while the worker still counted
            // as busy, were not picked up: the worker starts again for them.
            if (DownloadQueue.UpdatesInQueue)
            {
                StartDownload();
            }
        }

        /// <summary>
        /// Duplicates by update Id are dropped by DownloadQueue.InsertItem. Every item still in the
        /// queue is marked InQueue, not only the new ones.
        /// </summary>
        public static void AddToQueue(IEnumerable<UpdateViewModel> updates)
        {
            DownloadQueue.EnqueueAll(updates);
            foreach (var update in DownloadQueue)
            {
                update.InQueue = true;
            }
        }

        public static void RemoveFromQueue(UpdateViewModel update)
        {
            DownloadQueue.RemoveFromQueue(update);
        }

        /// <summary>
        /// The started event fires even when the worker is already running. The new items are then
        /// picked up by the running loop.
        /// </summary>
        public static void StartDownload()
        {
            OnDownloadWorkerStarted();

            if (!DownloadWorker.IsBusy)
                DownloadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Worker loop. It dequeues one update at a time, or re-runs a failed one, until the queue
        /// is empty and nothing is left to repeat.
        /// </summary>
        private static void DownloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            _lastDownloadedUpdates.Clear();
            UpdateViewModel updateToRepeat = null;

            if (DownloadQueue.UpdatesInQueue)
            {
                while (DownloadQueue.UpdatesInQueue || updateToRepeat != null)
                {
                    // Cancellation is checked once per item, so the item currently downloading
                    // finishes or is paused first.
                    if (_cancelAllDownloadsAsap)
                    {
                        // cancel even those which are waiting already in _updateDownloadQueue
                        int count = DownloadQueue.Count;
                        Global.Log.Info("DownloadWorker_DoWork: _cancelAllDownloadsAsap is true, DownloadQueue.Count=" + count);
                        // Count is captured first because Dequeue shrinks the queue while the loop
                        // runs.
                        for (int i = 0; i < count; i++)
                        {
                            var upd = DownloadQueue.Dequeue();
                            if (upd != null)
                                upd.PauseDownloadByProgram();
                        }
                        break;
                    }

                    if (updateToRepeat != null)
                    {
                        _currentlyDownloading = updateToRepeat;
                        updateToRepeat = null;
                    }
                    else
                    {
                        _currentlyDownloading = DownloadQueue.Dequeue();
                    }
                    if (_currentlyDownloading != null)
                    {
                        // wait for download to be complete, check disk space before
                        CheckDiskSpaceAndStartDownloadAndWait(); // this one runs until download is complete

                        // UpdateServer has blobs which got corrupted --> abort, report error
                        // --> do not repeat a download in this case
                        var downloadErrors = _currentlyDownloading.UpdateInfo[0].ErrorsDuringLastDownload;
                        // A bad signature is a server-side fault and is never retried. Any other
                        // error may have come from the PC going to sleep.
                        if (!string.IsNullOrEmpty(downloadErrors) &&
                            !downloadErrors.Contains(BadSignatureErrorText))
                        {
                            // Normally users should use Update from within their PC, but
                            // people might patronize him, switching off the PC as soon as
                            // an error occurrs. Then the Hibernate event arrives after wakeup/
                            // resume.
                            // In this case the download error is no user fault and we try
                            // to repeat the download
                            // 1) if an hibernate event was transmitted in the last 90 seconds
                            //    (called "implicit download error"), or 
                            // 2) if an hibernate event is transmitted within 300*100ms == 30 seconds
                            //    (called "download with suspend event during download").
                            // The difference between (1) and (2) is that includes or excludes the
                            // "Suspend/Hibernate -> Resume" sequence
                            // For analysis we log LastTransmittedPowerMode. In case (1) it will
                            // always result in a Resume, in case (2) it may
                            // still be Suspend; moreover, it can contain any
                            // other value.
                            if (LastTransmittedPowerMode == PowerModes.Suspend ||
                                (DateTime.Now - LastHibernateEventTime).TotalSeconds < 90)   // see also IsDiskSpaceFree
                            {
                                Global.Log.Info("DownloadManager: download failed, but there " +
                                                "was a Hibernate -> waiting max. 300*100ms for " +
                                                "Resume");
                                System.Threading.Thread.Sleep(2000); // give os some time, wait 2s
                                // Polls for up to 300 × 100 ms = 30 s for a non-Suspend mode,
                                // after the initial 2 s pause.
                                for (int cnt = 0; cnt < 300; cnt++)
                                {
                                    System.Threading.Thread.Sleep(100);
                                    if (LastTransmittedPowerMode != PowerModes.Suspend)
                                    {
                                        Global.Log.Info("DownloadManager: current LastTransmittedPowerMode: " +
                                                        LastTransmittedPowerMode);
                                        break;
                                    }
                                }
                                
                                if (LastTransmittedPowerMode == PowerModes.Suspend)
                                {
                                    // No resume? Strange, but up to now only suspend events
                                    // are sent. No ResumeSuspend and no ResumeAuto are received...
                                    // Reset LastTransmittedPowerMode here, otherwise we
                                    // cannot detect next download problem
                                    Global.Log.Warn("DownloadManager: no Resume received, " +
                                                    "resetting LastTransmittedPowerMode");
                                    // Without this reset, a later failure would be taken as
                                    // sleep-related again.
                                    LastTransmittedPowerMode = default(PowerModes);
                                }
                                Global.Log.Info("DownloadManager: repeating download of "
                                                + _currentlyDownloading.UpdateInfo[0].Title);
                                // The retry skips the queue and runs next, ahead of other queued
                                // items.
                                updateToRepeat = _currentlyDownloading; // repeat this update
                            }
                        }
                    }
                    // CommandManager.InvalidateRequerySuggested --> forces all the ICommand.CanExecute and UIElements.IsEnabled to be checked
                    if (System.Windows.Application.Current != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Input.CommandManager.InvalidateRequerySuggested);
                    }
                }
                // Resets the per-run override and cancel flag so the next run starts with the
                // normal disk checks.
                TabUpdatesViewModel.Instance.StartDownloadAnyway = false;
                _cancelAllDownloadsAsap = false;
            }
        }

        /// <summary>
        /// Starts the download only when disk space allows, then classifies any error. Example:
        /// DownloadSize 500 MB with 200 MB already received checks for 300 MB.
        /// </summary>
        private static void CheckDiskSpaceAndStartDownloadAndWait()
        {
            var sizeNeededInBytes = _currentlyDownloading.UpdateInfo[0].DownloadSize - _currentlyDownloading.BytesReceived;

            bool diskSpaceIsEnough = TabUpdatesViewModel.Instance.IsDiskSpaceEnough(sizeNeededInBytes);
            bool diskRuleIsViolated = TabUpdatesViewModel.Instance.IsDiskSizeRuleViolated(sizeNeededInBytes);
            var currentUpdate = _currentlyDownloading.UpdateInfo[0];
            var downloadStart = DateTime.MinValue;

            // Not enough space always blocks. A rule violation blocks unless the user chose
            // StartDownloadAnyway.
            if ((diskSpaceIsEnough) && (!diskRuleIsViolated ||
                (diskSpaceIsEnough && TabUpdatesViewModel.Instance.StartDownloadAnyway)))
            {
                // generally free space >= OS free space, feasible: automatic download if enabled
                downloadStart = DateTime.Now;
                _currentlyDownloading.StartDownloadAndWait(); // this one runs until download is complete
                TabUpdatesViewModel.Instance.DialogTypeForUnitTest = DialogType.Passed;
            }
            else
            {
                if (!diskSpaceIsEnough)
                {

                    Global.Log.Error("Download could not be started automatically due to the lack of disk space");
                    _currentlyDownloading.SetUpdateAppearanceToErrorState(TabUpdatesViewModel.DiskspaceError);
                    TabUpdatesViewModel.Instance.DialogTypeForUnitTest = DialogType.Error;
                }
                else // rule violated
                {
                    Global.Log.Error("Download could not be started automatically due to the disk space rule was violated");
                    _currentlyDownloading.SetUpdateAppearanceToErrorState(TabUpdatesViewModel.DiskspaceWarning);
                    TabUpdatesViewModel.Instance.DialogTypeForUnitTest = DialogType.Warning;
                }

                ShowDiskSpaceProblem();
            }

            // Added even when the download was blocked or failed.
            _lastDownloadedUpdates.Add(currentUpdate);

            // normal update, react on ErrorsDuringLastDownload
            bool mainWindowClosed = MainWindow.IsMainWindowClosed;
            if (string.IsNullOrEmpty(currentUpdate.ErrorsDuringLastDownload))
            {
                // normal update sequence: no error --> exit
                return;
            }

            // was there an Order/Tandc/StartGeneric error?
            if (!string.IsNullOrEmpty(currentUpdate.ErrorsDuringLastDownload))
            {
                // Implicit errors are counted only while the main window is closed, when no user
                // is watching.
                if (mainWindowClosed)
                {
                    var diff = DateTime.Now - downloadStart; // diff < 2 minutes if download was short
                    // downloadStart stays MinValue when nothing started, so diff is huge and this
                    // branch is skipped.
                    if (diff.TotalSeconds < 2 * 60)
                    {
                        // Counted only when no power event occurred in the last 120 s and disk
                        // space is free, so sleep and low disk are excluded as the cause.
                        if ((DateTime.Now - LastHibernateEventTime).TotalSeconds > 120 &&
                            TabUpdatesViewModel.Instance.IsDiskSpaceFree())
                        {   // exclude suspend/hibernate and low disk space as source of
                            // error --> implied error
                            bool fileAlreadyNotified;   // suppress repeated popups
                            bool loginNotified;         // for remote servers
                            // Persisted right away so the counters survive a restart.
                            UpdateManagerPersistent.IncreaseImplicitDownloadErrors(currentUpdate, out fileAlreadyNotified, out loginNotified);
                            UpdateManagerPersistent.Save();

                            if (fileAlreadyNotified) // only SES team should get these errors
                            {
                                if (DataCollector.LastInstanciated != null)
                                {
                                    UploadError(DataCollector.ImplicitDownloadError, currentUpdate);
                                }
                            }
                            if (loginNotified) // but also user needs the popup so login error can be corrected
                            {
                                if (System.Windows.Application.Current != null)
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        PopupManager.Instance.ShowImplicitDownloadError(currentUpdate);
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the fields joined by '|'. Example: "Prod|1.0|42|Title|error text".
        /// </summary>
        private static void UploadError(string errorName, ISesuUpdate currentUpdate)
        {
            var implicitDownloadError = currentUpdate.ProductName + "|" +
                                        currentUpdate.ProductVersion + "|" +
                                        currentUpdate.Id + "|" +
                                        currentUpdate.Title + "|" +
                                        currentUpdate.ErrorsDuringLastDownload;

            // upload the defect file in a "salted" way, ie with some more info
            // errorName can be "ImplicitDownloadError" or "Server10061"
            DataCollector.LastInstanciated.EnqueueRuntimeProfileValue(errorName,implicitDownloadError);
        }

        /// <summary>
        /// With the window closed, a popup shows at most once per 24 h (1 min in speedup mode).
        /// With it open, the error description shows only on the Updates tab.
        /// </summary>
        private static void ShowDiskSpaceProblem()
        {
            if (MainWindow.IsMainWindowClosed)
            {
                if (System.Windows.Application.Current != null)
                {
                    var timeSpan = new TimeSpan(1, 0, 0, 0); // 24 hours
                    if (Global.AreSesuCyclesInSpeedupMode())
                    {
                        timeSpan = new TimeSpan(0, 0, 1, 0); // quick loop: 1 minute
                    }

                    if (DateTime.Now > _diskSpacePopupLastTimeShown.Add(timeSpan))
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            PopupManager.Instance.ShowDiskSpaceViolated();
                        });
                        // Set after the Invoke returns, so a popup that throws does not start the
                        // quiet period.
                        _diskSpacePopupLastTimeShown = DateTime.Now;
                    }
                }
            }
            else
            {
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (MainWindow.Instance.UpdatesTab.IsSelected)
                        {
                            _currentlyDownloading.ShowErrorDescription.Execute(null);
                        }
                    });
                }
            }
        }

        private static void OnDownloadWorkerCompleted()
        {
            var handler = DownloadWorkerCompleted;

            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        private static void OnDownloadWorkerStarted()
        {
            var handler = DownloadWorkerStarted;

            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only sets the flag and pauses the active download. It does not wait for the worker to
        /// stop.
        /// </summary>
        public static void StopAllDownloads()
        {
            Global.Log.Info("StopAllDownloads: IsBusy=" + IsBusy);
            if (IsBusy)
            {
                _cancelAllDownloadsAsap = true;
                if (_currentlyDownloading != null && _currentlyDownloading.UpdateInfo[0].IsDownloadBusy)
                    _currentlyDownloading.PauseDownloadByProgram();
            }
            Global.Log.Info("StopAllDownloads: returning to caller, IsBusy=" + IsBusy);
        }
    }
}
