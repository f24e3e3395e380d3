using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using JaldeMex.SesuBrick;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabHiddenUpdates
{
    /// <summary>
    /// Contains the data of an hidden update, the 
    /// commands and properties to change the gui.
    /// </summary>
    public class HiddenUpdateViewModel : BaseViewModel
    {
        bool _isChecked;

        /// <summary>
        /// Leaves the collection empty, so OnUnhideUpdate, which reads index 0, must not run on an
        /// instance built this way.
        /// </summary>
        public HiddenUpdateViewModel()
        {
            HiddenUpdateInfo = new ObservableCollection<ISesuUpdate>();
        }

        public HiddenUpdateViewModel(ISesuUpdate hiddenUpdate)
        {
            HiddenUpdateInfo = new ObservableCollection<ISesuUpdate> { hiddenUpdate };
        }

        /// <summary>
        /// Gets or sets if update is checked
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
                // Setting the select-all state to null shows it as indeterminate after any single
                // change; the tab view model must already exist when this runs.
                ViewModels.TabHiddenUpdates.TabHiddenUpdatesViewModel.Instance.SelectAllIsChecked = null;
                OnUpdateSelectionChanged();
            }
        }

        /// <summary>
        /// Event raised when <see langword="IsChecked"/> state changes
        /// </summary>
        public event EventHandler UpdateSelectionChanged;

        void OnUpdateSelectionChanged()
        {
            var handler = UpdateSelectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the list of updates
        /// </summary>
        public ObservableCollection<ISesuUpdate> HiddenUpdateInfo { get; private set; }

        /// <summary>
        /// Represents the command object
        /// </summary>
        public ICommand UnhideUpdate
        {
            get
            {
                // A new command object is created on every read of the property, so bindings that
                // read it again get a new instance.
                return new RelayCommand(OnUnhideUpdate);
            }
        }

        void OnUnhideUpdate()
        {
            // The hidden state is stored first so that preparing the fetched updates afterwards
            // includes this update again.
            UpdateManagerPersistent.SetHiddenState(HiddenUpdateInfo[0], false);
            
            UpdateManager.PrepareFetchedUpdatesForUse();
            
            // The updates tab is refreshed only when its view model exists; otherwise the hidden
            // updates list is not told about the change either.
            if (ViewModels.TabUpdates.TabUpdatesViewModel.HasInstance)
            {
                ViewModels.TabUpdates.TabUpdatesViewModel.Instance.RefreshGui(CheckForUpdatesResult.UpdatesAvailable);
                TabHiddenUpdatesViewModel.Instance.HiddenUpdatesChanged();
            }
        }
    }
}
