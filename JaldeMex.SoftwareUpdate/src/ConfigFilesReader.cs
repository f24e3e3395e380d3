namespace JaldeMex.SoftwareUpdate
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using Microsoft.Win32;

    /// <summary>
    /// Reads the product configuration files: one XML file per product to check, in the Config
    /// folder beside this library. A file names the product code, the display name and the
    /// registry value that holds the installed version (see Config/SoftwareUpdate.xml).
    /// </summary>
    internal static class ConfigFilesReader
    {
        /// <summary>
        /// Gets the folder of the product configuration files.
        /// </summary>
        internal static string ConfigDirectory
        {
            get { return Path.Combine(Global.GetExecutingAssemblyDirectory(), "Config"); }
        }

        /// <summary>
        /// Reads the product configuration files that are in the config folder now.
        /// </summary>
        /// <returns>One description per file, in the order of the file names.</returns>
        public static List<ProductDescription> FetchAllActiveConfigFiles()
        {
            List<ProductDescription> descriptions = new List<ProductDescription>();
            if (!Directory.Exists(ConfigDirectory))
            {
                Global.Log.Info("No product configuration folder: " + ConfigDirectory);
                return descriptions;
            }

            string[] configFiles = Directory.GetFiles(ConfigDirectory, "*.xml");
            Array.Sort(configFiles, StringComparer.OrdinalIgnoreCase);
            foreach (string configFile in configFiles)
            {
                descriptions.Add(ReadConfigFile(configFile));
            }

            return descriptions;
        }

        /// <summary>
        /// Reads one product configuration file. A file that cannot be read gives an invalid
        /// description; a product whose version is not in the registry is marked as such.
        /// </summary>
        /// <param name="configFile">The path of the file.</param>
        /// <returns>The product description.</returns>
        private static ProductDescription ReadConfigFile(string configFile)
        {
            ProductDescription description = new ProductDescription();
            description.DisplayName = Path.GetFileNameWithoutExtension(configFile);

            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(configFile);
                XmlElement product = document.DocumentElement;

                description.Code = new Guid(product["Code"].InnerText.Trim());
                description.DisplayName = product["DisplayName"].InnerText.Trim();

                string version = Registry.GetValue(product["VersionRegistryKey"].InnerText.Trim(), product["VersionRegistryValue"].InnerText.Trim(), null) as string;
                description.VersionNotFoundInRegistry = string.IsNullOrEmpty(version);
                description.Version = version ?? string.Empty;
            }
            catch (Exception ex)
            {
                Global.Log.Error("Product configuration file could not be read: " + configFile, ex);
                description.IsInvalid = true;
                description.VersionNotFoundInRegistry = true;
            }

            return description;
        }
    }
}
