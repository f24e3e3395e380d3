/*
 * Backs a no-connection view with the last check-for-updates error text and two commands. Each
 * command forwards to the current MainWindow instance: one opens the proxy settings, the other
 * runs the check again. When no main window instance exists, only a log line is written.
 */
using System.Windows.Input;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class NoConnectionViewModel : BaseViewModel
    {
        #region ctor

        public NoConnectionViewModel()
        {
        }

        #endregion

        #region DataBinding

        /// <summary>
        /// Read again on each access, so it shows UpdateManager's most recent error.
        /// </summary>
        public string NoConnectionErrorDetails
        {
            get { return UpdateManager.LastCheckForUpdatesError; }
        }

        #endregion

        #region OpenSesuProxySettingsCommand

        public ICommand OpenSesuProxySettings
        {
            get { return new RelayCommand(OnOpenSesuProxySettings); }
        }

        /// <summary>
        /// The window reference is logged before the null check, so a missing window still shows up
        /// in the log.
        /// </summary>
        private void OnOpenSesuProxySettings()
        {
            var mainWindow = MainWindow.Instance;
            Global.Log.Info("OnOpenSesuProxySettings called, MainWindow=" + mainWindow);
            if (mainWindow != null)
            {
                mainWindow.ShowProxySettings();
            }
        }

        #endregion

        #region CheckAgainForUpdatesCommand

        public ICommand ReCheckForUpdates
        {
            get { return new RelayCommand(OnReCheckForUpdates); }
        }

        /// <summary>
        /// Hands the check back to the main window, which decides what to show next.
        /// </summary>
        private void OnReCheckForUpdates()
        {
            var mainWindow = MainWindow.Instance;
            Global.Log.Info("OnCheckAgainForUpdates called, MainWindow=" + mainWindow);
            if (mainWindow != null)
            {
                mainWindow.CheckAgainForUpdates();
            }
        }

        #endregion
    }
}
