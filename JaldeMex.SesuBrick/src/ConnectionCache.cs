using System;
using FlxDotNetClient;
using JaldeMex.SesuBrick;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Not synchronized, so concurrent calls need outside locking.
/// </summary>
internal sealed class ConnectionCache {
    private readonly DirectoryInfo storageDirectory;

    /// <summary>
    /// Nested by product code, then version, then culture id; inner maps are created only when a
    /// first connection is added for that product or version.
    /// </summary>
    private readonly Dictionary<Guid, Dictionary<string, Dictionary<string,
              IConnect>>> connects = new Dictionary<Guid, Dictionary<string, Dictionary
                              <string, IConnect>>>();

    /// <summary>
    /// 排除默认构造函数
    /// </summary>
    private ConnectionCache() {
        this.storageDirectory = new DirectoryInfo(Constants.FncStoragePath);
    }

    internal ConnectionCache(DirectoryInfo storageDirectory) {
        this.storageDirectory = storageDirectory;
    }

    private IConnect FindConnect(Guid productCode, string productVersion, string cultureId) {
        IConnect connect = null;

        // Either level may be missing; both lookups must succeed before the culture key is tried,
        // otherwise the result stays null.
        if (this.connects.TryGetValue(productCode, out Dictionary<string, Dictionary<string,
            IConnect>> versions) && versions.TryGetValue(productVersion, out Dictionary<string,
            IConnect> cultureConnects)) {
            cultureConnects.TryGetValue(cultureId, out connect);
        }

        return connect;
    }

    internal IConnect GetOrCreateConnect(Guid productCode, string productVersion, string cultureId) {
        IConnect connect = this.FindConnect(productCode, productVersion, cultureId);
        if (connect == null) {
            // Path is "<storage>\Plant{GUID in braces, upper case}\<version>\<culture id>", e.g.
            // "D:\data\Plant{0A1B...}\2.0.0\1033"; only one string is passed, so Path.Combine does no
            // joining here.
            DirectoryInfo folder = new DirectoryInfo(Path.Combine(new string[] { this.storageDirectory.
                               FullName + "\\" + "Plant" + productCode.ToString("B").ToUpper(
                               ) + "\\" + productVersion + "\\" + cultureId }));
            // CreateDirectory also makes any missing parent folders, so the product and version levels
            // need not exist first.
            if (!folder.Exists) {
                Directory.CreateDirectory(folder.FullName);
            }

            connect = ConnectFactory.GetConnect(ClientSettings.DefaultConnectType, folder.FullName);
            
            this.AddConnect(connect, productCode, productVersion, cultureId);
        } else {
		    // These log lines run on the cache-hit path, where no connection is created.
		    Logger.LogInfo("Plant:{" + productCode.ToString("B").ToUpper() + "} line{" + productVersion
		               + "} Pccs: {" + cultureId);
		    Logger.LogInfo("Create a connect to plant folder");
        }
        
        return connect;
    }

    private void AddConnect(IConnect connect, Guid productCode, string productVersion, string cultureId) {
        if (this.connects.TryGetValue(productCode, out Dictionary<string, Dictionary<string,
            IConnect>> versions)) {
            Logger.LogInfo("Find guid=" + productCode.ToString("B").ToUpper());
            if (versions.TryGetValue(productVersion, out Dictionary<string, IConnect> cultureConnects)) {
                Logger.LogInfo("Find pccsno=" + productVersion);
                // Dictionary.Add throws on a duplicate key; this holds only because callers reach
                // here after FindConnect found no entry for the same keys.
                cultureConnects.Add(cultureId, connect);
                Logger.LogInfo("Add plant{" + productCode.ToString("B").ToUpper() + "} line{"
                + productVersion + "} with folder{" + cultureId + "}");
            } else {
                Logger.LogInfo("Not Find pccsno=" + productVersion);
                Dictionary<string, IConnect> newCultureConnects = new Dictionary<string, IConnect>() 
                { { cultureId, connect } };
                versions.Add(productVersion, newCultureConnects);
                Logger.LogInfo("Add plant{" + productCode.ToString("B").ToUpper() + "} line{"
                + productVersion + "} Pccs: {" + cultureId);
            }
        } else {
            Logger.LogInfo("Not Find guid=" + productCode.ToString("B").ToUpper());

            Dictionary<string, IConnect> newCultureConnects = new Dictionary<string, IConnect>() 
            { { cultureId, connect } };
            Dictionary<string, Dictionary<string, IConnect>> newVersions = new Dictionary
            <string, Dictionary<string, IConnect>>() { { productVersion, newCultureConnects } };
            this.connects.Add(productCode, newVersions);
            Logger.LogInfo("Add plant{" + productCode.ToString("B").ToUpper() + "} line{"
                + productVersion + "} Pccs: {" + cultureId);
        }
    }
}
