using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using JaldeMex.SoftwareUpdate;
using JaldeMex.SutContracts;
using JaldeMex.SutService;
using Xunit;
using SutServiceHost = JaldeMex.SutService.SutService;

namespace JaldeMex.Tests.SutServiceJobs
{
    /// <summary>
    /// The service's jobs through SutServiceImpl (what the WCF host serves), DataManager and GroupInfo.
    /// FLX_SERVER_DIR, the DataManager singleton and its data folder are process-wide: one collection.
    /// </summary>
    [Collection("FlxServer")]
    public class SutServiceTests : IDisposable
    {
        private readonly ISutService service = new SutServiceImpl();
        private readonly DataManager data = DataManager.Instance;
        private readonly GroupSelector usage = new GroupSelector(Guid.NewGuid(), "2.1", "Usage");
        private static readonly string DataFolder = SutGlobals.ServiceDataFolder;
        private static readonly string[] DataFiles = { "SutServiceData", "SutServiceDataArchive", "SutServiceData.xml", "SpeedupBackgroundThreads" };

        public SutServiceTests()
        {
            // Empty memory, no pending changes, no data files; the folder exists, as the service's log makes it.
            Directory.CreateDirectory(DataFolder);
            data.ClearGroupInfos();
            SaveBeforeShutdown();
            DeleteDataFiles();
        }

        public void Dispose()
        {
            data.StopBackgroundWorkersAsap();
            Assert.True(WaitFor(() => !data.BackgroundWorkersAreRunning(), 30));
            data.WaitTimeBetweenTwoSaves = 10 * 60 * 1000;
            DeleteDataFiles();
        }

        private static void DeleteDataFiles()
        {
            foreach (string file in DataFiles)
            {
                File.Delete(Path.Combine(DataFolder, file));
            }
        }

        // Internal: saves pending changes, as OnStop does.
        private void SaveBeforeShutdown()
        {
            typeof(DataManager).GetMethod("SaveBeforeShutdown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(data, null);
        }

        // BackgroundWorker reports to the synchronization context it starts under, and xunit waits
        // for everything started under a test's context: the service's endless workers start under none.
        private static void WithoutTestContext(Action action)
        {
            SynchronizationContext testContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(testContext);
            }
        }

        private static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        [Fact]
        public void Start_loads_data_and_opens_host_and_stop_saves()
        {
            service.SetNumericProductValue(usage, "Speed", 1.5);
            SaveBeforeShutdown();
            data.ClearGroupInfos();
            File.WriteAllText(Path.Combine(DataFolder, "SpeedupBackgroundThreads"), "");

            var host = new SutServiceHost();
            WithoutTestContext(host.RunForDebugging);
            data.CycleTimeUploadWorker = 50; // read after the upload worker's 3 s start delay

            double speed;
            Assert.True(service.GetNumericProductValue(usage, "Speed", out speed));
            Assert.Equal(1.5, speed);
            Assert.Equal(10 * 1000, data.CycleTimeSaveWorker);
            Assert.True(data.BackgroundWorkersAreRunning());
            Assert.Equal("SutServiceLogger", Global.Log.Logger.Name);
            FieldInfo hostField = typeof(SutServiceHost).GetField("serviceHost", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(WaitFor(() => ((ServiceHost)hostField.GetValue(host))?.State == CommunicationState.Opened));

            service.IncreaseProductCounter(usage, "Runs", 1);
            typeof(SutServiceHost).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host, null);
            data.ClearGroupInfos();
            data.LoadPersistentData();
            double runs;
            Assert.True(service.GetProductCounter(usage, "Runs", out runs));
            Assert.Equal(1, runs);
            Assert.True(WaitFor(() => ((ServiceHost)hostField.GetValue(host)).State == CommunicationState.Closed));
        }

        [Fact]
        public void Set_methods_store_values_and_reject_an_invalid_selector()
        {
            Assert.True(service.SetNumericProductValue(usage, "Speed", 2.5));
            Assert.True(service.SetStringProductValue(usage, "Edition", "Pro"));
            Assert.True(service.IncreaseProductCounter(usage, "Runs", 2));
            Assert.True(service.IncreaseProductCounter(usage, "Runs", 3));
            Assert.True(service.UpdateProductMinMaxAvgValue(usage, "Load", 1));
            Assert.True(service.UpdateProductMinMaxAvgValue(usage, "Load", 3));
            Assert.True(service.SetApplicationValue(usage, "App1", "Cpu", 4));
            Assert.True(service.SetApplicationCharacteristic(usage, "App1", "Os", "Win"));
            Assert.False(service.SetNumericProductValue(new GroupSelector(usage.ProductCode, null, "Usage"), "Other", 1));

            GroupInfo group = data.GetGroupInfo(usage);
            Assert.Equal(2.5, group.NumericProductValues["Speed"]);
            Assert.False(group.NumericProductValues.ContainsKey("Other"));
            Assert.Equal("Pro", group.StringProductValues["Edition"]);
            Assert.Equal(5, group.ProductCounters["Runs"]);
            MinMaxAvgNou load = group.ProductMinMaxAvgValues["Load"];
            Assert.Equal(new[] { 1.0, 3.0, 2.0, 2.0 }, new[] { load.Min, load.Max, load.Avg, load.NumberOfUpdates });
            Assert.Equal(4, group.ApplicationInfos["App1"].ApplicationValues["Cpu"]);
            Assert.Equal("Win", group.ApplicationInfos["App1"].ApplicationCharacteristics["Os"]);
            Assert.Equal(new[] { "2.1" }, group.RegisteredProductVersions);
        }

        [Fact]
        public void Get_and_list_methods_read_values_back()
        {
            service.SetNumericProductValue(usage, "Speed", 2.5);
            service.SetStringProductValue(new GroupSelector(usage.ProductCode, "2.2", "Usage"), "Edition", "Pro");
            service.IncreaseProductCounter(usage, "Runs", 2);
            service.UpdateProductMinMaxAvgValue(usage, "Load", 7);
            service.SetApplicationValue(usage, "App1", "Cpu", 4);
            service.SetApplicationCharacteristic(usage, "App1", "Os", "Win");
            SaveBeforeShutdown();

            // Reads need no version, and the group name is matched ignoring case.
            var any = new GroupSelector(usage.ProductCode, null, "USAGE");
            double number;
            string text;
            MinMaxAvgNou load;
            Assert.True(service.GetNumericProductValue(any, "Speed", out number) && number == 2.5);
            Assert.True(service.GetStringProductValue(any, "Edition", out text) && text == "Pro");
            Assert.True(service.GetProductCounter(any, "Runs", out number) && number == 2);
            Assert.True(service.GetProductMinMaxAvgValue(any, "Load", out load) && load.Max == 7);
            Assert.True(service.GetApplicationValue(any, "App1", "Cpu", out number) && number == 4);
            Assert.True(service.GetApplicationCharacteristic(any, "App1", "Os", out text) && text == "Win");
            Assert.False(service.GetNumericProductValue(new GroupSelector(Guid.NewGuid(), null, "Usage"), "Speed", out number));
            Assert.False(service.GetNumericProductValue(any, "Missing", out number));

            List<GroupSelector> selectors;
            List<string> names;
            service.GetGroupSelectors(out selectors);
            Assert.Equal(usage.ProductCode, selectors.Single().ProductCode);
            Assert.True(service.GetRegisteredProductVersions(any, out names));
            Assert.Equal(new[] { "2.1", "2.2" }, names);
            service.GetNumericProductValueNames(any, out names);
            Assert.Equal(new[] { "Speed" }, names);
            service.GetStringProductValueNames(any, out names);
            Assert.Equal(new[] { "Edition" }, names);
            service.GetProductCounterNames(any, out names);
            Assert.Equal(new[] { "Runs" }, names);
            service.GetProductMinMaxAvgValueNames(any, out names);
            Assert.Equal(new[] { "Load" }, names);
            service.GetApplications(any, out names);
            Assert.Equal(new[] { "App1" }, names);
            service.GetApplicationValueNames(any, "App1", out names);
            Assert.Equal(new[] { "Cpu" }, names);
            service.GetApplicationCharacteristicNames(any, "App1", out names);
            Assert.Equal(new[] { "Os" }, names);
            Assert.True(DateTime.Now - service.GetLastSaveTime() < TimeSpan.FromMinutes(1));
            Assert.Equal(data.LastArchiveTime, service.GetLastArchiveTime());

            // Reads while another client adds groups.
            Thread setter = new Thread(() =>
            {
                for (int i = 0; i < 3000; i++)
                {
                    service.SetNumericProductValue(new GroupSelector(Guid.NewGuid(), "1.0", "Usage"), "Speed", i);
                }
            });
            setter.Start();
            while (setter.IsAlive)
            {
                Assert.False(service.GetNumericProductValue(new GroupSelector(Guid.NewGuid(), null, "Usage"), "Speed", out number));
                service.GetGroupSelectors(out selectors);
            }
            setter.Join();
        }

        [Fact]
        public void Save_worker_saves_after_100_changes_or_after_the_wait_time()
        {
            data.WaitTimeBetweenTwoSaves = int.MaxValue;
            data.CycleTimeSaveWorker = 50;
            data.CycleTimeUploadWorker = 50;
            for (int i = 0; i < 100; i++)
            {
                service.IncreaseProductCounter(usage, "Runs");
            }
            DateTime lastSave = data.LastSaveTime;
            WithoutTestContext(data.StartBackgroundWorkers);

            Thread.Sleep(500);
            Assert.Equal(lastSave, data.LastSaveTime);
            service.IncreaseProductCounter(usage, "Runs");
            Assert.True(WaitFor(() => data.LastSaveTime > lastSave));
            Assert.True(File.Exists(data.PersistentStoragePath));

            lastSave = data.LastSaveTime;
            service.SetNumericProductValue(usage, "Speed", 1);
            Thread.Sleep(500);
            Assert.Equal(lastSave, data.LastSaveTime);
            data.WaitTimeBetweenTwoSaves = 0;
            Assert.True(WaitFor(() => data.LastSaveTime > lastSave));
        }

        [Fact]
        public void Saved_data_is_loaded_back_and_the_data_folder_is_created()
        {
            service.SetNumericProductValue(usage, "Speed", 2.5);
            service.UpdateProductMinMaxAvgValue(usage, "Load", 3);
            service.SetApplicationCharacteristic(usage, "App1", "Os", "Win");
            Directory.Delete(DataFolder, true);

            Assert.True(data.Save());
            data.ClearGroupInfos();
            data.LoadPersistentData();

            double speed;
            string os;
            MinMaxAvgNou load;
            Assert.True(service.GetNumericProductValue(usage, "Speed", out speed) && speed == 2.5);
            Assert.True(service.GetProductMinMaxAvgValue(usage, "Load", out load) && load.NumberOfUpdates == 1);
            Assert.True(service.GetApplicationCharacteristic(usage, "App1", "Os", out os) && os == "Win");
        }

        [Fact]
        public void A_file_with_another_schema_version_or_a_foreign_type_is_not_loaded()
        {
            string schemaVersion = (string)typeof(DataManager).GetField("SchemaVersion", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(data);
            service.SetNumericProductValue(usage, "Speed", 2.5);

            foreach (object[] content in new[] {
                new object[] { DateTime.Now, "0.9", new List<GroupInfo>() },
                new object[] { DateTime.Now, schemaVersion, new List<Uri> { new Uri("http://example.org") } } })
            {
                using (FileStream file = File.Create(data.PersistentStoragePath))
                {
                    foreach (object part in content)
                    {
                        new BinaryFormatter().Serialize(file, part);
                    }
                }
                data.LoadPersistentData();

                double speed;
                Assert.True(service.GetNumericProductValue(usage, "Speed", out speed));
            }
        }

        [Fact]
        public void Archive_after_30_days_and_upload_each_group_as_a_profile()
        {
            string server = Path.Combine(Path.GetTempPath(), "SutServiceTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(server);
            string previousServer = Environment.GetEnvironmentVariable("FLX_SERVER_DIR");
            Environment.SetEnvironmentVariable("FLX_SERVER_DIR", server);
            try
            {
                var other = new GroupSelector(Guid.NewGuid(), "3.0", "Other");
                service.SetNumericProductValue(usage, "Speed", 1234.56);
                service.SetStringProductValue(usage, "Edition", "Pro");
                service.IncreaseProductCounter(usage, "Runs", 2);
                service.UpdateProductMinMaxAvgValue(usage, "Load", 1);
                service.UpdateProductMinMaxAvgValue(usage, "Load", 2);
                service.SetApplicationValue(usage, "App1", "Cpu", 2);
                service.SetApplicationValue(usage, "App2", "Cpu", 4);
                service.SetApplicationCharacteristic(usage, "App1", "Os", "Win");
                service.SetApplicationCharacteristic(usage, "App2", "Os", "Win");
                service.SetApplicationCharacteristic(usage, "App3", "Os", "Mac");
                service.SetNumericProductValue(other, "Size", 1);

                data.CycleTimeSaveWorker = 50;
                data.CycleTimeUploadWorker = 50;
                service.SetSaveAndArchiveTime40DaysBack();
                WithoutTestContext(data.StartBackgroundWorkers);

                string profiles = Path.Combine(server, "profiles");
                Assert.True(WaitFor(() => Directory.Exists(profiles) && Directory.GetFiles(profiles, "*.xml", SearchOption.AllDirectories).Length == 2
                    && !File.Exists(data.ArchiveStoragePath)));

                Assert.True(DateTime.Now - service.GetLastArchiveTime() < TimeSpan.FromMinutes(1));
                List<GroupSelector> selectors;
                service.GetGroupSelectors(out selectors);
                Assert.Empty(selectors);
                Assert.True(File.Exists(data.PersistentStoragePath));

                XElement profile = Directory.GetFiles(profiles, "*.xml", SearchOption.AllDirectories)
                    .Select(f => XDocument.Load(f).Root).Single(p => p.Elements("group").Any(g => (string)g.Attribute("name") == "Usage"));
                Assert.Equal("2.1", (string)profile.Attribute("version"));
                Dictionary<string, string> items = profile.Elements("group").Single().Elements("item").ToDictionary(i => (string)i.Attribute("name"), i => i.Value);
                var expected = new Dictionary<string, string>
                {
                    { "Edition", "Pro" }, { "Speed", "1234,6" }, { "Runs", "2,0" },
                    { "Load_MIN", "1,0" }, { "Load_MAX", "2,0" }, { "Load_AVG", "1,5" }, { "Load_NumOfUpd", "2" },
                    { "Cpu_MIN", "2,0" }, { "Cpu_MAX", "4,0" }, { "Cpu_AVG", "3,0" }, { "Cpu_NumOfUpd", "2" },
                    { "Os_Win", "2" }, { "Os_Mac", "1" },
                };
                Assert.Equal(expected.OrderBy(p => p.Key, StringComparer.Ordinal), items.OrderBy(p => p.Key, StringComparer.Ordinal));
            }
            finally
            {
                data.StopBackgroundWorkersAsap();
                WaitFor(() => !data.BackgroundWorkersAreRunning(), 30);
                Environment.SetEnvironmentVariable("FLX_SERVER_DIR", previousServer);
                Directory.Delete(server, true);
            }
        }

        [Fact]
        public void Dump_writes_the_groups_as_xml_that_reads_back()
        {
            service.SetNumericProductValue(usage, "Speed", 2.5);
            service.UpdateProductMinMaxAvgValue(usage, "Load", 3);
            service.SetApplicationValue(usage, "App1", "Cpu", 4);

            service.DumpDataToXml();

            XElement group = XDocument.Load(Path.Combine(DataFolder, "SutServiceData.xml")).Root.Elements("GroupInfo").Single();
            Assert.Equal("Usage", (string)group.Attribute("GroupName"));
            Assert.Equal("Speed", group.Element("NumericProductValues").Element("item").Element("key").Value);
            data.ClearGroupInfos();
            data.RestoreFromXml();
            double number;
            MinMaxAvgNou load;
            Assert.True(service.GetNumericProductValue(usage, "Speed", out number) && number == 2.5);
            Assert.True(service.GetProductMinMaxAvgValue(usage, "Load", out load) && load.Max == 3);
            Assert.True(service.GetApplicationValue(usage, "App1", "Cpu", out number) && number == 4);
        }
    }
}
