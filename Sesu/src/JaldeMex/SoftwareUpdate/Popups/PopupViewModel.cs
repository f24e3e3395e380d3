using System.Windows.Input;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;

namespace JaldeMex.SoftwareUpdate.Popups
{
    /// <summary>
    /// The actions of the popups' buttons. Each closes the popup and opens the main window where
    /// the user continues.
    /// </summary>
    public class PopupViewModel : BaseViewModel
    {
        private static PopupViewModel _instance;

        private PopupViewModel()
        {
        }

        public static PopupViewModel Instance
        {
            get { return _instance ?? (_instance = new PopupViewModel()); }
        }

        /// <summary>
        /// The window the buttons open; set when it is loaded.
        /// </summary>
        public MainWindow MainWindow { get; set; }

        /// <summary>
        /// Opens the window on the updates, which are then marked as seen.
        /// </summary>
        public ICommand ShowDetails
        {
            get { return new RelayCommand(OnShowDetails, HasMainWindow); }
        }

        /// <summary>
        /// Opens the window and downloads the selected updates.
        /// </summary>
        public ICommand StartDownload
        {
            get { return new RelayCommand(OnStartDownload, HasMainWindow); }
        }

        /// <summary>
        /// Opens the window and checks for updates again.
        /// </summary>
        public ICommand CheckAgainForUpdates
        {
            get { return new RelayCommand(OnCheckAgainForUpdates, HasMainWindow); }
        }

        /// <summary>
        /// Opens the window on the updates tab, which shows the problem and its solutions.
        /// </summary>
        public ICommand LookForSolution
        {
            get { return new RelayCommand(OnLookForSolution, HasMainWindow); }
        }

        /// <summary>
        /// Opens the window on the download settings, e.g. to change the minimum free disk space.
        /// </summary>
        public ICommand ShowDownloadSettings
        {
            get { return new RelayCommand(OnShowDownloadSettings, HasMainWindow); }
        }

        private bool HasMainWindow()
        {
            return MainWindow != null;
        }

        private void OnShowDetails()
        {
            PopupManager.Instance.ClosePopup();
            MainWindow.ShowWindow(true);
        }

        private void OnStartDownload()
        {
            PopupManager.Instance.ClosePopup();
            MainWindow.StartDownload();
        }

        private void OnCheckAgainForUpdates()
        {
            PopupManager.Instance.ClosePopup();
            MainWindow.CheckAgainForUpdates();
        }

        private void OnLookForSolution()
        {
            PopupManager.Instance.ClosePopup();
            MainWindow.ShowWindow(false);
        }

        private void OnShowDownloadSettings()
        {
            PopupManager.Instance.ClosePopup();
            MainWindow.ShowDownloadSettings();
        }
    }
}
