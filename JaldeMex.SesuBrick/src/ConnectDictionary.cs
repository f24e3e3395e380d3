/*
 * Caches one update-server connection (IConnect) per product code, product version and language in
 * a three-level dictionary keyed by Guid, then version string, then language string. GetIConnect
 * first walks the levels with CheckIConnectAvailable. On a miss it creates a storage directory for
 * that combination under the root and asks ConnectFactory for a connection bound to that directory
 * and IdentityClient.IdentityData. It then inserts the connection through AddIConnectToDictionary,
 * which builds any missing levels. Entries are never removed, so later calls with the same three
 * values get the same instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using FlxDotNetClient;

namespace JaldeMex.SesuBrick
{
    internal class ConnectDictionary
    {

        #region Constructor

        /// <summary>
        /// Takes the storage root from Constants.FncStoragePath; the other constructor lets the
        /// caller supply the root instead.
        /// </summary>
        private ConnectDictionary()
        {
            _fncStoragePath = new DirectoryInfo(Constants.FncStoragePath);
        }

        internal ConnectDictionary(DirectoryInfo fncStoragePath)
        {
            _fncStoragePath = fncStoragePath;
        }

        #endregion Constructor

        #region private Methods

        /// <summary>
        /// Returns the cached connection for the exact product, version and language, or null when
        /// any level is missing; version and language keys use the default case-sensitive ordinal
        /// comparer, so "1.0" and "1.0.0" are different entries.
        /// </summary>
        private FlxDotNetClient.IConnect CheckIConnectAvailable(Guid productCode, string productVersion, string productLanguage)
        {
            IConnect Connect = null;
            // Check for product code
            Dictionary<string, Dictionary<string, IConnect>> TmpVersion;
            if (_fncConnects.TryGetValue(productCode, out TmpVersion))
            {
                // Check for product version
                Dictionary<string, IConnect> TmpLanguage;
                if (TmpVersion.TryGetValue(productVersion, out TmpLanguage))
                {
                    //  Check for language specific IConnect
                    TmpLanguage.TryGetValue(productLanguage, out Connect);

                }
            }
            return Connect;
        }

        #endregion private Methods

        #region internal Methods

        /// <summary>
        /// Gets the FLX helper object dedicated to a specific product
        /// </summary>
        /// <param name="productCode">The Product Code for this update</param>
        /// <param name="productVersion">The currently installed product version</param>
        /// <param name="productLanguage">The Product language</param>
        /// <returns></returns>
        internal IConnect GetIConnect(Guid productCode, string productVersion,
            string productLanguage)
        {
            IConnect Connect = CheckIConnectAvailable(productCode, productVersion, productLanguage);
            if (Connect == null)
            {
                // No IConnect found -> create new IConnect

                // ## Create new IConnect
                // Initialize storage path (append language code, version and product guid to directory name)

                DirectoryInfo StoragePath = new DirectoryInfo(Path.Combine(_fncStoragePath.FullName + "\\"
                    + productCode.ToString("B").ToUpper() + "_" + productVersion + "_" + productLanguage));

                // If the storage path does not exist, the directory will be created
                if (StoragePath.Exists == false)
                {
                    Directory.CreateDirectory(StoragePath.FullName);
                }

                // Create IConnect
                Connect = FlxDotNetClient.ConnectFactory.GetConnect(IdentityClient.IdentityData, StoragePath.FullName);

                // Add new IConnect to dictionary
                AddIConnectToDictionary(Connect, productCode, productVersion, productLanguage);
            }
            else
            {
                // The hit path only logs, so no directory check is made and no new connection is
                // created.
                Logger.Info("IConnect exist for ProductCode: " + productCode.ToString("B").ToUpper() + " and ProductVersion: " + productVersion + " and Language Code: " + productLanguage);
                Logger.Info("Use the existing IConnect");
            }
            return Connect;
        }

        #endregion internal Methods

        /// <summary>
        /// Inserts a connection the caller has just failed to find, creating the version and
        /// language levels when absent; it relies on that prior miss because Dictionary.Add throws
        /// ArgumentException if the language key already exists.
        /// </summary>
        private void AddIConnectToDictionary(IConnect connect, Guid productCode, string productVersion, string productLanguage)
        {

            Dictionary<string, Dictionary<string, IConnect>> TmpVersion;

            // Check for product code
            if (_fncConnects.TryGetValue(productCode, out TmpVersion))
            {
                Logger.Info("IConnect dictionary found for ProductCode: " + productCode.ToString("B").ToUpper());

                // Check for product version
                Dictionary<string, IConnect> TmpLanguage;
                // Product and version both exist, so only the language level gets the new entry.
                if (TmpVersion.TryGetValue(productVersion, out TmpLanguage))
                {
                    Logger.Info("IConnect dictionary found for ProductVersion: " + productVersion);

                    //  Add language specific IConnect
                    TmpLanguage.Add(productLanguage, connect);

                    Logger.Info("Adding IConnect for ProductCode: " + productCode.ToString("B").ToUpper() +
                                " and ProductVersion: " + productVersion + " and LanguageCode: " +
                                productLanguage + " to existing dictionary");
                    return;
                }

                // Product exists but this version is new, so a one-entry language dictionary is
                // attached under the version.
                Logger.Info("IConnect dictionary not found for ProductVersion: " + productVersion);

                Dictionary<string, IConnect> TmpLanguage1 = new Dictionary<string, IConnect>
                {
                    {productLanguage, connect}
                };

                TmpVersion.Add(productVersion, TmpLanguage1);

                Logger.Info("Create new IConnect dictionary for ProductCode: " + productCode.ToString("B").ToUpper() +
                            " and ProductVersion: " + productVersion + " and Language Code: " + productLanguage);


                return;
            }

            // Unknown product: both inner levels are built with one entry each before the product
            // is added.
            Logger.Info("IConnect dictionary not found for ProductCode: " + productCode.ToString("B").ToUpper());

            Dictionary<string, IConnect> TmpLanguage2 = new Dictionary<string, IConnect>
                {
                    {productLanguage, connect}
                };

            Dictionary<string, Dictionary<string, IConnect>> TmpVersion2 =
                new Dictionary<string, Dictionary<string, IConnect>>
                {
                    {productVersion, TmpLanguage2}
                };

            _fncConnects.Add(productCode, TmpVersion2);

            Logger.Info("Create new IConnect dictionary for ProductCode: " + productCode.ToString("B").ToUpper() +
                        " and ProductVersion: " + productVersion + " and Language Code: " + productLanguage);

        }

        #region Fields

        /// <summary>
        /// Product GUID to version to language to connection; it lives as long as this instance and
        /// is shared by all of its calls.
        /// </summary>
        private readonly Dictionary<System.Guid, Dictionary<string, Dictionary<string, IConnect>>> _fncConnects =
            new Dictionary<System.Guid, Dictionary<string, Dictionary<string, IConnect>>>();

        /// <summary>
        /// Root under which each product, version and language combination gets its own
        /// subdirectory for the connection's storage.
        /// </summary>
        private readonly DirectoryInfo _fncStoragePath;

        #endregion Fields
    }

}
