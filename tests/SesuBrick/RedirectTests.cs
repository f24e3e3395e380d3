using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using JaldeMex.SesuBrick;
using Xunit;

namespace JaldeMex.Tests.SesuBrick
{
    /// <summary>
    /// SesuBrick's RedirectFinder (reached by reflection, since the data collector brick holds a class of the same name) and its
    /// cache, against an HTTP listener on 127.0.0.1.
    /// </summary>
    public class RedirectTests
    {
        private static readonly MethodInfo GetRedirectedUrlMethod = typeof(RedirectHelperForSesuBrick).Assembly
            .GetType("JaldeMex.SesuBricksCommonCode.RedirectFinder").GetMethod("GetRedirectedUrl");

        private int requests;

        private static string GetRedirectedUrl(string url)
        {
            return (string)GetRedirectedUrlMethod.Invoke(null, new object[] { url, null, null });
        }

        /// <summary>
        /// Answers every request on a free port of 127.0.0.1 with the status and Location given.
        /// </summary>
        private HttpListener Serve(int status, string location, out string url)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url + "/");
            server.Start();
            AsyncCallback answer = null;
            answer = ar =>
            {
                HttpListenerContext context;
                try { context = server.EndGetContext(ar); } catch (Exception) { return; }
                requests++;
                context.Response.StatusCode = status;
                if (location != null)
                {
                    context.Response.RedirectLocation = location;
                }
                context.Response.Close();
                server.BeginGetContext(answer, null);
            };
            server.BeginGetContext(answer, null);
            return server;
        }

        [Fact]
        public void GetRedirectedUrl_FollowsTheRedirectAndCachesIt()
        {
            string url;
            using (Serve(302, "https://redirected.test/sesu/ping.asp", out url))
            {
                Assert.Equal("https://redirected.test/sesu", GetRedirectedUrl(url));
                Assert.Equal("https://redirected.test/sesu", GetRedirectedUrl(url));
                Assert.Equal(1, requests);
                string content = RedirectHelperForSesuBrick.GetCacheContent();
                Assert.Contains(": " + url + "\n", content);
                Assert.Contains("https://redirected.test/sesu", content);

                RedirectHelperForSesuBrick.InvalidateCache();
                Assert.Equal("https://redirected.test/sesu", GetRedirectedUrl(url));
                Assert.Equal(2, requests);

                // The cache is read on another thread while new urls are added to it.
                Exception failure = null;
                bool added = false;
                Thread reader = new Thread(() =>
                {
                    try
                    {
                        while (!Volatile.Read(ref added))
                        {
                            GetRedirectedUrl(url);
                            RedirectHelperForSesuBrick.GetCacheContent();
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
                    Assert.Equal("https://redirected.test/sesu", GetRedirectedUrl(url + "/" + i));
                }
                Volatile.Write(ref added, true);
                reader.Join();
                Assert.Null(failure);
            }
        }

        [Fact]
        public void GetRedirectedUrl_KeepsTheUrlWithoutARedirect()
        {
            string url;
            using (Serve(200, null, out url))
            {
                Assert.Equal(url, GetRedirectedUrl(url));
                Assert.Equal(url, GetRedirectedUrl(url));
                Assert.Equal(1, requests);
            }
            using (Serve(404, null, out url))
            {
                // a failed lookup keeps the url and is not cached
                Assert.Equal(url, GetRedirectedUrl(url));
                Assert.Equal(url, GetRedirectedUrl(url));
                Assert.Equal(3, requests);
                Assert.DoesNotContain(url, RedirectHelperForSesuBrick.GetCacheContent());
            }
        }
    }
}
