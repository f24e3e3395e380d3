/*
 * View model for one row of the updates tab. It wraps a single ISesuUpdate in a one-element
 * collection for binding and moves the row through its not-downloaded, queued, downloading,
 * paused, failed and downloaded looks. Progress is persisted through UpdateManagerPersistent, so a
 * new instance rebuilds its look in the constructor. StartDownloadAndWait blocks while polling the
 * update, and availableUpdate_DownloadProgress turns stage events into property changes; pause and
 * cancel stop the transfer through CancelDownloadAsap. Install runs the downloaded file either as
 * a process or through the update's own download-and-execute, then ends in FinalizeInstall and an
 * asynchronous validity check, guarded by a static flag shared by every row.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Data;
    using System.IO;
using Microsoft.Win32;
using JaldeMex.SesuBrick;
using JaldeMex.SoftwareUpdate.Dialog;
using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;
using System.Threading;


namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    /// <summary>
    /// Row state lives in backing fields paired with properties that raise change notifications by
    /// name. Several setters cascade into others (InQueue, CheckBoxVisibility, UpdateVisibility),
    /// so the order in which a method sets them decides the final state.
    /// </summary>
    public sealed class UpdateViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so one value is shared by every row. It is set when an install starts, cleared
        /// in FinalizeInstall or EndUpdateValidityCheck, and read by CanExecuteInstall and
        /// IsInstalling on all rows.
        /// </summary>
        private static bool _installRunning;
        /// <summary>
        /// Sanitized folder name, computed once from the update id in the constructor;
        /// LocalDirectory joins it to the current download location.
        /// </summary>
        private readonly string _downloadFolderLastPart;

        private long _bytesReceived;
        private Visibility _cancelVisibility;
        private Visibility _checkBoxVisibility;
        private Visibility _downloadErrorVisibility;
        private string _downloadStatus;
        private Visibility _downloadSuccessfulVisibility;
        private Visibility _webUpdateVisibility;
        private bool _inQueue;
        private bool _isChecked;
        private bool _isEnabled;
        private bool _isExpanded;
        private string _lastDownloadError;
        /// <summary>
        /// Holds the started installer process only until its Exited handler reads the exit code,
        /// then it is reset to null.
        /// </summary>
        private Process _lastStartedInstall;
        private Visibility _pauseVisibility;
        private Process _process;
        private int _progressBarValue;
        private Visibility _progressBarVisibility;
        private Visibility _resumeVisibility;
        private Visibility _updateVisibility;
        private Visibility _waitIconVisibility;
        /// <summary>
        /// True while OnCancelDownload shows its question and waits for the transfer to stop;
        /// MustDownloadBeThrottled reads it.
        /// </summary>
        private bool _cancelDownloadOngoing;

        public UpdateViewModel(ISesuUpdate availableUpdate)
        {
            // UpdateInfo must be filled before the history check below, which reads UpdateInfo[0].
            // The check writes backing fields directly, because nothing is bound yet.
            UpdateInfo = new ObservableCollection<ISesuUpdate> { availableUpdate };
            CheckIfUpdateWasAlreadyDownloaded();

            _downloadFolderLastPart = GenerateDownloadFolder(UpdateInfo[0].Id);
            // Web updates only link to a download page; IsEnabled refuses any change for them.
            WebUpdateVisibility = availableUpdate.UpdateType == UpdateType.WebUpdate ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool ReferencesSameUpdateAs(UpdateViewModel uvm)
        {
            // Two rows match only when their first entries are the same object. Distinct update
            // objects with equal ids give false, and so does an empty or null collection on either
            // side.
            bool returnvalue = false;
            if (UpdateInfo != null && UpdateInfo.Count > 0 && uvm.UpdateInfo != null && uvm.UpdateInfo.Count > 0)
            {
                returnvalue = object.ReferenceEquals(UpdateInfo[0], uvm.UpdateInfo[0]);
            }

            return returnvalue;
        }

        //for WPF binding
        public ObservableCollection<ISesuUpdate> UpdateInfo { get; private set; }

        public string LastDownloadError
        {
            get
            {
                return _lastDownloadError;
            }
            set
            {
                // Null and empty both clear the error. The visibility backing field is written
                // directly, so only LastDownloadError is announced;
                // SetUpdateAppearanceToErrorState and the failure branch of the progress handler
                // also set DownloadErrorVisibility through its property.
                if (string.IsNullOrEmpty(value))
                {
                    _lastDownloadError = value;
                    _downloadErrorVisibility = Visibility.Collapsed;
                    OnPropertyChanged("LastDownloadError");
                }
                else
                {
                    _lastDownloadError = value;
                    _downloadErrorVisibility = Visibility.Visible;
                    OnPropertyChanged("LastDownloadError");
                }
            }
        }

        //wird in TabUpdates.xaml im UI gebunden
        //if and "Hyperlink.RequestNavigate"-event are needed, because right-aligned Hyperlinks look bad
        public ICommand OpenInFolder
        {
            get
            {
                // Each read builds a new RelayCommand, so a binding gets a fresh command object
                // whenever it re-reads the property.
                return new RelayCommand(OnOpenInFolder);
            }
        }

        //wird in TabUpdates.xaml im UI gebunden
        public ICommand OpenDownloadPage
        {
            get
            {
                return new RelayCommand(OnOpenDownloadPage);
            }
        }


        public ICommand ShowErrorDescription
        {
            get
            {
                return new RelayCommand(OnShowErrorDescription);
            }
        }

        public ICommand PauseDownload
        {
            get
            {
                // When WPF re-queries this command, CanExecutePauseDownload also shows or hides
                // the pause button as a side effect.
                return new RelayCommand(PauseDownloadByUser, CanExecutePauseDownload);
            }
        }

        public ICommand Install
        {
            get
            {
                return new RelayCommand(OnInstall, CanExecuteInstall);
            }
        }

        public ICommand CancelDownload
        {
            get
            {
                return new RelayCommand(OnCancelDownload, CanExecuteCancelDownload);
            }
        }

        //readonly for Binding, only used in CanExecuteInstall()
        public bool IsInstalling { get { return _installRunning; } }

        public Visibility UpdateVisibility
        {
            get
            {
                return _updateVisibility;
            }
            set
            {
                _updateVisibility = value;
                // Hiding the row clears the checked state through the field, which bypasses the
                // guards in the IsChecked setter, and still announces it together with a selection
                // change.
                if (_updateVisibility == Visibility.Collapsed)
                {
                    _isChecked = false;
                    OnPropertyChanged("IsChecked");
                    OnUpdateSelectionChanged();
                }
                OnPropertyChanged("UpdateVisibility");
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Changes are ignored while the row is disabled or hidden. For that reason,
                // callers that reset a row set IsEnabled to true before they set IsChecked to
                // false.
                if (_isEnabled && UpdateVisibility == Visibility.Visible)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                    OnUpdateSelectionChanged();
                }
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                // Web updates keep the enabled state they got at construction, which is false. Any
                // later attempt is logged and dropped, and no change event is raised.
                if (UpdateInfo[0].UpdateType != UpdateType.WebUpdate)
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                    OnUpdateEnabledChanged();
                }
                else
                {
                    Global.Log.Error("set in IsEnabled: it was tried to enable an Update of type WebUpdate");
                }
            }
        }

        public Visibility WaitIconVisibility
        {
            get
            {
                return _waitIconVisibility;
            }
            set
            {
                _waitIconVisibility = value;
                OnPropertyChanged("WaitIconVisibility");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public Visibility ProgressBarVisibility
        {
            get
            {
                return _progressBarVisibility;
            }
            set
            {
                _progressBarVisibility = value;
                OnPropertyChanged("ProgressBarVisibility");
            }
        }

        public int ProgressBarValue
        {
            get
            {
                return _progressBarValue;
            }
            set
            {
                _progressBarValue = value;
                OnPropertyChanged("ProgressBarValue");
            }
        }

        public long BytesReceived
        {
            get
            {
                return _bytesReceived;
            }
            set
            {
                _bytesReceived = value;
                OnPropertyChanged("BytesReceived");
            }
        }

        public Visibility CheckBoxVisibility
        {
            get
            {
                return _checkBoxVisibility;
            }
            set
            {
                _checkBoxVisibility = value;
                // Showing or hiding the check box also tries to uncheck the row; because of the
                // IsChecked guard, this has no effect on a disabled or hidden row.
                IsChecked = false;
                OnPropertyChanged("CheckBoxVisibility");
            }
        }

        public string DownloadStatus
        {
            get
            {
                return _downloadStatus;
            }
            set
            {
                _downloadStatus = value;
                OnPropertyChanged("DownloadStatus");
            }
        }

        /// <summary>
        /// Plain flag without a change notification; it is stored together with the progress each
        /// time progress is persisted.
        /// </summary>
        public bool IsPaused { get; set; }

        public Visibility DownloadSuccessfulVisibility
        {
            get
            {
                return _downloadSuccessfulVisibility;
            }
            set
            {
                _downloadSuccessfulVisibility = value;
                OnPropertyChanged("DownloadSuccessfulVisibility");
            }
        }

        public Visibility WebUpdateVisibility
        {
            get
            {
                return _webUpdateVisibility;
            }
            set
            {
                _webUpdateVisibility = value;
                OnPropertyChanged("WebUpdateVisibility");
            }
        }

        public Visibility DownloadErrorVisibility
        {
            get
            {
                return _downloadErrorVisibility;
            }
            set
            {
                _downloadErrorVisibility = value;
                OnPropertyChanged("DownloadErrorVisibility");
            }
        }

        public bool InQueue
        {
            // The getter is private, so only this class reads the queued state, in the CanExecute
            // methods and in OnPauseDownload.
            private get
            {
                return _inQueue;
            }
            set
            {
                _inQueue = value;
                // Only entering the queue applies the queued look, including a disabled row and
                // the waiting text. Setting false changes just the flag and leaves the visuals to
                // the caller.
                if (value)
                {
                    IsEnabled = false;
                    WaitIconVisibility = Visibility.Collapsed;
                    DownloadSuccessfulVisibility = Visibility.Collapsed;
                    CheckBoxVisibility = Visibility.Visible;
                    DownloadErrorVisibility = Visibility.Collapsed;
                    ProgressBarVisibility = Visibility.Visible;
                    DownloadStatus = Properties.Resources.UpdatesTab_Waiting;
                    PauseVisibility = Visibility.Visible;
                }
                OnPropertyChanged("InQueue");
            }
        }

        // For the default folder in Download Settings dialog, private variables are inside a class -> Open/Execute was no option
        private string LastSuccessfulDownloadPath { get { return UpdateManagerPersistent.GetLastSuccessfulDownloadPath(UpdateInfo[0]); } }

        /// <summary>
        /// A new settings object is read on each access, so the folder follows the download
        /// location configured at the moment of the call.
        /// </summary>
        private string LocalDirectory { get { return Path.Combine(new DownloadLocationSettingProperty().DownloadLocation.FullName, _downloadFolderLastPart); } }

        public ICommand ResumeDownload { get { return new RelayCommand(OnResumeDownload, CanExecuteResumeDownload); } }

        /// <summary>
        /// The last stage seen by availableUpdate_DownloadProgress; the install handler does not
        /// update it.
        /// </summary>
        public DownloadStage CurrentStage { get; set; }

        public Visibility ResumeVisibility
        {
            get
            {
                return _resumeVisibility;
            }
            set
            {
                _resumeVisibility = value;
                OnPropertyChanged("ResumeVisibility");
            }
        }

        public Visibility PauseVisibility
        {
            get
            {
                return _pauseVisibility;
            }
            set
            {
                _pauseVisibility = value;
                OnPropertyChanged("PauseVisibility");
            }
        }

        public Visibility CancelVisibility
        {
            get
            {
                return _cancelVisibility;
            }
            set
            {
                _cancelVisibility = value;
                OnPropertyChanged("CancelVisibility");
            }
        }

        private bool CanExecuteCancelDownload()
        {
            // This reduces to: cancel is allowed unless the update is busy, not queued and in a
            // stage other than FNC_DOWNLOADING. For example, busy in FNC_DOWNLOAD_START and not
            // queued gives false and hides the button.
            bool returnValue = (UpdateInfo[0].IsDownloadBusy && CurrentStage == DownloadStage.FNC_DOWNLOADING) || (!UpdateInfo[0].IsDownloadBusy && !InQueue) || InQueue;
            CancelVisibility = returnValue ? Visibility.Visible : Visibility.Collapsed;
            return returnValue;
        }

        private void OnCancelDownload()
        {
            // Set before the dialog, so throttling stays off while the user decides and while the
            // loop below waits.
            _cancelDownloadOngoing = true;
            if (QuestionDialog.ShowCancelCurrentDownloadQuestionDialog())
            {
                UpdateInfo[0].CancelDownloadAsap();
                // Blocks the calling thread, polling every 100 ms until the update no longer
                // reports busy, so the files are deleted only after the transfer has stopped.
                while (UpdateInfo[0].IsDownloadBusy)
                {
                    Thread.Sleep(100);
                }

                CancelDownloadAndUpdateUi();
            }
            _cancelDownloadOngoing = false;
        }

        private void CancelDownloadAndUpdateUi()
        {
            // Rebuilds the not-downloaded look. IsEnabled must be true before IsChecked is set to
            // false, because the IsChecked setter ignores a disabled row.
            IsPaused = false;
            WaitIconVisibility = Visibility.Collapsed;
            ProgressBarVisibility = Visibility.Collapsed;
            CheckBoxVisibility = Visibility.Visible;
            DownloadSuccessfulVisibility = Visibility.Collapsed;
            DownloadErrorVisibility = Visibility.Collapsed;
            // The row leaves the DownloadManager queue; setting InQueue to false afterwards only
            // clears the flag.
            DownloadManager.RemoveFromQueue(this);
            InQueue = false;
            IsEnabled = true;
            IsChecked = false;

            try
            {
                //delete already downloaded files from hard disk
                var di = new DirectoryInfo(LocalDirectory);
                // Only the files directly inside the update's own folder are deleted; subfolders
                // and the folder itself remain.
                if (di.Exists)
                {
                    foreach (var file in di.GetFiles())
                    {
                        file.Delete();
                    }
                }

                // If any file fails to delete, the exception skips these resets and the persistent
                // update, and only a warning is logged.
                ProgressBarValue = 0;
                BytesReceived = 0;

                // Stores zero percent and zero bytes with no path, then marks the download as
                // stopped by the user and saves.
                UpdateManagerPersistent.SetDownloadProgress(UpdateInfo[0], null, 0, 0, IsPaused);
                UpdateManagerPersistent.MarkDownloadAsCancelledOrPausedByUser(UpdateInfo[0]);
                UpdateManagerPersistent.Save();
            }
            catch (Exception ex)
            {
                Global.Log.Warn("Could not delete downloaded update", ex);
            }
        }

        private bool CanExecutePauseDownload()
        {
            // Pause is allowed while bytes are flowing (busy in FNC_DOWNLOADING) or while the row
            // only waits in the queue.
            bool returnvalue = UpdateInfo[0].IsDownloadBusy && (CurrentStage == DownloadStage.FNC_DOWNLOADING);
            returnvalue = returnvalue || InQueue;
            PauseVisibility = returnvalue ? Visibility.Visible : Visibility.Collapsed;
            return returnvalue;
        }

        private bool CanExecuteResumeDownload()
        {
            // Resume is offered whenever nothing runs and the row is not queued, which also covers
            // a row that was never started.
            bool returnValue = !UpdateInfo[0].IsDownloadBusy && !InQueue;
            ResumeVisibility = returnValue ? Visibility.Visible : Visibility.Collapsed;
            return returnValue;
        }

        private void OnResumeDownload()
        {
            // Resuming goes through the tab's static ResumeDownload, which receives this row.
            TabUpdatesViewModel.ResumeDownload(this);
        }

        private void OnShowErrorDescription()
        {
            // The error text is compared with the tab's disk-space constants to pick a specialised
            // dialog; any other text goes to the generic download error dialog.
            if (LastDownloadError == TabUpdatesViewModel.DiskspaceError)
            {
                if (Application.Current != null)
                {
                    new DiskSpaceDialog(DialogType.Error) { Owner = MainWindow.Instance }.ShowDialog();
                }
                else
                {
                    // Without a WPF application, as in unit tests, no dialog opens; the chosen
                    // dialog type is recorded on the tab instead.
                    TabUpdatesViewModel.Instance.DialogTypeForUnitTest = DialogType.Error;
                }
            }
            else if (LastDownloadError == TabUpdatesViewModel.DiskspaceWarning)
            {
                if (Application.Current != null)
                {
                    // The warning branch checks the row again before showing its dialog, while the
                    // error branch leaves the selection unchanged.
                    IsChecked = true;
                    new DiskSpaceDialog(DialogType.Warning) { Owner = MainWindow.Instance }.ShowDialog();
                }
                else
                {
                    TabUpdatesViewModel.Instance.DialogTypeForUnitTest = DialogType.Warning;
                }
            }
            else
            {
                ErrorDialog.ShowDownloadErrorDialog(LastDownloadError);
            }
        }

        /// <summary>
        /// Builds a folder name from the update id. It drops every character that is invalid in
        /// file names, then trims from the front until at most 100 remain. For example, an id of
        /// 130 valid characters loses its first 30 and keeps the last 100, while an id of 80 is
        /// returned unchanged.
        /// </summary>
        public static string GenerateDownloadFolder(string updateId)
        {
            //see http://stackoverflow.com/questions/309485/c-sharp-sanitize-file-name

            // remove all invalid chars
            var downloadFolderLastPart = string.Join("", updateId.Split(Path.GetInvalidFileNameChars()));

            // shorten the "dir string"
            while (downloadFolderLastPart.Length > 100)
            {
                // Removes one character per pass from the start, so the kept part is always the
                // end of the id.
                downloadFolderLastPart = downloadFolderLastPart.Remove(0, 1);
            }

            return downloadFolderLastPart;
        }

        private void CheckIfUpdateWasAlreadyDownloaded()
        {
            // A missing history entry and an entry whose stored file is gone both lead to the
            // not-downloaded look. A paused entry takes precedence over an existing file.
            var updateHistory = UpdateManagerPersistent.GetUpdateHistory(UpdateInfo[0]);
            if (updateHistory != null)
            {
                if (updateHistory.IsPaused)
                {
                    UpdateGuiDownloadPartiallyCompleted(updateHistory.DownloadProgress, updateHistory.BytesDownloaded);
                }
                else if (File.Exists(updateHistory.LastSuccessfulDownloadPath))
                {
                    UpdateGuiDownloadCompleted();
                }
                else
                {
                    UpdateGuiDownloadNotStarted();
                }
            }
            else
            {
                UpdateGuiDownloadNotStarted();
            }
        }

        private void UpdateGuiDownloadNotStarted()
        {
            // Writes backing fields only, without change notifications, since this runs from the
            // constructor before any binding exists.
            _progressBarValue = 0;
            _isChecked = false;
            _isEnabled = !(UpdateInfo[0].UpdateType == UpdateType.WebUpdate);
            _inQueue = false;
            _waitIconVisibility = Visibility.Collapsed;
            _checkBoxVisibility = Visibility.Visible;
            _progressBarVisibility = Visibility.Collapsed;
            _downloadSuccessfulVisibility = Visibility.Collapsed;
            _downloadErrorVisibility = Visibility.Collapsed;
        }

        private void UpdateGuiDownloadPartiallyCompleted(int downloadProgress, long bytesDownloaded)
        {
            // BytesReceived is set through its property and raises a notification, unlike the
            // other values set here.
            BytesReceived = bytesDownloaded;
            _downloadStatus = Properties.Resources.UpdatesTab_Paused;
            _progressBarValue = downloadProgress;
            _progressBarVisibility = Visibility.Visible;
            _isChecked = false;
            _isEnabled = !(UpdateInfo[0].UpdateType == UpdateType.WebUpdate);
            _inQueue = false;
            _waitIconVisibility = Visibility.Collapsed;
            _checkBoxVisibility = Visibility.Visible;
            _downloadSuccessfulVisibility = Visibility.Collapsed;
            _downloadErrorVisibility = Visibility.Collapsed;
        }

        private void UpdateGuiDownloadCompleted()
        {
            // A finished download shows the success mark, hides the check box and keeps the row
            // disabled, so IsChecked changes are ignored until something enables the row again.
            _progressBarValue = 100;
            _isChecked = false;
            _isEnabled = false;
            _inQueue = false;
            _waitIconVisibility = Visibility.Collapsed;
            _checkBoxVisibility = Visibility.Collapsed;
            _progressBarVisibility = Visibility.Collapsed;
            _downloadSuccessfulVisibility = Visibility.Visible;
            _downloadErrorVisibility = Visibility.Collapsed;
        }

        private void OnOpenInFolder()
        {
            // The folder command shares the file check with Install, so a missing file offers a
            // new download in both cases.
            OpenDirectoryOrInstall(true);
        }

        private void OnOpenDownloadPage()
        {
            try
            {
                // Process.Start with an address hands it to the shell's default handler. Any
                // failure is logged and shown in an error dialog together with the address.
                Process.Start(UpdateInfo[0].DownloadAddress);
            }
            catch (Exception ex)
            {
                Global.Log.Error("Could not open the download page of the Web update", ex);
                ErrorDialog.ShowUrlCantBeDisplayedErrorDialog(ex.Message, UpdateInfo[0].DownloadAddress);
            }
        }

        private void PauseDownloadByUser()
        {
            // A pause by the user sets the persistent mark before pausing; a pause by the program
            // does not. StartDownloadAndWait clears the mark only while the main window is open.
            UpdateManagerPersistent.MarkDownloadAsCancelledOrPausedByUser(UpdateInfo[0]);
            UpdateManagerPersistent.Save();
            OnPauseDownload();
        }

        internal void PauseDownloadByProgram()
        {
            // Goes through the command's CanExecute, which also refreshes PauseVisibility. When
            // pausing is not allowed, only an error is logged.
            if (PauseDownload.CanExecute(null))
            {
                Global.Log.Info("PauseDownloadByProgram: calling OnPauseDownload for Update " + UpdateInfo[0].Title);
                OnPauseDownload();
            }
            else
            {
                Global.Log.Error("PauseDownloadByProgram: CanExecute was false for Update " + UpdateInfo[0].Title);
            }
        }

        private void OnPauseDownload()
        {
            // A queued row has no running transfer, so only the UI and the queue are reset.
            // Otherwise the transfer is first asked to stop; unlike cancel, nothing waits for it
            // to end.
            if (InQueue)
            {
                PauseDownloadAndUpdateUi();
            }
            else
            {
                UpdateInfo[0].CancelDownloadAsap();
                PauseDownloadAndUpdateUi();
            }
        }

        private void PauseDownloadAndUpdateUi()
        {
            // IsPaused is set first because it is stored with the progress below.
            IsPaused = true;
            WaitIconVisibility = Visibility.Collapsed;
            CheckBoxVisibility = Visibility.Visible;
            DownloadSuccessfulVisibility = Visibility.Collapsed;
            DownloadErrorVisibility = Visibility.Collapsed;
            DownloadManager.RemoveFromQueue(this);
            DownloadStatus = Properties.Resources.UpdatesTab_Paused;
            InQueue = false;
            IsEnabled = true;
            IsChecked = false;
            // Stores the current percent and byte count with the paused flag and an empty path.
            // CheckIfUpdateWasAlreadyDownloaded rebuilds a partial view from a paused history
            // entry's DownloadProgress and BytesDownloaded.
            UpdateManagerPersistent.SetDownloadProgress(UpdateInfo[0], String.Empty, ProgressBarValue, BytesReceived, IsPaused);
            UpdateManagerPersistent.Save();
        }

        private void OnInstall()
        {
            OpenDirectoryOrInstall(false);
        }

        private void OpenDirectoryOrInstall(bool openDirectory)
        {
            // Each read of LastSuccessfulDownloadPath asks the persistent store again. When the
            // file is gone and the user agrees, the row is checked, queued on its own and the
            // DownloadManager started; declining resets the row to the not-downloaded look.
            if (!File.Exists(LastSuccessfulDownloadPath))
            {
                if (WarningDialog.ShowFileDoesNotExistWarningDialog())
                {
                    IsChecked = true;
                    DownloadManager.AddToQueue(new Collection<UpdateViewModel> { this });
                    DownloadManager.StartDownload();
                }
                else
                {
                    WaitIconVisibility = Visibility.Collapsed;
                    CheckBoxVisibility = Visibility.Visible;
                    // IsEnabled is set before IsChecked, because the IsChecked setter ignores a
                    // disabled row.
                    IsEnabled = true;
                    IsChecked = false;
                    DownloadErrorVisibility = Visibility.Collapsed;
                    DownloadSuccessfulVisibility = Visibility.Collapsed;
                    ProgressBarVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (openDirectory)
                {
                    var directory = Path.GetDirectoryName(LastSuccessfulDownloadPath);
                    // The shell's open verb on a folder path opens the folder that contains the
                    // download, not the downloaded file.
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = directory,
                        UseShellExecute = true,
                        Verb = "open"
                    };
                    Process.Start(startInfo);
                }
                else
                {
                    StartInstall();
                }
            }
        }

        private bool CanExecuteInstall()
        {
            // Blocks Install on every row while any install runs, through the static flag, or
            // while the DownloadManager is busy.
            return !_installRunning && !DownloadManager.IsBusy;
        }

        private void StartInstall()
        {
            Global.Log.Info("StartInstall for Update " + UpdateInfo[0].Title);

            var installMethod = RegistryUtilities.HKCU_TryGetString("Software\\JaldeMex\\Software Update", "InstallMethod");
            // Both are reset for every run, because FinalizeInstall uses them to choose between
            // the error dialogs and the validity check.
            InstallException = null;
            InstallExecutionStarted = false;

            try
            {
                // && binds tighter than ||, so the process path is taken when the install method
                // is ProcessStart, or when the address ends in .seco and the method is not
                // DownloadAndExecute. string.Compare ranks null below any string, so with no
                // stored value a .seco address goes to Process.Start and any other address goes to
                // the update's download-and-execute path.
                if (UpdateInfo[0].DownloadAddress.EndsWith(".seco", StringComparison.OrdinalIgnoreCase) && string.Compare(installMethod, "DownloadAndExecute", StringComparison.OrdinalIgnoreCase) != 0
                 || string.Compare(installMethod, "ProcessStart", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // EnableRaisingEvents is required for Exited to fire, and the handler is
                    // attached before Start so that an early exit is not missed.
                    _process = new Process { StartInfo = { FileName = LastSuccessfulDownloadPath }, EnableRaisingEvents = true };
                    _process.Exited += HandlerInstallExited;
                    // Process.Start returns false when no new process resource was started; in
                    // that case the handler is removed and the flag stays false.
                    _installRunning = _process.Start();
                    if (!_installRunning)
                    {
                        _process.Exited -= HandlerInstallExited;
                    }
                    else
                    {
                        _lastStartedInstall = _process;
                    }
                }
                else
                {
                    // Subscribed before starting so no stage event is lost. It is detached on
                    // WORKER_ENDING, or here when the start is refused.
                    UpdateInfo[0].DownloadProgress += HandlerInstallProgress;

                    // The existing file is passed as folder and name, and the last argument is
                    // true, unlike the plain download in StartDownload, which passes false.
                    var folder = Path.GetDirectoryName(LastSuccessfulDownloadPath);
                    var fileName = Path.GetFileName(LastSuccessfulDownloadPath);
                    var result = UpdateInfo[0].StartDownload(folder, fileName, RegistryUtilities.GetProxyDescription(), true);
                    Global.Log.Info("StartInstall: result from StartDownloadAndExecute was " + result);
                    if (result == StartDownloadResult.Succeeded)
                    {
                        // The wait cursor stays until FNC_EXECUTION_START or FNC_DOWNLOAD_FAIL
                        // clears it.
                        Mouse.OverrideCursor = Cursors.Wait;
                        _installRunning = true;
                    }
                    else
                    {
                        // On any result other than Succeeded, the handler is removed again and
                        // _installRunning is left as it was.
                        UpdateInfo[0].DownloadProgress -= HandlerInstallProgress;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only logged and reported; _installRunning is not changed on this path.
                Global.Log.Error("Could not execute file", ex);
                // The user is told that the install could not be started.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() => ErrorDialog.ShowInstallErrorDialog(ex.Message));
                }
            }
        }

        //intended for use by unit tests only
        public void StartInstallAndWaitForUnitTestsOnly()
        {
            StartInstall();
            // Returns only after FinalizeInstall or EndUpdateValidityCheck clears the shared flag,
            // polling every 100 ms. If the start failed, the flag is already false and the method
            // returns at once.
            while (_installRunning)
            {
                Thread.Sleep(100);
            }
        }

        private void HandlerInstallProgress(object sender, DownloadProgressEventArgs e)
        {
            Global.Log.Info("HandlerInstallProgress: stage = " + e.Stage + " for Update " + UpdateInfo[0].Title);
            // Only WORKER_ENDING finishes the install. FNC_DOWNLOAD_FAIL and FNC_EXECUTION_START
            // only record state and clear the wait cursor, and other stages are just logged.
            if (e.Stage == DownloadStage.WORKER_ENDING)
            {
                UpdateInfo[0].DownloadProgress -= HandlerInstallProgress;
                FinalizeInstall();
            }
            else if (e.Stage == DownloadStage.FNC_DOWNLOAD_FAIL)
            {
                if (e.Exc != null)
                {
                    // An earlier exception is kept when this event carries none.
                    InstallException = e.Exc;
                }
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(delegate { Mouse.OverrideCursor = null; });
                }
                //at least InstallExecutionStarted will be false and a specific error handling will happen in FinalizeInstall()
            }
            else if (e.Stage == DownloadStage.FNC_EXECUTION_START)
            {
                // Tells FinalizeInstall that any failure happened after the installer began, which
                // selects the install error dialog instead of the validation one.
                InstallExecutionStarted = true;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(delegate { Mouse.OverrideCursor = null; });
                }
            }
        }

        private Exception InstallException { get; set; }

        private bool InstallExecutionStarted { get; set; }

        private void HandlerInstallExited(object sender, EventArgs e)
        {
            Global.Log.Info("Install exited for Update " + UpdateInfo[0].Title);
            // Only the process path sets _lastStartedInstall, so the exit code is logged once and
            // the reference is then dropped.
            if (_lastStartedInstall != null)
            {
                Global.Log.Info("ExitCode of InstallProcess was " + _lastStartedInstall.ExitCode);
                _lastStartedInstall = null;
            }
            FinalizeInstall();
        }

        private void FinalizeInstall()
        {
            // A recorded exception skips the validity check. Otherwise the update is checked again
            // and the install ends in EndUpdateValidityCheck.
            if (InstallException != null)
            {
                // Without a WPF application (the unit-test path) no dialog is shown, and the
                // install flag is still cleared.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // A closed main window is shown first, so the error dialog has a window
                        // behind it.
                        if (MainWindow.IsMainWindowClosed)
                        {
                            MainWindow.Instance.ShowWindow(false);
                        }
                        if (!InstallExecutionStarted)
                        {
                            ErrorDialog.ShowValidateDownloadErrorDialog(InstallException.Message);
                        }
                        else
                        {
                            ErrorDialog.ShowInstallErrorDialog(InstallException.Message);
                        }
                    });
                }
                // Cleared before the requery, so Install buttons re-enable on the next CanExecute
                // pass.
                _installRunning = false;
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(CommandManager.InvalidateRequerySuggested);
                    Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = null);
                }
            }
            else
            {
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
                }
                // Subscribed before the check starts so its end event cannot be missed;
                // EndUpdateValidityCheck unsubscribes itself first. The event is static on
                // UpdateManager and reaches every row subscribed at that time.
                UpdateManager.EndUpdateValidityCheck += EndUpdateValidityCheck;
                UpdateManager.StartUpdateValidityCheck(UpdateInfo[0]);
            }
        }

        private void EndUpdateValidityCheck(object sender, EndUpdateValidityCheckEventArgs e)
        {
            UpdateManager.EndUpdateValidityCheck -= EndUpdateValidityCheck;
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = null);
            }
            // An update that is no longer valid is removed from the tab, after the keep-updates
            // setting decides whether its installer file is deleted. A still-valid update stays as
            // it is.
            if (!e.IsUpdateStillValid)
            {
                Action removeUpdateFromUi = () =>
                {
                    if (MustDeleteInstallFile())
                    {
                        DeleteInstallFile();
                    }
                    TabUpdatesViewModel.Instance.RemoveAvailableUpdate(this);
                };
                if (Application.Current != null)
                {
                    // Runs on the UI thread when WPF is present, since it may show a question
                    // dialog and changes the tab's collection; without an application it runs
                    // inline.
                    Application.Current.Dispatcher.Invoke(removeUpdateFromUi);
                }
                else
                {
                    removeUpdateFromUi();
                }
            }
            // On the success path the shared flag is cleared only here, after the validity result,
            // so Install stays blocked during the check.
            _installRunning = false;
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(CommandManager.InvalidateRequerySuggested);
            }
        }

        private bool MustDeleteInstallFile()
        {
            var value = false;
            // Delete always removes the file. Confirm asks the user and deletes when they decline
            // to keep it. Any other setting keeps the file.
            if (TabSettingsViewModel.Instance.DownloadSettings.SelectedKeepUpdatesSetting.EnumValue == KeepUpdatesValue.Delete)
            {
                value = true;
            }
            else if (TabSettingsViewModel.Instance.DownloadSettings.SelectedKeepUpdatesSetting.EnumValue == KeepUpdatesValue.Confirm)
            {
                value = !QuestionDialog.ShowKeepFilesQuestionDialog();
            }
            return value;
        }
        private void DeleteInstallFile()
        {
            Global.Log.Info("DeleteInstallFile: called for Update " + UpdateInfo[0].Title);
            // Deletes the file recorded in the persistent history, not the contents of
            // LocalDirectory. Progress is reset and saved only when the delete succeeds; failures
            // and missing paths are only logged.
            var updateHistory = UpdateManagerPersistent.GetUpdateHistory(UpdateInfo[0]);
            if (updateHistory != null)
            {
                if (File.Exists(updateHistory.LastSuccessfulDownloadPath))
                {
                    try
                    {
                        File.Delete(updateHistory.LastSuccessfulDownloadPath);
                        Global.Log.Info("DeleteInstallFile: successfully deleted " + updateHistory.LastSuccessfulDownloadPath);
                        UpdateManagerPersistent.SetDownloadProgress(UpdateInfo[0], String.Empty, 0, 0, false);
                        UpdateManagerPersistent.Save();
                    }
                    catch (Exception ex)
                    {
                        Global.Log.Error("DeleteInstallFile: exception deleting " + updateHistory.LastSuccessfulDownloadPath, ex);
                    }
                }
                else
                {
                    Global.Log.Error("DeleteInstallFile: for Update " + UpdateInfo[0].Title + " LastSuccessfulDownloadPath does not exist: " + updateHistory.LastSuccessfulDownloadPath);
                }
            }
            else
            {
                Global.Log.Error("DeleteInstallFile: history not found for Update " + UpdateInfo[0].Title);
            }
        }

        private string TargetFileName()
        {
            // Takes the text after the last slash of the download address, so a/b/setup.exe gives
            // setup.exe. An address with no slash, or with a slash as its last character, gives
            // null.
            string targetFileName = null;
            var downloadAddress = UpdateInfo[0].DownloadAddress;
            var index = downloadAddress.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
            if (index >= 0 && downloadAddress.Length > index + 1)
            {
                targetFileName = downloadAddress.Substring(index + 1);
            }

            return targetFileName;
        }

        /// <summary>
        /// Clears the queued state and any earlier error. The progress handler is added on every
        /// call, including the retries in StartDownloadAndWait, after the one of an earlier call is
        /// removed. Exceptions are shown on the row as an error and returned as Error.
        /// </summary>
        private StartDownloadResult StartDownload()
        {
            // Leaving the queue here only clears the flag. The error is cleared with an empty
            // string, which also collapses the error mark.
            InQueue = false;
            LastDownloadError = String.Empty;
            StartDownloadResult returnStartDownloadResult;
            try
            {
                Global.Log.Info("UpdateViewModel: StartDownload called, now registering progress event");
                var multiPlatformUpdate = UpdateInfo[0] as MultiPlatformUpdate;
                if (multiPlatformUpdate != null)
                {
                    // Only multi-platform updates receive the throttle callback; other update
                    // types download without it.
                    multiPlatformUpdate.ThrottleCallback = MustDownloadBeThrottled;
                }
                // Removing the handler before adding it keeps exactly one subscription, even
                // though StartDownloadAndWait may call this method many times.
                UpdateInfo[0].DownloadProgress -= availableUpdate_DownloadProgress;
                UpdateInfo[0].DownloadProgress += availableUpdate_DownloadProgress;
                returnStartDownloadResult = UpdateInfo[0].StartDownload(LocalDirectory, null, RegistryUtilities.GetProxyDescription(), false);
            }
            catch (Exception ex)
            {
                Global.Log.Error("UpdateViewModel: exception caught in StartDownload", ex);
                SetUpdateAppearanceToErrorState(ex.Message);
                // Any exception counts as a failed start and is shown on the row through
                // SetUpdateAppearanceToErrorState.
                returnStartDownloadResult = StartDownloadResult.Failed;
            }
            return returnStartDownloadResult;
        }

        private bool MustDownloadBeThrottled()
        {
            var throttle = false;
            // The download is throttled while the main window is closed, but never while a cancel
            // is in progress.
            if (!_cancelDownloadOngoing)
            {
                throttle = MainWindow.IsMainWindowClosed;
            }
            return throttle;
        }

        public void SetUpdateAppearanceToErrorState(string lastDownloadError)
        {
            // IsEnabled comes before IsChecked because the IsChecked setter ignores disabled rows.
            LastDownloadError = lastDownloadError;
            IsEnabled = true;
            IsChecked = false;
            WaitIconVisibility = Visibility.Collapsed;
            DownloadSuccessfulVisibility = Visibility.Collapsed;
            ProgressBarVisibility = Visibility.Collapsed;
            CheckBoxVisibility = Visibility.Visible;
            DownloadErrorVisibility = Visibility.Visible;
        }

        public void StartDownloadAndWait()
        {
            Global.Log.Info("StartDownloadAndWait: start download for update: " + UpdateInfo[0].Title);
            IsPaused = false;
            // The user's pause or cancel mark is cleared only while the main window is open; with
            // the window closed, the mark stays.
            if (!MainWindow.IsMainWindowClosed)
            {
                UpdateManagerPersistent.ClearDownloadAsCancelledOrPausedByUser(UpdateInfo[0]);
                UpdateManagerPersistent.Save();
            }
            var startDownloadResult = StartDownload();
            // A failure has already been shown on the row by StartDownload, so it is only logged
            // here.
            if (startDownloadResult == StartDownloadResult.Failed)
            {
                Global.Log.Error("StartDownloadAndWait: starting download failed for Update: " + UpdateInfo[0].Title);
            }
            else if (startDownloadResult == StartDownloadResult.LastWasAborted)
            {
                // LastWasAborted gets a blocking message box and no retry.
                MessageBox.Show("Sorry, the download of this update could not be started, because the last download was aborted and not all needed resources could be freed.\n\nPlease check again for Updates and then try to re-start this download.",
                    Properties.Resources.General_SesuProductName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else if (startDownloadResult == StartDownloadResult.Succeeded)
            {
                Global.Log.Info("StartDownloadAndWait: starting download succeeded, now wait until update is downloaded: " + UpdateInfo[0].Title);
                WaitToFinish();
                Global.Log.Info("StartDownloadAndWait: download finished for update: " + UpdateInfo[0].Title);
            }
            else
            {
                // For any other result try a few more times before waiting for the download.
                var i = 0;
                // StartDownload runs before the counter is tested. After the first call, the loop
                // makes up to 12 more: calls with i from 0 to 10 fail and increment i, and the
                // call made with i at 11 fails the test and ends the loop. That gives at most 13
                // starts with 200 ms pauses, and the download is still awaited if that last call
                // succeeds.
                StartDownloadResult retryResult;
                while ((retryResult = StartDownload()) != StartDownloadResult.Succeeded && i <= 10)
                {
                    i += 1;
                    Global.Log.Warn("StartDownloadAndWait: starting download NOT succeeded, try to restart the download: " + UpdateInfo[0].Title);
                    Thread.Sleep(200);
                }
                if (retryResult != StartDownloadResult.Succeeded)
                {
                    Global.Log.Error("StartDownloadAndWait: starting download failed after retries for Update: " + UpdateInfo[0].Title);
                }
                else
                {
                    Global.Log.Info("StartDownloadAndWait: starting download succeeded, now wait until Update is downloaded" + UpdateInfo[0].Title);
                    WaitToFinish();
                    Global.Log.Info("StartDownloadAndWait: downloading update finished: " + UpdateInfo[0].Title);
                }
            }

            // Just for statistics in runtime profile
            var errors = UpdateInfo[0].ErrorsDuringLastDownload;
            // Only signature errors are reported to the runtime profile, as the error text
            // followed by the title, and only when a DataCollector exists.
            if (errors != null && errors.Contains("InvalidSignatureException") && DataCollector.LastInstanciated != null)
            {
                DataCollector.LastInstanciated.EnqueueRuntimeProfileValue("InvalidSignature", errors + UpdateInfo[0].Title);
            }
        }

        private void WaitToFinish()
        {
            // The count of progress events is the liveness signal; the time of the last new event
            // is kept to detect an hour without progress.
            var lastNum = UpdateInfo[0].NumDownloadProgressEvents;
            var lastIncrease = DateTime.Now;
            // Switches the row to the busy look before polling; the waiting text is posted
            // asynchronously to the dispatcher.
            DownloadSuccessfulVisibility = Visibility.Collapsed;
            DownloadErrorVisibility = Visibility.Collapsed;
            CheckBoxVisibility = Visibility.Collapsed;
            WaitIconVisibility = Visibility.Visible;
            ProgressBarVisibility = Visibility.Visible;
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(delegate { DownloadStatus = Properties.Resources.UpdatesTab_Waiting; }));
            }
            while (UpdateInfo[0].IsDownloadBusy)
            {
                Thread.Sleep(200);
                if (Application.Current != null)
                {
                    // Posts a command requery every 200 ms, so the CanExecute methods run again
                    // and the pause, cancel and resume buttons follow the download state.
                    Application.Current.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
                }
                if (UpdateInfo[0].NumDownloadProgressEvents > lastNum)
                {
                    lastNum = UpdateInfo[0].NumDownloadProgressEvents;
                    lastIncrease = DateTime.Now;
                }
                var now = DateTime.Now;
                // After more than an hour without a new event, the loop waits 10 s and aborts only
                // if the last hibernate event is over 15 minutes older than now and the last power
                // mode is not Suspend. For example, 61 minutes without events and a hibernate 5
                // minutes ago keep it waiting, and the test repeats each pass until the hibernate
                // is 15 minutes old.
                if ((now - lastIncrease).TotalSeconds > 3600)
                {
                    Thread.Sleep(10000); // because of some testphase 2 feedback:
                    // sometimes the computer will be set to hibernate-mode, but this is not detected here after wakeup
                    var lastHibernateEventTime = DownloadManager.LastHibernateEventTime;
                    if ((now - lastHibernateEventTime).TotalSeconds > 15 * 60 && DownloadManager.LastTransmittedPowerMode != PowerModes.Suspend)
                    {
                        Global.Log.Error("WaitToFinish: LastIncrease for NumDownloadProgressEvents was at " + lastIncrease);
                        Global.Log.Error("WaitToFinish: DownloadManager.LastHibernatEventTime was at " + lastHibernateEventTime);
                        Global.Log.Error("WaitToFinish: now aborting Update " + UpdateInfo[0].Title);
                        //don't forget: unit test AbortDownload must be fast
                        UpdateInfo[0].AbortDownload("Download was aborted because no data was received during the last hour.");
                        // Restarting the timer means the next abort can come only after another
                        // full hour without events.
                        lastIncrease = DateTime.Now; // avoid setting WORKER_EXCEPTION repeatedly
                    }
                }
            }
        }

        // for Bindings only
        public event EventHandler UpdateEnabledChanged;
        public event EventHandler UpdateSelectionChanged;

        /// <summary>
        /// Raised from the IsChecked and UpdateVisibility setters.
        /// </summary>
        private void OnUpdateSelectionChanged()
        {
            // Copied to a local first, so an unsubscribe between the null test and the call cannot
            // leave a null delegate.
            var handler = UpdateSelectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void availableUpdate_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            // Stored before the switch, so CanExecutePauseDownload and CanExecuteCancelDownload
            // see the newest stage on their next requery.
            CurrentStage = e.Stage;
            switch (e.Stage)
            {
                case DownloadStage.FNC_DOWNLOAD_START:
                    if (Application.Current != null)
                    {
                        // DownloadStatus is posted asynchronously to the dispatcher, while the
                        // other properties in this handler are set on the thread that raised the
                        // event, so the text can change after them.
                        Application.Current.Dispatcher.BeginInvoke(new Action(delegate { DownloadStatus = Properties.Resources.UpdatesTab_Downloading; }));
                    }
                    break;
                case DownloadStage.FNC_DOWNLOADING:
                    // Percent comes from current and total size; for example, 512 of 2048 bytes
                    // gives 25.
                    ProgressBarValue = CalculateProgressInPercent(e.CurrentSize, e.TotalSize);
                    CheckBoxVisibility = Visibility.Collapsed;
                    BytesReceived = e.CurrentSize;
                    WaitIconVisibility = Visibility.Visible;
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(delegate { DownloadStatus = Properties.Resources.UpdatesTab_Downloading; }));
                    }
                    break;
                case DownloadStage.FNC_DOWNLOAD_END:
                    ProgressBarValue = 100;
                    ProgressBarVisibility = Visibility.Collapsed;
                    WaitIconVisibility = Visibility.Collapsed;
                    // Hidden keeps the check box's layout space, unlike the Collapsed used
                    // elsewhere.
                    CheckBoxVisibility = Visibility.Hidden;
                    // IsChecked is set before the row is disabled, because the setter ignores a
                    // disabled row.
                    IsChecked = true; //so a Failure-Message by downloading a checksum can be realized
                    IsEnabled = false; //WorkTogether-Updates that are downloaded shouldn't be enabled any more.
                    DownloadSuccessfulVisibility = Visibility.Visible;
                    // Persists the path the update last tried to write, together with 100 percent
                    // and the byte count.
                    UpdateManagerPersistent.SetDownloadProgress(UpdateInfo[0], UpdateInfo[0].LastTriedDownloadPath, ProgressBarValue, BytesReceived, IsPaused);
                    UpdateManagerPersistent.Save();
                    break;
                case DownloadStage.WORKER_DOWNLOAD_CANCELLED:
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(delegate { DownloadStatus = Properties.Resources.UpdatesTab_Paused; }));
                    }
                    WaitIconVisibility = Visibility.Collapsed;
                    DownloadErrorVisibility = Visibility.Collapsed;
                    ProgressBarVisibility = Visibility.Visible;
                    CheckBoxVisibility = Visibility.Visible;
                    DownloadSuccessfulVisibility = Visibility.Collapsed;
                    // Null clears the error the same way an empty string does.
                    LastDownloadError = null;
                    IsEnabled = true;
                    IsChecked = false;
                    // A cancelled transfer detaches the handler here, and StartDownload attaches
                    // it again on the next start.
                    UpdateInfo[0].DownloadProgress -= availableUpdate_DownloadProgress;
                    UpdateManagerPersistent.SetDownloadProgress(UpdateInfo[0], String.Empty, ProgressBarValue, BytesReceived, IsPaused);
                    UpdateManagerPersistent.Save();
                    break;
                case DownloadStage.WORKER_EXCEPTION:
                case DownloadStage.FNC_DOWNLOAD_FAIL:
                    Global.Log.Error("An error occurred during the download: " + UpdateInfo[0].Title, e.Exc);
                    WaitIconVisibility = Visibility.Collapsed;
                    ProgressBarVisibility = Visibility.Collapsed;
                    CheckBoxVisibility = Visibility.Visible;
                    DownloadSuccessfulVisibility = Visibility.Collapsed;
                    IsEnabled = true;
                    IsChecked = false;
                    // The update's own error text becomes the row's error, which
                    // OnShowErrorDescription later compares with the disk-space constants.
                    LastDownloadError = UpdateInfo[0].ErrorsDuringLastDownload;
                    DownloadErrorVisibility = Visibility.Visible;
                    // A failed download stores an empty successful path rather than keeping an
                    // earlier one.
                    UpdateManagerPersistent.SetLastSuccessfulDownloadPath(UpdateInfo[0], String.Empty);
                    UpdateManagerPersistent.Save();
                    break;
                case DownloadStage.WORKER_ENDING:
                    // On the normal end of the worker, the handler is detached so that a later
                    // start attaches it fresh.
                    UpdateInfo[0].DownloadProgress -= availableUpdate_DownloadProgress;
                    break;
                case DownloadStage.FNC_EXECUTION_START:
                    break;
            }
        }

        private int CalculateProgressInPercent(long currentSize, long totalSize)
        {
            // Integer arithmetic truncates, so 1000 of 3000 bytes gives 100000 / 3000 = 33. The
            // product currentSize * 100 is computed in long before conversion.
            return Convert.ToInt32(((currentSize * 100) / totalSize));
        }
        //see OpenInFolder

        public ICommand ReadMore
        {
            get
            {
                return new RelayCommand(OnReadMore);
            }
        }

        //see OnOpenInFolder - for WPF there exists the solution with Hyperlinks which handle "RequestNavigate" (also not very nice)
        private void OnReadMore()
        {
            try
            {
                // Opens the additional-info address with the shell's default handler. Failures are
                // logged and shown together with the address.
                Process.Start(UpdateInfo[0].AdditionalInfoUri.ToString());
            }
            catch (Exception ex)
            {
                Global.Log.Error("Could not open additional info URL", ex);
                ErrorDialog.ShowUrlCantBeDisplayedErrorDialog(ex.Message, UpdateInfo[0].AdditionalInfoUri.ToString());
            }
        }

        public ICommand HideUpdate
        {
            get
            {
                return new RelayCommand(OnHideUpdate, CanHideUpdate);
            }
        }

        private bool CanHideUpdate()
        {
            // Hiding is refused while the update is downloading.
            return !UpdateInfo[0].IsDownloadBusy;
        }

        private void OnHideUpdate()
        {
            // Marks the update hidden persistently, then prepares the fetched updates again and
            // refreshes the tab with NoResult if a tab instance exists.
            UpdateManagerPersistent.SetHiddenState(UpdateInfo[0], true);
            UpdateManager.PrepareFetchedUpdatesForUse();

            // gui update
            // CheckForUpdatesResult.NoResult is used as argument for the case that no data has been written to the UpdateManager and that
            // CollectUpdates() also shouldn't be called - actually usually it would be enough to just call Recalculate...()
            if (TabUpdatesViewModel.HasInstance)
            {
                TabUpdatesViewModel.Instance.RefreshGui(CheckForUpdatesResult.NoResult);
            }
        }

        private void OnUpdateEnabledChanged()
        {
            // Uses the same local-copy pattern as OnUpdateSelectionChanged. It is raised by the
            // IsEnabled setter on every accepted set, whether the value changed or not.
            var handler = UpdateEnabledChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
