using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using JaldeMex.SesuDataCollectorBrick;
using Microsoft.Win32;
using Xunit;

namespace JaldeMex.Tests.DataCollectorBrick
{
    /// <summary>
    /// The server url from the registry, and the redirect cache helper.
    /// </summary>
    public class ServerUrlAndRedirectTests
    {
        [Fact]
        public void GetServerUrl_ReadsTheRegistryElseFallsBackToProduction()
        {
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = hklm.CreateSubKey(SesuDataCollectorProfile.FncUrlRegistryKeyName))
            {
                key.DeleteValue(SesuDataCollectorProfile.FncUrlRegistryValueName, false);
                Assert.Equal(SesuDataCollectorProfile.ProductionFncUrl, SesuDataCollectorProfile.GetServerUrl());

                key.SetValue(SesuDataCollectorProfile.FncUrlRegistryValueName, "http://fnc.test");
                try
                {
                    Assert.Equal("http://fnc.test", SesuDataCollectorProfile.GetServerUrl());
                }
                finally
                {
                    key.DeleteValue(SesuDataCollectorProfile.FncUrlRegistryValueName, false);
                }
            }
        }

        [Fact]
        public void RedirectHelper_TracesShowsAndInvalidatesTheCache()
        {
            // A local server that redirects the ping page; the data collector brick's own RedirectFinder fills the cache
            // (reached by reflection, since SesuBrick holds a class of the same name).
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port;
            int requests = 0;
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url + "/");
            server.Start();
            server.BeginGetContext(Answer, null);
            void Answer(IAsyncResult ar)
            {
                HttpListenerContext context;
                try { context = server.EndGetContext(ar); } catch (Exception) { return; }
                requests++;
                context.Response.StatusCode = 302;
                context.Response.RedirectLocation = "http://redirected.test/ping.asp";
                context.Response.Close();
                server.BeginGetContext(Answer, null);
            }
            MethodInfo getRedirectedUrl = typeof(RedirectHelperForDataCollector).Assembly
                .GetType("JaldeMex.SesuBricksCommonCode.RedirectFinder").GetMethod("GetRedirectedUrl");
            List<string> trace = new List<string>();
            try
            {
                RedirectHelperForDataCollector.SetRedirectLogger(trace.Add);

                Assert.Equal("http://redirected.test", getRedirectedUrl.Invoke(null, new object[] { url, null, null }));
                getRedirectedUrl.Invoke(null, new object[] { url, null, null });
                Assert.Equal(1, requests);
                Assert.Contains(trace, line => line.Contains("returning cached url"));
                string content = RedirectHelperForDataCollector.GetCacheContent();
                Assert.Contains(url, content);
                Assert.Contains("http://redirected.test", content);

                RedirectHelperForDataCollector.InvalidateCache();
                getRedirectedUrl.Invoke(null, new object[] { url, null, null });
                Assert.Equal(2, requests);

                RedirectHelperForDataCollector.SetRedirectLogger(null);
                int traced = trace.Count;
                getRedirectedUrl.Invoke(null, new object[] { url, null, null });
                Assert.Equal(traced, trace.Count);

                // The cache is read on another thread while new urls are added to it.
                Exception failure = null;
                bool added = false;
                Thread reader = new Thread(() =>
                {
                    try
                    {
                        while (!Volatile.Read(ref added))
                        {
                            getRedirectedUrl.Invoke(null, new object[] { url, null, null });
                            RedirectHelperForDataCollector.GetCacheContent();
                        }
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                });
                reader.Start();
                for (int i = 0; i < 300 && failure == null; i++)
                {
                    getRedirectedUrl.Invoke(null, new object[] { url + "/" + i, null, null });
                }
                Volatile.Write(ref added, true);
                reader.Join();
                Assert.Null(failure);
            }
            finally
            {
                RedirectHelperForDataCollector.SetRedirectLogger(null);
                server.Close();
            }
        }
    }
}
