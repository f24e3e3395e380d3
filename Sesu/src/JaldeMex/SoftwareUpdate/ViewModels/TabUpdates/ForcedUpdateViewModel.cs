/*
 * Drives a single update through download and install from the UI. SetForcedUpdate loads the
 * update and resets the bound properties. The StartInstall command then runs a BackgroundWorker
 * that calls StartDownload and subscribes to the update's DownloadProgress event. Each stage
 * raised by that event moves CurrentState between Idle, WorkerStarted, DownloadStarted and
 * InstallStarted. Each state change resets the progress bar and animation visibility and asks WPF
 * to re-query the CanExecute methods, which only allow commands while the state is Idle. Failures
 * are saved through UpdateManagerPersistent and shown as error dialogs through the application
 * dispatcher when one exists.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Input;
using System.Diagnostics;
using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;
using System.Windows;
using System.Windows.Threading;
using JaldeMex.SoftwareUpdate.Properties;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class ForcedUpdateViewModel : BaseViewModel
    {
        #region States

        /// <summary>
        /// Idle is the only state in which StartInstall and OpenInFolder can run; every other state
        /// means a download or install is in progress.
        /// </summary>
        public enum State { Idle, WorkerStarted, DownloadStarted, InstallStarted }
        private State _myState = State.Idle;
        public State CurrentState
        {
            get { return _myState; }
            // Each assignment sets the visibility of the progress bar and install animation.
            // WorkerStarted leaves both unchanged. The setter can run on the worker thread, so the
            // command re-query is marshalled onto the UI thread with Dispatcher.Invoke, which
            // waits for it to finish.
            private set { _myState = value;
                switch (_myState)
                {
                    case State.WorkerStarted:
                        break;
                    case State.DownloadStarted:
                        ProgressBarVisibility = Visibility.Visible;
                        break;
                    case State.InstallStarted:
                        ProgressBarVisibility = Visibility.Hidden;
                        InstallationAnimationVisibility = Visibility.Visible;
                        break;
                    case State.Idle:
                    default:
                        ProgressBarVisibility = Visibility.Hidden;
                        InstallationAnimationVisibility = Visibility.Hidden;
                        break;
                }
                
                // Avoid Exceptions while unit testing.
                if (Application.Current != null && Application.Current.Dispatcher != null)
                {
                    Application.Current.Dispatcher.Invoke(
                        new Action(() => { CommandManager.InvalidateRequerySuggested(); }));
                }
            }
        }

        #endregion

        #region Data-Binding

        /// <summary>
        /// Must be called before the computed properties or commands are used, since UpdateTitle,
        /// DoWork and the command handlers read ForcedUpdate without a null check; a null update
        /// throws ArgumentNullException.
        /// </summary>
        public void SetForcedUpdate(SesuBrick.ISesuUpdate update)
        {
            if (update == null)
            {
                throw new ArgumentNullException("update");
            }
            
            this.ForcedUpdate = update;
            this.ProgressBarValue = 0;
            // Read More is offered only when the update carries an additional info URI.
            ReadMoreVisibility = ForcedUpdate.AdditionalInfoUri != null ? Visibility.Visible : Visibility.Hidden;

            OpenInFolderVisibility = Visibility.Hidden;
            // Open in Folder is shown only if a recorded download path still exists on disk; a
            // missing or null path leaves it hidden.
            var downloadPath = UpdateManagerPersistent.GetLastSuccessfulDownloadPath(this.ForcedUpdate);
            if (downloadPath != null && File.Exists(downloadPath))
            {
                OpenInFolderVisibility = Visibility.Visible;
            }

            // Going back to Idle hides both progress visuals and enables the commands again, and
            // the test flag is cleared for the new update.
            this.CurrentState = State.Idle;
            DownloadFailedMessageOccurred = false;
        }

        public SesuBrick.ISesuUpdate ForcedUpdate { get; private set; }

        private Visibility _progressBarVisibility;
        public Visibility ProgressBarVisibility
        {
            get { return _progressBarVisibility; }
            set
            {
                _progressBarVisibility = value;
                OnPropertyChanged("ProgressBarVisibility");
            }
        }

        private int _progressBarValue;
        public int ProgressBarValue
        {
            get { return _progressBarValue; }
            set
            {
                _progressBarValue = value;
                OnPropertyChanged("ProgressBarValue");
            }
        }

        private long _bytesReceived;
        public long BytesReceived
        {
            get { return _bytesReceived; }
            set
            {
                _bytesReceived = value;
                OnPropertyChanged("BytesReceived");
            }
        }

        private Visibility _installationAnimationVisibility;
        public Visibility InstallationAnimationVisibility
        {
            get { return _installationAnimationVisibility; }
            set
            {
                _installationAnimationVisibility = value;
                OnPropertyChanged("InstallationAnimationVisibility");
            }
        }

        private Visibility _openInFolderVisibility;
        public Visibility OpenInFolderVisibility
        {
            get { return _openInFolderVisibility; }
            set
            {
                _openInFolderVisibility = value;
                OnPropertyChanged("OpenInFolderVisibility");
            }
        }

        private Visibility _readMoreVisibility;
        public Visibility ReadMoreVisibility
        {
            get { return _readMoreVisibility; }
            set
            {
                _readMoreVisibility = value;
                OnPropertyChanged("ReadMoreVisibility");
            }
        }

        /// <summary>
        /// Computed on each read. It is collapsed when no update is set, when the update has Normal
        /// severity, or when the critical update period in notification settings is zero days. For
        /// example, a Critical update with a one-day period makes it Visible.
        /// </summary>
        public Visibility RemindMeLaterVisibility
        {
            get
            {
                var visibility = Visibility.Collapsed;
                if (ForcedUpdate != null)
                {
                    visibility = Visibility.Visible;

                    if (ForcedUpdate.Severity == SesuBrick.SeverityType.Normal)
                    {
                        visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        var notificationSettings = TabSettingsViewModel.Instance.NotificationSettings;
                        var availableCriticalUpdatePeriod = notificationSettings.AvailableCriticalUpdatePeriod;
                        var availableCriticalUpdatePeriodInDays = availableCriticalUpdatePeriod.TotalDays;
                        if (availableCriticalUpdatePeriodInDays == 0)
                        {
                            visibility = Visibility.Collapsed;
                        }
                    }
                }

                return visibility;
            }
        }

        #endregion

        #region Computed-Properties

        /// <returns>Text in the form: Critical: Windows XP Service Pack 2 Required</returns>
        public string UpdateTitle
        {
            get
            {
                // Only Critical updates get the localized severity prefix; every other severity
                // returns the bare title.
                if (ForcedUpdate.Severity == SesuBrick.SeverityType.Critical)
                {
                    return Resources.General_Critical + ": " + ForcedUpdate.Title;
                }
                return ForcedUpdate.Title;
            }
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Setting Idle first puts the progress visuals in their hidden state. Progress is not
        /// reported through the worker; it arrives through the update's DownloadProgress event,
        /// which DoWork subscribes to.
        /// </summary>
        public ForcedUpdateViewModel()
        {
            CurrentState = State.Idle;
            _installWorker = new BackgroundWorker { WorkerReportsProgress = true };
            _installWorker.DoWork += ForcedUpdateWorker_DoWork;
        }

        #endregion

        #region StartInstallCommand

        /// <summary>
        /// A new RelayCommand is built on every read and is tied to CanStartInstall, so the button
        /// is disabled outside Idle.
        /// </summary>
        public ICommand StartInstall
        {
            get { return new RelayCommand(OnStartInstall, CanStartInstall); }
        }

        public bool CanStartInstall()
        {
            return CurrentState == State.Idle;
        }

        private void OnStartInstall()
        {
            // Runs the worker in the background. CanStartInstall keeps this to Idle, and the retry
            // from OnOpenInFolder is only reachable through the Idle-gated command. The state is
            // still Idle while the worker starts the download, so a second click finds it busy
            // and does nothing.
            if (!_installWorker.IsBusy)
            {
                _installWorker.RunWorkerAsync();
            }
        }


        private readonly BackgroundWorker _installWorker;
        /// <summary>
        /// Static, so the count is shared by every instance and keeps rising across downloads; it
        /// only throttles logging.
        /// </summary>
        private static int _numDownloadProgressCalled = 0;
        /// <summary>
        /// Set when the install stage begins, and read by ShowWorkerException to choose between the
        /// download and install error dialogs.
        /// </summary>
        private bool _installExecutionStarted;
        private bool _errorMessageAlreadyShown;
      
        /// <summary>
        /// Runs on the worker thread. Both flags are cleared so a new attempt does not inherit the
        /// previous one's dialog choices.
        /// </summary>
        private void ForcedUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            _installExecutionStarted = false;
            _errorMessageAlreadyShown = false;

            Global.Log.Info("ForcedUpdateWorker_DoWork: Download URL is " + ForcedUpdate.DownloadAddress);

            try
            {
                var folder = UpdateViewModel.GenerateDownloadFolder(ForcedUpdate.Id);
                var downloadSettingsProperty = new DownloadLocationSettingProperty();
                // The update is downloaded into a per-update folder, named from the update id,
                // under the user's configured download location.
                var localDirectory = System.IO.Path.Combine(downloadSettingsProperty.DownloadLocation.FullName, folder);
                var res = ForcedUpdate.StartDownload(localDirectory, null, RegistryUtilities.GetProxyDescription(), true);
                // Stage events are only handled after a successful start, and the handler stays
                // subscribed until a WORKER_ENDING or WORKER_DOWNLOAD_CANCELLED stage. On failure
                // the state stays Idle and a dialog is shown.
                if (res == SesuBrick.StartDownloadResult.Succeeded)
                {
                    CurrentState = State.WorkerStarted;
                    ForcedUpdate.DownloadProgress += ForcedUpdate_DownloadProgress;
                }
                else
                {
                    SesuBrick.Logger.ErrorLogger("ForcedUpdateWorker_DoWork: StartDownload failed, result was " + res);
                    ShowDownloadFailMessage("starting Download and Install failed, result was " + res);
                }
            }
            catch (Exception ex)
            {
                SesuBrick.Logger.ErrorLogger("ForcedUpdateWorker_DoWork: exception caught ->" + ex.ToString());
                ShowDownloadFailMessage("Exception caught when starting Download and Install: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles every stage reported by the update during download and install, and may run off
        /// the UI thread.
        /// </summary>
        private void ForcedUpdate_DownloadProgress(object sender, SesuBrick.DownloadProgressEventArgs e)
        {
            _numDownloadProgressCalled++;

            // Logs every non-downloading stage but throttles downloading stages. With the counter
            // at 1, 2, 5, 10 and so on the line is logged; at 3, 4, 6 and so on it is skipped.
            if (e.Stage != SesuBrick.DownloadStage.FNC_DOWNLOADING ||
                _numDownloadProgressCalled < 3 ||
                _numDownloadProgressCalled % 5 == 0)
            {
                Global.Log.Info("ForcedUpdate_DownloadProgress: e.Stage=" + e.Stage + ", _numDownloadProgressCalled=" + _numDownloadProgressCalled);
            }

            switch (e.Stage)
            {
                case SesuBrick.DownloadStage.FNC_DOWNLOADING:
                    // Computed in double to avoid integer division. For example, 250 of 1000 bytes
                    // gives 25.0 and a bar value of 25. A zero result leaves the bar and state
                    // unchanged, so DownloadStarted begins with the first positive progress.
                    var percentage = (double)e.CurrentSize / e.TotalSize * 100;
                    if (percentage > 0)
                    {
                        BytesReceived = e.CurrentSize;
                        ProgressBarValue = (int)percentage;
                        if (CurrentState != State.DownloadStarted)
                        {
                            CurrentState = State.DownloadStarted;
                        }
                    }
                    break;
                case SesuBrick.DownloadStage.FNC_DOWNLOAD_END:
                    ProgressBarValue = 100;
                    // Saves the finished download with a value of 100 and the path last tried, so
                    // the result is kept after the app closes.
                    UpdateManagerPersistent.SetDownloadProgress(ForcedUpdate, ForcedUpdate.LastTriedDownloadPath, ProgressBarValue, BytesReceived, false);
                    UpdateManagerPersistent.Save();
                    break;
                case SesuBrick.DownloadStage.FNC_EXECUTION_START:
                    CurrentState = State.InstallStarted;
                    _installExecutionStarted = true;
                    break;
                case SesuBrick.DownloadStage.WORKER_ENDING:
                    // The end of the worker is where the handler unsubscribes. Open in Folder is
                    // then shown if a downloaded file exists, and Idle enables the commands again.
                    ForcedUpdate.DownloadProgress -= ForcedUpdate_DownloadProgress;

                    var downloadPath = UpdateManagerPersistent.GetLastSuccessfulDownloadPath(ForcedUpdate);
                    if (downloadPath != null && File.Exists(downloadPath))
                    {
                        OpenInFolderVisibility = Visibility.Visible;
                    }

                    CurrentState = State.Idle;
                    break;
                case SesuBrick.DownloadStage.WORKER_DOWNLOAD_CANCELLED:
                    ForcedUpdate.DownloadProgress -= ForcedUpdate_DownloadProgress;
                    CurrentState = State.Idle;
                    break;
                case SesuBrick.DownloadStage.FNC_DOWNLOAD_FAIL:
                    // Clearing the saved path hides Open in Folder in later SetForcedUpdate calls,
                    // since an empty path never exists on disk.
                    UpdateManagerPersistent.SetLastSuccessfulDownloadPath(ForcedUpdate, string.Empty);
                    UpdateManagerPersistent.Save();
                    CurrentState = State.Idle;
                    ShowDownloadFailMessage(ForcedUpdate.ErrorsDuringLastDownload);
                    // Stops the later WORKER_EXCEPTION stage from showing a second dialog for the same
                    // failure.
                    _errorMessageAlreadyShown = true;
                    break;
                case SesuBrick.DownloadStage.WORKER_EXCEPTION:
                    // This stage does not change CurrentState. It only clears the saved path and
                    // shows at most one dialog.
                    UpdateManagerPersistent.SetLastSuccessfulDownloadPath(ForcedUpdate, string.Empty);
                    UpdateManagerPersistent.Save();
                    if (e.Exc != null && ! _errorMessageAlreadyShown)
                    {
                        // When no usable download is shown and the update recorded error text,
                        // that text is shown as a download failure. Otherwise the exception's own
                        // message is shown.
                        if (OpenInFolderVisibility != Visibility.Visible && !string.IsNullOrEmpty(ForcedUpdate.ErrorsDuringLastDownload))
                        {
                            ShowDownloadFailMessage(ForcedUpdate.ErrorsDuringLastDownload);
                        }
                        else
                        {
                            // Display a custom error dialog using the exception actually received.
                            ShowWorkerException(e.Exc);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing when no application dispatcher exists, unlike ShowDownloadFailMessage,
        /// which sets a flag for tests.
        /// </summary>
        private void ShowWorkerException(Exception ex)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                                                               {
                                                                   // Decides which dialog to show by whether the
                                                                   // FNC_EXECUTION_START stage was reached.
                                                                   if (!_installExecutionStarted)
                                                                   {
                                                                       ErrorDialog.ShowValidateDownloadErrorDialog(ex.Message);
                                                                   }
                                                                   else
                                                                   {
                                                                       ErrorDialog.ShowInstallErrorDialog(ex.Message);
                                                                   }
                                                               }));
            }
        }

        /// <summary>
        /// The dialog is shown on the UI thread, and the worker waits for it. Without a dispatcher,
        /// only DownloadFailedMessageOccurred is set.
        /// </summary>
        private void ShowDownloadFailMessage(string message)
        {
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => ErrorDialog.ShowDownloadErrorDialog(message)));
            }
            else
            {
                DownloadFailedMessageOccurred = true;
            }
        }

        // This is used to validate the # of messages displayed during a unit test. It is not used in the product
        // unless Application.Current or Application.Dispatcher are null.
        public bool DownloadFailedMessageOccurred { get; private set; }

        #endregion

        #region OpenInFolderCommand

        public ICommand OpenInFolder
        {
            get { return new RelayCommand(OnOpenInFolder, CanOpenInFolder); }
        }

        /// <summary>
        /// Opening the folder shares the Idle gate with StartInstall, so it cannot run during a
        /// download or install.
        /// </summary>
        public bool CanOpenInFolder()
        {
            return CurrentState == State.Idle;
        }

        private void OnOpenInFolder()
        {
            var filepath = UpdateManagerPersistent.GetLastSuccessfulDownloadPath(ForcedUpdate);

            // A null path also counts as missing. The user can either download the update again,
            // which goes through OnStartInstall and its busy check, or decline, which hides the
            // button.
            if (!File.Exists(filepath))
            {
                if (WarningDialog.ShowFileDoesNotExistWarningDialog())
                {
                    // Download again the update
                    OnStartInstall();
                }
                else
                {
                    OpenInFolderVisibility = Visibility.Hidden;
                }
            }
            else
            {
                string folder = Path.GetDirectoryName(filepath);
                // Shell-executing the folder path with the open verb shows the folder holding the
                // downloaded file.
                var pInfo = new ProcessStartInfo { FileName = folder, Verb = "open", UseShellExecute = true };
                Process.Start(pInfo);
            }
        }

        #endregion

        #region ReadMoreCommand

        public ICommand ReadMore
        {
            get { return new RelayCommand(OnReadMore); }
        }

        private void OnReadMore()
        {
            try
            {
                // A null AdditionalInfoUri makes ToString throw. The catch logs that error, and
                // the null check below skips the dialog in that case.
                Process.Start(ForcedUpdate.AdditionalInfoUri.ToString());
            }
            catch (Exception ex)
            {
                Global.Log.Error("Could not open additional info URL", ex);
                if (ForcedUpdate.AdditionalInfoUri != null)
                {
                    ErrorDialog.ShowUrlCantBeDisplayedErrorDialog(ex.Message, ForcedUpdate.AdditionalInfoUri.ToString());
                }
            }
        }

        #endregion

        #region RemindMeLaterCommand

        public ICommand RemindMeLater
        {
            get { return new RelayCommand(OnRemindMeLater); }
        }

        private void OnRemindMeLater()
        {
            try
            {
                // Calls the main window's closing handler directly, with a null sender and fresh
                // CancelEventArgs; any exception is logged.
                MainWindow.Instance.HandlerMainWindowClosing(null, new System.ComponentModel.CancelEventArgs());
            }
            catch (Exception ex)
            {
                Global.Log.Error("Exception caught in OnRemindMeLater: ", ex);
            }
        }

        #endregion
    }
}
