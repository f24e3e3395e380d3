namespace JaldeMex.SoftwareUpdate
{
    using System.Net;

    /// <summary>
    /// Settings for the connections the program makes to its servers.
    /// </summary>
    public static class InternetUtilities
    {
        /// <summary>
        /// Adds TLS 1.2 to the protocols that outgoing connections of this process may use.
        /// </summary>
        public static void EnableTls12()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Whether the production update server answers, through the proxy of the settings. Any
        /// HTTP answer counts; no connection, name resolution or timeout means not reachable.
        /// </summary>
        /// <param name="warning">the text of an unexpected failure, else empty</param>
        public static bool IsProductionFncServerReachable(out string warning)
        {
            warning = string.Empty;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(JaldeMex.SesuBrick.Constants.ProductionFncUrl);
                request.Method = "HEAD";
                request.Timeout = 30000;
                JaldeMex.SesuBrick.ProxyDescription proxy = RegistryUtilities.GetProxyDescription();
                if (proxy != null && !string.IsNullOrEmpty(proxy.ProxyAddress))
                {
                    request.Proxy = new WebProxy(proxy.ProxyAddress) { Credentials = proxy.ProxyCredential };
                }
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    ex.Response.Close();
                    return true;
                }
                Global.Log.Info("IsProductionFncServerReachable: " + ex.Status + ", " + ex.Message);
                return false;
            }
            catch (System.Exception ex)
            {
                warning = ex.GetType().Name + ": " + ex.Message;
                Global.Log.Warn("IsProductionFncServerReachable: unexpected failure", ex);
                return false;
            }
        }
    }
}
