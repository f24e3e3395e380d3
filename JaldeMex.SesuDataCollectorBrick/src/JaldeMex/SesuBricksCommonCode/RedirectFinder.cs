namespace JaldeMex.SesuBricksCommonCode
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Contains helper methods to find redirected uris.
    /// </summary>
    public static class RedirectFinder
    {
        /// <summary>
        /// Tracing is optional; with no logger set, every log call is silently dropped.
        /// </summary>
        private static void LogLine(string line)
        {
            if(RedirectLogger != null)
            {
                RedirectLogger(line);
            }
        }

        // Collection holding the latest detection of the redirected url corresponding to each given url for simulation
        private static readonly Dictionary<string, CachedData> _cachedUrls = new Dictionary<string, CachedData>();

        // Common lock object for caching
        private static readonly object _lockObject = new object();

        // Timespan used to cache detected redirected URL. We allow for rediscovery after a period of time in case the
        // FortiWeb server may have crashed and restarted on a new machine.
        public static TimeSpan CacheDuration = new TimeSpan(6, 0, 0);

        // Internal function intended to be used by RedirectFinderTest
        internal static Action<string> RedirectLogger;

        /// <summary>
        /// One cache entry per checked url; both fields are rewritten together under the lock when
        /// a new detection succeeds.
        /// </summary>
        private class CachedData
        {
            public DateTime LastSuccessfulDetection;
            public string LastDetectedUrl;
        }

        // Internal function intended to be used by RedirectFinderTest
        internal static string GetCacheContent() 
        {
            // Iterates the shared dictionary under its own lock, the one GetRedirectedUrl takes
            // for its reads and adds.
            StringBuilder buffer = new StringBuilder(400);
            int row = 0;

            lock (_cachedUrls)
            {
                foreach (KeyValuePair<string, CachedData> entry in _cachedUrls)
                {
                    buffer.Append("OriUrl" + row + ": " + entry.Key.ToString() + "\n");
                    buffer.Append("Cached" + row + ": " + entry.Value.LastDetectedUrl.ToString() + "\n");
                    buffer.Append("Time" + row + ": " + entry.Value.LastSuccessfulDetection.ToString() + "\n");
                    row++;
                }
            }

            return buffer.ToString();
        }

        // Internal function intended to be used by RedirectFinderTest
        internal static void InvalidateCache() 
        {
            lock (_cachedUrls)
            {
                foreach (KeyValuePair<string, CachedData> entry in _cachedUrls)
                {
                    // Setting the time to MinValue makes the age check exceed CacheDuration, so the
                    // next call re-detects while keeping the old url in the entry.
                    entry.Value.LastSuccessfulDetection = DateTime.MinValue;
                }
            }
        }

        // The proxy string is used optionnaly, when connection issues with the FortiWeb server may be an issue. 
        // In that case, redirected url may be detected using a proxy server, that will be requested onto the FortiWeb server.
        public static string GetRedirectedUrl(string urlToCheck, string proxyAddress, NetworkCredential proxyCredential)
        {
            // Default returned value
            string resultUrl = urlToCheck;

            // The cache check reads the dictionary under its own lock, outside the detection
            // lock; only detections are serialized.
            bool needsDetection = true;

            LogLine("GetRedirectedUrl: urlToCheck is " + urlToCheck);

            // Use cached url if available and lastDetection is less than CacheDuration old
            lock (_cachedUrls)
            {
                if (needsDetection && _cachedUrls.ContainsKey(urlToCheck) && 
                    (DateTime.Now - _cachedUrls[urlToCheck].LastSuccessfulDetection) < CacheDuration)
                {
                    resultUrl = _cachedUrls[urlToCheck].LastDetectedUrl;
                    needsDetection = false;

                    LogLine("GetRedirectedUrl: returning cached url " + resultUrl);
                }
            }

            // Do actual detection if needed
            if (needsDetection)
            {
                lock (_lockObject)
                {
                    // Detection runs inside the lock, so concurrent callers wait up to the 15
                    // second timeout each, one after another.
                    string detectedUrl = LookupRedirect(urlToCheck, proxyAddress, proxyCredential, 15);

                    // An empty result means the lookup failed or saw no usable redirect; the input
                    // url is returned and nothing is cached, so the next call tries again.
                    if (!string.IsNullOrEmpty(detectedUrl))
                    {
                        LogLine("GetRedirectedUrl: caching the url returned from LookupRedirect: " + detectedUrl);

                        resultUrl = detectedUrl;

                        // Keep the url in cache for later use
                        if (!AvoidRedirectCaching())
                        {
                            // Existing entries are updated in place rather than replaced, keeping
                            // the same object that GetCacheContent and InvalidateCache enumerate.
                            lock (_cachedUrls)
                            {
                                if (_cachedUrls.ContainsKey(urlToCheck))
                                {
                                    _cachedUrls[urlToCheck].LastDetectedUrl = detectedUrl;
                                    _cachedUrls[urlToCheck].LastSuccessfulDetection = DateTime.Now;
                                }
                                else
                                {
                                    _cachedUrls.Add(
                                        urlToCheck, 
                                        new CachedData
                                        {
                                            LastDetectedUrl = detectedUrl,
                                            LastSuccessfulDetection = DateTime.Now
                                        });
                                }
                            }
                        }
                    }
                    else
                    {
                        LogLine("GetRedirectedUrl: LookupRedirect returned nothing, therefore we return with input param urlToCheck = " + urlToCheck);
                    }
                }
            }

            return resultUrl;
        }

        /// <summary>
        /// Returns the base url the server redirects to, the input url itself when it answers 200,
        /// or an empty string on any other status, missing header or exception.
        /// </summary>
        public static string LookupRedirect(string urlToTest, string proxyAddress, NetworkCredential proxyCredential, int timeoutInSec = 0)
        {
            // Init method-level returned value
            string detectedUrl = string.Empty;

            // Check if a redirection is installed
            HttpWebResponse webResponse = null;
            try
            {
                string pingFileName = @"/ping.asp";
                string pingUri = urlToTest + pingFileName;
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(pingUri);
                // Auto-redirect is off so the 301/302 response and its Location header reach this
                // code instead of being followed.
                webRequest.AllowAutoRedirect = false;
                webRequest.Method = "HEAD";
                if (timeoutInSec > 0)
                {
                    // Seconds are converted to milliseconds; 15 gives 15000. With 0 the default
                    // request timeout applies.
                    webRequest.Timeout = timeoutInSec * 1000;
                }
                if (!string.IsNullOrEmpty(proxyAddress))
                {
                    WebProxy webProxy = new WebProxy();
                    webProxy.Address = new Uri(@"http://" + proxyAddress);
                    if (proxyCredential != null)
                    {
                        webProxy.Credentials = proxyCredential;
                    }
                    else
                    {
                        webProxy.UseDefaultCredentials = true;
                    }
                    webRequest.Proxy = webProxy;
                }
                webResponse = (HttpWebResponse)webRequest.GetResponse();

                if (webResponse.StatusCode == HttpStatusCode.MovedPermanently ||
                    webResponse.StatusCode == HttpStatusCode.Found)
                {
                    // Redirected URL successfully computed.
                    string redirectUrl = webResponse.Headers["Location"];
                    if (!string.IsNullOrEmpty(redirectUrl))
                    {
                        LogLine("LookupRedirect: redirected uri found: " + redirectUrl);

                        int indexOfPingFileName = redirectUrl.IndexOf(pingFileName, StringComparison.OrdinalIgnoreCase);
                        if (indexOfPingFileName > 0)
                        {
                            detectedUrl = redirectUrl.Substring(0, indexOfPingFileName);
                        }
                    }
                }
                else if (webResponse.StatusCode == HttpStatusCode.OK)
                {
                    // In this case, no redirection is needed (because using a port that is not filtered by the firewall).
                    detectedUrl = urlToTest;
                }
            }
            catch (Exception e)
            {
                // GetResponse throws on 4xx/5xx statuses and timeouts, so those all end here with
                // an empty result.
                LogLine("LookupRedirect: exception caught when sending WebRequest:" + e.ToString());
            }

            // Make sure the webResponse stream is closed down
            try
            {
                if (webResponse != null)
                {
                    webResponse.Close();
                }
            }
            catch (Exception e)
            {
                LogLine("LookupRedirect: exception caught when closing WebRequest:" + e.ToString());
            }

            return detectedUrl;
        }

        /// <summary>
        /// Any file system error is logged and treated as caching allowed.
        /// </summary>
        private static bool AvoidRedirectCaching()
        {
            bool result = false;

            try
            {
                string fileName = @"C:\NoSesuRedirectCaching";
                if (File.Exists(fileName))
                {
                    LogLine("AvoidRedirectCaching: caching switched off due to file " + fileName);
                    result = true;
                }
            }
            catch (Exception e)
            {
                LogLine("AvoidRedirectCaching: exception caught:" + e.ToString());
            }

            return result;
        }
    }
}
