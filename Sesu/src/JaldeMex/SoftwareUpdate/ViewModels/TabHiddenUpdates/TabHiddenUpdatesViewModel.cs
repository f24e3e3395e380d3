using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using JaldeMex.SesuBrick;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabHiddenUpdates
{
    /// <summary>
    /// The hidden updates tab: one row per update that the user hid, select all, and unhiding the
    /// selected rows. The tab is shown only while there are hidden updates.
    /// </summary>
    public class TabHiddenUpdatesViewModel : BaseViewModel
    {
        private static TabHiddenUpdatesViewModel _instance;

        private bool? _selectAllIsChecked = false;

        private TabHiddenUpdatesViewModel()
        {
            HiddenUpdates = new ObservableCollection<HiddenUpdateViewModel>();
            HiddenUpdatesChanged();
        }

        public static TabHiddenUpdatesViewModel Instance
        {
            get { return _instance ?? (_instance = new TabHiddenUpdatesViewModel()); }
        }

        /// <summary>
        /// The rows, one per hidden update of the update manager.
        /// </summary>
        public ObservableCollection<HiddenUpdateViewModel> HiddenUpdates { get; private set; }

        /// <summary>
        /// True or false checks or unchecks every row; a single row's change sets it to null
        /// (indeterminate).
        /// </summary>
        public bool? SelectAllIsChecked
        {
            get { return _selectAllIsChecked; }
            set
            {
                if (value.HasValue)
                {
                    foreach (HiddenUpdateViewModel hiddenUpdate in HiddenUpdates)
                    {
                        hiddenUpdate.IsChecked = value.Value;
                    }
                }
                _selectAllIsChecked = value;
                OnPropertyChanged("SelectAllIsChecked");
            }
        }

        /// <summary>
        /// Unhides the checked rows.
        /// </summary>
        public ICommand UnhideSelectedUpdates
        {
            get { return new RelayCommand(OnUnhideSelectedUpdates, () => HiddenUpdates.Any(x => x.IsChecked)); }
        }

        private void OnUnhideSelectedUpdates()
        {
            foreach (HiddenUpdateViewModel hiddenUpdate in HiddenUpdates.Where(x => x.IsChecked).ToList())
            {
                UpdateManagerPersistent.SetHiddenState(hiddenUpdate.HiddenUpdateInfo[0], false);
            }
            UpdateManager.PrepareFetchedUpdatesForUse();

            TabUpdatesViewModel.Instance.RefreshGui(CheckForUpdatesResult.UpdatesAvailable);
            HiddenUpdatesChanged();
        }

        /// <summary>
        /// Rebuilds the rows from the update manager's hidden updates, and shows the hidden updates
        /// tab while there are any, else hides it.
        /// </summary>
        public void HiddenUpdatesChanged()
        {
            HiddenUpdates.Clear();
            foreach (ISesuUpdate hiddenUpdate in UpdateManager.HiddenUpdates)
            {
                HiddenUpdates.Add(new HiddenUpdateViewModel(hiddenUpdate));
            }
            _selectAllIsChecked = false;
            OnPropertyChanged("SelectAllIsChecked");

            if (MainWindow.Instance != null)
            {
                if (HiddenUpdates.Count > 0)
                {
                    MainWindow.Instance.UnhideHiddenUpdateTab();
                }
                else
                {
                    MainWindow.Instance.HideHiddenUpdateTab();
                }
            }
        }
    }
}
