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
    /// Nested by plant id, then line, then pccs; inner maps are created only when a first
    /// connection is added for that plant or line.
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

    private IConnect FindConnect(Guid plantId, string line, string pccs) {
        IConnect connect = null;

        // Either level may be missing; both lookups must succeed before the pccs key is tried,
        // otherwise the result stays null.
        if (this.connects.TryGetValue(plantId, out Dictionary<string, Dictionary<string,
            IConnect>> lines) && lines.TryGetValue(line, out Dictionary<string,
            IConnect> pccsConnects)) {
            pccsConnects.TryGetValue(pccs, out connect);
        }

        return connect;
    }

    internal IConnect GetOrCreateConnect(Guid plantId, string line, string pccs) {
        IConnect connect = this.FindConnect(plantId, line, pccs);
        if (connect == null) {
            // Path is "<storage>\Plant{GUID in braces, upper case}\<line>\<pccs>", e.g.
            // "D:\data\Plant{0A1B...}\L2\P07"; only one string is passed, so Path.Combine does no
            // joining here.
            DirectoryInfo folder = new DirectoryInfo(Path.Combine(new string[] { this.storageDirectory.
                               FullName + "\\" + "Plant" + plantId.ToString("B").ToUpper(
                               ) + "\\" + line + "\\" + pccs }));
            // CreateDirectory also makes any missing parent folders, so the plant and line levels
            // need not exist first.
            if (!folder.Exists) {
                Directory.CreateDirectory(folder.FullName);
            }

            connect = ConnectFactory.GetConnect(ClientSettings.DefaultConnectType, folder.FullName);
            
            this.AddConnect(connect, plantId, line, pccs);
        } else {
		    // These log lines run on the cache-hit path, where no connection is created.
		    Logger.LogInfo("Plant:{" + plantId.ToString("B").ToUpper() + "} line{" + line
		               + "} Pccs: {" + pccs);
		    Logger.LogInfo("Create a connect to plant folder");
        }
        
        return connect;
    }

    private void AddConnect(IConnect connect, Guid plantId, string line, string pccs) {
        if (this.connects.TryGetValue(plantId, out Dictionary<string, Dictionary<string,
            IConnect>> lines)) {
            Logger.LogInfo("Find guid=" + plantId.ToString("B").ToUpper());
            if (lines.TryGetValue(line, out Dictionary<string, IConnect> pccsConnects)) {
                Logger.LogInfo("Find pccsno=" + line);
                // Dictionary.Add throws on a duplicate key; this holds only because callers reach
                // here after FindConnect found no entry for the same keys.
                pccsConnects.Add(pccs, connect);
                Logger.LogInfo("Add plant{" + plantId.ToString("B").ToUpper() + "} line{"
                + line + "} with folder{" + pccs + "}");
            } else {
                Logger.LogInfo("Not Find pccsno=" + line);
                Dictionary<string, IConnect> newPccsConnects = new Dictionary<string, IConnect>() 
                { { pccs, connect } };
                lines.Add(line, newPccsConnects);
                Logger.LogInfo("Add plant{" + plantId.ToString("B").ToUpper() + "} line{"
                + line + "} Pccs: {" + pccs);
            }
        } else {
            Logger.LogInfo("Not Find guid=" + plantId.ToString("B").ToUpper());

            Dictionary<string, IConnect> newPccsConnects = new Dictionary<string, IConnect>() 
            { { pccs, connect } };
            Dictionary<string, Dictionary<string, IConnect>> newLines = new Dictionary
            <string, Dictionary<string, IConnect>>() { { line, newPccsConnects } };
            this.connects.Add(plantId, newLines);
            Logger.LogInfo("Add plant{" + plantId.ToString("B").ToUpper() + "} line{"
                + line + "} Pccs: {" + pccs);
        }
    }
}
