namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Names of the profile entries that DataCollector uploads.
    /// </summary>
    public static class DataCollectorNames
    {
        public const string Culture = "Culture";
        public const string DisabledLicensingIds = "DisabledLicensingIds";
        public const string DnsDomain = "DnsDomain";
        public const string DotsPerInch = "DotsPerInch";
        public const string DownloadDriveFreeGb = "DownloadDriveFreeGb";
        public const string DownloadDriveSizeGb = "DownloadDriveSizeGb";
        public const string DownloadDriveThresholdMb = "DownloadDriveThresholdMb";
        public const string DownloadDriveType = "DownloadDriveType";
        public const string DownloadFolderIsSutFolder = "DownloadFolderIsSutFolder";
        public const string DownloadFolderIsWindowsDrive = "DownloadFolderIsWindowsDrive";
        public const string FncClientIds = "FncClientIds";
        public const string FriendlyOSName = "FriendlyOSName";
        public const string FullCodeLicensingIds = "FullCodeLicensingIds";
        public const string GeoRegion = "GeoRegion";
        public const string IsVirtualMachine = "IsVirtualMachine";
        public const string KeyboardLayout = "KeyboardLayout";
        public const string SesuIsLocatedInProgramFilesFolder = "SesuIsLocatedInProgramFilesFolder";
        public const string SesuPackageCode = "SesuPackageCode";
        public const string SesuPackageVersion = "SesuPackageVersion";
        public const string ShortCodeLicensingIds = "ShortCodeLicensingIds";
        public const string TimeZone = "TimeZone";
        public const string TrialLicensingIds = "TrialLicensingIds";
        public const string UntrustedLicensingIds = "UntrustedLicensingIds";
        public const string UserName = "UserName";
        public const string UtcOffset = "UtcOffset";
        public const string WindowsReleaseId = "WindowsReleaseId";
    }

    /// <summary>
    /// Profile groups that DataCollector uploads to.
    /// </summary>
    public static class DataCollectorTypes
    {
        public const string OperatingSystem = "OperatingSystem";
        public const string Sesu = "Sesu";
    }

    /// <summary>
    /// Delimiters of the profile values that hold several items.
    /// </summary>
    public static class FncHelper
    {
        /// <summary>
        /// Between the items of a list value, e.g. the FNC client ids.
        /// </summary>
        public const string EnumeratedFormatDelimiter = ",";

        /// <summary>
        /// Between the count and the items of a value, e.g. "2;A;B" for the hidden updates.
        /// </summary>
        public const string ProfileValueDelimiter = ";";
    }
}
