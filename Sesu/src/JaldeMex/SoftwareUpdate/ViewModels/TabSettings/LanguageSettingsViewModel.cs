/*
 * Backs the language settings page. A single static LanguageSetting is shared by every instance,
 * including the one the about view model creates to list its EULAs. On construction, when no
 * preferred culture is stored yet, the language is taken first from the value read by
 * IsGuiCultureTakenFromSesu1x and otherwise from the operating system's UI culture.
 * SelectedCulture is only a pending choice: it is written to the setting when the restart command
 * runs, whereas CultureFromRegistry writes immediately.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using JaldeMex.SoftwareUpdate.Properties;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    [ExcludeFromCodeCoverage]
    public class LanguageSettingsViewModel : SettingsBaseViewModel
    {
        private static readonly LanguageSetting LanguageSettingProperty = new LanguageSetting();

        private bool _restartButtonEnabled;
        /// <summary>
        /// The field initializer runs before the constructor's first-start check, so the
        /// constructor reads the language again afterwards.
        /// </summary>
        private CultureInfo _selectedLanguage = LanguageSettingProperty.Language;

        public LanguageSettingsViewModel()
            : base(Resources.SettingsTab_Language, new Collection<ISettingsProperty>
            {
                LanguageSettingProperty,
            }
        )
        {
            CheckLocaleOnVeryFirstStartUp();
            // The first start may have set the language just now.
            _selectedLanguage = LanguageSettingProperty.Language;
        }

        public CultureInfo SelectedCulture
        {
            get { return _selectedLanguage; }
            // Only records the pending choice and enables the restart button; nothing is persisted
            // until OnRestartSesu.
            set
            {
                _selectedLanguage = value;
                RestartButtonEnabled = true;
                OnPropertyChanged("SelectedCulture");
                OnPropertyChanged("RestartButtonEnabled");
            }
        }

        public CultureInfo CultureFromRegistry
        {
            get
            {
                return LanguageSettingProperty.Language;
            }
            set
            {
                LanguageSettingProperty.Language = value;
                OnPropertyChanged("CultureFromRegistry");
            }
        }

        public bool RestartButtonEnabled
        {
            get { return _restartButtonEnabled; }
            set
            {
                _restartButtonEnabled = value;
                OnPropertyChanged("RestartButtonEnabled");
            }
        }

        /// <summary>
        /// Reads and writes the same setting as CultureFromRegistry, but raises no change
        /// notifications.
        /// </summary>
        public CultureInfo SelectedCultureForUnitTestOnly
        {
            get { return LanguageSettingProperty.Language; }
            set { LanguageSettingProperty.Language = value; }
        }

        public ICommand RestartSesuCommand
        {
            get
            {
                return new RelayCommand(OnRestartSesu);
            }
        }

        private void OnRestartSesu()
        {
            // The pending choice is persisted before the restart call, which is passed an empty
            // argument string.
            LanguageSettingProperty.Language = _selectedLanguage;
            RestartSesu.RestartSesuWithArguments(string.Empty);
        }

        public Collection<CultureInfo> AllSupportedCultures
        {
            get { return LanguageSettingProperty.SupportedLanguages; }
        }

        /// <summary>
        /// Checks, whether a Preferred GUI culture is already set in the Registry. Otherwise, try to set the system language.
        /// </summary>
        private void CheckLocaleOnVeryFirstStartUp()
        {
            // Priority: an existing registry value wins; then the value found by
            // IsGuiCultureTakenFromSesu1x; then the parent of the installed UI culture. Example:
            // es-MX has parent es with LCID 10, and if es is supported it is picked by that LCID.
            // If nothing matches, nothing is written and the setting keeps whatever it already
            // holds.
            if (!RegistryUtilities.ValueExistInRegistry(RegistryKeys.RegistryKeyPreferredGuiCulture))
            {
                if (!IsGuiCultureTakenFromSesu1x())
                {
                    Global.Log.Info("Preferred Gui Culture was not set. Try to use the Operating System language");

                    Global.Log.Info($"InstalledUiCulture: {CultureInfo.InstalledUICulture.EnglishName}");
                    Global.Log.Info($"Installed culture LCID: {CultureInfo.InstalledUICulture.LCID}");
                    Global.Log.Info($"Parent culture: {CultureInfo.InstalledUICulture.Parent}");
                    Global.Log.Info($"Parent culture LCID: {CultureInfo.InstalledUICulture.Parent.LCID}");

                    if (AllSupportedCultures.Contains(CultureInfo.InstalledUICulture.Parent))
                    {
                        Global.Log.Info("Operating System culture is supported by SESU");
                        // Hier ist jetzt k.o. Auf einer UE in Mexico steht auch en-US als Windows-Sprache. Dann ist LCID 9. Kommt so auf keiner SESU 1.2. LCID == 10.
                        LanguageSettingProperty.Language = AllSupportedCultures.First(x => x.LCID == CultureInfo.InstalledUICulture.Parent.LCID);
                    }
                    else
                    {
                        Global.Log.Info("Operating System culture is not supported by SESU");
                    }
                }
            }
        }

        /// <summary>
        /// Fehler 101823: Fuer einen seltenen Fall wird beim ersten Start von SESU 2.0 geprueft, ob SESU 1.x die Sprache schon gesetzt hat.
        ///                In diesem Fall soll der SESU 1.x Wert daher fuer SESU 2.0 uebernommen werden.
        /// </summary>
        private bool IsGuiCultureTakenFromSesu1x()
        {
            bool returnValue = false;

            // Diese Registry-Methods sind alle nicht dll-uebergreifend, weil das RegistryControl die einzigen ist, das auf die Registrywerte zugreift.
            var valueFromSesu1x = RegistryUtilities.HKLM_TryGetString(@"SOFTWARE\JaldeMex\Software Update", "PreferredGuiCultureSesu1x");

            Global.Log.Info($"IsGuiCultureTakenFromSesu1x: valueFromSesu1x={valueFromSesu1x}");

            if (!string.IsNullOrEmpty(valueFromSesu1x))
            {
                try
                {
                    // First throws when no culture matches; the exception is logged, false is
                    // returned, and the caller falls back to the operating system culture.
                    var cultureInfo = AllSupportedCultures.First(x => x.LCID.ToString() == valueFromSesu1x);
                    if (cultureInfo != null)
                    {
                        LanguageSettingProperty.Language = cultureInfo;
                        Global.Log.Info($"IsGuiCultureTakenFromSesu1x: used cultureInfo:{cultureInfo}, info.LCID:{cultureInfo.LCID}");
                        returnValue = true;
                    }
                }
                catch (System.Exception e)
                {
                    Global.Log.Error($"IsGuiCultureTakenFromSesu1x: exception caught when checking AllSupportedCultures, {e.ToString()}");
                }
            }
            return returnValue;
        }

        public override void ResetSettings()
        {
            // After the base reset, the pending selection is brought back in line with the
            // restored setting; RestartButtonEnabled is left as it was.
            base.ResetSettings();
            _selectedLanguage = LanguageSettingProperty.Language;
            OnPropertyChanged("SelectedCulture");
        }
    }
}
