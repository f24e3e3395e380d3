using System;

namespace JaldeMex.SesuDataCollectorBrick
{
    /// <summary>
    /// Redirect helper
    /// </summary>
    public static class RedirectHelperForDataCollector
    {
        /// <summary>
        /// Set the logger which will allow tracing in RedirectHelper.cs file
        /// </summary>
        public static void SetRedirectLogger(Action<string> logger)
        {
            // Sets a process-wide static logger; the last caller wins, and passing null turns
            // tracing off.
            JaldeMex.SesuBricksCommonCode.RedirectFinder.RedirectLogger = logger;
        }

        /// <summary>
        /// Calls JaldeMex.SesuBricksCommonCode.RedirectFinder.GetCacheContent method to get
        /// a debug text representing the cache contents
        /// </summary>
        public static string GetCacheContent()
        {
            // The text lists each entry's original url, cached url and detection time, numbered by
            // row.
            return JaldeMex.SesuBricksCommonCode.RedirectFinder.GetCacheContent();
        }

        /// <summary>
        /// Calls JaldeMex.SesuBricksCommonCode.RedirectFinder.InvalidateCache method to invalidate all entries in the cache
        /// </summary>
        public static void InvalidateCache()
        {
            // Entries are kept but marked stale, so each url is looked up again on its next
            // request.
            JaldeMex.SesuBricksCommonCode.RedirectFinder.InvalidateCache();
        }
    }
}
