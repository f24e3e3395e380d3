using System;
using System.Globalization;
using System.Net;
using FlxConnectClient;
using FlxDotNetClient;
using Microsoft.Win32;

namespace JaldeMex.SesuDataCollectorBrick
{
    /// <summary>
    ///     Data collection and task scheduling.
    /// </summary>
    public class SesuDataCollectorProfile
    {
        #region Fields

        #region ProductionFncUrl
        /// <summary>
        ///     Production Functional Customer Notification (FNC) URL.
        /// </summary>
        public static readonly string ProductionFncUrl = StringResolver.GetString(-968793755);

        #endregion

        #region PreProductionFncUrl

        /// <summary>
        ///     Pre-Production Functional Customer Notification (FNC) URL.
        /// </summary>
        public static readonly string PreProductionFncUrl = StringResolver.GetString(-968793713);

        #endregion

        #region FncUrlRegistryKeyName

        /// <summary>
        ///     Name of the registry key that holds FNC information.
        /// </summary>
        public static readonly string FncUrlRegistryKeyName = StringResolver.GetString(-968793822);

        #endregion

        #region FncUrlRegistryValueName

        /// <summary>
        ///     Name of the registry value that contains the FNC Server.
        /// </summary>
        public static readonly string FncUrlRegistryValueName = StringResolver.GetString(-968793739);

        #endregion
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Constructor that start profiler
        /// </summary>
        /// <param name="connect">Internal Notification</param>
        /// <param name="productCode">Brick product code, could be found in Plan PLM</param>
        /// <param name="productVersion">Brick product version  (ex: v2.3.0)</param>
        /// <param name="proxyAddress">Address of the proxy server</param>
        /// <param name="proxyCredential">Credential to access by a proxy</param>
        internal SesuDataCollectorProfile(IConnect connect, Guid productCode, string productVersion, string proxyAddress = null, NetworkCredential proxyCredential = null)
        {
            #region Set product

            _productVersion = productVersion;
            _proxyAddress = proxyAddress;
            _proxyCredential = proxyCredential;

            // The GUID is formatted with a fixed format string and upper-cased with the invariant
            // culture, so the code does not depend on the machine's locale.
            _productCode = productCode.ToString(StringResolver.GetString(-968793814)).ToUpper(CultureInfo.InvariantCulture);

            #endregion

            #region Start Profile

            _connect = connect;
            #endregion
            #region Connecting
            // Registration happens during construction, so _product is set before any public
            // method can run.
            _Connecting(_productCode, _productVersion);
            #endregion
        }
        #endregion Constructors

        #region Methods

        #region _Connecting
        private void _Connecting(string productCode, string productVersion)
        {
            #region Re-Register IProduct on disconnection from Internal Notification

            // Any existing registration of this code is removed first, so registering again never
            // leaves two entries for the same product.
            if (_connect.GetProduct(productCode) != null)
                _connect.UnregisterProduct(_connect.GetProduct(productCode));

            #endregion

            #region Register product 

            // Notification server, demographics and proxy settings are applied to each new product
            // object. _Connecting therefore has to set them again every time it runs.
            _product = _connect.RegisterProduct(productCode, productVersion);

            #endregion

            #region Set profile of Internal Notification API

            // FNC server url
            _product.NotificationServer = GetServerUrl();
            // No user information  
            _product.Profile.DemographicsAllowed = false;
            // User have proxy
            _product.Comm.ProxyUseDefaultCredentials = true;
  
            // Proxy Address, if not set null or empty
            _product.Comm.ProxyServer = _proxyAddress;
            // Proxy Credential(username et password for authentication), does not use defaut cridentation
            _product.Comm.ProxyCredentials = _proxyCredential;

            #endregion
        }
        #endregion

        #region GetServerUrl
        /// <summary>
        ///     Method that gives the Internal Notification server URL.
        /// </summary>
        /// <returns>The server URL</returns>
        public static string GetServerUrl()
        {
            // First search server URL inside registry
            string fncUrl = ProductionFncUrl;
            // Any failure reading the registry, such as missing access rights, falls back to the
            // production URL.
            try
            {
                // The 32-bit registry view is read, so on 64-bit Windows the key is looked up
                // under the 32-bit node.
                using (
                    RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey fncKey = localKey.OpenSubKey(FncUrlRegistryKeyName))
                    if (fncKey != null)
                        fncUrl = fncKey.GetValue(FncUrlRegistryValueName, ProductionFncUrl).ToString();
            }
            catch (Exception)
            {
                fncUrl = ProductionFncUrl;
            }

            return fncUrl;
        }
        #endregion
        #region CreateProfileData

        /// <summary>
        ///     Create a profile data.
        /// </summary>
        /// <param name="group">The data section name.</param>
        /// <param name="name">The data name.</param>
        /// <param name="value">The data value.</param>
        /// <remarks>
        ///     <para>
        ///         The group/section name has a maximum length of 50 characters.
        ///         The name of the data (name) has a maximum length of 50.
        ///         Data values have a length limit of 2000 characters.
        ///     </para>
        /// </remarks>
        /// <exception cref="System.ArgumentNullException">
        ///     The group name or the name of the data to insert are null or empty.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        ///     The group/section name have a length limit of 50
        /// </exception>
        /// <exception cref="System.ArgumentException">
        ///     The data name (name) have a length limit of 50
        /// </exception>
        public void CreateProfileData(string group, string name, string value)
        {
            _CheckedGroup(group);
            _CheckedName(name);

            // Missing values are replaced with a default. Values longer than 2000 characters are
            // cut to 2000 instead of being rejected.
            if (string.IsNullOrEmpty(value))
                value = StringResolver.GetString(-968793643);
            else if(value.Length > MaxProfileDataValueLength)
                value = value.Substring(0, MaxProfileDataValueLength);

            CreateProfileDataUnsafe(group, name, value);
        }
        #endregion CreateProfileData
        #region CreateProfileDataUnsafe
        /// <summary>
        ///     Creation of profile data
        /// </summary>
        /// <param name="group">The data section name</param>
        /// <param name="name">The data name</param>
        /// <param name="value">The data value</param>
        /// <remarks>
        ///     <para>The group/section name has a maximum length of 50 characters</para>
        ///     <para>The name of the data (name) has a maximum length of 50</para>
        ///     <para>The value of the data has no limit in length.</para>
        /// </remarks>
        public void CreateProfileDataUnsafe(string group, string name, string value)
        {
            // This performs no checks; length limits are left entirely to the caller.
            _product.Profile.SetItem(group, name, value);
        }

        #endregion
        #region GetProfileDataValue

        /// <summary>
        ///     Get the value of a profile data
        /// </summary>
        /// <param name="group">The data section name</param>
        /// <param name="name">The data name</param>
        /// <returns>The value of data name</returns>
        /// <exception cref="System.ArgumentNullException">Group/Name is null or empty</exception>
        public string GetProfileDataValue(string group, string name)
        {
            _CheckedGroup(group);
            _CheckedName(name);

            return _product.Profile.GetItem(group, name);
        }

        #endregion GetDataProfile
        #region UploadProfileData

        /// <summary>
        ///     Upload profile data.
        ///     If upload all is false, only settings, telemetry and demographics information,
        ///     established by the technology and product, are allowed.
        /// </summary>
        /// <param name="uploadAll">
        ///     Upload all the profile data. If false, only settings, telemetry and demographics information,
        ///     established by the technology and product, are allowed.
        /// </param>
        public void UploadProfileData(bool uploadAll = false)
        {
            // The product is unregistered and registered again before each upload, so the server
            // and proxy settings are applied fresh.
            _Connecting(_productCode, _productVersion);

            _product.Profile.Upload(uploadAll);
        }

        #endregion UploadProfileData
        #region RemoveProfileDataGroup

        /// <summary>
        ///     Remove a data section
        /// </summary>
        /// <param name="group">The data section name</param>
        /// <exception cref="System.ArgumentNullException">Group is null or empty</exception>
        public void RemoveProfileDataGroup(string group)
        {
            _CheckedGroup(group);

            _product.Profile.RemoveGroup(group);
        }

        #endregion RemoveProfileDataGroup
        #region RemoveProfileDataValue

        /// <summary>
        ///     Remove a profile data
        /// </summary>
        /// <param name="group">The data section name</param>
        /// <param name="name">The data name</param>
        /// <exception cref="System.ArgumentNullException">Group/Name is null or empty</exception>
        public void RemoveProfileDataValue(string group, string name)
        {
            _CheckedGroup(group);
            _CheckedName(name);

            _product.Profile.RemoveItem(group, name);
        }

        #endregion RemoveProfileDataValue
        #region _CheckedGroup
        /// <summary>
        /// Check the group argument
        /// </summary>
        /// <param name="group">The data section name</param>
        /// <exception cref="System.ArgumentNullException">Group is null or empty</exception>
        /// <exception cref="System.ArgumentException">
        ///     Maximum length of 50 characters
        /// </exception>
        private void _CheckedGroup(string group)
        {
            if (string.IsNullOrEmpty(group))
                throw new ArgumentNullException(StringResolver.GetString(-968793662), StringResolver.GetString(-968793603));

            // The limit is 50 characters. A group of exactly 50 characters is accepted.
            if (group.Length > 50)
                throw new ArgumentException(StringResolver.GetString(-968794098) + group + StringResolver.GetString(-968794064) + 50 + StringResolver.GetString(-968794073));
        }
        #endregion _CheckGroup
        #region _CheckedName
        /// <summary>
        /// Check the name argument
        /// </summary>
        /// <param name="name">The data name</param>
        /// <exception cref="System.ArgumentNullException">Name is null or empty</exception>
        /// <exception cref="System.ArgumentException">
        ///     Maximum length of 50 characters
        /// </exception>
        private void _CheckedName(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(StringResolver.GetString(-968794036), StringResolver.GetString(-968793603));

            // Same 50-character rule as for group names.
            if (name.Length > 50)
                throw new ArgumentException(StringResolver.GetString(-968794041) + name + StringResolver.GetString(-968794064) + 50 + StringResolver.GetString(-968794073));
        }
        #endregion _CheckName

        #endregion Methods

        #region [naming] _connect
        /// <summary>
        /// Internal Notification API
        /// </summary>
        private IConnect _connect { get; set; }
        #endregion [naming] _connect
        #region [naming] _product
        /// <summary>
        /// Set profile with Internal Notification API
        /// </summary>
        private IProduct _product { get; set; }
        #endregion [naming] _product
        #region  [naming] _productCode
        private string _productCode { get; set; }
        #endregion  [naming] _productCode
        #region [naming] _productVersion
        private string _productVersion { get; set; }
        #endregion [naming] _productVersion
        #region [naming] _proxyAddress
        private string _proxyAddress { get; set; }
        #endregion [naming] _proxyAddress
        #region [naming] _proxyCredential
        private NetworkCredential _proxyCredential { get; set; }
        #endregion [naming] _proxyCredential


        /// <summary>
        /// Maximum number of characters for the value of a data in the Profile data file
        /// </summary>
        public const int MaxProfileDataValueLength = 2000;
    }
}
