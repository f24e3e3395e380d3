/*
 * Drives the updates tab as one shared view model whose CurrentState picks which child view model
 * the view shows. Check start and stop events from UpdateManager set or clear a manual-check flag.
 * When a check stops, its result is mapped on the UI dispatcher to one of these views: checking,
 * no connection, no such collection, no products, forced update, updates available, none available
 * or unknown error. The download command sums the bytes still missing for the checked updates and
 * tests them against free disk space and the minimum-free-space setting before queuing them with
 * DownloadManager. After a successful check, a single background worker starts usage-data
 * collection.
 */
namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Security;
	using System.Threading;
	using System.Windows;
	using System.Windows.Input;
	using Dialog;
	using JaldeMex.SoftwareUpdate.ViewModels.TabHiddenUpdates;
	using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;
    using System.Windows.Threading;
    using JaldeMex.SesuBrick;

	public class TabUpdatesViewModel : BaseViewModel, IDisposable {
		#region Fields

		/// <summary>
		/// Backing field of the singleton, which Instance creates on first access.
		/// </summary>
		private static TabUpdatesViewModel _instance;
		// Current State related
		private readonly CheckingForUpdatesViewModel _checkingForUpdatesViewModel = new CheckingForUpdatesViewModel();
		/// <summary>
		/// Each state view model is created once and reused, so the current state is compared by
		/// reference against these fields, for example in GetForcedUpdateViewModelIfCurrent.
		/// </summary>
		private readonly NoConnectionViewModel _noConnectionViewModel = new NoConnectionViewModel();
        private readonly NoSuchCollectionViewModel _noSuchCollectionFncError = new NoSuchCollectionViewModel();
        private readonly NoProductsToCheckViewModel _noProductsToCheckViewModel = new NoProductsToCheckViewModel();
		private readonly NoUpdatesAvailableViewModel _noUpdatesAvailableViewModel = new NoUpdatesAvailableViewModel();
		private readonly ForcedUpdateViewModel _forcedUpdateViewModel = new ForcedUpdateViewModel();
		private readonly UnknownErrorViewModel _unknownErrorViewModel = new UnknownErrorViewModel();
		private readonly UpdatesAvailableViewModel _updatesAvailableViewModel = new UpdatesAvailableViewModel();
		// Other ViewModels
		private readonly DownloadLocationSettingProperty _downloadLocationSettingProperty = new DownloadLocationSettingProperty();
		/// <summary>
		/// Its SettingsValue is read as a number of gibibytes in IsDiskSizeRuleViolated.
		/// </summary>
		private readonly MinimumFreeDiskSpaceSettingProperty _minimumFreeDiskSettingProperty = new MinimumFreeDiskSpaceSettingProperty();
		// Worker
		private BackgroundWorker _collectAndUploadDataWorker;
		// Various data
		private object _currentState;
		private bool _downloadButtonEnabled;
		private Visibility _downloadButtonVisibility;
		/// <summary>
		/// True from a recheck request or the first check start until the check stops; while it is
		/// set, the state logic returns the checking view and rechecks are refused.
		/// </summary>
		private bool _manualCheckTriggered;
        /// <summary>
        /// Static, so it is shared by every instance; it is cleared only at the end of the first
        /// check stop, which also restores the tray icon.
        /// </summary>
        static bool _firstRunAfterReboot = true;
        /// <summary>
        /// When set, no data collection worker is started after a successful check.
        /// </summary>
        public static bool AvoidCreatingDataCollector = false;
		private bool _startDownloadAnyway;
		#endregion

		/// <summary>
		/// The completion handler sets the field back to null, so this turns false again and a
		/// later successful check may start a new worker.
		/// </summary>
		public bool IsCollectAndUploadDataWorkerRegistered {
			get { return _collectAndUploadDataWorker != null; }
		}

		/// <summary>
		/// Subscribes to the static check and download events and computes the initial state;
		/// _manualCheckTriggered is still false here, so the state comes from UpdateManager's
		/// stored result.
		/// </summary>
		private TabUpdatesViewModel() {
			UpdateManager.StartOrStopCheckForUpdates += UpdateManager_StartOrStopCheckForUpdates;
			DownloadManager.DownloadWorkerCompleted += DownloadManager_DownloadWorkerCompleted;
			_updatesAvailableViewModel.UpdateSelectionChanged += TabUpdatesViewModel_UpdateSelectionChanged;
			_currentState = GetAppropriatedStateBase(false);
		}

		/// <summary>
		/// Records the outcome of the last disk-space check, so it can be inspected where no dialog
		/// is shown.
		/// </summary>
		public DialogType DialogTypeForUnitTest { get; set; }

		public bool StartDownloadAnyway {
			get { return _startDownloadAnyway; }
			set { _startDownloadAnyway = value; }
		}

		public static TabUpdatesViewModel Instance {
			get { return _instance ?? (_instance = new TabUpdatesViewModel()); }
		}

		public static bool HasInstance {
			get { return _instance != null; }
		}

		public UpdatesAvailableViewModel GetUpdatesAvailableViewModel {
			get { return _updatesAvailableViewModel; }
		}

		/// <summary>
		/// Returns the forced-update view model only while it is the current state, otherwise null.
		/// </summary>
		public ForcedUpdateViewModel GetForcedUpdateViewModelIfCurrent {
			get {
				ForcedUpdateViewModel result = null;
				try {
					if (_currentState == _forcedUpdateViewModel) {
						result = _forcedUpdateViewModel;
					}
				}
				catch (Exception e) {
					Global.Log.Error("Exception caught in GetForcedUpdateViewModelIfCurrent: " + e);
				}
				return result;
			}
		}

		/// <summary>
		///     Gets or sets the current State, defining, which ViewModel should be bound to the View content
		/// </summary>
		public object CurrentState {
			get { return _currentState; }
			// Assigning the updates-available view more than 24 hours after the last successful
			// check starts a recheck synchronously on the dispatcher. That recheck sets the state
			// to the checking view, so the notification below reports the checking view. The
			// nested assignment does not recurse, because its value is not the updates-available
			// view.
			set
			{
				_currentState = value;
                if (value == _updatesAvailableViewModel && UpdateManager.LastSuccessfulCheckForUpdatesEndTime < DateTime.Now - new TimeSpan(24, 0, 0) && CanReCheckForUpdates())
                {
					Application.Current.Dispatcher.Invoke(new Action(OnReCheckForUpdates));
                }
				OnPropertyChanged("CurrentState");
			}
		}


		/// <summary>
		///     Gets or sets a value indicating whether the download button should be visible. E.g. disable it while installing
		/// </summary>
		public Visibility DownloadButtonVisibility {
			get { return _downloadButtonVisibility; }
			set
			{
				_downloadButtonVisibility = value;
				OnPropertyChanged("DownloadButtonVisibility");
			}
		}

		/// <summary>
		/// Has no backing field and follows DownloadManager.IsBusy, so its change is raised by hand
		/// after a download starts and when the download worker completes.
		/// </summary>
		public Visibility StopOngoingDownloadsButtonVisibility {
			get {
				return !DownloadManager.IsBusy ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		/// <summary>
		///     Gets or sets a value indicating whether the download button should be enabled. E.g. disable it while installing
		/// </summary>
		public bool DownloadButtonEnabled {
			get { return _downloadButtonEnabled; }
			set
			{
				_downloadButtonEnabled = value;
				OnPropertyChanged("DownloadButtonEnabled");
			}
		}


		/// <summary>
		/// Each read builds a new RelayCommand; its CanExecute is re-queried through
		/// CommandManager.InvalidateRequerySuggested.
		/// </summary>
		public ICommand ReCheckForUpdates {
			get { return new RelayCommand(OnReCheckForUpdates, CanReCheckForUpdates); }
		}

		/// <summary>
		///     Download Button in the UpdatesAvailableView
		/// </summary>
		public ICommand CheckDiskSpaceAndStartDownload {
			get { return new RelayCommand(OnCheckDiskspaceAndStartDownload, CanExecuteDownloadButton); }
		}

		public ICommand StopAllDownloads {
			get { return new RelayCommand(OnStopAllDownloads); }
		}

		private void OnStopAllDownloads() {
			DownloadManager.StopAllDownloads();
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Allows a recheck only when no check is flagged, no available update is installing,
		/// DownloadManager is idle and the forced-update view is idle.
		/// </summary>
		public bool CanReCheckForUpdates() {
			return ! _manualCheckTriggered && !_updatesAvailableViewModel.AvailableUpdates.Any(x => x.IsInstalling) && !DownloadManager.IsBusy && _forcedUpdateViewModel.CurrentState == ForcedUpdateViewModel.State.Idle;
		}

		/// <summary>
		/// Enabled when at least one update is both checked and enabled.
		/// </summary>
		public bool CanExecuteDownloadButton() {
			return _updatesAvailableViewModel.AvailableUpdates.Any(x => x.IsChecked && x.IsEnabled);
		}

		/// <summary>
		///    Will be called, when the DownloadWorker has completed his progress.
		/// </summary>
		private void DownloadManager_DownloadWorkerCompleted(object sender, EventArgs e) {
			OnPropertyChanged("StopOngoingDownloadsButtonVisibility");
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
            }
		}

		/// <summary>
		/// Both checks always run, and the error outcome wins over the warning. A warning is only
		/// possible when the download fits but would eat into the configured reserve. Example with
		/// 10 GiB free and a 2 GiB reserve: 9 GiB to download gives Warning and false; 11 GiB gives
		/// Error and false; 5 GiB gives Passed and true.
		/// </summary>
		private bool CheckIfDownloadIsPossible(IEnumerable<UpdateViewModel> updatesToBeDownloaded) {
			var result = true;
			DialogTypeForUnitTest = DialogType.Passed;
			var sizeOfUpdates = DetermineSizeOfUpdates(updatesToBeDownloaded);
			var diskSpaceIsEnough = IsDiskSpaceEnough(sizeOfUpdates);
			var diskSizeRuleViolated = IsDiskSizeRuleViolated(sizeOfUpdates);

			if (diskSizeRuleViolated) {
				if (diskSpaceIsEnough) {
                    if (Application.Current != null)
                    {
						DisplayWarningDiskSpaceRuleViolated();						
                    }
					DialogTypeForUnitTest = DialogType.Warning;
					result = false;
				}
			}
			if (!diskSpaceIsEnough) {
                if (Application.Current != null)
                {
                    DisplayErrorNotEnoughDiskSpace();
                }
				DialogTypeForUnitTest = DialogType.Error;
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Both dialogs are modal and owned by MainWindow.Instance, so ShowDialog blocks the
		/// download command until the user closes them.
		/// </summary>
		private void DisplayErrorNotEnoughDiskSpace() {
			var loDialog = new DiskSpaceDialog(DialogType.Error) {
				                                                      Owner = MainWindow.Instance
			                                                      };
			loDialog.ShowDialog();
		}

		private void DisplayWarningDiskSpaceRuleViolated() {
			var loDialog = new DiskSpaceDialog(DialogType.Warning) {
				                                                      Owner = MainWindow.Instance
			                                                      };
			loDialog.ShowDialog();
		}

		/// <summary>
		/// Counts only the bytes still missing for each update, using its first UpdateInfo entry;
		/// for example, 500 MB with 200 MB already received adds 300 MB. An update with no
		/// UpdateInfo entry makes First throw.
		/// </summary>
		private long DetermineSizeOfUpdates(IEnumerable<UpdateViewModel> collectionOfUpdates) {
			long result = 0;
			foreach (var update in collectionOfUpdates) {
				result += update.UpdateInfo.First().DownloadSize - update.BytesReceived;
			}
			return result;
		}

		/// <summary>
		/// True when the drive of the download location reports any free bytes.
		/// </summary>
		public bool IsDiskSpaceFree() {
			var lpDiskInfo = NativeMethods.GetCurrentDiskInfo(_downloadLocationSettingProperty.DownloadLocation.FullName);
			var diskSpace = (long)lpDiskInfo.FreeBytesAvailable;
			return diskSpace > 0;
		}

		/// <summary>
		///     Checks if the diskspace is greater then the size of all updates
		/// </summary>
		/// <param name="sizeOfUpdates"></param>
		/// <returns></returns>
		public bool IsDiskSpaceEnough(long sizeOfUpdates) {
			var result = true;
			var lpDiskInfo = NativeMethods.GetCurrentDiskInfo(_downloadLocationSettingProperty.DownloadLocation.FullName);
			var diskSpace = (long)lpDiskInfo.FreeBytesAvailable;
			// A reported free space of zero lets the check pass; otherwise it fails only when the
			// updates are larger than the free space.
			if (diskSpace != 0 && sizeOfUpdates > diskSpace) {
				result = false;
			}
			return result;
		}

		/// <summary>
		///     Checks if the "MinimumFreeDiskSpace" rule is violated
		/// </summary>
		/// <param name="sizeOfUpdates"></param>
		/// <returns></returns>
		public bool IsDiskSizeRuleViolated(long sizeOfUpdates) {
			var result = false;
			var lpDiskInfo = NativeMethods.GetCurrentDiskInfo(_downloadLocationSettingProperty.DownloadLocation.FullName);
			var diskSpace = lpDiskInfo.FreeBytesAvailable;
			// The setting is in gibibytes; a value of 2 gives 2147483648 bytes.
			var minimumSizeInByte = Convert.ToDouble(_minimumFreeDiskSettingProperty.SettingsValue) * 1073741824;  // 1 GigaByte = 1024^3 Bytes;
			// Free bytes minus the reserve. Example: 10 GiB free and a 2 GiB reserve leave 8 GiB,
			// so 9 GiB of updates breaks the rule. When free space is below the reserve the result
			// is negative, and any positive size breaks it.
			var remainingDiskspace = (long)(diskSpace - minimumSizeInByte);
			if (sizeOfUpdates > remainingDiskspace) { result = true; }
			return result;
		}

		/// <summary>
		///     Logic for the execution of the Command "CheckDiskSpaceAndStartDownload"
		/// </summary>
		private void OnCheckDiskspaceAndStartDownload() {
			// The query is evaluated lazily, so the disk check sees the updates checked and
			// enabled at that moment.
			var updatesToBeDownloaded = _updatesAvailableViewModel.AvailableUpdates.Where(x => x.IsChecked && x.IsEnabled);
			if (CheckIfDownloadIsPossible(updatesToBeDownloaded)) {
				AddUpdatesToQueueAndStartDownload();
			}
		}

		/// <summary>
		/// Called directly, this skips the disk-space check; only the command path runs that check
		/// first.
		/// </summary>
		public void AddUpdatesToQueueAndStartDownload() {
			var updatesToBeDownloaded = _updatesAvailableViewModel.AvailableUpdates.Where(x => x.IsChecked && x.IsEnabled);
			DownloadManager.AddToQueue(updatesToBeDownloaded);
			DownloadManager.StartDownload();
			// The button is disabled only when no enabled update is still checked after queuing.
			if (_updatesAvailableViewModel.AvailableUpdates.Where(x => x.IsEnabled).All(y => !y.IsChecked)) {
				DownloadButtonEnabled = false;
			}
			OnPropertyChanged("StopOngoingDownloadsButtonVisibility");
            // Re-queries command states such as the recheck command, which depends on
            // DownloadManager.IsBusy.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(CommandManager.InvalidateRequerySuggested));
            }
		}

		/// <summary>
		/// Marks the update as checked and runs the download command, so the disk check and its
		/// dialogs cover it together with any other checked update.
		/// </summary>
		public static void ResumeDownload(UpdateViewModel update) {
			update.IsChecked = true;
			Instance.CheckDiskSpaceAndStartDownload.Execute(null);
		}

		/// <summary>
		/// Used when no check result is at hand; during a recheck it returns the checking view.
		/// </summary>
		private object GetAppropriateStateEx(bool startedViaBalloon) {
            var state = GetAppropriatedStateBase(startedViaBalloon);
			// Member "new" package state is used by called methods and must be evaluated after determining current state (required for OnUpdateSelectionChanged)
			OnPropertyChanged("DownloadButtonVisibility");
			return state;
		}

		/// <summary>
		///     Version with the result of the update check, used when the check has finished.
		/// </summary>
		/// <param name="startedViaBalloon"></param>
		/// <param name="checkResult">Result of periodically update check (from background worker)</param>
		/// <returns></returns>
		private object GetAppropriateStateEx(bool startedViaBalloon, CheckForUpdatesResult checkResult) {
			object state;
			// Unknown, Aborted and Error show the error view directly, and NoConnection shows the
			// no-connection view. Succeeded and any other result, such as NoSuchCollection, go
			// through GetAppropriatedStateBase, which reads
			// UpdateManager.LastCheckForUpdatesResult again.
			switch (checkResult) {
                case CheckForUpdatesResult.Unknown:
                case CheckForUpdatesResult.Aborted:
                case CheckForUpdatesResult.Error:
					state = _unknownErrorViewModel;
					break;
                case CheckForUpdatesResult.Succeeded:
                    state = GetAppropriatedStateBase(startedViaBalloon);
                    break;
                case CheckForUpdatesResult.NoConnection:
					state = _noConnectionViewModel;
					break;
 				default:
					state = GetAppropriatedStateBase(startedViaBalloon);
					break;
            }
			// Member "new" package state is used by called methods and must be evaluated after determining current state (required for OnUpdateSelectionChanged)
			OnPropertyChanged("DownloadButtonVisibility");
			// Lets the recheck and download commands pick up the flags changed before this
			// refresh.
			CommandManager.InvalidateRequerySuggested();
			return state;
		}

		/// <summary>
		///     Gets next state, which ViewModel should be bound to the View content
		/// </summary>
		/// <returns>
		///     new ViewModel
		/// </returns>
		private object GetAppropriatedStateBase(bool startedViaBalloon) {
			Global.Log.Info("Determine current state of Sesu");
			object state;
			// The manual flag overrides any stored result, so during a flagged check the checking
			// view is always shown.
			if (_manualCheckTriggered) {
				// Manual check requested by the user
				Global.Log.Info("Manual check for updates triggered, CurrentState=CheckingForUpdatesViewModel");
				state = _checkingForUpdatesViewModel;
			} else if (UpdateManager.LastCheckForUpdatesResult == CheckForUpdatesResult.Succeeded) {
				// Product Checking Succeeded
				if (UpdateManager.CheckedProducts == null) {
					state = GetViewIfUpdatesAvailable(startedViaBalloon);
				} else if (UpdateManager.NumberOfCheckedProducts == 0) {
					Global.Log.Info("No products are available to be checked, CurrentState=NoProductsToCheckViewModel");
					state = _noProductsToCheckViewModel;
				} else {
					state = GetViewIfUpdatesAvailable(startedViaBalloon);
				}
			} else {
				// Product Checking Aborted or Error occured
				state = GetViewIfErrorOccurred();
			}
			return state;
		}

		private object GetViewIfErrorOccurred() {
			Global.Log.Info("Error occurred during last update check");
            object state;
            // Here Aborted is shown as no connection, whereas GetAppropriateStateEx with a result
            // maps Aborted to the error view.
            switch (UpdateManager.LastCheckForUpdatesResult)
            {
                case CheckForUpdatesResult.NoConnection:
                case CheckForUpdatesResult.Aborted:
                    state = _noConnectionViewModel;
                    break;
                case CheckForUpdatesResult.NoSuchCollection:
                    state = _noSuchCollectionFncError;
                    break;
                default:
                    state = _unknownErrorViewModel;
                    break;
            }
            return state;
		}

        private object GetViewIfUpdatesAvailable(bool startedViaBalloon)
        {
            object state = null;
            // A forced update takes precedence over all other available updates.
            ISesuUpdate lsForcedUpdate = UpdateManager.GetForcedUpdateFromCollection(UpdateManager.AvailableUpdates);
            if (lsForcedUpdate != null)
            {
                _forcedUpdateViewModel.SetForcedUpdate(lsForcedUpdate);
                state = _forcedUpdateViewModel;
            }
            else
            {
                if (UpdateManager.AvailableUpdates.Count > 0)
                {
                    Global.Log.Info("Updates available in the UpdateManager, CurrentState=UpdatesAvailableViewModel");
                    _updatesAvailableViewModel.PrepareUpdatesEx(startedViaBalloon);
                    // Sets the field without a change notification; the GetAppropriateStateEx
                    // overloads raise it afterwards.
                    _downloadButtonVisibility = Visibility.Visible;
                    state = _updatesAvailableViewModel;
                }
                else
                {
                    Global.Log.Info("No Updates available in the UpdateManager, CurrentState=NoUpdatesAvailableViewModel");
                    _downloadButtonVisibility = Visibility.Hidden;
                    state = _noUpdatesAvailableViewModel;
                }
            }
            return state;
        }

		private void TabUpdatesViewModel_UpdateSelectionChanged(object sender, EventArgs e) {
		    //view is redraw automaticly
		}


		/// <summary>
		/// The flag is set before the check starts, so the state computed afterwards is the
		/// checking view and CanReCheckForUpdates turns false.
		/// </summary>
		private void OnReCheckForUpdates() {
			_manualCheckTriggered = true;
			Global.Log.Info("Manually RecheckForUpdates");
			UpdateManager.UseConfiguredProducts();
			UpdateManager.StartNewCheckForUpdates();
			CurrentState = GetAppropriateStateEx(false);
		}

		/// <summary>
		///     Called, when the UpdateManager has finished the CheckForUpdate call
		/// </summary>
		private void UpdateManager_StartOrStopCheckForUpdates(object sender, StartOrStopCheckForUpdatesEventArgs e) {
            // On the first check start in this process, the view gets a fresh checking view model
            // rather than the shared field. Download errors are cleared if the main window is
            // closed.
            if (e.WasStarted && _firstRunAfterReboot)
            {
                _manualCheckTriggered = true;
                CurrentState = new CheckingForUpdatesViewModel();
                if (MainWindow.IsMainWindowClosed)
                {
                    ClearAllDownloadErrors();
                }
            }

			if (e.WasStopped) {
				// On the first run the static flag is still true at this point, because it is
				// cleared further below. So the check time is saved and the failure counter reset
				// only for flagged checks after the first run.
				if (!_firstRunAfterReboot && _manualCheckTriggered) {
					UpdateManagerPersistent.SetLastInfosToNowAndSave();
					UpdateManagerPersistent.CheckForUpdatesFailedCounter = 0;
				}
				// Must be cleared before RefreshGui, otherwise GetAppropriatedStateBase would
				// return the checking view again.
				_manualCheckTriggered = false;
				RefreshGui(e.Result);
				Global.Log.Debug("UpdateManager_StartOrStopCheckForUpdates: e.Result: " + e.Result + ", IsCollectAndUploadDataWorkerRegistered=" + IsCollectAndUploadDataWorkerRegistered );
                Global.Log.Debug("UpdateManager_StartOrStopCheckForUpdates: AvoidCreatingDataCollector=" + AvoidCreatingDataCollector );
                // At most one collection worker exists at a time, and AvoidCreatingDataCollector
                // suppresses it entirely.
                if ( e.Result == CheckForUpdatesResult.Succeeded && ! IsCollectAndUploadDataWorkerRegistered && ! AvoidCreatingDataCollector ) {
					Global.Log.Info("UpdateManager_StartOrStopCheckForUpdates: starting collectAndUploadDataWorker");
					_collectAndUploadDataWorker = new BackgroundWorker();
					_collectAndUploadDataWorker.DoWork += collectAndUploadDataWorker_DoWork;
					_collectAndUploadDataWorker.RunWorkerCompleted += collectAndUploadDataWorker_RunWorkerCompleted;
					_collectAndUploadDataWorker.RunWorkerAsync();
				}
                if (_firstRunAfterReboot)
                {
                    _firstRunAfterReboot = false;
                    // The tray icon is restored once, on the dispatcher.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(SystrayManager.RestoreIcon));
                    }
                    else
                    {
                        Global.Log.Warn("UpdateManager_StartOrStopCheckForUpdates: Application.Current was unexpectedly null (can happen in UnitTests)");
                    }
                }
			} else {
				// A check start while the flag is set hides the download button until the state is
				// recomputed at the stop.
				if ( _manualCheckTriggered ) {
					DownloadButtonVisibility = Visibility.Hidden;
				}
			}
		}

		/// <summary>
		/// Invoke runs synchronously on the UI thread, so the state is set before the
		/// hidden-updates tab is notified and before this method returns; without an Application,
		/// as in unit tests, the state is set on the calling thread.
		/// </summary>
		public void RefreshGui(CheckForUpdatesResult result) {
			if (Application.Current != null) {
				Application.Current.Dispatcher.Invoke(new Action(() => CurrentState = GetAppropriateStateEx(false, result)));
				Application.Current.Dispatcher.Invoke(new Action(() => TabHiddenUpdatesViewModel.Instance.HiddenUpdatesChanged()));
			} else {
				Global.Log.Warn("UpdateManager_StartOrStopCheckForUpdates: Application.Current was unexpectedly null (can happen in UnitTests)");
				CurrentState = GetAppropriateStateEx(false, result);
			}
		}

		/// <summary>
		/// Unhooks, disposes and nulls the worker so that IsCollectAndUploadDataWorkerRegistered
		/// turns false.
		/// </summary>
		private void collectAndUploadDataWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if (_collectAndUploadDataWorker != null) {
				Global.Log.Info("collectAndUploadDataWorker_RunWorkerCompleted called");
				_collectAndUploadDataWorker.RunWorkerCompleted -= collectAndUploadDataWorker_RunWorkerCompleted;
				_collectAndUploadDataWorker.DoWork -= collectAndUploadDataWorker_DoWork;
				_collectAndUploadDataWorker.Dispose();
				_collectAndUploadDataWorker = null;
			}
		}

		private void collectAndUploadDataWorker_DoWork(object sender, DoWorkEventArgs e) {
            try
            {
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = "Collect and upload data thread";
                }
                // Polls every 500 ms until no check for updates is ongoing.
                while (UpdateManager.IsCheckForUpdatesOngoing)
                {
                    Thread.Sleep(500);
                }
                Global.Log.Debug("collectAndUploadDataWorker_DoWork: creating DataCollector");
                var lDataCollector = new DataCollector();
                // A return from this call is logged as an error and any exception as a warning; in
                // both cases the worker then completes.
                lDataCollector.SendProfileDataAndMonitorRuntimeQueue();
                Global.Log.Error("collectAndUploadDataWorker_DoWork: unexpected return from SendProfileDataAndMonitorRuntimeQueue");
            }
            catch (Exception ex)
            {
                Global.Log.Warn("exception in collectAndUploadDataWorker_DoWork", ex);
            }
		}

        /// <summary>
        /// Clears last install and download errors in available updates viewmodel.
        /// </summary>
        private void ClearAllDownloadErrors()
        {
            foreach (var update in _updatesAvailableViewModel.AvailableUpdates)
            {
                update.LastDownloadError = null;
            }
        }

		/// <summary>
		/// Recomputes the state from UpdateManager's stored result; startedViaBallon reaches
		/// PrepareUpdatesEx when updates are available.
		/// </summary>
		public void UpdateCurrentState(bool startedViaBallon) {
			CurrentState = GetAppropriateStateEx(startedViaBallon);
		}

		/// <summary>
		/// Removes the update from the list first, and from UpdateManager only when it has an
		/// UpdateInfo entry; the first entry is the one passed.
		/// </summary>
		public void RemoveAvailableUpdate(UpdateViewModel update) {
			_updatesAvailableViewModel.RemoveUpdate(update);

			if (update != null && update.UpdateInfo.Count > 0) {
				UpdateManager.RemoveAvailableUpdate(update.UpdateInfo.First());
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Only the collection worker is disposed here.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				if (_collectAndUploadDataWorker != null) {
					_collectAndUploadDataWorker.Dispose();
				}
			}
		}

		#endregion

		/// <summary>
		/// Compared against UpdateViewModel.LastDownloadError in RecheckUpdatesWithDiskspaceErrors.
		/// </summary>
		public static readonly string DiskspaceError = "Disk space Error";
		public static readonly string DiskspaceWarning = "Disk space Warning";

		/// <summary>
		/// Recomputes the missing bytes of each update marked with a disk-space error or warning.
		/// If the update fits and keeps the reserve, the error is cleared and hidden; if it fits
		/// but breaks the reserve, it becomes a warning; if it still does not fit, it is left
		/// unchanged. Example with 10 GiB free and a 2 GiB reserve: 3 GiB missing clears it, and 9
		/// GiB missing turns it into a warning.
		/// </summary>
		public void RecheckUpdatesWithDiskspaceErrors() {
			foreach (var update in _updatesAvailableViewModel.AvailableUpdates) {
				if (update.LastDownloadError == DiskspaceError || update.LastDownloadError == DiskspaceWarning) {
					var sizeOfUpdates = update.UpdateInfo.First().DownloadSize - update.BytesReceived;
					var diskSpaceIsEnough = IsDiskSpaceEnough(sizeOfUpdates);
					var diskSizeRuleViolated = IsDiskSizeRuleViolated(sizeOfUpdates);

					if (diskSpaceIsEnough && !diskSizeRuleViolated) {
						update.LastDownloadError = string.Empty;
						update.DownloadErrorVisibility = Visibility.Collapsed;
					}
					if (diskSpaceIsEnough) {
						if (diskSizeRuleViolated) {
							update.LastDownloadError = DiskspaceWarning;
						}
					}
				}
			}
		}
	}
}
