/*
 * Backs the download-and-install settings page: the download folder, what happens to downloaded
 * updates afterwards, and the minimum free disk space. Three static registry-backed setting
 * objects are shared by every instance and are also handed to the base constructor as this tab's
 * settings collection; the public properties read and write straight through them. Changing the
 * folder or the minimum runs ValidateInput, which records a message, and
 * DisOrEnableDiskSpaceErrorView then shows or hides the error border and locks or unlocks
 * navigation. ValidateInput reads DownloadLocation, so a valid folder setting is needed before any
 * minimum is checked.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using JaldeMex.SoftwareUpdate.Properties;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    [ExcludeFromCodeCoverage]
    public class DownloadSettingsViewModel : SettingsBaseViewModel
    {
        /// <summary>
        /// Static, so every instance of this view model and the base settings collection work on
        /// the same three objects.
        /// </summary>
        private static readonly DownloadLocationSettingProperty DownloadLocationSettingProperty = new DownloadLocationSettingProperty();
        private static readonly KeepUpdatesSettingProperty KeepUpdatesSettingProperty = new KeepUpdatesSettingProperty();
        private static readonly MinimumFreeDiskSpaceSettingProperty MinimumFreeDiskSpaceSettingProperty = new MinimumFreeDiskSpaceSettingProperty();
        private FolderBrowserDialog _folderBrowserDialog;
        /// <summary>
        /// Holds the message from the most recent failed ValidateInput call; it reaches the UI only
        /// when DisOrEnableDiskSpaceErrorView copies it into ErrorText.
        /// </summary>
        private string _invalidInputErrorText = string.Empty;
        private Visibility _errorBorderVisibility = Visibility.Collapsed;
        private string _errorText = string.Empty;

        /// <summary>
        /// Order matters: SelectedKeepUpdatesSetting falls back to index 0, so the Keep entry must
        /// stay first.
        /// </summary>
        private readonly ObservableCollection<KeepUpdatesSelectableValue> _keepUpdatesSelectableValues = new ObservableCollection<KeepUpdatesSelectableValue>()
        {
                new KeepUpdatesSelectableValue { DisplayValue = Resources.SettingsTab_KeepUpdatesKeep, EnumValue = KeepUpdatesValue.Keep},
                new KeepUpdatesSelectableValue { DisplayValue = Resources.SettingsTab_KeepUpdatesConfirm, EnumValue = KeepUpdatesValue.Confirm},
                new KeepUpdatesSelectableValue { DisplayValue = Resources.SettingsTab_KeepUpdatesDelete, EnumValue = KeepUpdatesValue.Delete}
        };

        public DownloadSettingsViewModel()
            : base(Resources.SettingsTab_DownloadAndInstall, new Collection<ISettingsProperty>
            {
                DownloadLocationSettingProperty,
                KeepUpdatesSettingProperty,
                MinimumFreeDiskSpaceSettingProperty,
            }
                )
        {
        }

        /// <summary>
        /// The free space and its text depend on the folder's drive, so both are re-raised here.
        /// </summary>
        public DirectoryInfo DownloadLocation
        {
            get { return DownloadLocationSettingProperty.DownloadLocation; }
            set
            {
                DownloadLocationSettingProperty.DownloadLocation = value;
                OnPropertyChanged("DownloadLocation");
                OnPropertyChanged("CurrentFreeDiskSpace");
                OnPropertyChanged("DiskSpaceText");
                // The current minimum is revalidated against the new drive, because both the size
                // ceiling and the zero rule depend on it; for example "0" is valid for a folder on
                // D:\ but becomes invalid once the folder moves to the Windows drive.
                if (!ValidateInput(MinimumDiskSpace))
                {
                    DisOrEnableDiskSpaceErrorView(true);
                }
                else
                {
                    DisOrEnableDiskSpaceErrorView(false);
                }               
            }
        }

        /// <summary>
        /// Queries the disk on every read through CurrentFreeDiskSpace, e.g. label, "120", then the
        /// gigabyte unit.
        /// </summary>
        public string DiskSpaceText
        {
            get
            {
                return Resources.SettingsTab_CurrentFreeDiskSpace + " " + CurrentFreeDiskSpace + " " + Resources.General_Gigabyte;
            }
        }

        public Visibility ErrorBorderVisibility
        {
            get { return _errorBorderVisibility; }
            set
            {
                _errorBorderVisibility = value;
                OnPropertyChanged("ErrorBorderVisibility");
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Each of the three check properties maps to one enum value; assigning false changes
        /// nothing, only true writes. The combo-box selection is re-raised so both controls stay in
        /// step.
        /// </summary>
        public bool IsCheckedKeepUpdates
        {
            get
            {
                return KeepUpdatesSettingProperty.GetValue() == KeepUpdatesValue.Keep;
            }
            set
            {
                if (value)
                {
                    KeepUpdatesSettingProperty.SetValueTo(KeepUpdatesValue.Keep);
                }

                OnPropertyChanged("SelectedKeepUpdatesSetting");
            }
        }

        public bool IsCheckedConfirmKeepUpdates
        {
            get
            {
                return (KeepUpdatesSettingProperty.GetValue() == KeepUpdatesValue.Confirm);
            }
            set
            {
                if (value)
                {
                    KeepUpdatesSettingProperty.SetValueTo(KeepUpdatesValue.Confirm);
                }

                OnPropertyChanged("SelectedKeepUpdatesSetting");
            }
        }

        public bool IsCheckedDeleteUpdates
        {
            get
            {
                return (KeepUpdatesSettingProperty.GetValue() == KeepUpdatesValue.Delete);
            }
            set
            {
                if (value)
                {
                    KeepUpdatesSettingProperty.SetValueTo(KeepUpdatesValue.Delete);
                }

                OnPropertyChanged("SelectedKeepUpdatesSetting");
            }
        }

        public ObservableCollection<KeepUpdatesSelectableValue> KeepUpdatesSelectableValues
        {
            get
            {
                return _keepUpdatesSelectableValues;
            }
        }

        /// <summary>
        /// Maps the stored value back to its list entry. GetValue only yields Keep, Confirm or
        /// Delete, all of which are in the list, so the index-0 fallback is what Keep resolves to
        /// anyway.
        /// </summary>
        public KeepUpdatesSelectableValue SelectedKeepUpdatesSetting
        {
            get
            {
                KeepUpdatesValue value = KeepUpdatesSettingProperty.GetValue();
                KeepUpdatesSelectableValue selectedValue = KeepUpdatesSelectableValues[0];
                foreach (KeepUpdatesSelectableValue selectableValue in KeepUpdatesSelectableValues)
                {
                    if (selectableValue.EnumValue == value)
                    {
                        selectedValue = selectableValue;
                        break;
                    }
                }
                return selectedValue;
            }
            set
            {
                // SetValueTo turns the enum into its lower-case registry string.
                KeepUpdatesSettingProperty.SetValueTo(value.EnumValue);
                OnPropertyChanged("SelectedKeepUpdatesSetting");
            }
        }

        public string MinimumDiskSpace
        {
            get
            {
                return MinimumFreeDiskSpaceSettingProperty.SettingsValue;
            }
            set
            {
                // Invalid text is never stored: the setting keeps the last valid value while the
                // error view is shown, and the change is still raised so the binding re-reads the
                // stored value.
                if (!ValidateInput(value))
                {      
                    DisOrEnableDiskSpaceErrorView(true);
                }
                else
                {
                    MinimumFreeDiskSpaceSettingProperty.SettingsValue = value;
                    DisOrEnableDiskSpaceErrorView(false);
                }
                OnPropertyChanged("MinimumDiskSpace");
            }
        }

        private void DisOrEnableDiskSpaceErrorView(bool errorView)
        {
            // With no running WPF Application, for example under unit tests, the error view is
            // left untouched.
            if (System.Windows.Application.Current != null)
            {
                if (errorView)
                {
                    // While the error is shown, the settings category list and the main window
                    // tabs are disabled, and they are only re-enabled by a later call that passes
                    // false.
                    TabSettingsViewModel.Instance.CategoryListboxEnable = false;
                    MainWindow.Instance.MainWindowTabEnable(false);
                    ErrorText = _invalidInputErrorText;
                    ErrorBorderVisibility = Visibility.Visible;
                }
                else
                {
                    TabSettingsViewModel.Instance.CategoryListboxEnable = true;
                    MainWindow.Instance.MainWindowTabEnable(true);
                    ErrorText = string.Empty;
                    ErrorBorderVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Checks, in order: empty or null is refused; any non-digit is refused, so signs, spaces
        /// and decimals fail; 0 is refused only when the download folder is on the Windows drive;
        /// anything above the drive's total size in whole gigabytes is refused. Each failure
        /// overwrites the stored message. Example on a 476 GB system drive: "0" gives the too-small
        /// message, "500" the too-big one, "3" passes.
        /// </summary>
        public bool ValidateInput(string input)
        {
            // Both roots are plain strings such as "C:\" and are compared exactly.
            var windowsDriveLetter = Path.GetPathRoot(Environment.SystemDirectory);
            var downloadDriveLetter = Path.GetPathRoot(DownloadLocation.FullName);
            var isValid = true;
            if (!string.IsNullOrEmpty(input))
            {
                if (!Regex.IsMatch(input, @"^[0-9]*$"))
                {
                    _invalidInputErrorText = Resources.ValidationRule_NumericValue;
                    isValid = false;
                }
                else
                {
                    int valueToCheck;
                    // The regex allows only digits; a value too large for int fails TryParse and is
                    // taken as the largest int, so the size rule below refuses it.
                    if (!int.TryParse(input, out valueToCheck))
                    {
                        valueToCheck = int.MaxValue;
                    }

                    if (valueToCheck < 1 && downloadDriveLetter == windowsDriveLetter)
                    {
                        _invalidInputErrorText = Resources.ValidationRule_ValueToSmall;
                        isValid = false;
                    }

                    var diskInfo = NativeMethods.GetCurrentDiskInfo(DownloadLocation.FullName);
                    // Integer division truncates: a drive of 1,000,000,000,000 bytes counts as 931
                    // GB.
                    ulong totalGb = diskInfo.TotalNumberOfBytes / (1024 * 1024 * 1024);
                    var total = Convert.ToInt32(totalGb);
                    if (valueToCheck > total)
                    {
                        _invalidInputErrorText = Resources.ValidationRule_ValueToBig;
                        isValid = false;
                    }
                }
            }
            else
            {
                _invalidInputErrorText = Resources.ValidationRule_ValueCantBeEmpty;
                isValid = false;
            }

            return isValid;
        }

        public ulong CurrentFreeDiskSpace
        {
            get
            {
                // Free bytes are truncated to whole gigabytes, the same unit the minimum is
                // entered in.
                return NativeMethods.GetCurrentDiskInfo(DownloadLocation.FullName).FreeBytesAvailable / (1024 * 1024 * 1024);
            }
        }

        public ICommand ChangeDownloadFolder
        {
            get
            {
                // A new command object is created on every read of the property.
                return new RelayCommand(OnChangeDownloadFolder);
            }
        }

        private void OnChangeDownloadFolder()
        {
            _folderBrowserDialog = new FolderBrowserDialog();

            var currentDownloadLocation = DownloadLocation.FullName;
            // A trailing backslash is added, and the folder is created if missing, so the dialog
            // can preselect it; a failure to create it is only logged and the dialog still opens.
            if(!currentDownloadLocation.EndsWith ("\\"))
            {
                currentDownloadLocation += "\\";
            }
            
            try
            {
                if (!Directory.Exists(currentDownloadLocation))
                {
                    Directory.CreateDirectory(currentDownloadLocation);
                }
            }
            catch (System.Exception e)
            {
                Global.Log.Warn("exception when creating the download folder", e);
            }
            
            _folderBrowserDialog.SelectedPath = currentDownloadLocation;
            _folderBrowserDialog.ShowDialog();

            try
            {
                // The path is applied through the DownloadLocation setter, which also raises the
                // dependent properties and revalidates the minimum; an exception from building the
                // DirectoryInfo is logged and leaves the setting unchanged.
                DownloadLocation = new DirectoryInfo(_folderBrowserDialog.SelectedPath);
            }
            catch (Exception)
            {
                Global.Log.Warn("Invalid Download location");
            }
                
            _folderBrowserDialog.Dispose();
        }
        /// <summary>
        /// Following situation: wenn der downloadLocation in der Registry immer noch der Default-Pfad fuer SESU 2.0 ist, soll er aktualisiert werden.
        /// Fehler 102597
        /// </summary>
        public void AdaptDownloadLocationToSesu2dot1()
        {
            try
            {
                // Works on the registry directly rather than through the setting object: only when
                // a stored folder exists and equals, ignoring case, the full path of the Downloads
                // folder under SesuLocalAppDataDirectory, it is overwritten with
                // DefaultDownloadLocation. Any exception is logged and swallowed.
                if (RegistryUtilities.ValueExistInRegistry(RegistryKeys.RegistyKeyDownloadLocation))
                {
                    string currentRegistryDownloadLocation = RegistryUtilities.ReadSettingFromRegistry(RegistryKeys.RegistyKeyDownloadLocation, string.Empty);
                    Global.Log.Info($"AdaptDownloadLocationToSesu2dot1: current DownloadLocation={currentRegistryDownloadLocation}");
                    var sesu20DownloadDir = Path.Combine(JaldeMex.SesuBrick.Constants.SesuLocalAppDataDirectory, @"Downloads");
                    var sesu20DownloadLocation = new DirectoryInfo(sesu20DownloadDir).FullName;
                    if (string.Compare(currentRegistryDownloadLocation, sesu20DownloadLocation, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        Global.Log.Info("AdaptDownloadLocationToSesu2dot1: old value is modified to new default");
                        RegistryUtilities.WriteSettingToRegistry(RegistryKeys.RegistyKeyDownloadLocation, DownloadLocationSettingProperty.DefaultDownloadLocation);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("exception in AdaptDownloadLocationToSesu2dot1", ex);
            }
        }

        public override void ResetSettings()
        {
            // in the non-error case, setting the value resets any potential DialogView
            MinimumDiskSpace = "1";
            // Between the two assignments the base class restores the stored defaults; assigning
            // "1" first clears any error view and unlocks navigation, and reassigning the restored
            // value revalidates it against the current drive.
            base.ResetSettings();
            // in the valid case, set the value given in base.ResetSettings()
            MinimumDiskSpace = MinimumFreeDiskSpaceSettingProperty.SettingsValue;
            // Raised so every bound control re-reads the restored values.
            OnPropertyChanged("DownloadLocation");
            OnPropertyChanged("CurrentFreeDiskSpace");
            OnPropertyChanged("IsCheckedAutomaticDownload");
            OnPropertyChanged("SelectedKeepUpdatesSetting");
            OnPropertyChanged("MinimumDiskSpace");
        }
    }
    /// <summary>
    /// Peristent Setting 
    /// </summary>
    public class DownloadLocationSettingProperty : RegistrySetting
    {
        private const string True = "True";
        private const string False = "False";
        /// <summary>
        /// Resolved to a full path once, when the type is first used.
        /// </summary>
        public static readonly string DefaultDownloadLocation = new DirectoryInfo(JaldeMex.SesuBrick.Constants.SesuLocalDownloadDirectory).FullName;
        public DownloadLocationSettingProperty() : base(RegistryKeys.RegistyKeyDownloadLocation, DefaultDownloadLocation)
        {
        }

        public DirectoryInfo DownloadLocation
        {
            get
            {
                return GetDownloadLocation();
            }
            set
            {
                SettingsValue = value.FullName;
            }
        }

        /// <summary>
        /// Any stored value that does not parse as an absolute URI, such as empty text or a
        /// relative "Updates", is reset through ResetSetting before the DirectoryInfo is built; a
        /// value like "C:\Updates" parses as a file URI and is kept.
        /// </summary>
        private DirectoryInfo GetDownloadLocation()
        {
            Uri validateUri;
            if (!Uri.TryCreate(SettingsValue, UriKind.Absolute, out validateUri))
            {
                ResetSetting();
            }
            return new DirectoryInfo(SettingsValue);
        }
    }

    /// <summary>
    /// Pairs the localized display text with its enum value for the combo box; the setters are
    /// internal, so the entries are filled inside this assembly.
    /// </summary>
    public class KeepUpdatesSelectableValue
    {
        public string DisplayValue { get; internal set; }
        public KeepUpdatesValue EnumValue { get; internal set; }
    }

    public class KeepUpdatesSettingProperty : RegistrySetting
    {
        private const string KeepValue = "keep";
        private const string ConfirmValue = "confirm";
        private const string DeleteValue = "delete";

        public KeepUpdatesSettingProperty()
            : base(RegistryKeys.RegistryKeyKeepUpdateSetting, KeepValue)
        {
        }

        public KeepUpdatesValue GetValue()
        {
            KeepUpdatesValue keepUpdatesValue = KeepUpdatesValue.Keep;
            // Trimming and lower-casing let " Delete " match. Any text other than confirm or
            // delete, including unknown values, reads as Keep.
            string registryValue = SettingsValue.Trim().ToLower();
            if (0 == string.Compare(registryValue, ConfirmValue, StringComparison.Ordinal))
            {
                keepUpdatesValue = KeepUpdatesValue.Confirm;
            }
            else if (0 == string.Compare(registryValue, DeleteValue, StringComparison.Ordinal))
            {
                keepUpdatesValue = KeepUpdatesValue.Delete;
            }
            return keepUpdatesValue;
        }

        public void SetValueTo(KeepUpdatesValue value)
        {
            switch (value)
            {
                case KeepUpdatesValue.Keep:
                    SettingsValue = KeepValue;
                    break;
                case KeepUpdatesValue.Confirm:
                    SettingsValue = ConfirmValue;
                    break;
                case KeepUpdatesValue.Delete:
                    SettingsValue = DeleteValue;
                    break;
                // An undefined enum value is logged and the stored string stays as it was.
                default:
                    Global.Log.Error("KeepUpdatesSettingProperty: bad argument for SetValueTo was " + value);
                    // do not change anything			
                    break;
            }
        }
    }

    public class MinimumFreeDiskSpaceSettingProperty : RegistrySetting
    {
        /// <summary>
        /// The default minimum is "3", held as text and read as whole gigabytes by ValidateInput.
        /// </summary>
        public MinimumFreeDiskSpaceSettingProperty()
            : base(RegistryKeys.RegistryKeyMinimumFreeDiskSpaceSetting, "3")
        {
           
        }
    }
}
