using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using JaldeMex.SutBrick;
using JaldeMex.SutContracts;
using JaldeMex.SutService;
using Microsoft.Win32;
using Xunit;

namespace JaldeMex.Tests.SutBrick
{
    /// <summary>
    /// SutConnect against the service's own SutServiceImpl, in-process: the named pipe can't carry
    /// calls under Mono, so the test sets SutConnect's private static proxy by reflection.
    /// </summary>
    [Collection("SutData")]
    public class SutConnectTests : IDisposable
    {
        private readonly ISutService service = new SutServiceImpl();
        private readonly GroupSelector group = new GroupSelector(Guid.NewGuid(), "1.0", "SutBrickTests");

        public void Dispose()
        {
            SetProxy(null);
            Logger.WarnLogger = null;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\JaldeMex\Software Update"))
            {
                key.DeleteValue("ImprovementProgram", false);
            }
        }

        private static void SetProxy(ISutService proxy)
        {
            typeof(SutConnect).GetField("proxy", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, proxy);
        }

        private static object GetProxy()
        {
            return typeof(SutConnect).GetField("proxy", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        // The app's Improvement Program setting, as the settings page stores a bool.
        private static void SetUploadAllowed(bool allowed)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\JaldeMex\Software Update"))
            {
                key.SetValue("ImprovementProgram", allowed.ToString());
            }
        }

        // Stops the worker, so that only FlushQueue or Dispose send what is queued.
        private static void StopWorker(SutConnect sutConnect)
        {
            typeof(SutConnect).GetField("keepRunning", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sutConnect, false);
            var worker = (BackgroundWorker)typeof(SutConnect).GetField("worker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sutConnect);
            Assert.True(WaitFor(() => !worker.IsBusy));
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > 20)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        [Fact]
        public void EnqueuedValuesReachTheServiceInOrder()
        {
            SetUploadAllowed(true);
            var notified = new List<bool>();
            EventHandler<SutUploadAllowedChangedEventArgs> handler = (s, e) => notified.Add(e.UploadAllowed);
            ImprovementProgramWatcher.UploadAllowedChanged += handler;
            try
            {
                using (var sutConnect = new SutConnect())
                {
                    SetProxy(service);
                    sutConnect.IncreaseProductCounter(group, "Counter");
                    sutConnect.IncreaseProductCounter(group, "Counter", 2.5);
                    sutConnect.SetProductValue(group, "Number", 1d);
                    sutConnect.SetProductValue(group, "Number", 2d);
                    sutConnect.SetProductValue(group, "Text", "first");
                    sutConnect.SetProductValue(group, "Text", "second");
                    sutConnect.UpdateProductMinMaxAvgValue(group, "Duration", 1);
                    sutConnect.UpdateProductMinMaxAvgValues(group, new List<NameValuePair> { new NameValuePair { Name = "Duration", Value = 5 }, new NameValuePair { Name = "Size", Value = 7 } });
                    sutConnect.SetApplicationValue(group, "App", "Starts", 3);
                    sutConnect.SetApplicationValues(group, "App", null, new List<NameValuePair> { new NameValuePair { Name = "Stops", Value = 4 } });
                    sutConnect.SetApplicationCharacteristic(group, "App", "Language", "de");
                    sutConnect.SetProductValue(group, "Last", 1d);

                    double number;
                    Assert.True(WaitFor(() => service.GetNumericProductValue(group, "Last", out number)));
                }

                double value;
                string text;
                MinMaxAvgNou minMaxAvg;
                Assert.True(service.GetProductCounter(group, "Counter", out value));
                Assert.Equal(3.5, value);
                Assert.True(service.GetNumericProductValue(group, "Number", out value));
                Assert.Equal(2, value);
                Assert.True(service.GetStringProductValue(group, "Text", out text));
                Assert.Equal("second", text);
                Assert.True(service.GetProductMinMaxAvgValue(group, "Duration", out minMaxAvg));
                Assert.Equal(new[] { 1d, 5d, 3d, 2d }, new[] { minMaxAvg.Min, minMaxAvg.Max, minMaxAvg.Avg, minMaxAvg.NumberOfUpdates });
                Assert.True(service.GetProductMinMaxAvgValue(group, "Size", out minMaxAvg));
                Assert.Equal(7, minMaxAvg.Max);
                Assert.True(service.GetApplicationValue(group, "App", "Starts", out value));
                Assert.Equal(3, value);
                Assert.True(service.GetApplicationValue(group, "App", "Stops", out value));
                Assert.Equal(4, value);
                Assert.True(service.GetApplicationCharacteristic(group, "App", "Language", out text));
                Assert.Equal("de", text);
                // The worker's first pass tells the watcher's listeners.
                Assert.Contains(true, notified);
            }
            finally
            {
                ImprovementProgramWatcher.UploadAllowedChanged -= handler;
            }
        }

        [Fact]
        public void ItemsPastTheQueueLimitAreDropped()
        {
            SetUploadAllowed(true);
            var warnings = new List<string>();
            Logger.WarnLogger = msg => warnings.Add(msg);
            using (var sutConnect = new SutConnect())
            {
                StopWorker(sutConnect);
                SetProxy(service);
                for (var i = 0; i < 10001; i++)
                {
                    sutConnect.IncreaseProductCounter(group, "Overrun");
                }
                sutConnect.FlushQueue();
            }

            double value;
            Assert.True(service.GetProductCounter(group, "Overrun", out value));
            Assert.Equal(10000, value);
            Assert.Single(warnings.FindAll(w => w == "Queue Overrun"));
        }

        [Fact]
        public void ItemsAreDiscardedWhileUploadIsNotAllowed()
        {
            SetUploadAllowed(false);
            using (var sutConnect = new SutConnect())
            {
                SetProxy(service);
                // Taken by the worker ...
                sutConnect.SetProductValue(group, "ByWorker", 1d);
                Assert.True(WaitFor(sutConnect.QueueIsEmpty));
                Thread.Sleep(1000);
                StopWorker(sutConnect);
                // ... and by a flush.
                sutConnect.SetProductValue(group, "ByFlush", 1d);
                sutConnect.FlushQueue();
                Assert.True(sutConnect.QueueIsEmpty());
            }

            double value;
            Assert.False(service.GetNumericProductValue(group, "ByWorker", out value));
            Assert.False(service.GetNumericProductValue(group, "ByFlush", out value));
        }

        [Fact]
        public void ReadsAndPingReachTheService()
        {
            service.SetNumericProductValue(group, "Number", 2);
            service.SetStringProductValue(group, "Text", "abc");
            service.IncreaseProductCounter(group, "Counter", 4);
            service.UpdateProductMinMaxAvgValue(group, "Duration", 6);
            service.SetApplicationValue(group, "App", "Starts", 8);
            service.SetApplicationCharacteristic(group, "App", "Language", "fr");

            using (var sutConnect = new SutConnect())
            {
                StopWorker(sutConnect);
                SetProxy(service);
                double value;
                string text;
                MinMaxAvgNou minMaxAvg;
                Assert.True(sutConnect.GetProductValue(group, "Number", out value));
                Assert.Equal(2, value);
                Assert.True(sutConnect.GetProductValue(group, "Text", out text));
                Assert.Equal("abc", text);
                Assert.True(sutConnect.GetProductCounter(group, "Counter", out value));
                Assert.Equal(4, value);
                Assert.True(sutConnect.GetProductMinMaxAvgValue(group, "Duration", out minMaxAvg));
                Assert.Equal(6, minMaxAvg.Avg);
                Assert.True(sutConnect.GetApplicationValue(group, "App", "Starts", out value));
                Assert.Equal(8, value);
                Assert.True(sutConnect.GetApplicationCharacteristic(group, "App", "Language", out text));
                Assert.Equal("fr", text);
                Assert.False(sutConnect.GetProductValue(group, "Missing", out value));

                string errorMessage;
                Assert.True(sutConnect.PingService(out errorMessage));
                Assert.Equal(string.Empty, errorMessage);
            }
        }

        [Fact]
        public void WithoutServiceReadsReturnFalseAndTheDefault()
        {
            using (var sutConnect = new SutConnect())
            {
                StopWorker(sutConnect);
                SetProxy(null);
                double value;
                string text;
                MinMaxAvgNou minMaxAvg;
                Assert.False(sutConnect.GetProductValue(group, "Number", out value));
                Assert.Equal(0, value);
                Assert.False(sutConnect.GetProductValue(group, "Text", out text));
                Assert.Equal(string.Empty, text);
                Assert.False(sutConnect.GetProductCounter(group, "Counter", out value));
                Assert.Equal(0, value);
                Assert.False(sutConnect.GetProductMinMaxAvgValue(group, "Duration", out minMaxAvg));
                Assert.Null(minMaxAvg);
                Assert.False(sutConnect.GetApplicationValue(group, "App", "Starts", out value));
                Assert.Equal(0, value);
                Assert.False(sutConnect.GetApplicationCharacteristic(group, "App", "Language", out text));
                Assert.Null(text);

                string errorMessage;
                Assert.False(sutConnect.PingService(out errorMessage));
                Assert.Equal("SUT Service not available", errorMessage);

                // A call that throws drops the channel, so the next call builds a new one.
                service.SetNumericProductValue(group, "Number", 1);
                SetProxy(service);
                Assert.False(sutConnect.GetProductValue(null, "Number", out value));
                Assert.Null(GetProxy());
            }
        }

        [Fact]
        public void FlushQueueAndDisposeSendWhatIsQueued()
        {
            SetUploadAllowed(true);
            double value;
            var sutConnect = new SutConnect();
            StopWorker(sutConnect);
            SetProxy(service);

            sutConnect.SetProductValue(group, "Flushed", 1d);
            sutConnect.FlushQueue();
            Assert.True(service.GetNumericProductValue(group, "Flushed", out value));

            sutConnect.SetProductValue(group, "Disposed", 2d);
            sutConnect.Dispose();
            Assert.True(service.GetNumericProductValue(group, "Disposed", out value));
            Assert.Equal(2, value);
            Assert.Null(GetProxy());
        }
    }
}
