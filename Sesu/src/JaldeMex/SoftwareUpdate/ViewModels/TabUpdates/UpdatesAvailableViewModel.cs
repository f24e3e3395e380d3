namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using BrandIdentity;
    using BrandIdentity.BitmapBasedDrawing;
    using BrandIdentity.FontBasedDrawing;
    using JaldeMex.SesuBrick;
    

    public class UpdatesAvailableViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Visibility of the clear filter button
        /// </summary>
        private Visibility _clearFilterVisibility;

        /// <summary>
        /// Indicator, whether the filter function is enabled
        /// </summary>
        private bool _filterEnabled;

        /// <summary>
        /// Visibility of the filter status icon
        /// </summary>
        private Visibility _filterStatusVisibility;

        /// <summary>
        /// Text of the filter button
        /// </summary>
        private string _filterText;

        /// <summary>
        /// Property to bind the "Select All" check box
        /// </summary>
        private object _selectAll;

        /// <summary>
        /// Indicator, whether the "Select All" check box is shown
        /// </summary>
        private bool _selectAllEnabled;

        #endregion

        #region Constructors

        public UpdatesAvailableViewModel()
        {
            // The handlers on DownloadManager are never removed, so the manager keeps this view
            // model alive.
            DownloadManager.DownloadWorkerCompleted += DownloadManager_DownloadWorkerCompleted;
            DownloadManager.DownloadWorkerStarted += DownloadManager_DownloadWorkerStarted;

            AvailableUpdates = new ObservableCollection<UpdateViewModel>();
            _selectAllEnabled = true;
            _filterEnabled = true;
            _filterText = Properties.Resources.UpdatesTab_NoFilterApplied;
            _clearFilterVisibility = Visibility.Collapsed;
            _filterStatusVisibility = Visibility.Collapsed;

            // fill the supported update collections
            PrepareUpdates(false);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the clear filter command
        /// </summary>
        public ICommand ClearFilter
        {
            get
            {
                // A new command instance is returned on each read.
                return new RelayCommand(OnClearFilter);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the updates collection
        /// </summary>
        public ObservableCollection<UpdateViewModel> AvailableUpdates { get; set; }

        /// <summary>
        /// Gets or sets the select all flag
        /// </summary>
        public object SelectAll
        {
            get
            {
                // The stored value is recomputed on every read so the check box reflects
                // selections made on single updates.
                _selectAll = GetCurrentCheckedState();
                return _selectAll;
            }

            set
            {
                DetermineNewState(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the "Select All" check box is enabled
        /// </summary>
        public bool SelectAllEnabled
        {
            get
            {
                return _selectAllEnabled;
            }

            set
            {
                _selectAllEnabled = value;
                OnPropertyChanged("SelectAllEnabled");
            }
        }

        /// <summary>
        /// Gets the filter bar visibility
        /// </summary>
        public Visibility FilterBarVisibility
        {
            get
            {
                return (DifferentProductsAvailable() || DifferentSeverityAvailable()) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the filter settings
        /// </summary>
        public ObservableCollection<FilterCategory> FilterSettings
        {
            get
            {
                return Filter.FilterSettings;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the filter functionality is enabled
        /// </summary>
        public bool FilterEnabled
        {
            get
            {
                return _filterEnabled;
            }

            set
            {
                _filterEnabled = value;
                OnPropertyChanged("FilterEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the filter text
        /// </summary>
        public string FilterText
        {
            get
            {
                return _filterText;
            }

            set
            {
                _filterText = value;
                OnPropertyChanged("FilterText");
            }
        }

        /// <summary>
        /// Gets or sets the clear filter button visibility
        /// </summary>
        public Visibility ClearFilterVisibility
        {
            get
            {
                return _clearFilterVisibility;
            }

            set
            {
                _clearFilterVisibility = value;
                OnPropertyChanged("ClearFilterVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the filter status indicator visibility
        /// </summary>
        public Visibility FilterStatusVisibility
        {
            get
            {
                return _filterStatusVisibility;
            }

            set
            {
                _filterStatusVisibility = value;
                OnPropertyChanged("FilterStatusVisibility");
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Handles the DownloadWorkerStarted event of the download manager.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The instance containing the event data.
        /// </param>
        private void DownloadManager_DownloadWorkerStarted(object sender, EventArgs e)
        {
            // disable the filter function
            FilterEnabled = false;
        }

        /// <summary>
        /// Handles the DownloadWorkerCompleted event of the downloadManager.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The instance containing the event data.
        /// </param>
        private void DownloadManager_DownloadWorkerCompleted(object sender, EventArgs e)
        {
            // enable the filter function
            FilterEnabled = true;
            // After a download finishes, updates may have become disabled or been downloaded, so
            // both select-all values are recomputed.
            UpdateSelectAllEnabledState();
            SelectAll = GetCurrentCheckedState();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when the clear filter button was pressed
        /// </summary>
        private void OnClearFilter()
        {
            // reset all filters to checked
            foreach (var filtersPerCategory in FilterSettings)
            {
                foreach (var filterItem in filtersPerCategory.CategoryItems)
                {
                    // Only the item flags are changed here; the filter text and the buttons change
                    // only when FilterChanged is called.
                    filterItem.Checked = true;
                }
            }
        }

        /// <summary>
        /// Determines whether there are different update severities available
        /// </summary>
        /// <returns>
        /// <c>true</c> in case there are difference update severities, <c>false</c> otherwise
        /// </returns>
        private bool DifferentSeverityAvailable()
        {
            // Compares every update with the first; an empty list yields false without calling
            // First. Each update must have at least one UpdateInfo entry or indexing throws.
            return AvailableUpdates.Any(x => x.UpdateInfo[0].Severity != AvailableUpdates.First().UpdateInfo[0].Severity);
        }

        /// <summary>
        /// Determines whether there are different products available
        /// </summary>
        /// <returns>
        /// <c>true</c> in case there are different product, <c>false</c> otherwise
        /// </returns>        
        private bool DifferentProductsAvailable()
        {
            // Same rule as for severity: true only when at least two updates name different
            // products.
            return AvailableUpdates.Any(x => x.UpdateInfo[0].ProductName != AvailableUpdates.First().UpdateInfo[0].ProductName);
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Occurs when the update selection has changed
        /// </summary>
        public event EventHandler UpdateSelectionChanged;

        /// <summary>
        /// Called when the update selection has changed
        /// </summary>
        protected virtual void OnUpdateSelectionChanged()
        {
            // The handler is copied first so that a subscriber that unsubscribes between the null
            // check and the call does not cause a null call.
            EventHandler handler = UpdateSelectionChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Checked state handling

        /// <summary>
        /// Determines the new state and distributes that state to the available updates
        /// </summary>
        /// <param name="value">
        /// The new checked state
        /// </param>
        private void DetermineNewState(object value)
        {
            // Refreshes _selectAll from the updates before comparing it with the requested value.
            _selectAll = GetCurrentCheckedState();
            // A null current state means the supported updates are partly checked; clicking then
            // applies the requested value as given, and a null request leaves everything
            // unchanged.
            if (_selectAll != null)
            {
                if (value != null)
                {
                    // Any combination of a current state and a non-null requested value ends in
                    // applying the requested value to every update.
                    if ((bool)_selectAll && !(bool)value) SetCheckedForAllUpdates((bool)value);
                    if ((bool)_selectAll && (bool)value) SetCheckedForAllUpdates((bool)value);
                    if (!(bool)_selectAll && (bool)value) SetCheckedForAllUpdates((bool)value);
                    if (!(bool)_selectAll && !(bool)value) SetCheckedForAllUpdates((bool)value);
                }
                else
                {
                    // A null request (the indeterminate state a three-state check box reaches
                    // after checked) inverts the current all-checked or none-checked state.
                    if (!(bool)_selectAll) SetCheckedForAllUpdates((bool)_selectAll);
                    if ((bool)_selectAll) SetCheckedForAllUpdates(!(bool)_selectAll);
                }
            }
            else
            {
                if (value != null) SetCheckedForAllUpdates((bool)value);
            }

            OnPropertyChanged("SelectAll");
        }

        /// <summary>
        /// Sets the checked state for all updates
        /// </summary>
        /// <param name="value">new checked state</param>
        private void SetCheckedForAllUpdates(bool value)
        {
            var availableSupportedUpdates = AvailableUpdates.Where(availableUpdate =>
                availableUpdate.UpdateVisibility == Visibility.Visible && availableUpdate.IsEnabled
                && availableUpdate.DownloadSuccessfulVisibility != Visibility.Visible)
                .ToList();

            // The filter above already keeps only enabled updates, so this test is never true and
            // the else branch always runs.
            if (availableSupportedUpdates.Any(x => x.IsEnabled == false))
            {
                foreach (var availableUpdate in AvailableUpdates)
                {
                    availableUpdate.IsChecked = _selectAll == null;
                }
            }
            else
            {
                // Checking reaches only the updates counted for the select-all state, not hidden,
                // disabled or already downloaded ones; unchecking clears every update.
                foreach (var availableUpdate in value ? availableSupportedUpdates : AvailableUpdates.ToList())
                {
                    availableUpdate.IsChecked = value;
                }
            }
        }

        #endregion

        #region Update selection for the startup wizard

        /// <summary>
        /// Counts all updates that are available and allowed for implicit download in the current context
        /// </summary>
        /// <returns>
        /// Number of available and allowed updates
        /// </returns>
        internal int CountAllUpdatesAllowedForImplicitDownload()
        {
            return CountOrCheckForImplicitDownload(false);
        }

        /// <summary>
        /// Checks all updates that are available and allowed for implicit download in the current context
        /// </summary>
        internal void CheckAllUpdatesAllowedForImplicitDownload()
        {
            CountOrCheckForImplicitDownload(true);
        }

        /// <summary>
        /// Counts and/or checks all updates that are available and allowed for implicit download in the current context
        /// </summary>
        /// <param name="checkThem">If set to <c>false</c> counts the updates, otherwise checks them and return the count</param>
        /// <returns>
        /// Number of available and allowed updates
        /// </returns>
        private int CountOrCheckForImplicitDownload(bool checkThem)
        {
            int counter = 0;
            foreach (var availableUpdate in AvailableUpdates)
            {
                // Only enabled updates that the persistent settings allow for implicit download
                // are counted; the count is the same whether or not they are checked.
                if (availableUpdate.IsEnabled && UpdateManagerPersistent.IsAllowedForImplicitDownload(availableUpdate.UpdateInfo[0]))
                {
                    if (checkThem)
                    {
                        availableUpdate.IsChecked = true;
                    }

                    counter++;
                }
            }

            // Select all is refreshed even when only counting, because the enabled state of
            // updates may have changed since the last refresh.
            UpdateSelectAllEnabledState();
            SelectAll = GetCurrentCheckedState();
            return counter;
        }

        #endregion

        /// <summary>
        /// Determines the current checked state of the supported updates
        /// </summary>
        /// <returns>
        /// <c>true</c> if all updates are checked,
        /// <c>false</c> if no update is checked or 
        /// <c>null</c> at least one but not all updates are checked
        /// </returns>
        private object GetCurrentCheckedState()
        {
            // initialize the checked state
            object checkedState = false;

            // check if a single update is checked
            var availableSupportedUpdates = AvailableUpdates.Where(availableUpdate =>
                availableUpdate.UpdateVisibility == Visibility.Visible && availableUpdate.IsEnabled
                && availableUpdate.DownloadSuccessfulVisibility != Visibility.Visible)
                .ToList();

            // The three checks run in order so that later ones override earlier ones: some checked
            // gives null, all checked gives true, none checked gives false.
            if (availableSupportedUpdates.Any(x => x.IsChecked == true))
            {
                checkedState = null;
            }

            // check if all updates are checked
            if (availableSupportedUpdates.All(x => x.IsChecked == true))
            {
                checkedState = true;
            }

            // check if no update is checked
            if (availableSupportedUpdates.All(x => x.IsChecked == false))
            {
                checkedState = false;
            }

            // return state
            return checkedState;
        }

        /// <summary>
        /// Prepares the supported updates that are shown on the update tab
        /// </summary>
        /// <param name="startedViaBallon">
        /// Indicator, whether the application was started by balloon click
        /// </param>
        public void PrepareUpdates(bool startedViaBallon)
        {
            // synchronize the update lists
            SynchronizeUpdates();

            if (startedViaBallon && PopupManager.Instance.UpdatesToBeShownInPopup != null)
            {
                // Preselection applies only after a start by balloon click; updates are matched to
                // the popup list by Id.
                var updatesToSelect = AvailableUpdates.Where(availableUpdate => PopupManager.Instance.UpdatesToBeShownInPopup.Any(popupUpdate => availableUpdate.UpdateInfo[0].Id == popupUpdate.Id)).ToList();
                // Everything is unchecked first, so that after a balloon start only the updates
                // shown in the popup remain selected.
                foreach (var update in AvailableUpdates)
                {
                    update.IsChecked = false;
                }

                foreach (var update in updatesToSelect)
                {
                    update.IsChecked = true;
                }
            }

            UpdateSelectAllEnabledState();
        }

        /// <summary>
        /// Synchronizes the updates of the updatemanager and viewmodel
        /// </summary>
        private void SynchronizeUpdates()
        {
            // unsubscribe all updates
            UnsubscribeAllUpdates();

            // build a temp list
            ObservableCollection<UpdateViewModel> allUpdates = new ObservableCollection<UpdateViewModel>();

            // process the available updates of the update manager
            foreach (var sesuUpdate in UpdateManager.AvailableUpdates)
            {
                UpdateViewModel update = new UpdateViewModel(sesuUpdate);

                // check if the update wrapper already exists
                if (AvailableUpdates.Any(x => x.UpdateInfo[0].Id == sesuUpdate.Id))
                {
                    // retrieve the wrapper
                    var availableUpdate = AvailableUpdates.First(x => x.UpdateInfo[0].Id == sesuUpdate.Id);

                    // copy the error state
                    update.LastDownloadError = availableUpdate.LastDownloadError;

                    // if the new wrapper references the same update as the old one, re-use it
                    if (availableUpdate.ReferencesSameUpdateAs(update))
                    {
                        update = availableUpdate;
                    }
                }

                allUpdates.Add(update);
            }

            // clear the available updates
            AvailableUpdates.Clear();

            // copy all available updates to the updates
            AvailableUpdates = new ObservableCollection<UpdateViewModel>(allUpdates);

            // sort the updates by severity and order descending by availability date
            AvailableUpdates = new ObservableCollection<UpdateViewModel>(AvailableUpdates.OrderBy(x => x.UpdateInfo[0].Severity).ThenByDescending(x => Convert.ToDateTime(x.UpdateInfo[0].AvailabilityDate)).ToList());

            // subscribe all updates
            SubscribeAllUpdates();
        }

        /// <summary>
        /// Removes an update from the view model
        /// </summary>
        /// <param name="update">
        /// The update.
        /// </param>
        public void RemoveUpdate(UpdateViewModel update)
        {
            // unsubscribe from the events
            update.UpdateSelectionChanged -= availableUpdate_UpdateSelectionChanged;

            // remove the update
            AvailableUpdates.Remove(update);
        }

        #region private Helpers

        /// <summary>
        /// Unsubscribes all updates
        /// </summary>
        private void UnsubscribeAllUpdates()
        {
            foreach (var update in AvailableUpdates)
            {
                update.UpdateSelectionChanged -= availableUpdate_UpdateSelectionChanged;
            }
        }

        /// <summary>
        /// Subscribes all updates
        /// </summary>
        private void SubscribeAllUpdates()
        {
            foreach (var update in AvailableUpdates)
            {
                update.UpdateSelectionChanged += availableUpdate_UpdateSelectionChanged;
                // UpdateEnabledChanged is never unsubscribed, so a reused wrapper gains one more
                // handler on each synchronization and UpdateSelectAllEnabledState can run several
                // times per change.
                update.UpdateEnabledChanged += availableUpdate_UpdateEnabledChanged;
            }
        }

        /// <summary>
        /// Handles the UpdateEnabledChanged event of the update.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="EventArgs"/> instance containing the event data.
        /// </param>
        private void availableUpdate_UpdateEnabledChanged(object sender, EventArgs e)
        {
            UpdateSelectAllEnabledState();
        }

        /// <summary>
        /// Handles the UpdateSelectionChanged event of the update.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The <see cref="EventArgs"/> instance containing the event data.
        /// </param>
        private void availableUpdate_UpdateSelectionChanged(object sender, EventArgs e)
        {
            // Raising the change makes the binding read the getter again, which recomputes the
            // three-state value from the updates.
            OnPropertyChanged("SelectAll");
            UpdateSelectAllEnabledState();
            OnUpdateSelectionChanged();
        }

        /// <summary>
        /// Sets the select all enabled state
        /// </summary>
        private void UpdateSelectAllEnabledState()
        {
            var availableSupportedUpdates = AvailableUpdates.Where(availableUpdate =>
                availableUpdate.UpdateVisibility == Visibility.Visible
                && availableUpdate.DownloadSuccessfulVisibility != Visibility.Visible).ToList();

            // Select all stays enabled unless every visible, not yet downloaded update is both
            // disabled and checked. With no such updates, All is true, so select all is disabled.
            SelectAllEnabled = !availableSupportedUpdates.All(x => !x.IsEnabled && x.IsChecked);
        }

        #endregion

        /// <summary>
        /// Updates the available updates
        /// </summary>
        /// <param name="startedViaBalloon">True if started via balloon click</param>
        public void PrepareUpdatesEx(bool startedViaBalloon)
        {
            // synchronize the updates contained on the updates tab
            PrepareUpdates(startedViaBalloon);

            // update the current filter
            Filter.UpdateFilter(this, startedViaBalloon);

            // update filter state
            FilterChanged();
            
            // request property update for binding
            OnPropertyChanged("FilterSettings");
            // SynchronizeUpdates replaces the collection instance, so bindings must be told to
            // fetch the new one.
            OnPropertyChanged("AvailableUpdates");
        }

        /// <summary>
        /// Called when the filter state has changed
        /// </summary>
        public void FilterChanged()
        {
            // check whether one of the filter is not checked
            var isDirty = false;
            // The filter counts as applied when any item in any category is unchecked; null
            // categories are skipped.
            if (FilterSettings != null)
            {
                foreach (var filterCategory in FilterSettings)
                {
                    if (filterCategory == null) 
                        continue;
                    foreach (var item in filterCategory.CategoryItems)
                    {
                        if (!item.Checked)
                        {
                            isDirty = true;
                        }
                    }
                }
            }

            // update filter status
            if (isDirty)
            {
                FilterText = Properties.Resources.UpdatesTab_FilterApplied;
                ClearFilterVisibility = Visibility.Visible;
                FilterStatusVisibility = Visibility.Visible;
            }
            else
            {
                FilterText = Properties.Resources.UpdatesTab_NoFilterApplied;
                ClearFilterVisibility = Visibility.Collapsed;
                FilterStatusVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Handles clicking of the filter button
        /// </summary>
        public ICommand FilterButtonClicked
        {
            get
            {
                return new RelayCommand(OnFilterButtonClicked);
            }
        }

        private void OnFilterButtonClicked()
        {
            // Counts each click of the filter button by one in the usage counters.
            DataCollectorSut.SutConnect.IncreaseProductCounter(DataCollectorSut.GroupSelector, DataCollectorSut.FilterButtonPressedCounter, 1);
        }
    }
}
