using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using FlxDotNetClient;
using Microsoft.Win32;
using System.Xml.Serialization;

namespace JaldeMex.SesuBrick
{
	/// <summary>
	/// Queries the update notification service per product, version, culture and platform and maps
	/// client failures onto this library's exceptions. Disposing only drops the reference to the
	/// shared connection and does not close anything.
	/// </summary>
	public class SesuConnect : IDisposable
	{
		#region Field
		/// <summary>
		/// Cache of FlexConnect connections per product
		/// </summary>
		private readonly ConnectionCache connectionCache;
		/// <summary>
		/// Directory containing the partitions
		/// </summary>
		private DirectoryInfo dirStoragePath;
		/// <summary>
		/// Proxy description. Needed for using a proxy server.
		/// </summary>
		private ProxyDescription proxyDescription;
		/// <summary>
		/// FlexConnect connection
		/// </summary>		
        private IConnect iConnect = null;
		private bool bDispose = false;
        private bool _skipMultiPlatformUpdates = false;

        /// <summary>
        /// One lock object per product code, shared across all instances, so concurrent queries for
        /// the same product run one at a time while different products proceed in parallel. Entries
        /// are never removed, so the dictionary grows with each distinct product code seen.
        /// </summary>
        private static readonly Dictionary<Guid, object> productLocks = new Dictionary<Guid, object>();

        private static readonly string productionNotificationServerUrl = StringDecryptor.GetString(-1700214997);
        private static readonly string preproductionNotificationServerUrl = StringDecryptor.GetString(-1700215023);
        private static readonly string productionNotificationServerUrlTls10 = StringDecryptor.GetString(-1700215590);
        private static readonly string MultiPlatformUpdatesPlatform32Bit = StringDecryptor.GetString(-1700215420);
        private static readonly string MultiPlatformUpdatesPlatform64Bit = StringDecryptor.GetString(-1700215440);

        #endregion

        #region Ctors
        public SesuConnect(bool skipMultiPlatformUpdates = false)
        {
            this.SetSkipMultiPlatformUpdates(skipMultiPlatformUpdates);
            this.SetFncStoragePath(new DirectoryInfo(Constants.FncStoragePath));
            if (!FncStoragePath.Exists)
            {
                Directory.CreateDirectory(FncStoragePath.FullName);
            }
            iConnect = CreateFlexConnectIfNotExist(FncStoragePath.FullName);
            connectionCache = new ConnectionCache(this.FncStoragePath);
        }

        public SesuConnect(DirectoryInfo storagePath)
        {
            this.SetFncStoragePath(storagePath);
            if (!FncStoragePath.Exists)
            {
                Directory.CreateDirectory(FncStoragePath.FullName);
            }
            iConnect = CreateFlexConnectIfNotExist(FncStoragePath.FullName);
            connectionCache = new ConnectionCache(this.FncStoragePath);
        }

        /// <summary>
        /// Creates SesuConnect instance pointing to the default FlexConnect
        /// storage path.
        /// </summary>
        public SesuConnect()
            : this(new DirectoryInfo(Constants.FncStoragePath))
        {

        }
        #endregion

        #region Properties

        /// <summary>
        /// Get the FNC storage path
        /// </summary>
        public DirectoryInfo FncStoragePath
        {
            get { return dirStoragePath; }
        }
        void SetFncStoragePath(DirectoryInfo storagePath) { dirStoragePath = storagePath; }

        /// <summary>
        /// Gets or sets the Sesu proxy definition
        /// </summary>
        public ProxyDescription SesuProxyDescription
        {
            get { return proxyDescription; }
            set { proxyDescription = value; }
        }

        /// <summary>
        /// Initializes the FNC on the given storage path.
        /// </summary>
        private static IConnect CreateFlexConnectIfNotExist(string storagePath)
        {
            try
            {
                return ConnectFactory.GetConnect(ClientSettings.Features, storagePath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool SkipMultiPlatformUpdates
        {
            get
            {
                return _skipMultiPlatformUpdates;
            }
        }
        void SetSkipMultiPlatformUpdates(bool skipMultiPlatformUpdates) { _skipMultiPlatformUpdates = skipMultiPlatformUpdates; }


        public string Version
        {
            get
            {
                if (null == iConnect)
                {
                    return "-1.-1.-1 [Unknown]";
                }
                return iConnect.Version;
            }
        }
        public string ClientId
        {
            get
            {
                if (null == iConnect)
                {
                    return "Unknown id";
                }
                return ((FlxConnectClient.IClient)iConnect).ClientId;
            }
        }
        public string StoragePath
        {
            get
            {
                if (null == iConnect)
                {
                    return "StoragePath Unknown";
                }
                return iConnect.StoragePath;
            }
        }
	    #endregion // Properties
	
		/// <summary>
		/// Cleans up unmanaged resources held by an instance of this class
		/// </summary>
		/// <seealso cref="IDisposable.Dispose"/>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		} // end Dispose()
		
		/// <summary>
		/// Cleans up unmanaged resources held by an instance of this class
		/// </summary>
		/// <param name="disposing">
		/// Indicates if method is called by user code or by the framework.
		/// Can be set to False, if called by the framework GC mechnism
		/// </param>
		/// <remarks>
		/// Normally, this method is called twice.  The first time from
		/// code that is explicity used and successfully executes the Dispose call,
		/// e.g. using a using statement.  The
		/// second time from the framework finalization routine.
		/// To signal that the object has been previously disposed, set the handle
		/// field to a null value.
		/// </remarks>
		protected virtual void Dispose( bool disposing )
		{
			if (bDispose)
			    return;
			
            // Release managed and unmanaged resources, holded by this object
			if (disposing && null != iConnect)
			{
				iConnect = null;
			}
			bDispose = true;   // tell the class, that dispose is done
		} // end Dispose()

		#region Methods
        /// <summary>
        /// Notification for all updates available for the specified 
        /// product and version, using defaults: production server, U.S. English language, 
        /// and platform detection.
        /// </summary>
        /// <param name="productCode">
        /// The Guid is a unique identifier for a product.
        /// </param>
        /// <param name="productVersion">
        /// The version of the product specified in the form of [x.x.x] where x digits 0-999 in each position.
        /// example : 1.2.3      
        /// </param>
        /// <returns>
        /// List of updates for the product.
        /// 
        /// Each update holds the information for the update files(s) to download,
        /// including the URLs pointing to the update files ready for download.
        /// 
        /// One update may contain more than one file or instructions on
        /// downloading multiple files.
        /// </returns>
        public Collection<ISesuUpdate> GetUpdates(Guid productCode, string productVersion)
        {
            return GetUpdates(productCode, productVersion, NotificationServer.Production, new System.Globalization.CultureInfo(0x409), Platform.DetectAutomatically);
        }

        /// <summary>
        /// Notification for all updates available for the specified 
        /// product and version, using English as language and platform detection.
        /// </summary>
        /// <param name="productCode">
        /// The Guid is a unique identifier for a product.
        /// </param>
        /// <param name="productVersion">
        /// The version of the product specified in the form of [x.x.x] where x digits 0-999 in each position.
        /// example : 1.2.3      
        /// </param>
        /// <param name="notificationServer">
        /// The server used to receive notifications.
        /// </param>
        /// <returns>
        /// List of updates for the product.
        /// 
        /// Each update holds the information for the update files(s) to download,
        /// including the URLs pointing to the update files ready for download.
        /// 
        /// One update may contain more than one file or instructions on
        /// downloading multiple files.
        /// </returns>
        public Collection<ISesuUpdate> GetUpdates(Guid productCode, string productVersion, NotificationServer notificationServer)
        {
            return GetUpdates(productCode, productVersion, notificationServer, new System.Globalization.CultureInfo(0x409), Platform.DetectAutomatically);
        }

        /// <summary>
        /// Notification for all updates available for the specified 
        /// product, version and culture information, using the default platforms.
        /// </summary>
        /// <param name="productCode">
        /// The Guid is a unique identifier for a product.
        /// </param>
        /// <param name="productVersion">
        /// The version of the product specified in the form of [x.x.x] where x digits 0-999 in each position.
        /// example : 1.2.3      
        /// </param>
        /// <param name="notificationServer">
        /// The server used to receive notifications.
        /// </param>
        /// <param name="cultureInfo">
        /// Culture Information used to specify the language of the 
        /// notification from the server.  Use ENGLISH_US to specify U.S. English.
        /// </param>
        /// <returns>
        /// List of updates for the product.
        /// 
        /// Each update holds the information for the update files(s) to download,
        /// including the URLs pointing to the update files ready for download.
        /// 
        /// One update may contain more than one file or instructions on
        /// downloading multiple files.
        /// </returns>
        public Collection<ISesuUpdate> GetUpdates(Guid productCode, string productVersion, NotificationServer notificationServer, System.Globalization.CultureInfo cultureInfo)
        {
            return GetUpdates(productCode, productVersion, notificationServer, cultureInfo, Platform.DetectAutomatically);
        }

        /// <summary>
        /// Notification for all updates available for the specified 
        /// product, version, culture information, and platform.
        /// </summary>
        /// <param name="productCode">
        /// The Guid is a unique identifier for a product.
        /// </param>
        /// <param name="productVersion">
        /// The version of the product specified in the form of [x.x.x] where x digits 0-999 in each position.
        /// example : 1.2.3      
        /// </param>
        /// <param name="notificationServer">
        /// The server used to receive notifications.
        /// </param>
        /// <param name="cultureInfo">
        /// Culture Information used to specify the language of the 
        /// notification from the server.  Use ENGLISH_US to specify U.S. English.
        /// </param>
        /// <param name="platform">
        /// Platform of the product like 32bit, 64bit or using platform detection.
        /// The release train platform must MATCH very strictly, meaning that a 64-bit update
        /// cannot be delivered to a PC telling it is a 32-bit version.  Auto-detection eases this.
        /// </param>
        /// <returns>
        /// List of updates for the product.
        /// 
        /// Each update holds the information for the update files(s) to download,
        /// including the URLs pointing to the update files ready for download.
        /// 
        /// One update may contain more than one file or instructions on
        /// downloading multiple files.
        /// </returns>
        public Collection<ISesuUpdate> GetUpdates(Guid productCode, string productVersion, NotificationServer notificationServer, System.Globalization.CultureInfo cultureInfo, Platform platform)
        {
            Collection<ISesuUpdate> mpupdates;
            // The "B" format gives the braced form with lowercase hex, so ToUpper yields e.g.
            // "{0A1B...}" in upper case. ToUpper uses the invariant culture so the id does not
            // vary with the machine's locale.
            string     fncProductId    = productCode.ToString("B").ToUpper(CultureInfo.InvariantCulture);
            string     fncProductVers  = GetFncProductVersion(productVersion);
            string     fncCultureId    = GetFncProductCultureName(cultureInfo);
            string	   fncPlatform     = GetFncProductPlatformName(platform);

            // Check for mocking call
            if (GetServerUrl(notificationServer).Equals("localhostMock", StringComparison.InvariantCultureIgnoreCase))
            {
                return NotificationUpdate.CreateUpdates(productCode, productVersion);
            }


            mpupdates = new Collection<ISesuUpdate>();
            
		    try
		    {
                object productLock;

                // The outer lock only guards the dictionary lookup and insertion. It is released
                // before the per-product lock is taken, so a slow query for one product does not
                // block lookups for others.
                lock (productLocks)
                {
                    if (productLocks.ContainsKey(productCode))
                    {
                        productLock = productLocks[productCode];
                    }
                    else
                    {
                        productLock = new object();
                        productLocks.Add(productCode, productLock);
                    }
                }

                lock (productLock)
                {
                    // When multi-platform updates are skipped, mpupdates stays empty and the
                    // method returns an empty collection without contacting the server.
                    if (!SkipMultiPlatformUpdates)
                    {
                        
                        // First try to retrieve multiplatform datagrams
                        try
                        {
                            mpupdates = GetMultiPlatformUpdatesFromFNC(fncProductId, fncProductVers, fncCultureId, fncPlatform, notificationServer);
                        }
                        catch (Exception ex1)
                        {
                            Logger.LogError("Exception during version retrieval: " + ex1.GetType() + "Message: " + ex1.Message);
                            // Errors whose message mentions an unknown platform or a server error
                            // number are logged and swallowed, leaving mpupdates empty. Any other
                            // exception is rethrown to the outer handlers below. This depends on
                            // the exact wording of the client's messages.
                            if (!ex1.Message.Contains("Unknown platform"))
                                if (!ex1.Message.Contains("Server responded with error number"))
                                    throw;
                        }
                    }

                    Logger.LogInfo("Multiplatform updates fetched: " + mpupdates.Count.ToString());
                }

		    }
            catch(ServerErrorResponseException serverError)
            {
                if(serverError.StatusInformation != null)
                {
                    foreach(IStatusInformation statusInfo in serverError.StatusInformation)
                    {
                        // Only the first status entry is examined, because every case throws.
                        switch (statusInfo.Code)
                        {
                            case MessageStatusCode.VersionNotFound:
                                
                                throw new InvalidProductVersionException(productCode, productVersion, serverError);
                               
                            case MessageStatusCode.ProductNotFound:
                                throw new InvalidProductCodeException(productCode, serverError);
                                
                            case MessageStatusCode.LanguageNotSupported:
                                throw new NotSupportedCultureException(cultureInfo, serverError);
                               

                            default:
                                throw new UnknownSesuException(serverError);
                                
                        }
                    }
                }

                // Reached when the server error carries no status information.
                throw new UnknownSesuException(serverError);
            }
            catch(ServerResponseException connectError)
            {
                Logger.LogError(connectError.Message);
                throw new NoConnectionException(GetServerUrl(notificationServer), connectError);

            }
            catch (InvalidProductLanguageException invalidLanguageException)
            {
                if ((int)invalidLanguageException.ErrorCode == 0x60000001)
                {
                    throw new NotSupportedCultureException(cultureInfo, invalidLanguageException);
                }
                else
                {
                    throw new UnknownSesuException(invalidLanguageException);
                }
            }
            catch(ExternalCommException externalCommException)
            {
                Logger.LogError("GetUpdates() [enter, FNC] Caught ExternalCommException: " + externalCommException.Message);
                if(externalCommException.Message.Contains("A socket operation was attempted to an unreachable network"))
                {
                    throw new NoConnectionException(GetServerUrl(notificationServer), externalCommException);
                }
                else
                {
                    throw new UnknownSesuException(externalCommException);
                }
               
            }
            catch (COMException comException)
            {
                Logger.LogError("FNC exception: " + comException.Message);

				// Rebases the HRESULT onto the facility base, so 0x800432C9 becomes 13001. The
				// long subtraction avoids sign problems with the negative int ErrorCode.
				var error = (int)(comException.ErrorCode - 0x80040000L);

				Logger.LogError(string.Format("GetUpdates() [enter, FNC] Caught COMException - ErrorCode:{0} (as ResourceId: {1}) ", comException.ErrorCode, error));

				
                switch (error)
                {
                    case 13001:
                        Logger.LogError("GetUpdates() [FNC] MESSAGE_STATUS_PRODUCT_NOT_FOUND");
                        // mpupdates can only be non-empty if the exception came after the fetch
                        // assigned it. Here that means after the lock block, so in practice this
                        // throws.
                        if(mpupdates.Count == 0)
                        {
                            throw new InvalidProductCodeException(productCode, comException);
                        }
                        break;

                    case 13003:
                        Logger.LogError("GetUpdates() [FNC] MESSAGE_STATUS_VERSION_NOT_FOUND");
                        if (mpupdates.Count == 0)
                        {
                            throw new InvalidProductVersionException(productCode, productVersion, comException);
                        }
     
                        break;


					case 13033:
                        Logger.LogError("GetUpdates() [FNC] PRODUCT_STATUS_NOT_PUBLISHED");
						throw new UnknownSesuException(comException);

					default:
						throw new UnknownSesuException(comException);
						
                }
            }
               
            return mpupdates;
        }

        /// <summary>
        /// Get updates from FNC
        /// </summary>
        /// <param name="fncProductId">The guid of the product, to look it up in the FNC</param>
        /// <param name="fncProductVers">String containing the version to look for, to fetch it from the FNC</param>
        /// <param name="fncCultureId">Culture id</param>
        /// <param name="fncPlatform">Plattform (like 32/64 bit)</param>
        /// <param name="notificationServer">Server to use for checking</param>
        /// <returns>Found products</returns>
        Collection<ISesuUpdate> GetMultiPlatformUpdatesFromFNC(string fncProductId, 
                                                               string fncProductVers, 
                                                               string fncCultureId,
                                                               string fncPlatform,
                                                               NotificationServer notificationServer)
        {
            IProduct iProduct;
            IConnect iConnect;
            try
            {
                // The connection is looked up per product, version and culture. If the client
                // reports the error code checked below, that is mapped to a connection failure
                // against the registry-configured server, even if another server was requested.
                iConnect = connectionCache.GetOrCreateConnect(new Guid(fncProductId), fncProductVers, fncCultureId);
            }
            catch (PublicConnectException connectException)
            {
                Logger.LogError("Exception saying FNC is busy...");
                Logger.LogError(connectException.Message);
                Logger.LogError("\tError code: " + connectException.Code.ToString());
                if ((int)connectException.ErrorCode == 0x73000093)
                {
                    Logger.LogError("Throwing an exception!");
                    throw new NoConnectionException(GetServerUrl(NotificationServer.FromRegistry), connectException);
                }
                else
                {
                    throw new UnknownSesuException(connectException);
                }
            }

            // Products are registered with the client on first use only. Later calls reuse the
            // stored registration, so version, culture and platform passed then are not re-applied
            // to an existing product.
            if (((FlxConnectClient.IClient)iConnect).GetProduct(fncProductId) == null)
            {
                iProduct = ((FlxConnectClient.IClient)iConnect).RegisterProduct(fncProductId, fncProductVers, fncCultureId, fncPlatform);
            }
            else
            {
                iProduct = ((FlxConnectClient.IClient)iConnect).GetProduct(fncProductId);
            }

            // Set the notification server
            iProduct.NotificationServer = GetServerUrl(notificationServer);
            iProduct.Comm.ProxyUseDefaultCredentials = true;
            if (SesuProxyDescription != null)
            {
                iProduct.Comm.ProxyServer = SesuProxyDescription.ProxyAddress;
                iProduct.Comm.ProxyCredentials = SesuProxyDescription.ProxyCredential; // Should not be needed, but use it if there is one
            }

            // Get notification from server			
            List<INotification> collN = iProduct.NotificationCollectionCreate(true);
            if (collN != null)
            {
                Logger.LogInfo(string.Format("Received {0} notifications from the server for product {1},{2},{3} from {4}", collN.Count, fncProductId, fncProductVers, fncCultureId, iProduct.NotificationServer));
            }

            Collection<ISesuUpdate> mpupdates = new Collection<ISesuUpdate>();

            // A null result gives an empty collection. Notifications that are not updates are
            // skipped.
            foreach (INotification inotif in collN ?? new List<INotification>())
            {
                INotificationUpdate notificationUpdate = inotif as INotificationUpdate;
                if (notificationUpdate != null)
                {
                    mpupdates.Add(new MultiPlatformUpdate(notificationUpdate, this, notificationServer));
                    
                }
            }
            return mpupdates;

        }
        #region Helpers
        /// <summary>
        /// Get the FNC culture id for a given culture
        /// </summary>
        /// <param name="cultureInfo">Culture information containing the culture</param>
        /// <returns>string containing culture id</returns>
        private static string GetFncProductCultureName(CultureInfo cultureInfo)
        {
            if(cultureInfo == null)
            {
                throw new System.ArgumentNullException("cultureInfo", "Culture passed to the sesu brick was null.");
            }
            // The server receives the numeric LCID as text, e.g. "1033" for en-US (0x409).
            return cultureInfo.LCID.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Get the FNC version for the given version string
        /// </summary>
        /// <param name="productVersion"></param>
        /// <returns></returns>
        private static string GetFncProductVersion(string productVersion)
        {
            if(productVersion == null)
            {
                throw new System.ArgumentNullException("productVersion", "Product version passed to the SesuBrick was null.");
            }
            return productVersion;
        }


        /// <summary>
        /// Get the server url depending on the notification server
        /// </summary>
        /// <param name="notificationServer">Notification server to get url for</param>
        /// <returns>string containing url</returns>
        public static string GetServerUrl(NotificationServer notificationServer)
        {
            string serverURL = productionNotificationServerUrl;

            switch (notificationServer)
            {
                case NotificationServer.Production:
                    serverURL = productionNotificationServerUrl;
                    break;

                case NotificationServer.Preproduction:
                    serverURL = preproductionNotificationServerUrl;
                    break;

                case NotificationServer.SupportingTls10:
                    serverURL = productionNotificationServerUrlTls10;
                    break;

                case NotificationServer.FromRegistry:
                    // Get the url from the registry
                    try
                    {

                        // The 32-bit registry view is used, so on 64-bit Windows the value is read
                        // from the WOW6432Node branch.
                        using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))

                        using (RegistryKey regkeyValues = localKey.OpenSubKey(Constants.RegistryKeyApplicationSesuFull, false))
                        {
                            if (regkeyValues != null)
                            {
                                // Only the three known server strings are accepted, compared
                                // case-insensitively. A missing value defaults to production, and
                                // any other value is logged and replaced by production. If the key
                                // itself is missing, production is kept from the initial
                                // assignment.
                                String url = regkeyValues.GetValue("NotificationServerURL", productionNotificationServerUrl).ToString();
                                if (url.Equals(preproductionNotificationServerUrl, StringComparison.OrdinalIgnoreCase) ||
                                    url.Equals(productionNotificationServerUrlTls10, StringComparison.OrdinalIgnoreCase) ||
                                    url.Equals(productionNotificationServerUrl, StringComparison.OrdinalIgnoreCase))
                                {
                                    serverURL = url;
                                }
                                else
                                {
                                    Logger.LogError("NotificationServerURL specified in registry is invalid: " + url);
                                    serverURL = productionNotificationServerUrl;
                                }
                            }
                        }


                    }
                    catch (System.Security.SecurityException securityException)
                    {
                        Logger.LogError("Did not have license rights to access the registry for looking up FromRegistry NotificationServerURL");
                        Logger.LogError("SOFTWARE\\JaldeMex\\Sesu, NotificationServerURL: " + securityException.Message);
                        serverURL = productionNotificationServerUrl;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Unknown exception when accessing the registry for looking up FromRegistry NotificationServerURL");
                        Logger.LogError("Exception type 1: " + ex.GetType() + "Message: " + ex.Message);
                        serverURL = productionNotificationServerUrl;
                    }

                    break;

                default:
                    serverURL = productionNotificationServerUrl;
                    break;


            }

            return serverURL;
        }

        /// <summary>
        /// Get the FNC platform name from a given platform (used for ordering diferrent version such as 64-bit
        /// </summary>
        /// <param name="platform">Platform to get the name for</param>
        /// <returns>Platform name as string</returns>
        private static string GetFncProductPlatformName(Platform platform)
        {
            switch (platform)
            {
                case Platform.Windows32Bit:
                    return MultiPlatformUpdatesPlatform32Bit;

                case Platform.Windows64Bit:
                    return MultiPlatformUpdatesPlatform64Bit;

                // A null platform leaves platform detection to the notification client.
                case Platform.DetectAutomatically:
                    // to let FlxConnect detect automatically
                    return null;

                default:
                    // to let FlxConnect detect automatically
                    return null;
            }
        }
        #endregion
        #endregion // Methods
    }
}
