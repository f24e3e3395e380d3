using System;
using System.Windows;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    public class DownloadBehaviourViewModel : SettingsBaseViewModel, IDownloadSettings
    {
        #region Fields
        static readonly AutomaticDownloadSettingProperty AutomaticDownloadSettingProperty = new AutomaticDownloadSettingProperty();
        static readonly DownloadBigFilesAllowedSettingProperty DownloadBigFilesAllowedSettingProperty = new DownloadBigFilesAllowedSettingProperty();
        static readonly DownloadBigFilesLimitSettingProperty DownloadBigFilesLimitSettingProperty = new DownloadBigFilesLimitSettingProperty();

        /// <summary>
        /// Starts from the value in the registry, so the field matches the stored limit before any
        /// edit.
        /// </summary>
        string _downloadBigFilesLimit = DownloadBigFilesLimitSettingProperty.SettingsValue;
        bool _behaviorSwitchesEnabled = true;

        Visibility _errorBorderVisibility = Visibility.Collapsed;
        string _errorText = string.Empty;
        #endregion

        public DownloadBehaviourViewModel()
            : base(Properties.Resources.SettingsTab_DownloadBehaviour, new System.Collections.ObjectModel.Collection<ISettingsProperty>
            {
                AutomaticDownloadSettingProperty,
                DownloadBigFilesAllowedSettingProperty,
                DownloadBigFilesLimitSettingProperty,
            })
        {
            // Gives the persistence layer a way to read the size limit without referring to this
            // view model.
            UpdateManagerPersistent.GetMaxImplicitDownloadSizeCallback = GetMaxImplicitDownloadSize;
        }

        public bool InitializeAutomaticDownloadSetting()
        {
            var automaticDownloadSettingInitialized = AutomaticDownloadSettingProperty.Initialize();
            //If wasn't initialized because was already initialized it returns false
            return automaticDownloadSettingInitialized;
        }

        /// <summary>
        /// Gets or sets if automatic download settings is checked
        /// </summary>
        public bool IsCheckedAutomaticDownload
        {
            get { return AutomaticDownloadSettingProperty.IsActivated; }
            set
            {
                AutomaticDownloadSettingProperty.IsActivated = value;
                OnPropertyChanged("IsCheckedAutomaticDownload");
            }
        }

        /// <summary>
        /// Gets or sets if download big files are checked
        /// </summary>
        public bool IsCheckedDownloadBigFilesAllowed
        {
            get { return DownloadBigFilesAllowedSettingProperty.IsActivated; }
            set
            {
                DownloadBigFilesAllowedSettingProperty.IsActivated = value;

                // Allowing big files removes any stored limit and shows the default again;
                // unchecking keeps whatever limit is currently shown.
                if (value)
                {
                    // erase  download big file limit value
                    DownloadBigFilesLimit = DownloadBigFilesLimitSettingProperty.DefaultValue;
                    DownloadBigFilesLimitSettingProperty.DeleteSettingInRegistry();
                    OnPropertyChanged("DownloadBigFilesLimit");
                }

                OnPropertyChanged("IsCheckedDownloadBigFilesAllowed");
            }
        }

        /// <summary>
        /// Gets or sets file limit
        /// </summary>
        public String DownloadBigFilesLimit
        {
            get
            {
                return _downloadBigFilesLimit;
            }
            set
            {
                _downloadBigFilesLimit = value;
                // Only whole numbers above zero are stored; for example "0200" is stored and shown
                // as "200". Anything else stays in the text box but is not written.
                int downLimit = 0;
                bool numeric = Int32.TryParse(value, out downLimit);
                if (numeric && downLimit > 0)
                {
                    _downloadBigFilesLimit = downLimit.ToString();
                    DownloadBigFilesLimitSettingProperty.SettingsValue = _downloadBigFilesLimit;
                    ErrorText = string.Empty;
                    ErrorBorderVisibility = Visibility.Collapsed;
                    EnableInputOutside();
                }
                else
                {
                    ErrorText = Properties.Resources.ValidationRule_NumericValue;
                    ErrorBorderVisibility = Visibility.Visible;
                    // An invalid limit locks the tabs, the category list and the behaviour
                    // switches until the user enters a valid number.
                    DisableInputOutside();
                }

                OnPropertyChanged("DownloadBigFilesLimit");
            }
        }

        /// <summary>
        /// When the download limit is a valid number and the GUI is not disabled because of a download,
        /// everything can be enabled.
        /// </summary>
        private void EnableInputOutside()
        {
            // The checks for Application.Current skip the window singletons when no WPF
            // application is running, but the switch state is still updated.
            if (Application.Current != null)
            {
                TabSettingsViewModel.Instance.CategoryListboxEnable = true;
                MainWindow.Instance.MainWindowTabEnable(true);
            }

            _behaviorSwitchesEnabled = true;

            OnPropertyChanged("BehaviorSwitchesEnabled");
        }
        
        /// <summary>
        /// This method disables the other buttons except the close button in the main window and
        /// in the settings viewmodel. The error message text box in the settings view appears.
        /// </summary>
        private void DisableInputOutside()
        {
            if (Application.Current != null)
            {
                TabSettingsViewModel.Instance.CategoryListboxEnable = false;
                MainWindow.Instance.MainWindowTabEnable(false);
            }

            _behaviorSwitchesEnabled = false;

            OnPropertyChanged("BehaviorSwitchesEnabled");
        }

        /// <summary>
        /// Gets or sets if IsCheckedAutomaticDownload and DownloadBigFilesAllowed inputs shall be enabled
        /// </summary>
        public bool BehaviorSwitchesEnabled
        {
            get
            {
                return _behaviorSwitchesEnabled;
            }
        }

        /// <summary>
        /// Gets or sets if error border should be visible
        /// </summary>
        public Visibility ErrorBorderVisibility
        {
            get
            {
                return _errorBorderVisibility;
            }
            set
            {
                _errorBorderVisibility = value;
                OnPropertyChanged("ErrorBorderVisibility");
            }
        }

        /// <summary>
        /// Gets or sets error message
        /// </summary>
        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                _errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Method to reset the GUI settings
        /// </summary>
        public override void ResetSettings()
        {
            base.ResetSettings();

            // Runs the limit through its setter so an error shown earlier is cleared and the
            // locked inputs are enabled again.
            DownloadBigFilesLimit = DownloadBigFilesLimitSettingProperty.SettingsValue;
            OnPropertyChanged("IsCheckedAutomaticDownload");
            OnPropertyChanged("IsCheckedDownloadBigFilesAllowed");
        }

        /// <summary>
        /// Gets if there is a user specified limit for updates, which will be downloaded implicitly.
        /// </summary>
        /// <returns>true, if file size restricted for implicit download, false if no restriction</returns>
        public static bool IsImplicitDownloadSizeRestricted()
        {
            var value = DownloadBigFilesAllowedSettingProperty.SettingsValue;
            // Only the exact stored value False means restricted; any other stored text means no
            // limit.
            return (value == DownloadBigFilesAllowedSettingProperty.ValueFalse);
        }

        /// <summary>
        ///     Gets the maximum download size that is allowed for implicitly downloaded updates only.
        /// </summary>
        /// <returns>The big file limit in megabytes or max value (long max) if no download size restriction exists.</returns>
        public static long GetMaxImplicitDownloadSize()
        {
            var maxBytes = long.MaxValue;

            if (IsImplicitDownloadSizeRestricted())
            {
                var bigFileLimit = DownloadBigFilesLimitSettingProperty.SettingsValue;

                long maxMb;
                var numeric = Int64.TryParse(bigFileLimit, out maxMb);
                // A missing, non-numeric or non-positive limit means no restriction. Example: 1500
                // MB gives 1500 * 1024 * 1024 = 1,572,864,000 bytes. A very large number can
                // overflow long without a check.
                if (numeric && maxMb > 0)
                {
                    // convert megabytes to bytes
                    maxBytes = maxMb * 1024 * 1024;
                }
            }
            return maxBytes;
        }
    }

    public class AutomaticDownloadSettingProperty : RegistrySetting
    {
        const string ValueTrue = "True";
        const string ValueFalse = "False";
        const string ValueInit = "Init";
        const string ValueReset = "Reset";

        public AutomaticDownloadSettingProperty()
            : base(RegistryKeys.RegistryKeyAutomaticDownloadSetting, ValueReset)
        {
        }

        /// <summary>
        /// Initialize the automatic download setting in the registry
        /// </summary>
        /// <returns>true if initialized, false if wasn't initialized because was already initialized</returns>
        public bool Initialize()
        {
            var initialized = false;
            if (!RegistryUtilities.ValueExistInRegistry(SettingsName))
            {
                RegistryUtilities.WriteSettingToRegistry(SettingsName, ValueInit);
                initialized = true;
            }
            return initialized;
        }

        /// <summary>
        /// Gets or sets if the AutomaticDownload setting is enabled.
        /// </summary>
        public bool IsActivated
        {
            get
            {                               
                // Any value other than False, including Init and the default Reset, counts as
                // enabled.
                return SettingsValue == ValueFalse ? false : true;
            }
            set
            {
                SettingsValue = value ? ValueTrue : ValueFalse;
            }
        }
    }

    public class DownloadBigFilesAllowedSettingProperty : RegistrySetting
    {
        const string ValueTrue = "True";
        internal const string ValueFalse = "False";

        public DownloadBigFilesAllowedSettingProperty()
            : base(RegistryKeys.RegistryKeyDownloadBigFilesAllowedSetting, ValueTrue)
        {
        }

        /// <summary>
        /// Gets or sets if the DownloadBigFilesAllowed setting is enabled.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                switch (SettingsValue)
                {
                    case ValueFalse:
                        return false;
                    case ValueTrue:
                        return true;
                    default:
                        // An unknown stored value is reset to the default True and read again;
                        // this assumes the reset leaves a value this switch accepts, otherwise it
                        // keeps calling itself.
                        ResetSetting();
                        return IsActivated;
                }
            }
            set
            {
                SettingsValue = value ? ValueTrue : ValueFalse;
            }
        }
    }


    public class DownloadBigFilesLimitSettingProperty : RegistrySetting
    {
        /// <summary>
        /// The default limit is in megabytes; GetMaxImplicitDownloadSize turns it into bytes.
        /// </summary>
        const string ValueDefault = "1500";

        public DownloadBigFilesLimitSettingProperty()
            : base(RegistryKeys.RegistryKeyDownloadBigFilesLimitSetting, ValueDefault)
        {
        }
    }
}
