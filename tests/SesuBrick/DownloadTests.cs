using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using JaldeMex.SesuBrick;
using Microsoft.Win32;
using Xunit;

namespace JaldeMex.Tests.SesuBrick
{
    /// <summary>
    /// MultiPlatformUpdate.StartDownload against the server folder: progress, cancel, the parallel
    /// limit, the throttle, abort, download-and-execute and files with a bad signature.
    /// </summary>
    [Collection("FlxServer")]
    public class DownloadTests
    {
        [Fact]
        public void StartDownload_CopiesTheFileWithProgressInOrder()
        {
            using (TestServer server = new TestServer("<update ID=\"1\" Title=\"A\" File=\"a.bin\" />"))
            {
                byte[] content = server.AddFile("a.bin", 40000);
                ISesuUpdate update = server.GetUpdates()[0];
                string folder = Path.Combine(server.Root, "dl");

                List<DownloadProgressEventArgs> events = TestServer.Download(update, folder);

                Assert.Equal(new[] { DownloadStage.FNC_DOWNLOAD_START, DownloadStage.FNC_DOWNLOADING, DownloadStage.FNC_DOWNLOADING,
                    DownloadStage.FNC_DOWNLOADING, DownloadStage.FNC_DOWNLOAD_END, DownloadStage.WORKER_ENDING }, events.Select(e => e.Stage).ToArray());
                Assert.Equal(new[] { 16384L, 32768L, 40000L }, events.Where(e => e.Stage == DownloadStage.FNC_DOWNLOADING).Select(e => e.CurrentSize));
                Assert.Equal(40000L, events[1].TotalSize);
                Assert.Equal(Path.Combine(folder, "a.bin"), update.LastTriedDownloadPath);
                Assert.Equal(content, File.ReadAllBytes(update.LastTriedDownloadPath));
                Assert.False(update.IsDownloadBusy);
            }
        }

        [Fact]
        public void CancelDownloadAsap_StopsTheRunningDownloadOnly()
        {
            using (TestServer server = new TestServer("<update ID=\"1\" Title=\"A\" File=\"a.bin\" />"))
            {
                server.AddFile("a.bin", 200000);
                ISesuUpdate update = server.GetUpdates()[0];
                bool cancelAccepted = false;
                update.DownloadProgress += (sender, e) =>
                {
                    if (e.Stage == DownloadStage.FNC_DOWNLOADING && !cancelAccepted)
                    {
                        cancelAccepted = update.CancelDownloadAsap();
                    }
                };

                List<DownloadProgressEventArgs> events = TestServer.Download(update, Path.Combine(server.Root, "dl"));

                Assert.True(cancelAccepted);
                Assert.Equal(DownloadStage.WORKER_DOWNLOAD_CANCELLED, events.Last().Stage);
                Assert.DoesNotContain(events, e => e.Stage == DownloadStage.FNC_DOWNLOAD_END);
                Assert.True(new FileInfo(update.LastTriedDownloadPath).Length < 200000);
                // The worker may still be finishing after its last event.
                SpinWait.SpinUntil(() => !update.IsDownloadBusy, 5000);
                Assert.False(update.CancelDownloadAsap());
            }
        }

        [Fact]
        public void StartDownload_HoldsTheParallelLimit()
        {
            using (TestServer server = new TestServer("<update ID=\"1\" Title=\"A\" File=\"a.bin\" /><update ID=\"2\" Title=\"B\" File=\"a.bin\" />"))
            {
                server.AddFile("a.bin", 100000);
                IList<ISesuUpdate> updates = server.GetUpdates();
                ManualResetEventSlim downloading = new ManualResetEventSlim();
                ManualResetEventSlim release = new ManualResetEventSlim();
                ManualResetEventSlim ended = new ManualResetEventSlim();
                updates[0].DownloadProgress += (sender, e) =>
                {
                    if (e.Stage == DownloadStage.FNC_DOWNLOADING)
                    {
                        downloading.Set();
                        release.Wait(30000);
                    }
                    if (e.Stage == DownloadStage.WORKER_ENDING)
                    {
                        ended.Set();
                    }
                };
                BaseUpdate.MaxDownloadsInParallel = 1;
                try
                {
                    Assert.Equal(StartDownloadResult.Succeeded, TestServer.StartWhenFree(updates[0], Path.Combine(server.Root, "a")));
                    Assert.True(downloading.Wait(30000));

                    Assert.Equal(StartDownloadResult.MaxDownloadsInParallelReached, updates[1].StartDownload(Path.Combine(server.Root, "b"), null));
                    Assert.Equal(StartDownloadResult.UpdateIsCurrentlyDownloaded, updates[0].StartDownload(Path.Combine(server.Root, "a"), null));
                    Assert.True(updates[0].IsDownloadBusy);
                }
                finally
                {
                    release.Set();
                    ended.Wait(30000);
                    BaseUpdate.MaxDownloadsInParallel = 2;
                }
                Assert.False(File.Exists(Path.Combine(server.Root, "b", "a.bin")));
            }
        }

        [Fact]
        public void ThrottleCallback_SleepsTwiceTheGapBetweenProgressEvents()
        {
            using (TestServer server = new TestServer("<update ID=\"1\" Title=\"A\" File=\"a.bin\" />"))
            {
                server.AddFile("a.bin", 10 * 16384);
                MultiPlatformUpdate update = (MultiPlatformUpdate)server.GetUpdates()[0];
                int asked = 0;
                update.ThrottleCallback = () => { asked++; return true; };
                update.DownloadProgress += (sender, e) =>
                {
                    if (e.Stage == DownloadStage.FNC_DOWNLOADING)
                    {
                        Thread.Sleep(30);
                    }
                };

                Stopwatch watch = Stopwatch.StartNew();
                TestServer.Download(update, Path.Combine(server.Root, "dl"));

                // 10 events of 30 ms, and after each but the first a sleep of at least 60 ms
                Assert.Equal(10, asked);
                Assert.True(watch.ElapsedMilliseconds >= 800, "took " + watch.ElapsedMilliseconds + " ms");
            }
        }

        [Fact]
        public void AbortDownload_ReportsAndBlocksLaterStarts()
        {
            using (TestServer server = new TestServer("<update ID=\"1\" Title=\"A\" File=\"a.bin\" />"))
            {
                server.AddFile("a.bin", 1000);
                ISesuUpdate update = server.GetUpdates()[0];
                List<DownloadStage> stages = new List<DownloadStage>();
                update.DownloadProgress += (sender, e) => stages.Add(e.Stage);

                update.AbortDownload("timeout");

                Assert.Equal(new[] { DownloadStage.FNC_DOWNLOAD_FAIL }, stages.ToArray());
                Assert.Contains("timeout", update.ErrorsDuringLastDownload);
                Assert.Equal(StartDownloadResult.LastWasAborted, update.StartDownload(Path.Combine(server.Root, "dl"), null));
                Assert.False(Directory.Exists(Path.Combine(server.Root, "dl")));
            }
        }

        [Fact]
        public void StartDownloadWithExecute_RunsTheDownloadedFile()
        {
            string marker = Path.Combine(Path.GetTempPath(), "sesu_ran_" + Guid.NewGuid().ToString("N") + ".txt");
            using (TestServer server = new TestServer("<update ID=\"1\" Title=\"Setup\" File=\"setup.exe\" CommandLine=\"" + marker + "\" />"))
            {
                WriteSetupProgram(server.ServerDir);
                string folder = Path.Combine(server.Root, "dl");
                ISesuUpdate update = server.GetUpdates()[0];

                List<DownloadProgressEventArgs> events = TestServer.Download(update, folder, true);

                Assert.Equal(new[] { DownloadStage.FNC_DOWNLOAD_END, DownloadStage.FNC_EXECUTION_START, DownloadStage.FNC_EXECUTION_END, DownloadStage.WORKER_ENDING },
                    events.Select(e => e.Stage).Where(s => s != DownloadStage.FNC_DOWNLOADING && s != DownloadStage.FNC_DOWNLOAD_START).ToArray());
                for (int i = 0; i < 150 && !File.Exists(marker); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(File.Exists(marker), "the downloaded program did not run");
                File.Delete(marker);
            }
        }

        [Fact]
        public void DownloadWithBadSignature_DeletesTheFileUnlessKeepIsSet()
        {
            using (TestServer server = new TestServer("<update ID=\"1\" Title=\"A\" File=\"a.bin\" SecurityType=\"1\" Signature=\"00\" />"))
            {
                server.AddFile("a.bin", 1000);
                ISesuUpdate update = server.GetUpdates()[0];

                List<DownloadProgressEventArgs> events = TestServer.Download(update, Path.Combine(server.Root, "deleted"));

                Assert.IsType<FlxDotNetClient.InvalidSignatureException>(events.Single(e => e.Stage == DownloadStage.WORKER_EXCEPTION).Exc);
                Assert.False(File.Exists(update.LastTriedDownloadPath));
                Assert.Contains("InvalidSignatureException", update.ErrorsDuringLastDownload);

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\JaldeMex\EPS"))
                {
                    key.SetValue("KeepFilesWithBadSignature", "True");
                    try
                    {
                        TestServer.Download(update, Path.Combine(server.Root, "kept"));
                    }
                    finally
                    {
                        key.DeleteValue("KeepFilesWithBadSignature", false);
                    }
                }
                Assert.True(File.Exists(update.LastTriedDownloadPath));
            }
        }

        /// <summary>
        /// Writes setup.exe: a program that writes the file named by its first argument.
        /// </summary>
        private static void WriteSetupProgram(string folder)
        {
            AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("setup"), AssemblyBuilderAccess.Save, folder);
            TypeBuilder type = assembly.DefineDynamicModule("setup", "setup.exe").DefineType("Setup", TypeAttributes.Public);
            MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            ILGenerator il = main.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldc_I4_0);
            il.Emit(OpCodes.Ldelem_Ref);
            il.Emit(OpCodes.Ldstr, "ran");
            il.Emit(OpCodes.Call, typeof(File).GetMethod("WriteAllText", new[] { typeof(string), typeof(string) }));
            il.Emit(OpCodes.Ret);
            type.CreateType();
            assembly.SetEntryPoint(main);
            assembly.Save("setup.exe");
        }
    }
}
