/*
 * Holds the constants and folder paths shared by the service and its clients: the named-pipe
 * address, display name, value names and the data folders.
 */
namespace JaldeMex.SutContracts {
    using System;
    using System.IO;

    public static class SutGlobals {
        /// <summary>
        /// The client and service must both use this same net.pipe address, which only reaches
        /// processes on the local machine.
        /// </summary>
        public const string ServiceAddress = "net.pipe://localhost/SutService";

        public const string SutServiceName = "JaldeMex SUT Service";

        public const string ValueNameProductLaunchTime = "ProductLaunchTime";

        public const string ValueNameInstallationType = "ProductInstallationType";

        /// <summary>
        /// Start of the names of the client id folders in an FNC storage folder ("FncClientId_...").
        /// </summary>
        public const string FncClientIdFolder = "FncClientId";

        /// <summary>
        /// Recomputed on each access under the machine-wide common application data folder, so
        /// every user account resolves the same path.
        /// </summary>
        public static string ServiceDataFolder {
            get {
                var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return Path.Combine(commonAppData, @"JaldeMex\Software Update\SutService");
            }
        }

        public static string FncStorageFolder {
            get { return Path.Combine(ServiceDataFolder, "FncStorage"); }
        }
    }
}
