/*
 * Drives the window that downloads and installs one update. ApplyUpdate loads an ISesuUpdate and
 * resets the bound progress and visibility properties. The StartInstall command then runs OnDoWork
 * on a BackgroundWorker, which asks the update to start downloading and, once the request is sent,
 * subscribes OnDownloadProgress. That handler maps each download stage onto CurrentState, the
 * progress values and the record kept in UpdateManagerPersistent, and reports failures through
 * ShowError. CurrentState is the shared gate: its setter swaps the progress bar and install
 * animation and refreshes MainBlockViewModel on the UI thread, and the install and open-folder
 * commands run only while it is Idle.
 */
namespace App.Updates;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using JaldeMex.SesuBrick;
using JaldeMex.SesuBrick.Logger;
using JaldeMex.SoftwareUpdate;

public sealed class UpdateViewModel : ObservableBase
{
    /// <summary>
    /// States of one install attempt: Idle allows starting and opening the folder, WorkerStarted
    /// follows an accepted download request, DownloadStarted follows the first positive progress,
    /// and InstallStarted follows the installer stage.
    /// </summary>
    public enum UpdateState
    {
        Idle,
        WorkerStarted,
        DownloadStarted,
        InstallStarted
    }

    private UpdateState currentState;

    private ISesuUpdate forcedUpdate;

    private Visibility progressBarVisibility;

    private int progressBarValue;

    private long bytesReceived;

    private Visibility installationAnimationVisibility;

    private Visibility openInFolderVisibility;

    private Visibility readMoreVisibility;

    private readonly BackgroundWorker downloadWorker;

    /// <summary>
    /// Static, so the count is shared by every instance and never reset; it only thins the progress
    /// log.
    /// </summary>
    private static int progressEventCount;

    private bool installStarted;

    /// <summary>
    /// Set when a DownloadFailed stage has already shown its error, so a later InstallFailed stage
    /// in the same run does not show a second one; OnDoWork clears it for each run.
    /// </summary>
    private bool downloadFailed;

    /// <summary>
    /// True only when ShowError(string) found no application dispatcher to show a message on;
    /// ApplyUpdate clears it.
    /// </summary>
    private bool downloadFailedMessageOccurred;

    public UpdateState CurrentState
    {
        get
        {
            return this.currentState;
        }
        private set
        {
            this.currentState = value;
            // WorkerStarted leaves both visibilities as they were, and Idle hides both.
            switch (this.currentState)
            {
                case UpdateState.DownloadStarted:
                    this.ProgressBarVisibility = Visibility.Visible;
                    break;
                case UpdateState.InstallStarted:
                    this.ProgressBarVisibility = Visibility.Hidden;
                    this.InstallationAnimationVisibility = Visibility.Visible;
                    break;
                case UpdateState.WorkerStarted:
                    break;
                default:
                    this.ProgressBarVisibility = Visibility.Hidden;
                    this.InstallationAnimationVisibility = Visibility.Hidden;
                    break;
            }
            // The setter is also called from OnDoWork on the worker thread, so Refresh is
            // marshalled with a blocking Invoke; with no running application nothing is refreshed.
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    MainBlockViewModel.Instance.Refresh();
                });
            }
        }
    }

    public UpdateViewModel()
    {
        this.CurrentState = UpdateState.Idle;
        this.downloadWorker = new BackgroundWorker
        {
            WorkerReportsProgress = true
        };
        // Only DoWork is handled; progress reaches this class through the update's
        // DownloadProgress event instead.
        this.downloadWorker.DoWork += this.OnDoWork;
    }

    /// <summary>
    /// Must run before StartInstall or UpdateTitle, which read ForcedUpdate without a null check.
    /// </summary>
    public void ApplyUpdate(ISesuUpdate sesuUpdate)
    {
        if (sesuUpdate == null)
        {
            throw new ArgumentNullException(StringLookup.qh(1046460980));
        }
        this.ForcedUpdate = sesuUpdate;
        this.ProgressBarValue = 0;
        this.ReadMoreVisibility = ((this.ForcedUpdate.AdditionalInfoUri != null) ? Visibility.Visible : Visibility.Hidden);
        this.OpenInFolderVisibility = Visibility.Hidden;
        // Open in folder shows only when a successful download is recorded and that file still
        // exists on disk.
        string lastSuccessfulDownloadPath = UpdateManagerPersistent.GetLastSuccessfulDownloadPath(this.ForcedUpdate);
        if (lastSuccessfulDownloadPath != null && File.Exists(lastSuccessfulDownloadPath))
        {
            this.OpenInFolderVisibility = Visibility.Visible;
        }
        // Setting Idle hides any progress bar or install animation left from an earlier run and
        // re-enables the install and open-folder commands.
        this.CurrentState = UpdateState.Idle;
        this.DownloadFailedMessageOccurred = false;
    }

    public ISesuUpdate ForcedUpdate
    {
        get
        {
            return this.forcedUpdate;
        }
        private set
        {
            this.forcedUpdate = value;
        }
    }

    public Visibility ProgressBarVisibility
    {
        get
        {
            return this.progressBarVisibility;
        }
        set
        {
            this.progressBarVisibility = value;
            base.OnPropertyChanged(StringLookup.qh(1046460969));
        }
    }

    public int ProgressBarValue
    {
        get
        {
            return this.progressBarValue;
        }
        set
        {
            this.progressBarValue = value;
            base.OnPropertyChanged(StringLookup.qh(1046460941));
        }
    }

    public long BytesReceived
    {
        get
        {
            return this.bytesReceived;
        }
        set
        {
            this.bytesReceived = value;
            base.OnPropertyChanged(StringLookup.qh(1046461174));
        }
    }

    public Visibility InstallationAnimationVisibility
    {
        get
        {
            return this.installationAnimationVisibility;
        }
        set
        {
            this.installationAnimationVisibility = value;
            base.OnPropertyChanged(StringLookup.qh(1046461154));
        }
    }

    public Visibility OpenInFolderVisibility
    {
        get
        {
            return this.openInFolderVisibility;
        }
        set
        {
            this.openInFolderVisibility = value;
            base.OnPropertyChanged(StringLookup.qh(1046461116));
        }
    }

    public Visibility ReadMoreVisibility
    {
        get
        {
            return this.readMoreVisibility;
        }
        set
        {
            this.readMoreVisibility = value;
            base.OnPropertyChanged(StringLookup.qh(1046461087));
        }
    }

    /// <summary>
    /// Computed on each read, with no change notification from this class. Example: a Normal update
    /// with an AvailableCriticalUpdatePeriod of exactly 0 days collapses the button just as a
    /// Critical update does; any other period leaves it visible.
    /// </summary>
    public Visibility RemindMeLaterVisibility
    {
        get
        {
            Visibility result = Visibility.Collapsed;
            if (this.ForcedUpdate != null)
            {
                result = Visibility.Visible;
                if (this.ForcedUpdate.Severity == SeverityType.Critical)
                {
                    result = Visibility.Collapsed;
                }
                else
                {
                    double totalDays = ApplicationHost.mz().NotificationSettings.AvailableCriticalUpdatePeriod.TotalDays;
                    if (totalDays.Equals(0.0))
                    {
                        result = Visibility.Collapsed;
                    }
                }
            }
            return result;
        }
    }

    public string UpdateTitle
    {
        get
        {
            // Non-Normal updates show their bare title; Normal ones get the localized prefix and a
            // separator string in front of it.
            if (this.ForcedUpdate.Severity != SeverityType.Normal)
            {
                return this.ForcedUpdate.Title;
            }
            return UiStrings.LocalizedText025 + StringLookup.qh(1046476792) + this.ForcedUpdate.Title;
        }
    }

    /// <summary>
    /// A new RelayCommand is built on each read, and its CanExecute is CanStartInstall, so
    /// installing is offered only while Idle.
    /// </summary>
    public ICommand StartInstall => new RelayCommand(delegate
    {
        this.StartWorker();
    }, this.CanStartInstall);

    public bool CanStartInstall()
    {
        return this.CurrentState == UpdateState.Idle;
    }

    private void StartWorker()
    {
        this.downloadWorker.RunWorkerAsync();
    }

    /// <summary>
    /// Runs on the worker thread. The file name derived from the update Id is joined to the
    /// configured download location to give the target path.
    /// </summary>
    private void OnDoWork(object sender, DoWorkEventArgs e)
    {
        this.installStarted = false;
        this.downloadFailed = false;
        Global.Log.Info(StringLookup.qh(1046461062) + this.ForcedUpdate.DownloadAddress);
        try
        {
            string fileName = au.kt(this.ForcedUpdate.Id);
            string filePath = Path.Combine(new DownloadSettingItem().DownloadLocation.FullName, fileName);
            StartDownloadResult result = this.ForcedUpdate.StartDownload(filePath, null, RegistryUtilities.GetProxyDescription(), true);
            // Any result other than RequestSent leaves the state Idle, so the user can try again
            // after the error; a thrown exception is handled the same way.
            switch (result)
            {
                case StartDownloadResult.RequestSent:
                    this.CurrentState = UpdateState.WorkerStarted;
                    // The handler is subscribed only after the request is accepted. It is
                    // unsubscribed on InstallCompleted or Aborted; one left from a failed run is
                    // removed first, so it is attached once.
                    this.ForcedUpdate.DownloadProgress -= this.OnDownloadProgress;
                    this.ForcedUpdate.DownloadProgress += this.OnDownloadProgress;
                    break;
                default:
                    ErrorLogger.Invoke(StringLookup.qh(1046461268) + result.ToString());
                    this.ShowError(StringLookup.qh(1046461201) + result.ToString());
                    break;
            }
        }
        catch (Exception exception)
        {
            ErrorLogger.Invoke(StringLookup.qh(1046461401) + exception);
            this.ShowError(StringLookup.qh(1046461348) + exception.Message);
        }
    }

    private void OnDownloadProgress(object sender, DownloadProgressEventArgs e)
    {
        UpdateViewModel.progressEventCount++;
        // Example: Downloading events are logged at counts 1, 2, 5, 10, 15 and so on, while every
        // other stage is logged each time.
        if (e.Stage != DownloadStage.Downloading || UpdateViewModel.progressEventCount < 3 || UpdateViewModel.progressEventCount % 5 == 0)
        {
            Global.Log.Info(StringLookup.qh(1046460520) + e.Stage.ToString() + StringLookup.qh(1046460474) + UpdateViewModel.progressEventCount.ToString());
        }
        if (e.Stage == DownloadStage.Downloading)
        {
            // Example: 512 of 2048 bytes gives 25.0, which the cast truncates to 25. A TotalSize
            // of 0 gives NaN or infinity, and the check below lets neither through.
            double percent = (double)e.CurrentSize / (double)e.TotalSize * 100.0;
            if (percent > 0.0 && !double.IsInfinity(percent))
            {
                this.BytesReceived = e.CurrentSize;
                this.ProgressBarValue = (int)percent;
                // The state changes once per download, so the dispatcher Refresh in the setter is
                // not repeated for every progress event.
                if (this.CurrentState != UpdateState.DownloadStarted)
                {
                    this.CurrentState = UpdateState.DownloadStarted;
                }
            }
        }
        if (e.Stage == DownloadStage.DownloadCompleted)
        {
            this.ProgressBarValue = 100;
            // Records the finished download at 100 percent with the last byte count seen and the
            // path last tried, then writes the record out.
            UpdateManagerPersistent.SetDownloadProgress(this.ForcedUpdate, this.ForcedUpdate.LastTriedDownloadPath, this.ProgressBarValue, this.BytesReceived, false);
            UpdateManagerPersistent.Save();
        }
        if (e.Stage == DownloadStage.InstallStarted)
        {
            this.CurrentState = UpdateState.InstallStarted;
            this.installStarted = true;
        }
        if (e.Stage == DownloadStage.InstallCompleted)
        {
            // After unsubscribing, Open in folder is shown if the saved download path now points
            // to an existing file.
            this.ForcedUpdate.DownloadProgress -= this.OnDownloadProgress;
            string lastSuccessfulDownloadPath = UpdateManagerPersistent.GetLastSuccessfulDownloadPath(this.ForcedUpdate);
            if (lastSuccessfulDownloadPath != null && File.Exists(lastSuccessfulDownloadPath))
            {
                this.OpenInFolderVisibility = Visibility.Visible;
            }
            this.CurrentState = UpdateState.Idle;
        }
        if (e.Stage == DownloadStage.Aborted)
        {
            this.ForcedUpdate.DownloadProgress -= this.OnDownloadProgress;
            this.CurrentState = UpdateState.Idle;
        }
        if (e.Stage == DownloadStage.DownloadFailed)
        {
            // An empty saved path makes File.Exists false, so the failed file is not offered by
            // Open in folder later.
            UpdateManagerPersistent.SetLastSuccessfulDownloadPath(this.ForcedUpdate, string.Empty);
            UpdateManagerPersistent.Save();
            this.CurrentState = UpdateState.Idle;
            this.ShowError(this.ForcedUpdate.ErrorsDuringLastDownload);
            this.downloadFailed = true;
        }
        if (e.Stage == DownloadStage.InstallFailed)
        {
            UpdateManagerPersistent.SetLastSuccessfulDownloadPath(this.ForcedUpdate, string.Empty);
            UpdateManagerPersistent.Save();
            // Back to Idle, so the install can be started again.
            this.CurrentState = UpdateState.Idle;
            // Nothing is shown when there is no exception or the download already failed. With
            // Open in folder hidden and download errors recorded, those errors are shown in place
            // of the exception.
            if (e.Exc != null && !this.downloadFailed)
            {
                if (this.OpenInFolderVisibility != Visibility.Visible && !string.IsNullOrEmpty(this.ForcedUpdate.ErrorsDuringLastDownload))
                {
                    this.ShowError(this.ForcedUpdate.ErrorsDuringLastDownload);
                    return;
                }
                this.ShowError(e.Exc);
            }
        }
    }

    /// <summary>
    /// Does nothing without an application dispatcher; otherwise it unwraps the message on the UI
    /// thread, where the nested Invoke in the string overload runs inline because Dispatcher.Invoke
    /// on its own thread executes directly.
    /// </summary>
    private void ShowError(Exception ex)
    {
        if (Application.Current != null && Application.Current.Dispatcher != null)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                this.ShowError(ex.Message);
            });
        }
    }

    /// <summary>
    /// Invoke blocks the calling worker or event thread until the delegate returns; without a
    /// dispatcher the message is dropped and only the flag is set.
    /// </summary>
    private void ShowError(string errorMessage)
    {
        if (Application.Current != null && Application.Current.Dispatcher != null)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                I1iIil1Il1II.lj(errorMessage, StringLookup.qh(1046461268));
            });
        }
        else
        {
            this.DownloadFailedMessageOccurred = true;
        }
    }

    public bool DownloadFailedMessageOccurred
    {
        get
        {
            return this.downloadFailedMessageOccurred;
        }
        private set
        {
            this.downloadFailedMessageOccurred = value;
        }
    }

    public ICommand OpenInFolder => new RelayCommand(delegate
    {
        this.OpenDownloadFolder();
    }, this.CanOpenInFolder);

    /// <summary>
    /// Same Idle gate as installing, so neither the folder nor a restarted download is reachable
    /// while a run is in progress.
    /// </summary>
    public bool CanOpenInFolder()
    {
        return this.CurrentState == UpdateState.Idle;
    }

    private void OpenDownloadFolder()
    {
        string lastSuccessfulDownloadPath = UpdateManagerPersistent.GetLastSuccessfulDownloadPath(this.ForcedUpdate);
        // File.Exists returns false for a null or empty path, so a cleared record takes this
        // branch: the download either starts again or the button is hidden.
        if (!File.Exists(lastSuccessfulDownloadPath))
        {
            if (l11IlIill1l1.aql())
            {
                this.StartWorker();
            }
            else
            {
                this.OpenInFolderVisibility = Visibility.Hidden;
            }
        }
        else
        {
            // Opens the containing directory, not the file, through the shell with the verb from
            // the lookup.
            string directoryName = Path.GetDirectoryName(lastSuccessfulDownloadPath);
            Process.Start(new ProcessStartInfo
            {
                FileName = directoryName,
                UseShellExecute = true,
                Verb = StringLookup.qh(1046458826)
            });
        }
    }

    /// <summary>
    /// No CanExecute is given, so Read more stays enabled in every state.
    /// </summary>
    public ICommand ReadMore => new RelayCommand(delegate
    {
        this.OpenAdditionalInfo();
    });

    private void OpenAdditionalInfo()
    {
        try
        {
            // A null URI makes ToString throw; the catch logs it, and the null check then skips
            // the second call, which runs only when a URI exists but could not be opened.
            Process.Start(this.ForcedUpdate.AdditionalInfoUri.ToString());
        }
        catch (Exception ex)
        {
            Global.Log.Error(StringLookup.qh(1046460438), ex);
            if (this.ForcedUpdate.AdditionalInfoUri != null)
            {
                I1iIil1Il1II.si(ex.Message, this.ForcedUpdate.AdditionalInfoUri.ToString());
            }
        }
    }

    public ICommand RemindMeLater => new RelayCommand(delegate
    {
        this.PostponeUpdate();
    });

    private void PostponeUpdate()
    {
        try
        {
            // Called with a null sender and a fresh CancelEventArgs; any failure is only logged,
            // and CurrentState is left unchanged.
            l11iIIlIi1iI1.yd().yd(null, new CancelEventArgs());
        }
        catch (Exception ex)
        {
            Global.Log.Error(StringLookup.qh(1046460653), ex);
        }
    }
}
