/*
 * Backs the technical-support part of the settings tab: an improvement-program checkbox stored in
 * the registry and a command that opens the log folder. The ImprovementProgramSetting instance is
 * static, so every TechnicalSupportViewModel shares it, and a change made through one view model
 * shows in all of them.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using JaldeMex.SesuBrick;
using JaldeMex.SoftwareUpdate.Properties;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    public class TechnicalSupportViewModel : SettingsBaseViewModel
    {
        static readonly ImprovementProgramSetting ImprovementProgramSetting = new ImprovementProgramSetting();

        public TechnicalSupportViewModel()
            : base(Resources.SettingsTab_TechnicalSupportTitle, new Collection<ISettingsProperty>
            {
                ImprovementProgramSetting
            })
        {
        }

        /// <summary>
        /// Gets or sets if taking part in the improvement program is checked; only then are usage
        /// data sent to the SUT service.
        /// </summary>
        public bool IsImprovementProgramAccepted
        {
            get { return ImprovementProgramSetting.IsAccepted; }
            set
            {
                ImprovementProgramSetting.IsAccepted = value;
                OnPropertyChanged("IsImprovementProgramAccepted");
            }
        }

        /// <summary>
        /// Method to reset the GUI settings
        /// </summary>
        public override void ResetSettings()
        {
            // After the base reset, IsImprovementProgramAccepted is raised so the checkbox reads
            // the setting again.
            base.ResetSettings();
            OnPropertyChanged("IsImprovementProgramAccepted");
        }

        public ICommand OpenLogFileFolder
        {
            get
            {
                // Each read of this property returns a new RelayCommand that wraps
                // OnOpenLogFileFolder.
                return new RelayCommand(OnOpenLogFileFolder);
            }
        }

        private void OnOpenLogFileFolder()
        {
            try
            {
                // Opens the Logs subfolder of the local application data directory through the
                // shell with the open verb. Any failure, such as a missing folder, is logged
                // instead of thrown.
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

    #region ImprovementProgramSetting
    /// <summary>
    /// Stores acceptance as the text True or False under the ImprovementProgram value, starting
    /// from False.
    /// </summary>
    public class ImprovementProgramSetting : RegistrySetting
    {
        const string True = "True";
        const string False = "False";

        public ImprovementProgramSetting()
            : base(RegistryKeys.RegistryKeyImprovementProgram, False)
        {
        }

        public bool IsAccepted
        {
            get
            {
                switch (SettingsValue)
                {
                    case True:
                        return true;
                    case False:
                        return false;
                    // Any other stored text, such as "yes", triggers ResetSetting and then reads
                    // the setting again, so the result is whatever the reset stores.
                    default:
                        ResetSetting();
                        return IsAccepted;
                }
            }
            set
            {
                SettingsValue = value ? True : False;
            }
        }
    }
    #endregion
}
