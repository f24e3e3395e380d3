using System;
using System.IO;
using System.Runtime.InteropServices;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// A wrapper for FNC constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// FNC Pre-Production URL
        /// </summary>
        public const string PreProductionFncUrl = "https://update-pp.dev.vendor.example";
        /// <summary>
        /// FNC Production URL
        /// </summary>
        public const string ProductionFncUrl = "https://update.vendor.example";
        /// <summary>
        /// FNC URL supporting TLS1.0
        /// </summary>
        public const string SupportingTls10FncUrl = "https://update-tls10.vendor.example";

        /// <summary>
        /// CloudFront base address
        /// </summary>
        public const string CloudFrontBaseAddress = "https://download.vendor.example/download";

        /// <summary>
        /// The FNC URL Registry Key name
        /// </summary>
        public const string FncUrlRegistryKeyName = "Software\\JaldeMex\\Software Update\\";
        /// <summary>
        /// The FNC URL Registry Value name
        /// </summary>
        public const string FncUrlRegistryValueName = "ServerURL";
        /// <summary>
        /// FNC URL Registry Content For Mockup
        /// </summary>
        public const string FncUrlRegistryContentForMockup = "MOCKUP";
        /// <summary>
        /// FNC URL Registry Download Speed Registry name.
        /// </summary>
        public const string MockupDownloadSpeedRegistryValueName = "MockupDownloadSpeed";

        /// <summary>
        /// FLM product code
        /// </summary>
        public static readonly Guid ProductCodeFLM = new Guid("{E3F2EB8A-DF28-4666-A05C-33A822745F54}");

        /// <summary>
        /// Software Update product code
        /// </summary>
        public static readonly Guid ProductCodeSesu = new Guid("{10B5682A-C051-496c-8CF8-D622EF22918F}");
        /// <summary>
        /// Product code of UnitTestProduct1
        /// </summary>
        public static readonly Guid ProductCodeUnitTestProduct1 = new Guid("{00000000-0000-0000-0000-000000000000}");
        /// <summary>
        /// Name used for UnitTestProduct1 in unit testing
        /// </summary>
        public static readonly string ProductNameUnitTestProduct1 = @"JaldeMex UnitTestProduct1";
        /// <summary>
        /// Product code used for StartOneProductGuiUnitTest unit test
        /// </summary>
        public static readonly Guid ProductCodeGuiUnitTestProduct1 = new Guid("{00000000-0000-0000-0000-000000000001}");

        /// <summary>
        /// Product Version 1.0
        /// </summary>
        public static readonly string ProductVersion_1_0 = @"1.0";

        /// <summary>
        /// Static, so every caller in the process shares one value; set it before reading any path
        /// below, because the paths are rebuilt on each read.
        /// </summary>
        private static bool _useSpecialCharactersInAppDataDirectory = false;

        /// <summary>
        /// Gets or sets if special characters should be appended to the local app data directory.
        /// </summary>
        public static bool UseSpecialCharactersInAppDataDirectory
        {
            get
            {
                return _useSpecialCharactersInAppDataDirectory;
            }
            set
            {
                _useSpecialCharactersInAppDataDirectory = value;
            }
        }

        /// <summary>
        /// LocalAppData for user path
        /// </summary>
        public static string SesuLocalAppDataDirectory
        {
            get
            {
                // The path is recomputed on every get, so a change to
                // UseSpecialCharactersInAppDataDirectory takes effect at once for
                // SesuLocalAppDataDirectory and FncStoragePath.
                string localAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"JaldeMex\Software Update");
                if (UseSpecialCharactersInAppDataDirectory)
                {
                    // Path.Combine treats the extra segment as a plain string, so the '/' in it
                    // ends up inside the path text as given.
                    localAppDataPath = Path.Combine(localAppDataPath, "WithSpecialCharacters+-/=.abcdef0");
                }
                return localAppDataPath;
            }
        }

        /// <summary>
        /// Gets the local download directory on the common desktop
        /// </summary>
        public static string SesuLocalDownloadDirectory
        {
            get
            {
                // Any " (x86)" is removed from the common desktop path before the folder name is
                // appended.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory).Replace(@" (x86)", string.Empty), "SEARCH++");
            }
        }

        /// <summary>
        /// Gets the path for serialized preferences object
        /// </summary>
        public static string FncStoragePath
        {
            // Built from SesuLocalAppDataDirectory, so this file moves when
            // UseSpecialCharactersInAppDataDirectory changes.
            get { return Path.Combine(SesuLocalAppDataDirectory, @"FncStorage.xml"); }
        }

        /// <summary>
        /// The file in an FNC storage folder that holds the client id
        /// </summary>
        public const string IdFileNameRingBuffer01 = "client.xml";

        /// <summary>
        /// The registry key (HKEY_LOCAL_MACHINE) of the Software Update application
        /// </summary>
        public const string RegistryKeyApplicationSesuFull = @"SOFTWARE\JaldeMex\Sesu";

        /// <summary>
        /// Registry value below RegistryKeyApplicationSesuFull: 1 disables writing and uploading the licensing ids
        /// </summary>
        public const string LicensingIdsWritingDisabledValueName = "LicensingIdsWritingDisabled";

        /// <summary>
        /// Profile group of the licensing ids
        /// </summary>
        public const string LicensingIds = "LicensingIds";

        /// <summary>
        /// Profile entry telling why the licensing ids are not uploaded
        /// </summary>
        public const string FulfillmentLicensingIdsUploadDisabled = "FulfillmentLicensingIdsUploadDisabled";

        /// <summary>
        /// Profile group of the application's settings
        /// </summary>
        public const string Settings = "Settings";
    }
}
