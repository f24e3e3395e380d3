namespace JaldeMex.Tests.UpdateManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using JaldeMex.SesuBrick;
    using JaldeMex.SoftwareUpdate;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>
    /// The update manager's jobs, through UpdateManager and UpdateManagerPersistent (static state),
    /// with the mockups and a server folder made by each test (FLX_SERVER_DIR).
    /// </summary>
    [Collection("FlxServer")]
    public class UpdateManagerTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly string _serverDir = Path.Combine(Path.GetTempPath(), "um_server_" + Guid.NewGuid().ToString("N"));
        private readonly string _registryKey = @"SOFTWARE\JaldeMex\UpdateManagerTests\" + Guid.NewGuid().ToString("N");
        private readonly List<string> _configFiles = new List<string>();
        private readonly string _previousServerDir = Environment.GetEnvironmentVariable("FLX_SERVER_DIR");

        public UpdateManagerTests()
        {
            Directory.CreateDirectory(_serverDir);
            File.WriteAllText(Path.Combine(_serverDir, "setup.exe"), "setup");
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", _serverDir);
            UpdateManager.MainWindow = null;
            UpdateManager.CleanProductsToBeChecked();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", _previousServerDir);
            UpdateManager.MainWindow = null;
            _configFiles.ForEach(File.Delete);
            if (_configFiles.Count > 0)
            {
                // Lets the config folder watcher read the folder again before the next test.
                Thread.Sleep(1000);
            }

            Registry.LocalMachine.DeleteSubKeyTree(_registryKey, false);
            Directory.Delete(_serverDir, true);
        }

        #region Helpers

        private static string ConfigDirectory
        {
            get { return Path.Combine(Global.GetExecutingAssemblyDirectory(), "Config"); }
        }

        /// <summary>The server's notifications: products made with <see cref="Product"/>.</summary>
        private void WriteServer(params string[] products)
        {
            File.WriteAllText(Path.Combine(_serverDir, "notifications.xml"), "<notifications>" + string.Concat(products) + "</notifications>");
        }

        private static string Product(Guid code, string version, params string[] updates)
        {
            return "<product code=\"" + code.ToString("B") + "\" version=\"" + version + "\" language=\"1033\">" + string.Concat(updates) + "</product>";
        }

        private static string Update(string id, string severity, string date, string extra = "")
        {
            return "<update ID=\"" + id + "\" Title=\"Update " + id + "\" Severity=\"" + severity + "\" AvailabilityDate=\"" + date + "\" File=\"setup.exe\" " + extra + " />";
        }

        /// <summary>A product configuration file; the version is written to the registry unless null.</summary>
        private ProductDescription Configure(Guid code, string displayName, string version)
        {
            string valueName = code.ToString("N");
            if (version != null)
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + _registryKey, valueName, version);
            }

            string file = Path.Combine(ConfigDirectory, "test_" + valueName + ".xml");
            Directory.CreateDirectory(ConfigDirectory);
            _configFiles.Add(file);
            string content = "<ProductConfig><Code>" + code.ToString("B") + "</Code><DisplayName>" + displayName + "</DisplayName>" +
                "<VersionRegistryKey>HKEY_LOCAL_MACHINE\\" + _registryKey + "</VersionRegistryKey><VersionRegistryValue>" + valueName + "</VersionRegistryValue></ProductConfig>";
            // The folder's watcher may still be reading a file of an earlier test: Mono then reports a
            // sharing violation for a while.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    File.WriteAllText(file, content);
                    break;
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(100);
                }
            }
            return new ProductDescription { Code = code, DisplayName = displayName, Version = version ?? string.Empty };
        }

        private static ProductDescription Checked(Guid code)
        {
            return UpdateManager.CheckedProducts.Single(p => p.Code == code);
        }

        /// <summary>Starts a check for updates and waits for its stop event.</summary>
        private static CheckForUpdatesResult RunCheck()
        {
            using (ManualResetEventSlim stopped = new ManualResetEventSlim())
            {
                EventHandler<StartOrStopCheckForUpdatesEventArgs> handler = (s, e) => { if (e.WasStopped) stopped.Set(); };
                UpdateManager.StartOrStopCheckForUpdates += handler;
                try
                {
                    Assert.True(UpdateManager.StartNewCheckForUpdates());
                    Assert.True(stopped.Wait(Timeout), "check for updates did not stop");
                }
                finally
                {
                    UpdateManager.StartOrStopCheckForUpdates -= handler;
                }
            }

            return UpdateManager.LastCheckForUpdatesResult;
        }

        private static List<string> Ids(IEnumerable<ISesuUpdate> updates)
        {
            return updates.Select(u => u.Id).ToList();
        }

        #endregion

        [Fact]
        public void ConfiguredProducts_AreReadWithTheirInstalledVersionAndFollowTheConfigFolder()
        {
            Guid installed = Guid.NewGuid(), notInstalled = Guid.NewGuid(), added = Guid.NewGuid();
            Configure(installed, "Installed Product", "2.1");
            Configure(notInstalled, "Not Installed Product", null);
            int updatedEvents = 0;
            EventHandler counter = (s, e) => Interlocked.Increment(ref updatedEvents);
            UpdateManager.ConfiguredProductsUpdated += counter;
            try
            {
                UpdateManager.UseConfiguredProducts();

                Assert.True(updatedEvents >= 1);
                Assert.Equal("2.1", Checked(installed).Version);
                Assert.Equal("Installed Product", Checked(installed).DisplayName);
                Assert.False(Checked(installed).VersionNotFoundInRegistry);
                Assert.True(Checked(notInstalled).VersionNotFoundInRegistry);

                // A product configuration file added later reaches the checked products by itself.
                Configure(added, "Added Product", "1.0");
                DateTime end = DateTime.Now + Timeout;
                while (!UpdateManager.CheckedProducts.Any(p => p.Code == added) && DateTime.Now < end)
                {
                    Thread.Sleep(100);
                }

                Assert.Equal("1.0", Checked(added).Version);
            }
            finally
            {
                UpdateManager.ConfiguredProductsUpdated -= counter;
            }
        }

        [Fact]
        public void AddProductToBeChecked_SkipsDuplicatesAndRefusesInvalid_CheckSkipsUnmanagedAndNotInstalled()
        {
            Guid managed = Guid.NewGuid(), unmanaged = Guid.NewGuid(), notInstalled = Guid.NewGuid();
            WriteServer(Product(managed, "1.0"));
            ProductDescription unmanagedDescription = new ProductDescription { Code = unmanaged, DisplayName = "Unmanaged", Version = "1.0" };
            UpdateManager.AddProductToBeChecked(new ProductDescription { Code = managed, DisplayName = "Managed", Version = "1.0" });
            UpdateManager.AddProductToBeChecked(new ProductDescription { Code = managed, DisplayName = "Managed again", Version = "1.0" });
            UpdateManager.AddProductToBeChecked(unmanagedDescription);
            UpdateManager.AddProductToBeChecked(new ProductDescription { Code = notInstalled, DisplayName = "Not installed", Version = string.Empty, VersionNotFoundInRegistry = true });
            Assert.Throws<ArgumentException>(() => UpdateManager.AddProductToBeChecked(new ProductDescription { Code = Guid.NewGuid(), IsInvalid = true }));
            UpdateManagerPersistent.AddUnmanagedProductVersion(unmanagedDescription);

            List<ProgressCheckForUpdatesEventArgs> progress = new List<ProgressCheckForUpdatesEventArgs>();
            EventHandler<ProgressCheckForUpdatesEventArgs> handler = (s, e) => progress.Add(e);
            UpdateManager.ProgressCheckForUpdates += handler;
            try
            {
                Assert.Equal(3, UpdateManager.CheckedProducts.Count);
                Assert.Equal(2, UpdateManager.NumberOfCheckedProducts);
                Assert.Equal(CheckForUpdatesResult.Succeeded, RunCheck());
            }
            finally
            {
                UpdateManager.ProgressCheckForUpdates -= handler;
                UpdateManagerPersistent.RemoveUnmanagedProductVersion(unmanagedDescription);
                UpdateManagerPersistent.Save();
            }

            // Only the managed, installed product went to the server (the others are unknown there).
            ProgressCheckForUpdatesEventArgs single = Assert.Single(progress);
            Assert.Equal(0, single.CurrentProductNumber);
            Assert.Equal(1, single.TotalNumberOfProducts);
            Assert.Equal("Managed", single.ProductDisplayName);
        }

        [Fact]
        public void StartNewCheckForUpdates_PublishesUpdatesCriticalFirstAndKeepsTheirHistory()
        {
            Guid code = Guid.NewGuid();
            string normal = "N" + code.ToString("N"), critical = "C" + code.ToString("N"), hidden = "H" + code.ToString("N");
            WriteServer(Product(code, "1.0", Update(normal, "STANDARD", "2024-01-01"), Update(critical, "CRITICAL", "2024-02-01"), Update(hidden, "STANDARD", "2024-03-01")));
            UpdateManager.AddProductToBeChecked(new ProductDescription { Code = code, DisplayName = "Product", Version = "1.0" });
            List<StartOrStopCheckForUpdatesEventArgs> startStop = new List<StartOrStopCheckForUpdatesEventArgs>();
            EventHandler<StartOrStopCheckForUpdatesEventArgs> handler = (s, e) => startStop.Add(e);
            UpdateManager.StartOrStopCheckForUpdates += handler;
            try
            {
                Assert.Equal(CheckForUpdatesResult.Succeeded, RunCheck());
            }
            finally
            {
                UpdateManager.StartOrStopCheckForUpdates -= handler;
            }

            Assert.False(UpdateManager.IsCheckForUpdatesOngoing);
            Assert.True(startStop[0].WasStarted && !startStop[0].WasStopped);
            Assert.True(startStop[1].WasStopped && startStop[1].Result == CheckForUpdatesResult.Succeeded);
            Assert.Equal(new[] { critical, normal, hidden }, Ids(UpdateManager.AvailableUpdates));
            Assert.True(UpdateManager.HasCriticalUpdates);
            Assert.Null(UpdateManager.GetForcedUpdateFromCollection(UpdateManager.AvailableUpdates));
            Assert.True((DateTime.Now - UpdateManager.LastSuccessfulCheckForUpdatesEndTime).TotalMinutes < 1);

            // The histories: new on first sight; seen and hidden are kept by the next check.
            ISesuUpdate normalUpdate = UpdateManager.AvailableUpdates[1];
            Assert.True(UpdateManagerPersistent.IsNew(normalUpdate));
            UpdateManagerPersistent.SetToAlreadySeen(normalUpdate);
            UpdateManagerPersistent.SetHiddenState(UpdateManager.AvailableUpdates[2], true);

            Assert.Equal(CheckForUpdatesResult.Succeeded, RunCheck());
            Assert.Equal(new[] { critical, normal }, Ids(UpdateManager.AvailableUpdates));
            Assert.Equal(new[] { hidden }, Ids(UpdateManager.HiddenUpdates));
            Assert.False(UpdateManagerPersistent.IsNew(UpdateManager.AvailableUpdates[1]));
            Assert.True(UpdateManagerPersistent.IsNew(UpdateManager.AvailableUpdates[0]));
        }

        [Fact]
        public void StartNewCheckForUpdates_AForcedSetupHidesEverythingElse()
        {
            Guid code = Guid.NewGuid();
            string forced = "F" + code.ToString("N"), hidden = "H" + code.ToString("N");
            WriteServer(Product(code, "1.0", Update(hidden, "STANDARD", "2024-01-01"), Update(forced, "STANDARD", "2024-02-01", "AdditionalInstallInstructions=\"" + CommonConstants.FORCED_SETUP_PROPERTY + "\"")));
            UpdateManager.AddProductToBeChecked(new ProductDescription { Code = code, DisplayName = "Product", Version = "1.0" });
            Assert.Equal(CheckForUpdatesResult.Succeeded, RunCheck());
            UpdateManagerPersistent.SetHiddenState(UpdateManager.AvailableUpdates.Single(u => u.Id == hidden), true);

            Assert.Equal(CheckForUpdatesResult.Succeeded, RunCheck());

            Assert.Equal(forced, UpdateManager.GetForcedUpdateFromCollection(UpdateManager.AvailableUpdates).Id);
            Assert.Empty(UpdateManager.HiddenUpdates);
        }

        [Fact]
        public void StartNewCheckForUpdates_ReportsFailuresAndKeepsTheLastUpdates()
        {
            Guid known = Guid.NewGuid(), unknown = Guid.NewGuid();
            string update = "U" + known.ToString("N");
            WriteServer(Product(known, "1.0", Update(update, "STANDARD", "2024-01-01")));
            UpdateManager.AddProductToBeChecked(new ProductDescription { Code = unknown, DisplayName = "Unknown", Version = "1.0" });
            UpdateManager.AddProductToBeChecked(new ProductDescription { Code = known, DisplayName = "Known", Version = "1.0" });

            // A product that the server does not know is an error text, the others are still checked.
            Assert.Equal(CheckForUpdatesResult.Succeeded, RunCheck());
            Assert.StartsWith("Invalid product code", UpdateManager.LastCheckForUpdatesError);
            Assert.Equal(new[] { update }, Ids(UpdateManager.AvailableUpdates));

            // Without a server folder the check fails as without a connection.
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", null);
            Assert.Equal(CheckForUpdatesResult.NoConnection, RunCheck());
            Assert.StartsWith("No connection", UpdateManager.LastCheckForUpdatesError);
            Assert.Equal(new[] { update }, Ids(UpdateManager.AvailableUpdates));
        }

        [Fact]
        public void CyclicCheck_InformsOnDueKindsAfterTheImplicitDownloadsAndCountsTheCheck()
        {
            Guid code = Guid.NewGuid();
            WriteServer(Product(code, "3.0", Update("U" + code.ToString("N"), "CRITICAL", "2024-01-01")));
            Configure(code, "Cyclic Product", "3.0");
            MockupSesuMainWindow window = new MockupSesuMainWindow();
            window.FinalizeDownload = UpdateManager.FinalizeCyclicCheckForUpdates;
            UpdateManager.MainWindow = window;
            UpdateManagerPersistent.ResetLastInfoTimesAndSave();
            int checksBefore = UpdateManagerStatistic.GetNumCyclicChecksTotal();
            DateTime before = DateTime.Now;
            InformOnUpdateEventArgs informed = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                EventHandler<InformOnUpdateEventArgs> handler = (s, e) => { informed = e; done.Set(); };
                UpdateManager.InformOnUpdate += handler;
                try
                {
                    UpdateManager.FireCyclicCheckTimerElapsed(new MockupNotificationSettings(), new MockupDownloadSettings());
                    Assert.True(done.Wait(Timeout), "no InformOnUpdate");
                }
                finally
                {
                    UpdateManager.InformOnUpdate -= handler;
                }
            }

            Assert.Equal(InformOnUpdateKind.InformOnNewCritical | InformOnUpdateKind.InformOnAvailableCritical | InformOnUpdateKind.InformOnNewNormal, informed.Kind);
            Assert.True(window.GetAndResetDownloadWasStartedFlag());
            Assert.False(UpdateManager.IsWaitingForImplicitDownloadToFinishCyclicCheck);
            Assert.True(UpdateManagerPersistent.LastInfoOnNewCriticalUpdates >= before);
            Assert.Equal(checksBefore + 1, UpdateManagerStatistic.GetNumCyclicChecksTotal());
            Assert.Contains(UpdateManager.CheckedProducts, p => p.Code == code);

            // Right after, nothing is due: no new check, only the implicit downloads are started.
            window.FinalizeDownload = null;
            Thread.Sleep(300);
            UpdateManager.FireCyclicCheckTimerElapsed(null);
            Assert.False(UpdateManager.IsCheckForUpdatesOngoing);
            Thread.Sleep(500);
            Assert.True(window.GetAndResetDownloadWasStartedFlag());
            Assert.Equal(checksBefore + 1, UpdateManagerStatistic.GetNumCyclicChecksTotal());
        }

        [Fact]
        public void CyclicCheck_InformsOnCheckForUpdatesFailedAfterTheFailedDays()
        {
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", null);
            Configure(Guid.NewGuid(), "Offline Product", "1.0");
            UpdateManager.MainWindow = new MockupSesuMainWindow();
            UpdateManagerPersistent.ResetLastInfoTimesAndSave();
            UpdateManagerPersistent.CheckForUpdatesFailedCounter = 5;
            UpdateManagerPersistent.CheckForUpdatesFailedLastIncreased = DateTime.Now.AddDays(-2);
            int failedBefore = UpdateManagerStatistic.GetNumCyclicChecksFailed();
            bool informedOnUpdate = false;
            EventHandler<InformOnUpdateEventArgs> onUpdate = (s, e) => informedOnUpdate = true;
            using (ManualResetEventSlim failed = new ManualResetEventSlim())
            {
                EventHandler onFailed = (s, e) => failed.Set();
                UpdateManager.InformOnCheckForUpdatesFailed += onFailed;
                UpdateManager.InformOnUpdate += onUpdate;
                try
                {
                    UpdateManager.FireCyclicCheckTimerElapsed(new MockupNotificationSettings(), new MockupDownloadSettings());
                    Assert.True(failed.Wait(Timeout), "no InformOnCheckForUpdatesFailed");
                }
                finally
                {
                    UpdateManager.InformOnCheckForUpdatesFailed -= onFailed;
                    UpdateManager.InformOnUpdate -= onUpdate;
                }
            }

            Thread.Sleep(200);
            Assert.Equal(CheckForUpdatesResult.NoConnection, UpdateManager.LastCheckForUpdatesResult);
            Assert.Equal(0, UpdateManagerPersistent.CheckForUpdatesFailedCounter);
            Assert.False(informedOnUpdate);
            Assert.Equal(failedBefore + 1, UpdateManagerStatistic.GetNumCyclicChecksFailed());
        }

        [Fact]
        public void CyclicCheck_RaisesTheStatisticForUploadOncePerDay()
        {
            UpdateManager.MainWindow = new MockupSesuMainWindow();
            UpdateManager.ResetDownloadSettings();
            UpdateManagerPersistent.SetLastInfosToNowAndSave();
            UpdateManagerPersistent.LastCheckForUpdatesStartTime = DateTime.Now;
            UpdateManagerStatistic.SetBackLastStatisticUpload();
            UpdateManagerStatistic.IncreaseNumCyclicChecks(false);
            int total = UpdateManagerStatistic.GetNumCyclicChecksTotal(), failed = UpdateManagerStatistic.GetNumCyclicChecksFailed();
            List<StatisticReadyToUploadEventArgs> raised = new List<StatisticReadyToUploadEventArgs>();
            EventHandler<StatisticReadyToUploadEventArgs> handler = (s, e) => raised.Add(e);
            UpdateManagerStatistic.StatisticReadyToUpload += handler;
            try
            {
                UpdateManager.FireCyclicCheckTimerElapsed(new MockupNotificationSettings());
                UpdateManager.FireCyclicCheckTimerElapsed(null);
            }
            finally
            {
                UpdateManagerStatistic.StatisticReadyToUpload -= handler;
            }

            StatisticReadyToUploadEventArgs statistic = Assert.Single(raised);
            Assert.Equal(total, statistic.NumCyclicChecksTotal);
            Assert.Equal(failed, statistic.NumCyclicChecksFailed);
            Assert.NotNull(statistic.HiddenUpdateIds);
            Assert.Equal(0, UpdateManagerStatistic.GetNumCyclicChecksTotal());
            Assert.True((DateTime.Now - UpdateManagerStatistic.GetLastStatisticUpload()).TotalMinutes < 1);
        }

        [Fact]
        public void StartUpdateValidityCheck_TellsWhetherTheUpdateIsStillOffered()
        {
            Guid code = Guid.NewGuid();
            string id = "V" + code.ToString("N");
            WriteServer(Product(code, "4.0", Update(id, "STANDARD", "2024-01-01")));
            Configure(code, "Valid Product", "4.0");
            UpdateManager.UseConfiguredProducts();
            RunCheck();
            ISesuUpdate update = UpdateManager.AvailableUpdates.Single(u => u.Id == id);

            Func<bool> validityCheck = () =>
            {
                bool? valid = null;
                using (ManualResetEventSlim ended = new ManualResetEventSlim())
                {
                    EventHandler<EndUpdateValidityCheckEventArgs> handler = (s, e) => { valid = e.IsUpdateStillValid; ended.Set(); };
                    UpdateManager.EndUpdateValidityCheck += handler;
                    try
                    {
                        UpdateManager.StartUpdateValidityCheck(update);
                        Assert.True(ended.Wait(Timeout), "no EndUpdateValidityCheck");
                    }
                    finally
                    {
                        UpdateManager.EndUpdateValidityCheck -= handler;
                    }
                }

                Thread.Sleep(200);
                return valid.Value;
            };

            Assert.True(validityCheck());
            WriteServer(Product(code, "4.0"));
            Assert.False(validityCheck());
        }

        [Fact]
        public void Persistent_SaveAndLoadKeepTheUpdateStatesAndUnmanagedProducts()
        {
            Guid code = Guid.NewGuid();
            WriteServer(Product(code, "1.0", Update("A" + code.ToString("N"), "STANDARD", "2024-01-01"), Update("B" + code.ToString("N"), "STANDARD", "2024-01-02")));
            UpdateManager.AddProductToBeChecked(new ProductDescription { Code = code, DisplayName = "Product", Version = "1.0" });
            RunCheck();
            ISesuUpdate hidden = UpdateManager.AvailableUpdates[0], paused = UpdateManager.AvailableUpdates[1];
            ProductDescription unmanaged = new ProductDescription { Code = code, DisplayName = "Product", Version = "0.9" };
            bool level1, level2;
            UpdateManagerPersistent.SetHiddenState(hidden, true);
            UpdateManagerPersistent.SetDownloadProgress(paused, "/tmp/setup.exe", 40, 4096, true);
            UpdateManagerPersistent.MarkDownloadAsCancelledOrPausedByUser(paused);
            UpdateManagerPersistent.IncreaseImplicitDownloadErrors(paused, out level1, out level2);
            UpdateManagerPersistent.AddUnmanagedProductVersion(unmanaged);
            UpdateManagerPersistent.Save();

            string directory = UpdateManagerPersistent.XmlFileDirectory;
            Assert.True(File.Exists(Path.Combine(directory, UpdateManagerPersistent.CompressedFileName)));
            // A save of a check that still ends in the background may have the XML copy open for a moment.
            string decompressed = Path.Combine(directory, UpdateManagerPersistent.DecompressedFileName);
            DateTime end = DateTime.Now + Timeout;
            while (File.Exists(decompressed) && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }

            Assert.False(File.Exists(decompressed));

            // A restart (a new application domain) reads the saved state before its first use, and has
            // empty update collections before its first check.
            AppDomain restarted = AppDomain.CreateDomain("restarted", null,
                new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(UpdateManagerTests).Assembly.Location) });
            try
            {
                restarted.SetData("code", code);
                restarted.DoCallBack(IsUnmanagedAfterRestart);
                Assert.True((bool)restarted.GetData("unmanaged"));
            }
            finally
            {
                AppDomain.Unload(restarted);
            }

            UpdateManagerPersistent.ClearUpdateHistories();
            UpdateManagerPersistent.RemoveUnmanagedProductVersion(unmanaged);
            UpdateManagerPersistent.Load();

            Assert.True(UpdateManagerPersistent.IsHidden(hidden));
            Assert.False(UpdateManagerPersistent.IsHidden(paused));
            UpdateHistory history = UpdateManagerPersistent.GetUpdateHistory(paused);
            Assert.True(history.IsPaused && history.IsCancelledOrPausedByUser);
            Assert.Equal(40, history.DownloadProgress);
            Assert.Equal(4096, history.BytesDownloaded);
            Assert.Equal(1, history.NumberImplicitDownloadErrors);
            Assert.Equal("/tmp/setup.exe", UpdateManagerPersistent.GetLastSuccessfulDownloadPath(paused));
            Assert.True(UpdateManagerPersistent.IsProductVersionUnmanaged(unmanaged));

            UpdateManagerPersistent.RemoveUnmanagedProductVersion(unmanaged);
            UpdateManagerPersistent.Save();
        }

        [Fact]
        public void Persistent_ACorruptDataFileIsClosedSoTheNextSaveWritesIt()
        {
            string compressed = Path.Combine(UpdateManagerPersistent.XmlFileDirectory, UpdateManagerPersistent.CompressedFileName);
            ProductDescription unmanaged = new ProductDescription { Code = Guid.NewGuid(), DisplayName = "Product", Version = "0.9" };
            MemoryStream truncatedXml = new MemoryStream();
            using (GZipStream zip = new GZipStream(truncatedXml, CompressionMode.Compress))
            {
                byte[] xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><UpdateManagerPersistent><UpdateHistoriesPersistent>");
                zip.Write(xml, 0, xml.Length);
            }

            // A file that is no gzip at all fails in the decompression, truncated XML in the deserialization.
            foreach (byte[] corrupt in new[] { Encoding.UTF8.GetBytes("no gzip data"), truncatedXml.ToArray() })
            {
                Directory.CreateDirectory(UpdateManagerPersistent.XmlFileDirectory);
                File.Delete(compressed);
                File.WriteAllBytes(compressed, corrupt);
                UpdateManagerPersistent.Load();
                UpdateManagerPersistent.AddUnmanagedProductVersion(unmanaged);
                UpdateManagerPersistent.Save();
                UpdateManagerPersistent.RemoveUnmanagedProductVersion(unmanaged);
                UpdateManagerPersistent.Load();
                Assert.True(UpdateManagerPersistent.IsProductVersionUnmanaged(unmanaged));
                UpdateManagerPersistent.RemoveUnmanagedProductVersion(unmanaged);
            }

            UpdateManagerPersistent.Save();
        }

        private static void IsUnmanagedAfterRestart()
        {
            ProductDescription unmanaged = new ProductDescription { Code = (Guid)AppDomain.CurrentDomain.GetData("code"), Version = "0.9" };
            AppDomain.CurrentDomain.SetData("unmanaged", UpdateManagerPersistent.IsProductVersionUnmanaged(unmanaged)
                && UpdateManager.AvailableUpdates.Count + UpdateManager.HiddenUpdates.Count == 0);
        }

        [Fact]
        public void Persistent_ImplicitDownloadsStopAtTheErrorLevelsAndAfterAUserCancel()
        {
            Guid code = Guid.NewGuid();
            WriteServer(Product(code, "1.0", Update("E" + code.ToString("N"), "STANDARD", "2024-01-01")));
            UpdateManager.AddProductToBeChecked(new ProductDescription { Code = code, DisplayName = "Product", Version = "1.0" });
            RunCheck();
            ISesuUpdate update = UpdateManager.AvailableUpdates.Single();
            UpdateManagerPersistent.ReduceImplicitDownloadErrorLevelsForUnitTestsOnly();
            bool level1, level2;
            try
            {
                Assert.True(UpdateManagerPersistent.IsAllowedForImplicitDownload(update));
                UpdateManagerPersistent.IncreaseImplicitDownloadErrors(update, out level1, out level2);
                Assert.True(UpdateManagerPersistent.IsAllowedForImplicitDownload(update));
                UpdateManagerPersistent.IncreaseImplicitDownloadErrors(update, out level1, out level2);
                Assert.True(level1 && !level2);
                Assert.False(UpdateManagerPersistent.IsAllowedForImplicitDownload(update));

                UpdateManagerPersistent.ResetAllImplicitDownloadErrors();
                Assert.True(UpdateManagerPersistent.IsAllowedForImplicitDownload(update));
                UpdateManagerPersistent.MarkDownloadAsCancelledOrPausedByUser(update);
                Assert.False(UpdateManagerPersistent.IsAllowedForImplicitDownload(update));
            }
            finally
            {
                UpdateManagerPersistent.Load();
            }
        }
    }
}
