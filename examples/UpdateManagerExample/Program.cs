using System;
using System.Threading;
using JaldeMex.SesuBrick;
using JaldeMex.SoftwareUpdate;
using Microsoft.Win32;

namespace JaldeMex.Examples.UpdateManagerExample
{
    /// <summary>
    /// Checks the products of the sample product configuration (Config/SoftwareUpdate.xml beside
    /// the library) against the server folder named by FLX_SERVER_DIR, and prints the updates found.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The registry key where the sample configuration reads the installed version from.
        /// </summary>
        private const string SampleVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\JaldeMex\Sesu";

        public static int Main()
        {
            if (Registry.GetValue(SampleVersionKey, "Version", null) == null)
            {
                Registry.SetValue(SampleVersionKey, "Version", "1.0");
                Console.WriteLine("Installed version of the sample product set to 1.0 in " + SampleVersionKey);
            }

            Console.WriteLine("Server folder (FLX_SERVER_DIR): " + Environment.GetEnvironmentVariable("FLX_SERVER_DIR"));
            UpdateManager.UseConfiguredProducts();
            foreach (ProductDescription product in UpdateManager.CheckedProducts)
            {
                Console.WriteLine("Configured product: {0} {1} {2}{3}", product.Code.ToString("B"), product.DisplayName, product.Version,
                    product.VersionNotFoundInRegistry ? "(not installed, not checked)" : string.Empty);
            }

            using (ManualResetEvent stopped = new ManualResetEvent(false))
            {
                UpdateManager.StartOrStopCheckForUpdates += (sender, e) => { if (e.WasStopped) stopped.Set(); };
                UpdateManager.StartNewCheckForUpdates();
                stopped.WaitOne();
            }

            Console.WriteLine("Check for updates: " + UpdateManager.LastCheckForUpdatesResult);
            if (!string.IsNullOrEmpty(UpdateManager.LastCheckForUpdatesError))
            {
                Console.WriteLine("Last error: " + UpdateManager.LastCheckForUpdatesError);
            }

            Console.WriteLine("Updates found: " + UpdateManager.AvailableUpdates.Count);
            foreach (ISesuUpdate update in UpdateManager.AvailableUpdates)
            {
                Console.WriteLine("  {0,-8} {1} (id {2}, {3}, available since {4:yyyy-MM-dd}{5})", update.Severity, update.Title, update.Id,
                    update.ProductDisplayName, update.AvailabilityDate, UpdateManagerPersistent.IsNew(update) ? ", new" : string.Empty);
            }

            Console.WriteLine("Hidden updates: " + UpdateManager.HiddenUpdates.Count);
            return UpdateManager.LastCheckForUpdatesResult == CheckForUpdatesResult.Succeeded ? 0 : 1;
        }
    }
}
