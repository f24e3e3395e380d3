using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Input;
using JaldeMex.SesuBrick;
using JaldeMex.SoftwareUpdate.Properties;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    public class TechnicalSupportViewModel : SettingsBaseViewModel
    {
        
        public TechnicalSupportViewModel()
            : base(Resources.SettingsTab_TechnicalSupportTitle)
        {
        }

        /// <summary>
        /// Each get returns a new RelayCommand.
        /// </summary>
        public ICommand OpenLogFileFolder
        {
            get
            {
                return new RelayCommand(OnOpenLogFileFolder);
            }
        }

        private void OnOpenLogFileFolder()
        {
            try
            {
                // Opens the Logs folder under the local app data directory in the shell's default
                // handler. If that fails, the error is only logged.
                string logFileDir = Path.Combine(Constants.SesuLocalAppDataDirectory, "Logs");
                Global.Log.Info("OnOpenLogFileFolder: log dir is " + logFileDir);
                ProcessStartInfo pi = new ProcessStartInfo { FileName = logFileDir, UseShellExecute = true, Verb = "open" };
                Process.Start(pi);
            }
            catch (Exception ex)
            {
                Global.Log.Error("Could not open log file folder", ex);
            }
        }
    }
}
