/*
 * Public pass-throughs to RedirectFinder's internal cache members, so code that cannot reach those
 * members can list or expire the redirect cache.
 */
using JaldeMex.SesuBricksCommonCode;


namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// This class is used to expose internal library functions to callers inside this module
    /// </summary>
    public static class RedirectHelperForSesuBrick
    {
        /// <summary>
        /// Calls internal function to retrieve cache information as string  
        /// </summary>
        /// <returns></returns>
        public static string GetCacheContent()
        {
            return RedirectFinder.GetCacheContent();
        }

        /// <summary>
        /// Calls internal function to invalidate the redirect cache content.
        /// (See more detailed description in RedirectFinder class)
        /// </summary>
        public static void InvalidateCache()
        {
            // Entries are only marked expired, not removed, so GetCacheContent still lists them
            // with their old URL.
            RedirectFinder.InvalidateCache();
        }
    }
}
