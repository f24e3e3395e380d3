namespace JaldeMex.SoftwareUpdate
{
    using System.IO;

    /// <summary>
    /// Watches the folder of the product configuration files and lets the update manager read
    /// them again when one is added, changed, renamed or removed.
    /// </summary>
    internal static class ConfigDirWatcher
    {
        /// <summary>
        /// The watcher of the config folder; null until initialized.
        /// </summary>
        private static FileSystemWatcher _Watcher;

        /// <summary>
        /// Gets a value indicating whether the config folder is watched.
        /// </summary>
        public static bool IsInitialized
        {
            get { return _Watcher != null; }
        }

        /// <summary>
        /// Starts watching the config folder (created if missing).
        /// </summary>
        public static void Initialize()
        {
            Directory.CreateDirectory(ConfigFilesReader.ConfigDirectory);

            FileSystemWatcher watcher = new FileSystemWatcher(ConfigFilesReader.ConfigDirectory, "*.xml");
            watcher.Created += HandlerConfigDirChanged;
            watcher.Changed += HandlerConfigDirChanged;
            watcher.Deleted += HandlerConfigDirChanged;
            watcher.Renamed += HandlerConfigDirChanged;
            watcher.EnableRaisingEvents = true;
            _Watcher = watcher;

            Global.Log.Info("Watching product configuration folder: " + ConfigFilesReader.ConfigDirectory);
        }

        /// <summary>
        /// Reads the configured products again; the update manager raises ConfiguredProductsUpdated.
        /// </summary>
        private static void HandlerConfigDirChanged(object sender, FileSystemEventArgs e)
        {
            Global.Log.Info("Product configuration " + e.ChangeType.ToString() + ": " + e.FullPath);
            UpdateManager.UseConfiguredProducts();
        }
    }
}
