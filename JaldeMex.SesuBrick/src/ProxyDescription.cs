using System.Net;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Defines a proxy to be used for connection
    /// </summary>
    public class ProxyDescription
    {
        /// <summary>
        /// Both values are plain settable fields with no validation, so null means unset.
        /// </summary>
        private string _proxyAddress;
        private NetworkCredential _proxyCredential;

        /// <summary>
        /// Address of the Proxy
        /// </summary>
        public string ProxyAddress
        {
            get { return _proxyAddress; }
            set { _proxyAddress = value; }
        }

        /// <summary>
        /// Proxy Credentials
        /// </summary>
        public NetworkCredential ProxyCredential
        {
            get { return _proxyCredential; }
            set { _proxyCredential = value; }
        }
    }
}
