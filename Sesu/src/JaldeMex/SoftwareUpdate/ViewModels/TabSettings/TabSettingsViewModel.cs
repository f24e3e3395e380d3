using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    /// <summary>
    /// The settings tab: the list of settings pages, the page currently shown, and resetting all
    /// settings. One instance serves the whole application.
    /// </summary>
    public class TabSettingsViewModel : BaseViewModel
    {
        private static TabSettingsViewModel _instance;

        private SettingsBaseViewModel _currentSettingsView;
        private bool _categoryListboxEnable = true;
        private Visibility _visibilityOfSettingsDisabledTextbox = Visibility.Collapsed;

        /// <summary>
        /// Creates the pages in the order of the category list and shows the first one. Stored
        /// values of an older version are adapted once here, at start.
        /// </summary>
        private TabSettingsViewModel()
        {
            NotificationSettings = new NotificationSettingsViewModel();
            DownloadSettings = new DownloadSettingsViewModel();
            DownloadBehaviour = new DownloadBehaviourViewModel();
            ProxySettings = new ProxySettingViewModel();
            LanguageSettings = new LanguageSettingsViewModel();
            ManagedProducts = new ManagedProductsViewModel();
            AboutInformation = new AboutInformationViewModel();
            TechnicalSupport = new TechnicalSupportViewModel();

            SettingsViews = new ObservableCollection<SettingsBaseViewModel>
            {
                NotificationSettings,
                DownloadSettings,
                DownloadBehaviour,
                ProxySettings,
                LanguageSettings,
                ManagedProducts,
                AboutInformation,
                TechnicalSupport
            };

            DownloadSettings.AdaptDownloadLocationToSesu2dot1();
            DownloadBehaviour.InitializeAutomaticDownloadSetting();

            _currentSettingsView = NotificationSettings;
        }

        public static TabSettingsViewModel Instance
        {
            get { return _instance ?? (_instance = new TabSettingsViewModel()); }
        }

        #region Pages

        public NotificationSettingsViewModel NotificationSettings { get; private set; }

        public DownloadSettingsViewModel DownloadSettings { get; private set; }

        public DownloadBehaviourViewModel DownloadBehaviour { get; private set; }

        public ProxySettingViewModel ProxySettings { get; private set; }

        public LanguageSettingsViewModel LanguageSettings { get; private set; }

        public ManagedProductsViewModel ManagedProducts { get; private set; }

        public AboutInformationViewModel AboutInformation { get; private set; }

        public TechnicalSupportViewModel TechnicalSupport { get; private set; }

        /// <summary>
        /// The pages of the category list.
        /// </summary>
        public ObservableCollection<SettingsBaseViewModel> SettingsViews { get; private set; }

        #endregion

        /// <summary>
        /// The page shown. Setting it, even to the page already shown, validates the input of the
        /// download settings page again, so an invalid value shows its error at once.
        /// </summary>
        public SettingsBaseViewModel CurrentSettingsView
        {
            get { return _currentSettingsView; }
            set
            {
                _currentSettingsView = value;
                if (value == DownloadSettings)
                {
                    DownloadSettings.MinimumDiskSpace = DownloadSettings.MinimumDiskSpace;
                }
                OnPropertyChanged("CurrentSettingsView");
            }
        }

        /// <summary>
        /// False while a page shows invalid input, so the user can't leave it.
        /// </summary>
        public bool CategoryListboxEnable
        {
            get { return _categoryListboxEnable; }
            set
            {
                _categoryListboxEnable = value;
                OnPropertyChanged("CategoryListboxEnable");
            }
        }

        /// <summary>
        /// The "settings disabled" text, shown while downloads run.
        /// </summary>
        public Visibility VisibilityOfSettingsDisabledTextbox
        {
            get { return _visibilityOfSettingsDisabledTextbox; }
            set
            {
                _visibilityOfSettingsDisabledTextbox = value;
                OnPropertyChanged("VisibilityOfSettingsDisabledTextbox");
            }
        }

        public void ShowNotificationSettings()
        {
            CurrentSettingsView = NotificationSettings;
        }

        public void ShowDownloadSettings()
        {
            CurrentSettingsView = DownloadSettings;
        }

        public void ShowProxySettings()
        {
            CurrentSettingsView = ProxySettings;
        }

        public void ShowAbout()
        {
            CurrentSettingsView = AboutInformation;
        }

        /// <summary>
        /// Resets every page to its defaults after the user confirmed the warning.
        /// </summary>
        public ICommand ResetAllSettings
        {
            get { return new RelayCommand(OnResetAllSettings); }
        }

        private void OnResetAllSettings()
        {
            if (WarningDialog.ShowResetAllSettingsWarningDialog())
            {
                Global.Log.Info("Reset all settings");
                foreach (SettingsBaseViewModel settingsView in SettingsViews)
                {
                    settingsView.ResetSettings();
                }
            }
        }
    }
}
