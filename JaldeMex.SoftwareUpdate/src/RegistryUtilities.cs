namespace JaldeMex.SoftwareUpdate
{
    using Microsoft.Win32;

    /// <summary>
    /// Reads values the program needs from the registry.
    /// </summary>
    public static class RegistryUtilities
    {
        /// <summary>
        /// The product name of the operating system with its service pack, for example
        /// "Windows 7 Professional Service Pack 1"; empty when the registry does not hold it.
        /// </summary>
        public static string GetFriendlyOperatingSystemName()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                string productName = key == null ? null : key.GetValue("ProductName") as string;
                string csdVersion = key == null ? null : key.GetValue("CSDVersion") as string;

                return ((productName ?? string.Empty) + " " + (csdVersion ?? string.Empty)).Trim();
            }
        }

        /// <summary>
        /// The key below HKEY_CURRENT_USER that holds the settings of the application.
        /// </summary>
        public const string SettingsRegistryKey = @"Software\JaldeMex\Software Update";

        /// <summary>
        /// Reads a setting of the application; the default when it is not stored or can't be read
        /// as the default's type.
        /// </summary>
        public static T ReadSettingFromRegistry<T>(string valueName, T defaultValue)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsRegistryKey))
                {
                    object value = key == null ? null : key.GetValue(valueName);
                    return value == null ? defaultValue : (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (System.Exception ex)
            {
                Global.Log.Warn("ReadSettingFromRegistry failed for " + valueName, ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// Stores a setting of the application as text.
        /// </summary>
        /// <returns>true when it was written</returns>
        public static bool WriteSettingToRegistry(string valueName, object value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsRegistryKey))
                {
                    key.SetValue(valueName, System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Global.Log.Warn("WriteSettingToRegistry failed for " + valueName, ex);
                return false;
            }
        }

        /// <summary>
        /// Whether a setting of the application is stored.
        /// </summary>
        public static bool ValueExistInRegistry(string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsRegistryKey))
            {
                return key != null && key.GetValue(valueName) != null;
            }
        }

        /// <summary>
        /// Deletes a stored setting of the application, so its default applies again.
        /// </summary>
        public static void DeleteSettingsValueInRegistry(string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsRegistryKey, true))
            {
                if (key != null)
                {
                    key.DeleteValue(valueName, false);
                }
            }
        }

        /// <summary>
        /// A text value below HKEY_LOCAL_MACHINE; null when it is missing or can't be read.
        /// </summary>
        public static string HKLM_TryGetString(string subKey, string valueName)
        {
            return TryGetValue(Registry.LocalMachine, subKey, valueName) as string;
        }

        /// <summary>
        /// A number below HKEY_LOCAL_MACHINE; null when it is missing or no number.
        /// </summary>
        public static int? HKLM_TryGetInt(string subKey, string valueName)
        {
            object value = TryGetValue(Registry.LocalMachine, subKey, valueName);
            int number;
            if (value is int)
            {
                return (int)value;
            }
            return value != null && int.TryParse(value.ToString(), out number) ? number : (int?)null;
        }

        /// <summary>
        /// A text value below HKEY_CURRENT_USER; null when it is missing or can't be read.
        /// </summary>
        public static string HKCU_TryGetString(string subKey, string valueName)
        {
            return TryGetValue(Registry.CurrentUser, subKey, valueName) as string;
        }

        private static object TryGetValue(RegistryKey root, string subKey, string valueName)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(subKey))
                {
                    return key == null ? null : key.GetValue(valueName);
                }
            }
            catch (System.Exception ex)
            {
                Global.Log.Warn("Reading registry value " + subKey + "\\" + valueName + " failed", ex);
                return null;
            }
        }

        /// <summary>
        /// The release of Windows 10 and later, for example "1809"; empty when the registry does
        /// not hold it.
        /// </summary>
        public static string GetWindowsReleaseId()
        {
            return HKLM_TryGetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId") ?? string.Empty;
        }

        /// <summary>
        /// The installed version of the .NET Framework 4, for example "4.8.03761"; empty when the
        /// registry does not hold it.
        /// </summary>
        public static string GetClrVersionFromRegistry()
        {
            return HKLM_TryGetString(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version") ?? string.Empty;
        }

        /// <summary>
        /// The file that keeps a setting protected for the current user, beside the application's
        /// data.
        /// </summary>
        private static string EncryptedSettingFile
        {
            get { return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"JaldeMex\Software Update\Setting.protected"); }
        }

        /// <summary>
        /// Writes a setting protected for the current user into its file.
        /// </summary>
        public static void CreateEncryptionFile(string value)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(EncryptedSettingFile));
            System.IO.File.WriteAllText(EncryptedSettingFile, PasswordEncryption.Protect(value));
        }

        /// <summary>
        /// Reads back the setting written by <see cref="CreateEncryptionFile"/>; empty when there is
        /// none.
        /// </summary>
        public static string CreateDecryptionFile()
        {
            return System.IO.File.Exists(EncryptedSettingFile) ? PasswordEncryption.Unprotect(System.IO.File.ReadAllText(EncryptedSettingFile)) : string.Empty;
        }

        /// <summary>
        /// The proxy that the application's proxy settings describe: the address with its port and,
        /// when they are required, the credentials. Without an enabled proxy it holds no address.
        /// </summary>
        public static JaldeMex.SesuBrick.ProxyDescription GetProxyDescription()
        {
            JaldeMex.SesuBrick.ProxyDescription proxyDescription = new JaldeMex.SesuBrick.ProxyDescription();
            if (ReadSettingFromRegistry("ProxyEnabled", "False") == "True")
            {
                string address = ReadSettingFromRegistry("ProxyAddress", string.Empty);
                string port = ReadSettingFromRegistry("ProxyPort", string.Empty);
                proxyDescription.ProxyAddress = string.IsNullOrEmpty(port) ? address : address + ":" + port;
                if (ReadSettingFromRegistry("ProxyCredentialsRequired", "False") == "True")
                {
                    proxyDescription.ProxyCredential = new System.Net.NetworkCredential(ReadSettingFromRegistry("ProxyUsername", string.Empty), PasswordEncryption.Unprotect(ReadSettingFromRegistry("ProxyPassword", string.Empty)));
                }
            }

            return proxyDescription;
        }
    }
}
