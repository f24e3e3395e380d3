using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using JaldeMex.SesuBrick;

namespace JaldeMex.Examples.SesuBrick
{
    /// <summary>
    /// Makes a server folder in the temp folder that offers one update for an example product, lists
    /// the product's updates through the SesuBrick and downloads the first one.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            Guid productCode = new Guid("3c7d9e21-5b4a-4f8e-9d10-2a6b8c4e0f13");
            string root = Path.Combine(Path.GetTempPath(), "SesuBrickExample_" + Guid.NewGuid().ToString("N"));
            string serverDir = Path.Combine(root, "server");
            Directory.CreateDirectory(Path.Combine(serverDir, "files"));
            File.WriteAllBytes(Path.Combine(serverDir, "files", "ExampleSetup-1.0.1.exe"), new byte[100000]);
            File.WriteAllText(Path.Combine(serverDir, "notifications.xml"),
                "<notifications><product code=\"" + productCode.ToString("B") + "\" version=\"1.0.0\" language=\"1033\">" +
                "<update ID=\"1001\" Title=\"Example Product 1.0.1\" Description=\"Fixes the example.\" Severity=\"CRITICAL\"" +
                " AvailabilityDate=\"2024-01-31\" File=\"files/ExampleSetup-1.0.1.exe\" />" +
                "</product></notifications>");
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", serverDir);
            Logger.ErrorLogger = message => Console.WriteLine("ERROR " + message);

            using (SesuConnect connect = new SesuConnect(new DirectoryInfo(Path.Combine(root, "storage"))))
            {
                Collection<ISesuUpdate> updates = connect.GetUpdates(productCode, "1.0.0");
                Console.WriteLine(updates.Count + " update(s) for product " + productCode.ToString("B") + " 1.0.0:");
                foreach (ISesuUpdate update in updates)
                {
                    Console.WriteLine("  " + update.Id + ": " + update.Title + ", " + update.Severity + ", " + update.UpdateType + ", "
                        + update.DownloadSize + " bytes, available " + update.AvailabilityDate.ToString("yyyy-MM-dd") + ", " + update.SecurityType);
                }
                if (updates.Count == 0)
                {
                    return 1;
                }

                ISesuUpdate first = updates[0];
                ManualResetEvent ended = new ManualResetEvent(false);
                first.DownloadProgress += (sender, e) =>
                {
                    Console.WriteLine("  progress: " + e.Stage + " " + e.CurrentSize + "/" + e.TotalSize);
                    if (e.Stage == DownloadStage.WORKER_ENDING || e.Stage == DownloadStage.WORKER_DOWNLOAD_CANCELLED)
                    {
                        ended.Set();
                    }
                };
                Console.WriteLine("Downloading " + first.Title + ": " + first.StartDownload(Path.Combine(root, "downloads"), null));
                ended.WaitOne();
                Console.WriteLine("Downloaded to " + first.LastTriedDownloadPath + " (" + new FileInfo(first.LastTriedDownloadPath).Length + " bytes)");
                return File.Exists(first.LastTriedDownloadPath) ? 0 : 1;
            }
        }
    }
}
