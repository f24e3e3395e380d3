using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using JaldeMex.SesuBrick;
using Xunit;

namespace JaldeMex.Tests.SesuBrick
{
    /// <summary>
    /// A server folder (FLX_SERVER_DIR) in temp offering the given notifications for one product,
    /// version 1.0.0, language 1033, and a client storage folder beside it.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        internal const string Version = "1.0.0";
        internal readonly Guid Product = Guid.NewGuid();
        internal readonly string Root = Path.Combine(Path.GetTempPath(), "sesu_" + Guid.NewGuid().ToString("N"));
        private readonly string previous = Environment.GetEnvironmentVariable("FLX_SERVER_DIR");

        internal TestServer(string notifications)
        {
            Directory.CreateDirectory(ServerDir);
            File.WriteAllText(Path.Combine(ServerDir, "notifications.xml"), "<notifications><product code=\"" + Product.ToString("B")
                + "\" version=\"" + Version + "\" language=\"1033\">" + notifications + "</product></notifications>");
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", ServerDir);
        }

        internal string ServerDir { get { return Path.Combine(Root, "server"); } }

        internal string Storage { get { return Path.Combine(Root, "storage"); } }

        /// <summary>Writes a file that an update offers: the bytes 0, 1, 2, ... of the given length.</summary>
        internal byte[] AddFile(string name, int length)
        {
            byte[] content = new byte[length];
            for (int i = 0; i < length; i++)
            {
                content[i] = (byte)i;
            }
            File.WriteAllBytes(Path.Combine(ServerDir, name), content);
            return content;
        }

        internal IList<ISesuUpdate> GetUpdates()
        {
            return new SesuConnect(new DirectoryInfo(Storage)).GetUpdates(Product, Version);
        }

        /// <summary>
        /// Starts the download (retrying while the workers of earlier downloads are still finishing,
        /// as the app does) and collects its progress events until the worker ends.
        /// </summary>
        internal static List<DownloadProgressEventArgs> Download(ISesuUpdate update, string folder, bool execute = false)
        {
            List<DownloadProgressEventArgs> events = new List<DownloadProgressEventArgs>();
            ManualResetEventSlim ended = new ManualResetEventSlim();
            EventHandler<DownloadProgressEventArgs> handler = (sender, e) =>
            {
                events.Add(e);
                if (e.Stage == DownloadStage.WORKER_ENDING || e.Stage == DownloadStage.WORKER_DOWNLOAD_CANCELLED)
                {
                    ended.Set();
                }
            };
            update.DownloadProgress += handler;
            try
            {
                Assert.Equal(StartDownloadResult.Succeeded, StartWhenFree(update, folder, execute));
                Assert.True(ended.Wait(30000), "the download did not end");
            }
            finally
            {
                update.DownloadProgress -= handler;
            }
            return events;
        }

        internal static StartDownloadResult StartWhenFree(ISesuUpdate update, string folder, bool execute = false)
        {
            StartDownloadResult result = update.StartDownload(folder, null, null, execute);
            // The worker of an ended download of the same update may still be finishing after its last event.
            for (int i = 0; i < 50 && (result == StartDownloadResult.MaxDownloadsInParallelReached || result == StartDownloadResult.UpdateIsCurrentlyDownloaded); i++)
            {
                Thread.Sleep(100);
                result = update.StartDownload(folder, null, null, execute);
            }
            return result;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", previous);
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
                // a download-and-execute may still hold its file
            }
        }
    }
}
