/*
 * Binds the proxy settings to the settings view. Each bound property reads and writes a setting
 * object held in a static field, then raises PropertyChanged so the view refreshes. The two
 * boolean settings store the text "True" or "False". If the stored text is anything else, their
 * getters call ResetSetting and read the value again. The password goes through
 * PasswordEncryption.Protect on write and Unprotect on read, so the setting keeps only the
 * protected form. ResetSettings lets the base class write every default, then raises a change
 * notification for all six properties.
 */
using System.Collections.ObjectModel;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    public class ProxySettingViewModel : SettingsBaseViewModel
    {
        /// <summary>
        /// These setting objects are static, so every instance of this view model shares them. This
        /// one is internal, so other code in the assembly can read the proxy-enabled state through
        /// it.
        /// </summary>
        internal static readonly ProxyEnabledSetting ProxyEnabledSetting = new ProxyEnabledSetting();
        static readonly ProxyCredentialsRequiredSetting ProxyCredentialsRequiredSetting = new ProxyCredentialsRequiredSetting();
        static readonly ProxyAddressSetting ProxyAddressSetting = new ProxyAddressSetting();
        static readonly ProxyUsernameSetting ProxyUsernameSetting = new ProxyUsernameSetting();
        static readonly ProxyPasswordSetting ProxyPasswordSetting = new ProxyPasswordSetting();
        static readonly ProxyPortSetting ProxyPortSetting = new ProxyPortSetting();

        /// <summary>
        /// The six settings are passed to the base class, so the base ResetSettings writes a
        /// default for each one in this order.
        /// </summary>
        public ProxySettingViewModel()
            : base(Properties.Resources.SettingsTab_ProxySettings, new Collection<ISettingsProperty>
            {
                ProxyEnabledSetting,
                ProxyCredentialsRequiredSetting,
                ProxyAddressSetting,
                ProxyUsernameSetting,
                ProxyPasswordSetting,
                ProxyPortSetting
            })
        {
        }

        /// <summary>
        /// Gets or sets if proxy enabled is checked
        /// </summary>
        public bool IsProxyEnabled
        {
            get { return ProxyEnabledSetting.IsProxyEnabled; }
            set
            {
                // Stored as "True" or "False" by ProxyEnabledSetting.
                ProxyEnabledSetting.IsProxyEnabled = value;
                OnPropertyChanged("IsProxyEnabled");
            }
        }

        /// <summary>
        /// Gets or sets if proxy credentials required is checked (if a authentication of proxy is required)
        /// </summary>
        public bool AreProxyCredentialsRequired
        {
            get { return ProxyCredentialsRequiredSetting.ProxyCredentialsRequired; }
            set
            {
                ProxyCredentialsRequiredSetting.ProxyCredentialsRequired = value;                
                OnPropertyChanged("AreProxyCredentialsRequired");
            }
        }

        /// <summary>
        /// Gets or sets the proxy server address from user input
        /// </summary>
        public string ProxyServerAddress
        {
            get { return ProxyAddressSetting.SettingsValue; }
            set
            {
                // The address is kept as the entered text. It is not parsed or checked here.
                ProxyAddressSetting.SettingsValue = value;                
                OnPropertyChanged("ProxyServerAddress");
            }
        }

        /// <summary>
        /// Gets or sets the proxy server port from user input
        /// </summary>
        public string ProxyServerPort
        {
            get { return ProxyPortSetting.SettingsValue; }
            set
            {
                // The port is stored as text, just as it was typed, with no conversion to a
                // number.
                ProxyPortSetting.SettingsValue = value;                
                OnPropertyChanged("ProxyServerPort");
            }
        }

        /// <summary>
        /// Gets or sets the proxy server username from user input
        /// </summary>
        public string ProxyServerUsername
        {
            get { return ProxyUsernameSetting.SettingsValue; }
            set
            {
                ProxyUsernameSetting.SettingsValue = value;                
                OnPropertyChanged("ProxyServerUsername");
            }
        }

        /// <summary>
        /// Gets or sets the proxy server password from user input.
        /// A value is protected when written to the registry.
        /// </summary>
        public string ProxyServerPassword
        {
            // Reading decodes the stored value with Unprotect, so the view receives the plain
            // password.
            get { return PasswordEncryption.Unprotect(ProxyPasswordSetting.SettingsValue); }
            set
            {
                // The value is encoded before it is stored. A later read returns the plain text
                // through Unprotect.
                ProxyPasswordSetting.SettingsValue = PasswordEncryption.Protect(value);                
                OnPropertyChanged("ProxyServerPassword");
            }
        }

        /// <summary>
        /// Method to reset the GUI settings
        /// </summary>
        public override void ResetSettings()
        {
            // The base call writes the settings' values. The notifications that follow make the
            // bindings read those new values again.
            base.ResetSettings();            

            OnPropertyChanged("IsProxyEnabled");
            OnPropertyChanged("AreProxyCredentialsRequired");
            OnPropertyChanged("ProxyServerAddress");
            OnPropertyChanged("ProxyServerUsername");
            OnPropertyChanged("ProxyServerPassword");
            OnPropertyChanged("ProxyServerPort");
        }
    }

    #region ProxyEnabledSetting
    /// <summary>
    /// Keeps the proxy on/off flag as "True" or "False" text, with "False" as the default.
    /// </summary>
    public class ProxyEnabledSetting : RegistrySetting
    {
        const string True = "True";
        const string False = "False";

        public ProxyEnabledSetting()
            : base(RegistryKeys.ProxyEnabled, False)
        {
        }

        public bool IsProxyEnabled
        {
            get
            {
                switch (SettingsValue)
                {
                    case True:
                        return true;
                    case False:
                        return false;
                    // Any text other than the two constants leads to ResetSetting, then a
                    // recursive read. The default given to the base is False, which matches one of
                    // the two cases.
                    default:
                        ResetSetting();
                        return IsProxyEnabled;
                }
            }
            set
            {
                // Only the two constants are ever written through this setter.
                SettingsValue = value ? True : False;
            }
        }
    } 
    #endregion

    #region ProxyPasswordSetting
    /// <summary>
    /// Holds the password in its protected form. The view model does the protecting, so this class
    /// only stores it.
    /// </summary>
    public class ProxyPasswordSetting : RegistrySetting
    {
        public ProxyPasswordSetting()
            : base(RegistryKeys.ProxyPassword, string.Empty)
        {
        }
    } 
    #endregion

    #region ProxyUsernameSetting
    public class ProxyUsernameSetting : RegistrySetting
    {
        public ProxyUsernameSetting()
            : base(RegistryKeys.ProxyUsername, string.Empty)
        {
        }
    } 
    #endregion

    #region ProxyAddressSetting
    public class ProxyAddressSetting : RegistrySetting
    {
        public ProxyAddressSetting()
            : base(RegistryKeys.ProxyAddress, string.Empty)
        {
        }
    } 
    #endregion

    #region ProxyPortSetting
    public class ProxyPortSetting : RegistrySetting
    {
        public ProxyPortSetting()
            : base(RegistryKeys.ProxyPort, string.Empty)
        {
        }
    } 
    #endregion

    #region ProxyCredentialsRequiredSetting
    /// <summary>
    /// Keeps the credentials-required flag as "True" or "False" text, with "False" as the default.
    /// Text it does not recognise is handled the same way as ProxyEnabledSetting: ResetSetting,
    /// then a recursive read.
    /// </summary>
    public class ProxyCredentialsRequiredSetting : RegistrySetting
    {
        const string True = "True";
        const string False = "False";

        public ProxyCredentialsRequiredSetting()
            : base(RegistryKeys.ProxyCredentialsRequired, False)
        {
        }

        public bool ProxyCredentialsRequired
        {
            get
            {
                switch (SettingsValue)
                {
                    case True:
                        return true;
                    case False:
                        return false;
                    default:
                        ResetSetting();
                        return ProxyCredentialsRequired;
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
