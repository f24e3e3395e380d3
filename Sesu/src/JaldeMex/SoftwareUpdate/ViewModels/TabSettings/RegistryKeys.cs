/*
 * Holds the value names under which settings are stored in the registry, one string per setting,
 * so that settings classes such as ImprovementProgramSetting read and write the same entry.
 */
namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    public static class RegistryKeys
    {
        /// <summary>
        /// The stored names are the string values, not the field names. Renaming a field keeps
        /// stored data readable, but changing a value makes the setting read a different registry
        /// entry.
        /// </summary>
        public static string RegistyKeyDownloadLocation = "DownloadLocation";
        public static string RegistryKeyPreferredGuiCulture = "PreferredGuiCulture";
        public static string RegistryKeyNewCriticalUpdatePeriod = "NewCriticalUpdatePeriod";
        public static string RegistryKeyAvailableCriticalUpdatePeriod = "AvailableCriticalUpdatePeriod";
        public static string RegistryKeyNewNormalUpdatePeriod = "NewNormalUpdatePeriod";
        public static string RegistryKeyImprovementProgram = "ImprovementProgram";
        public static string RegistryKeyKeepUpdateSetting = "KeepUpdates";
        public static string RegistryKeyAutomaticDownloadSetting = "AutomaticDownload";
        public static string RegistryKeyDownloadBigFilesAllowedSetting = "DownloadBigFilesAllowed";
        /// <summary>
        /// The value name states that this limit is measured in megabytes.
        /// </summary>
        public static string RegistryKeyDownloadBigFilesLimitSetting = "DownloadBigFilesLimitInMB";
        public static string RegistryKeyMinimumFreeDiskSpaceSetting = "MinimumFreeDiskSpace";
        /// <summary>
        /// The proxy entries drop the RegistryKey prefix in their field names but are used the same
        /// way.
        /// </summary>
        public static string ProxyEnabled = "ProxyEnabled";
        public static string ProxyAddress = "ProxyAddress";
        public static string ProxyPort = "ProxyPort";
        public static string ProxyCredentialsRequired = "ProxyCredentialsRequired";
        public static string ProxyUsername = "ProxyUsername";
        public static string ProxyPassword = "ProxyPassword";
    }
}
