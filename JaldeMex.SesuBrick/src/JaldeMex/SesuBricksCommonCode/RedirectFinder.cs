/*
 * Finds the address a server redirects to and caches it per input address. GetRedirectedUrl first
 * serves a cached result younger than CacheDuration. Otherwise, under a single lock, it calls
 * LookupRedirect, which sends a HEAD request for the address plus /ping.asp without following
 * redirects, then reads a 301 or 302 Location header or treats a 200 as no redirect. A non-empty
 * result is stored unless a marker file switches caching off, and an empty result makes the caller
 * keep the original address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;


namespace JaldeMex.SesuBricksCommonCode
{
  /// <summary>
  /// SESU does now support providing multiple servers for clients to connect with
  /// Some proxies seem to block these "different" servers, i.e. the client does not get internet access
  /// Inside the cloud is "redirection server" listening to alternative urls like http port 80 which it redirects to these https servers
  /// This class finds these redirected URLs
  /// </summary>
  public static class RedirectFinder
  {

    #region constants and variables

    /// <summary>
    /// Optional logger receiving the log lines of this class
    /// </summary>
    internal static Action<string> RedirectLogger;

    /// <summary>
    /// Default Time-span for caching the last successfully determined url
    /// Setting this CacheDuration to 0 will switch the cache off
    /// </summary>
    public static TimeSpan CacheDuration = new TimeSpan(6, 0, 0);
    
    /// <summary>
    /// The last successfully determined url is stored in cache with key = original input url
    /// There is no limit in size but typically
    /// the input url does not change
    /// and we want to show the latest updates only (i.e. not the cached ones)
    /// each url goes with detection info
    /// </summary>
    private class CachedData
    {
      /// <summary>
      /// Time of the last successful lookup; InvalidateCache sets it to DateTime.MinValue so the
      /// entry counts as expired while its URL stays.
      /// </summary>
      public DateTime LastSuccessfulDetection;
      public string LastDetectedUrl;
    }

    /// <summary>
    /// Keyed by the input URL exactly as passed, compared ordinally, so variants differing in case
    /// or a trailing slash get separate entries.
    /// </summary>
    private static readonly Dictionary<string, CachedData> _cachedUrls = new Dictionary<string, CachedData>();
    private static readonly object _lockObject = new object();

    #endregion


    #region private methods

    /// <summary>
    /// Logs a singe line using provided logger
    /// </summary>
    /// <param name="line"></param>
    private static void LogLine(string line)
    {
      if (RedirectLogger != null)
      {
        RedirectLogger(line);
      }
    }

    /// <summary>
    /// Stores the content of the chache into a string
    /// </summary>
    /// <returns></returns>
    internal static string GetCacheContent()
    {
      var info = new StringBuilder(400);
      int count = 0;
      // Three lines per entry numbered by position, e.g. OriUrl0, Cached0, Time0; the time uses
      // the current culture's format and shows DateTime.MinValue for invalidated entries.
      lock (_cachedUrls)
      {
        foreach (var kvp in _cachedUrls)
        {
          info.Append("OriUrl" + count + ": " + kvp.Key.ToString() + "\n");
          info.Append("Cached" + count + ": " + kvp.Value.LastDetectedUrl.ToString() + "\n");
          info.Append("Time" + count + ": " + kvp.Value.LastSuccessfulDetection.ToString() + "\n");
          ++count;
        }
      }
      return info.ToString();
    }

    /// <summary>
    /// Forces new detection of url.
    /// This will not cause loss of cached urls itself but force new redirect detection the next time an url is asked for.
    /// If the new url can not be detected this will result in loss of all cached urls.
    /// </summary>
    internal static void InvalidateCache()
    {
      lock (_cachedUrls)
      {
        foreach (var kvp in _cachedUrls)
        {
          // also leave the detected url as carrier of information when content is printed out
          kvp.Value.LastSuccessfulDetection = DateTime.MinValue;
        }
      }
    }
    #endregion

    #region public methods


    /// <summary>
    /// Returns the url to use after following up max. 3 redirects of provided url to check
    /// (including https/http protocol switch)
    /// Uses a safety mechanism: in case of issues the originally provided urlToCheck is returned
    /// </summary>
    /// <param name="urlToCheck">the url we start the redirection with</param>
    /// <returns>the redirected url to use for access, or in case of any problemesthe input value urlToCheck, or string.empty</returns>
    public static string GetRedirectedUrl(string urlToCheck, string proxyAddress, NetworkCredential proxyCredential)
    {
      var urlToUse = urlToCheck;
      var findUrl = true;
      LogLine("GetRedirectedUrl: urlToCheck is " + urlToCheck);

      // first look into the cache; the cache itself is locked only for its reads and writes, not
      // for the lookup
      lock (_cachedUrls)
      {
        if (findUrl && _cachedUrls.ContainsKey(urlToCheck) && (DateTime.Now - _cachedUrls[urlToCheck].LastSuccessfulDetection < CacheDuration))
        {
          // A hit needs an age below CacheDuration: found at 08:00 with the 6-hour default, it is
          // used until just before 14:00. With CacheDuration zero no age qualifies, so every call
          // does a lookup.
          urlToUse = _cachedUrls[urlToCheck].LastDetectedUrl;
          findUrl = false;
          LogLine("GetRedirectedUrl: returning cached url " + urlToUse);
        }
      }

      if (findUrl)
      {
        // we allow parallel GetRedirectedUrl request(s) but do not want to do the same detection multiple times
        // ideally we look for a read write lock here because if there are multiple threads the detection is only needed once
        // after all the cache will definiitively contain it, or can be invalidated
        lock (_lockObject)
        {

          // A thread that waited for the lock does not check the cache again, so it repeats the
          // lookup; each lookup may wait up to 15 seconds for the response.
          var redirectUrl = LookupRedirect(urlToCheck, proxyAddress, proxyCredential, 15);

          // safetyguard: if LookupRedirect fails (because of connection issues), it returns a empty string (and not the original url)
          // in this case we also do return the original url as we don't want the complete SESU fail just because this detection threw some exception
          if (!string.IsNullOrEmpty(redirectUrl))
          {
            LogLine("GetRedirectedUrl: caching the url returned from LookupRedirect: " + redirectUrl);
            urlToUse = redirectUrl;

            // remember result in cache (if feature is not switched off)
            if (!AvoidRedirectCaching()) // we may switch off caching for different application tests
            {

              // An existing entry, such as an invalidated one, is updated in place, because
              // Dictionary.Add would throw on an existing key.
              lock (_cachedUrls)
              {
                if (_cachedUrls.ContainsKey(urlToCheck))
                {
                  _cachedUrls[urlToCheck].LastDetectedUrl = redirectUrl;
                  _cachedUrls[urlToCheck].LastSuccessfulDetection = DateTime.Now;
                }
                else
                {
                  _cachedUrls.Add(urlToCheck, new CachedData
                  {
                    LastDetectedUrl = redirectUrl,
                    LastSuccessfulDetection = DateTime.Now
                  });
                }
              }
            }
          }
          else
          {
            // safety guard
            LogLine("GetRedirectedUrl: LookupRedirect returned nothing, therefore we return with input param urlToCheck = "+urlToCheck);
          }

        } // object lock

      } // findUrl

      return urlToUse;
    }

    /// <summary>
    /// This call does the actual redirect url detection
    /// </summary>
    /// <param name="urlToTest"></param>
    /// <param name="proxyAddress"></param>
    /// <param name="proxyCredential"></param>
    /// <param name="timeoutInSec"></param>
    /// <returns></returns>
    public static string LookupRedirect(string urlToTest, string proxyAddress, NetworkCredential proxyCredential, int timeoutInSec = 0)
    {

      // an empty string is returned if no redirect url can be determined; the caller then falls back to the original url
      var redirectUrl = string.Empty;

      // The probe path is appended to the request and then stripped from the Location header, so a
      // redirect to X/ping.asp yields X.
      const string urlAppendix = @"/ping.asp";
      var urlForPing = urlToTest + urlAppendix;
      HttpWebResponse response = null;
      
      try
      {
        var request = (HttpWebRequest)WebRequest.Create(urlForPing);
        // Redirects must not be followed, otherwise the 301 or 302 response carrying the Location
        // header would never reach this code.
        request.AllowAutoRedirect = false;
        request.Method = @"HEAD";
        // Zero keeps the HttpWebRequest default timeout of 100 seconds.
        if (timeoutInSec > 0) request.Timeout = timeoutInSec * 1000;
        if (!string.IsNullOrEmpty(proxyAddress))
        {
          var webProxy = new WebProxy();
          webProxy.Address = new Uri("http://" + proxyAddress);
          if (proxyCredential != null)
          {
            webProxy.Credentials = proxyCredential;
          }
          else
          {
            webProxy.UseDefaultCredentials = true;
          }
          request.Proxy = webProxy;
        }

        response = (HttpWebResponse)request.GetResponse();
    
        if (response.StatusCode == HttpStatusCode.MovedPermanently || response.StatusCode == HttpStatusCode.Found)
        {
          //  The 301 Permanent Redirect and 302 Found redirection codes send the specific URL that you are looking for. You then need to access this URL. 
          var location = response.Headers["Location"];
          if (!string.IsNullOrEmpty(location))
          {
            LogLine("LookupRedirect: redirected uri found: " + location);
          
            // left out the "ping.asp" string at the end
            var substringEndPos = location.IndexOf(urlAppendix,StringComparison.OrdinalIgnoreCase);
            // A missing /ping.asp, or one at position 0, leaves the result empty, so the caller
            // falls back to the original URL.
            if (substringEndPos > 0)
            {
              redirectUrl = location.Substring(0, substringEndPos);
            }
          }
        }
        else if (response.StatusCode == HttpStatusCode.OK)
        {
          // 200 means no redirect, and the input URL itself, without /ping.asp, counts as the
          // detected one; any other status leaves the result empty.
          redirectUrl = urlToTest;
        }      
      }
      catch (Exception e)
      {
        // Error statuses such as 404 or 500 arrive here as WebException from GetResponse, as do
        // timeouts and name resolution failures, and all of them yield an empty result.
        LogLine("LookupRedirect: exception caught when sending WebRequest:"+e);
      }
      
      // Closing is guarded separately, so a failure there cannot discard an already determined
      // result.
      try
      {
      if (response != null)
      {
        response.Close();
      }
      }
      catch (Exception e)
      {
        LogLine("LookupRedirect: exception caught when closing WebRequest:"+e);
      }


      return redirectUrl;      
    }

    /// <summary>
    /// When files C:\NoSesuRedirectCaching exists we switch off caching
    /// It seems, caching is somehow interferring with automatiezz calling from main class. (start-up phase)
    /// </summary>
    /// <returns></returns>
    private static bool AvoidRedirectCaching()
    {
      var result = false;
      try
      {
    // Checked on every store, so creating or deleting the file takes effect at the next successful
    // lookup; an error while checking counts as caching on.
    string filenameCacheControl = "C:\\NoSesuRedirectCaching";
      if (File.Exists(filenameCacheControl))
      {
        LogLine("AvoidRedirectCaching: caching switched off due to file " + filenameCacheControl);
        result = true;
      } 
      }
      catch (Exception e)
      {
        LogLine("AvoidRedirectCaching: exception caught:"+e);
      }
      return result;
    }
    #endregion

  }
}
