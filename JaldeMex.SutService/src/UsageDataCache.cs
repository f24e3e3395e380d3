using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Diagnostics;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using JaldeMex.SesuDataCollectorBrick;
using JaldeMex.SoftwareUpdate;
using JaldeMex.SutContracts;
using JaldeMex.SutService;

/// <summary>
/// Singleton cache of usage groups. Record methods take _locker and bump _groupCounter; the collect
/// worker saves the file once that counter moves ahead of _archiveGroupCounter. Read methods
/// (TryGet..., Get...Names) do not take the lock.
/// </summary>
public sealed class UsageDataCache
{
    // in-memory cache
    private List<GroupInfo> GroupInfos = null;
    // persisted data
    private List<DataInfo> _CompleteInfo = null;
    // Last archive of data, as persisted
    private DateTime _lastArchiveTime;
    // the current version of the data format
    private readonly string _schemaVersion = StringResolver.GetString(1056263006);
    // the time a changed timestamp will be persisted, in milliseconds
    private int _timeDataStorageInMillisecond = 600000;
    // the delay between save loop iterations, in milliseconds
    private int _timeAutoSaveInMillisecond = 600000;
    // the delay between upload loop iterations, in milliseconds
    private int _timeAutoRemoveDataInMillisecond = 3600000;
    // the count of recorded values
    private long _groupCounter = 0;
    // the count of recorded values at the last successful save
    private long _archiveGroupCounter = 0;

    // set once the data collect worker has started
    public bool IsWorkerRunning;
    /// <summary>
    /// Each loop keeps running while its flag below is false, so false means "keep running" and
    /// true means "stop requested".
    /// </summary>
    private readonly BackgroundWorker _DataCollect;   // Worker thread for Data collect
    private readonly BackgroundWorker _ArchivingData;  // Worker thread for archiving data
    /// <summary>
    /// True asks DataCollect_DoWork to exit its loop. StartWorkers resets it to
    /// false, StopWorkers sets it to true.
    /// </summary>
    private bool _stopDataCollectWorker = false;   // DataCOllect Thread status
    private bool _stopArchivingWorker = false; // Archiving Thread status
    private readonly object _locker = new object();
    // the timestamp of the last data file write
    private DateTime _lastHomeFileWriteTime = default(DateTime);
    /// <summary>
    /// Both timestamps start at construction time. So the first flush by age waits one full
    /// FlushAgeLimit, and the first monthly export waits 30 days, unless ReloadData replaces the
    /// archive time with the one stored in the file.
    /// </summary>
    protected UsageDataCache()
    {
        GroupInfos = new List<GroupInfo>();
        _CompleteInfo = new List<DataInfo>();
        _DataCollect = new BackgroundWorker();  // Worker thread for Data collect
        _DataCollect.DoWork += DataCollect_DoWork;
        _ArchivingData = new BackgroundWorker();  // Worker thread for archiving data
        _ArchivingData.DoWork += ArchivingData_DoWork;
        DateTime time = DateTime.Now;
        ArchivingData_SetTimestampToArchive(time);
        DataCollect_SetLastTimeCompleteData(time);
        Global.Log.Info("DataModel Constructor completed.");
    }
    /// <summary>
    /// Created eagerly when the type is first used, so the constructor's log call and worker setup
    /// run at that point.
    /// </summary>
    private static UsageDataCache _DataModel = new UsageDataCache();
    public DateTime GetLastArchiveTime()
    {
        return _lastArchiveTime;
    }
    private void ArchivingData_SetTimestampToArchive(DateTime newTime)
    {
        _lastArchiveTime = newTime;
    }
    public string GetDataFilePath()
    {
        return Path.Combine(SutGlobals.ServiceDataFolder, StringResolver.GetString(1056262925));
    }
    private string GetTempFilePath()
    {
        return Path.Combine(SutGlobals.ServiceDataFolder, StringResolver.GetString(1056262966));
    }
    public string GetBackupFilePath()
    {
        return Path.Combine(SutGlobals.ServiceDataFolder, StringResolver.GetString(1056263135));
    }
    public int GetFlushAgeLimit()
    {
        return _timeDataStorageInMillisecond;
    }
    public void SetFlushAgeLimit(int value)
    {
        _timeDataStorageInMillisecond = value;
    }
    public int GetSaveLoopDelay()
    {
        return _timeAutoSaveInMillisecond;
    }
    public void SetSaveLoopDelay(int value)
    {
        _timeAutoSaveInMillisecond = value;
    }
    public int GetLoadLoopDelay()
    {
        return _timeAutoRemoveDataInMillisecond;
    }
    public void SetLoadLoopDelay(int value)
    {
        _timeAutoRemoveDataInMillisecond = value;
    }
    public static UsageDataCache GetInstance()
    {
        return _DataModel;
    }
    public void ClearGroups()
    {
        Global.Log.Info("ResetCollectedData - clears in memory group which will be stored again automatically.");
        GroupInfos.Clear();
    }
    /// <summary>
    /// The stop flags are reset before each RunWorkerAsync so a previous StopWorkers call does not
    /// make the new loop exit at once. Calling this while a worker is still busy makes
    /// RunWorkerAsync throw InvalidOperationException.
    /// </summary>
    public void StartWorkers()
    {
        Global.Log.Info("StartComponent FileSave:" + GetSaveLoopDelay().ToString() + ":DataStorage:" + GetLoadLoopDelay().ToString());
        _stopDataCollectWorker = false;
        _DataCollect.RunWorkerAsync();
        _stopArchivingWorker = false;
        _ArchivingData.RunWorkerAsync();
    }
    /// <summary>
    /// Signals both workers to leave their loops.
    /// </summary>
    public void StopWorkers()
    {
        Global.Log.Info("Stop and start data collection thread.");
        _stopDataCollectWorker = true;
        _stopArchivingWorker = true;
    }
    public bool HasActiveWorkers()
    {
        return (_DataCollect.IsBusy || _ArchivingData.IsBusy);
    }
    public DateTime GetLastWriteTime()
    {
        return _lastHomeFileWriteTime;
    }
    private void DataCollect_SetLastTimeCompleteData(DateTime lastTime)
    {
        _lastHomeFileWriteTime = lastTime;
    }
    /// <summary>
    /// Save loop. It writes the data file when more than 100 values are pending, or when some are
    /// pending and the last write is older than FlushAgeLimit. Example: counter 250 and archived
    /// 140 gives 110 pending, which saves at once. The loop also rolls the file into the backup
    /// once the last archive is more than 30 days old.
    /// </summary>
    void DataCollect_DoWork(object sender, DoWorkEventArgs e)
    {
        IsWorkerRunning = true;
        Global.Log.Info("Starting collecting data.  Current group counter:" + _groupCounter.ToString() + "|Current archived group counter:" + _archiveGroupCounter.ToString() + "  LastFileTime:" + GetLastWriteTime().ToString());
        bool result;
        while (!_stopDataCollectWorker)
        {
            try
            {
                result = false;
                lock (_locker)
                {
                    // No save happens without new values, even once the age limit has passed, so
                    // an idle cache never rewrites the file.
                    if (_groupCounter > _archiveGroupCounter)
                    {
                        if (_groupCounter - _archiveGroupCounter > 100 || ((DateTime.Now - GetLastWriteTime()).TotalMilliseconds > GetFlushAgeLimit()))
                        {
                            result = SaveDataFile();
                            // The archived counter and the write time move forward only on
                            // success, so a failed save is tried again on the next pass.
                            if (result)
                            {
                                _archiveGroupCounter = _groupCounter;
                                DataCollect_SetLastTimeCompleteData(DateTime.Now);
                            }
                        }
                    }
                }
                if (result)
                {
                    Global.Log.Info("Collecting data succeeded. _archiveGroupCounter:" + _archiveGroupCounter.ToString());
                }
                // Checked outside the lock. The export takes the lock itself, and the counters are
                // not reset here, so values recorded before the export are not counted as pending
                // again.
                if (DateTime.Now - GetLastArchiveTime() > (new TimeSpan(30, 0, 0, 0)))
                {
                    ArchivingData_ExportDataAndResetDataModel();
                }
            }
            catch (Exception er)
            {
                Global.Log.Error("Error in collecting data worker thread.", er);
            }
            Thread.Sleep(GetSaveLoopDelay());
        }
    }
    /// <summary>
    /// Moves the current data file to the backup path, which the archiving worker uploads, and
    /// restarts the archive period. The backup is deleted first because File.Move fails if the
    /// target exists. If the data file is missing, File.Move throws, nothing is cleared and the
    /// archive time stays old, so the export is tried again on every pass.
    /// </summary>
    private void ArchivingData_ExportDataAndResetDataModel()
    {
        try
        {
            //transition from Collecting to Archiving
            lock (_locker)
            {
                if (File.Exists(GetBackupFilePath()))
                {
                    File.Delete(GetBackupFilePath());
                }
                File.Move(GetDataFilePath(), GetBackupFilePath());
                ArchivingData_SetTimestampToArchive(DateTime.Now);
            }
            Global.Log.Info("export data to " + GetBackupFilePath());

            //done with Collecting, now archiving
            lock (_locker)
            {
                // Writes a fresh data file that already carries the new archive time. Its success
                // is not checked before the groups are cleared.
                SaveDataFile();
            }
            //clear out the memory data after a successful call to "archive"
            ClearGroups();
        }
        catch (Exception er)
        {
            Global.Log.Error("Error export data.", er);
        }
    }
    /// <summary>
    /// Saves at once if anything is pending, with no 100-value or age threshold. It updates the
    /// same counters and write time as the save loop.
    /// </summary>
    internal void FlushNow()
    {
        try
        {
            Global.Log.Info(StringResolver.GetString(1056262435) + _groupCounter.ToString() + "|Current archived group counter:" + _archiveGroupCounter.ToString());
            bool result = false;
            lock (_locker)
            {
                if (_groupCounter > _archiveGroupCounter)
                {
                    result = SaveDataFile();
                    if (result)
                    {
                        _archiveGroupCounter = _groupCounter;
                        DataCollect_SetLastTimeCompleteData(DateTime.Now);
                    }
                }
            }
            if (result)
            {
                Global.Log.Info("WriteDataSucceed " + _archiveGroupCounter.ToString());
            }
        }
        catch (Exception er)
        {
            Global.Log.Error("Error reading from xml file container.", er);
        }
    }
    /// <summary>
    /// The first pass waits 3 seconds and sends one ping. After that it uploads the backup file on
    /// each pass if the file exists, and deletes it only when every group uploaded. A failed upload
    /// leaves the file for the next pass, one LoadLoopDelay later.
    /// </summary>
    void ArchivingData_DoWork(object sender, DoWorkEventArgs e)
    {
        System.Threading.Thread.Sleep(3000);
        Global.Log.Info("Delete Local ReadXmlFromServer...");
        Archiving_PingServer();
        while (!_stopArchivingWorker)
        {
            try
            {
                if (File.Exists(GetBackupFilePath()))
                {
                    Global.Log.Info(StringResolver.GetString(1056262361));
                    if (UsageDataCache.GetInstance().UploadDataToBackend())
                    {
                        Global.Log.Info(StringResolver.GetString(1056262382));
                        File.Delete(GetBackupFilePath());
                    }
                }
            }
            catch (Exception er)
            {
                Global.Log.Error("Error in archiving data worker thread.", er);
            }
            Thread.Sleep(GetLoadLoopDelay());
        }
    }
    /// <summary>
    /// Returns true only if the backup file loaded and every group's UploadProfile succeeded. An
    /// empty group list counts as success.
    /// </summary>
    private Boolean UploadDataToBackend()
    {
        Boolean retval = false;
        Global.Log.Info("UploadDataToBackend get server url: " + SesuDataCollectorProfile.GetServerUrl());

        //clean the folder from messes
        string dir = SutGlobals.FncStorageFolder;
        try
        {
            // Failing to delete this folder is only logged, and the upload still goes ahead.
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, recursive: true);
                Global.Log.Info("Recursively deletes FNC storage folder from previous run as a paraniod cleanup.");
            }
        }
        catch (Exception er)
        {
            Global.Log.Error("FNC storage folder, " + dir + ", could not be deleted - this is allowed to fail", er);
        }
        try
        {
            DateTime previousDateTimeOfArchive;
            List<GroupInfo> groupInfos;
            // ReadXmlFromFile always decompresses GetDataFilePath(), whatever path is passed in,
            // and it clears the in-memory GroupInfos and _CompleteInfo as it runs.
            if (ReadXmlFromFile(GetBackupFilePath(), out previousDateTimeOfArchive, out groupInfos))
            {
                retval = true;
                foreach (GroupInfo info in groupInfos)
                {
                    if (!info.UploadProfile())
                    {
                        retval = false;
                    }
                }
            }
        }catch(Exception er)
        {
            Global.Log.Error("Error in some step of Uploading the archive file to the server.", er);
            retval = false;
        }
        Global.Log.Info("UploadDataToBackend retunrning: " + retval.ToString());
        return retval;
    }
    /// <summary>
    /// Moves both timestamps 40 days back. On the next save-loop pass this exceeds the 30-day
    /// archive limit, and any pending values exceed the flush age limit.
    /// </summary>
    public void ShiftTimestampsBack()
    {
        _lastHomeFileWriteTime = _lastHomeFileWriteTime - new TimeSpan(40, 0, 0, 0);
        _lastArchiveTime = _lastArchiveTime - new TimeSpan(40, 0, 0, 0);
        Global.Log.Info(StringResolver.GetString(1056263802) + _lastHomeFileWriteTime.ToString() + StringResolver.GetString(1056263693) + _lastArchiveTime.ToString());
    }
    private void Archiving_PingServer()
    {
        try
        {
            using (var webClient = new System.Net.WebClient())
            {
                string url = SesuDataCollectorProfile.GetServerUrl();
                int i = url.Length;
                // A single trailing slash is removed so the appended path does not produce "//".
                if (i > 0 && url[i - 1] == '/')
                {
                    url = url.Substring(0, i - 1);
                }
                url += "/swdist/productupdate/ping";
                Global.Log.Info("SEND PING to " + url);
                using (Stream stream = webClient.OpenRead(url))
                {
                    Global.Log.Info("    ... recieved a response to the ping");
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        string firstLine = sr.ReadToEnd();
                        Global.Log.Info("    ... pong message (if any):" + firstLine);
                    }
                }
            }
        }
        catch (Exception er)
        {
            Global.Log.Error("Failed to ping the server.  Will always attempt to delete the home file. ", er);
        }
    }
    /// <summary>
    /// Matches the product code exactly and the group name ignoring case. Every call with
    /// createIfNotExists also adds selector.ProductVersion to the group's registered versions;
    /// lookups pass false so they never create a group.
    /// </summary>
    public GroupInfo FindOrCreateGroup(GroupSelector selector, bool createIfNotExists)
    {
        GroupInfo groupInfo = null;
        foreach (GroupInfo info in GroupInfos)
        {
            if ((info.ProductCode == selector.ProductCode)
                && info.GroupName.Equals(selector.GroupName, StringComparison.CurrentCultureIgnoreCase))
            {
                groupInfo = info;
                break;
            }
        }
        if ((groupInfo == null) && createIfNotExists)
        {
            groupInfo = new GroupInfo(selector.ProductCode, selector.GroupName);
            GroupInfos.Add(groupInfo);
        }
        if ((groupInfo != null) && createIfNotExists)
        {
            groupInfo.AddRegisteredVersion(selector.ProductVersion);
        }
        return groupInfo;
    }

    #region counters
    public void RecordNumericValue(GroupSelector selector, string name, double value)
    {
        lock(_locker)
        {
            FindOrCreateGroup(selector, true).SetNumericValue(name, value);
            _groupCounter ++;
        }
    }
    public void RecordStringValue(GroupSelector selector, string name, string value)
    {
        lock(_locker)
        {
            FindOrCreateGroup(selector, true).SetStringValue(name, value);
            _groupCounter ++;
        }
    }
    public bool TryGetNumericValue(GroupSelector selector, string name, out double value)
    {
        bool retrieved = false;
        // -1 is what callers get back when nothing was retrieved.
        value = -1;
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            retrieved = info.TryGetNumericValue(name, out value);
        }
        return retrieved;
    }
    public bool TryGetStringValue(GroupSelector selector, string name, out string value)
    {
        bool retrieved = false;
        value = string.Empty;
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            retrieved = info.TryGetStringValue(name, out value);
        }
        return retrieved;
    }
    public void RecordAggregateValue(GroupSelector selector, string counter, double value)
    {
        lock(_locker)
        {
            FindOrCreateGroup(selector, true).AddCounter(counter, value);
            _groupCounter ++;
        }
    }
    public bool TryGetAggregateValue(GroupSelector selector, string counter, out double value)
    {
        bool retrieved = false;
        value = -1;
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            retrieved = info.TryGetCounter(counter, out value);
        }
        return retrieved;
    }
    public void GetAllSelectors(out List<GroupSelector> groupSelectors)
    {
        groupSelectors = new List<GroupSelector>();
        foreach (GroupInfo groupInfo in GroupInfos)
        {
            // The product version is left null because a group is keyed only by product code and
            // group name.
            groupSelectors.Add(new GroupSelector(groupInfo.ProductCode, null, groupInfo.GroupName));
        }
    }
    public bool TryGetRegisteredVersions(GroupSelector selector, out List<string> registeredProductVersions){
      bool retrieved = false;
      registeredProductVersions = new List<string>();
      GroupInfo info = FindOrCreateGroup(selector, false);
      if(info != null)
      {
        // Returns the group's own list, not a copy.
        registeredProductVersions = info.RegisteredProductVersions;
        retrieved = true;
      }
      return retrieved;
    }
    public void GetCounterNames(GroupSelector selector, out List<string> counterNames)
    {
        counterNames = new List<string>();
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            foreach (string counterName in info.ProductCounters.Keys)
            {
                counterNames.Add(counterName);
            }
        }
    }
    public void GetNumericValueNames(GroupSelector selector, out List<string> valueNames)
    {
        valueNames = new List<string>();
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            foreach (string valueName in info.NumericProductValues.Keys)
            {
                valueNames.Add(valueName);
            }
        }
    }
    public void GetStringValueNames(GroupSelector selector, out List<string> productValueNames)
    {
        productValueNames = new List<string>();
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            foreach (string valueName in info.StringProductValues.Keys)
            {
                productValueNames.Add(valueName);
            }
        }
    }
    public void GetMinMaxValueNames(GroupSelector selector, out List<string> productValueNames)
    {
        productValueNames = new List<string>();
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            foreach (string valueName in info.ProductMinMaxAvgValues.Keys)
            {
                productValueNames.Add(valueName);
            }
        }
    }
    public void GetApplicationNames(GroupSelector selector, out List<string> applicationNames)
    {
        applicationNames = new List<string>();
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            foreach (string applicationName in info.ApplicationInfos.Keys)
            {
                applicationNames.Add(applicationName);
            }
        }
    }
    public void GetApplicationValueNames(GroupSelector selector, string application, out List<string> valueNames)
    {
        valueNames = new List<string>();
        GroupInfo info = FindOrCreateGroup(selector, false);
        if ((info != null) && (info.ApplicationInfos != null) && info.ApplicationInfos.ContainsKey(application))
        {
            ApplicationInfo appInfo = info.ApplicationInfos[application];
            if ((appInfo != null) && (appInfo.ApplicationValues != null))
            {
                foreach (string valueName in appInfo.ApplicationValues.Keys)
                {
                    valueNames.Add(valueName);
                }
            }
        }
    }
    public void GetApplicationCharacteristicNames(GroupSelector selector, string application, out List<string> characteristicNames)
    {
        characteristicNames = new List<string>();
        GroupInfo info = FindOrCreateGroup(selector, false);
        if ((info != null) && (info.ApplicationInfos != null) && info.ApplicationInfos.ContainsKey(application))
        {
            ApplicationInfo appInfo = info.ApplicationInfos[application];
            if ((appInfo != null) && (appInfo.ApplicationCharacteristics != null))
            {
                foreach (string valueName in appInfo.ApplicationCharacteristics.Keys)
                {
                    characteristicNames.Add(valueName);
                }
            }
        }
    }

    #endregion

    #region product
    public void RecordCountedValue(GroupSelector selector, string name, double value)
    {
        lock(_locker)
        {
            FindOrCreateGroup(selector, true).RecordMinMaxValue(name, value);
            _groupCounter ++;
        }
    }
    public bool TryGetMinMaxAvg(GroupSelector selector, string name, out MinMaxAvgNou value)
    {
        bool retrieved = false;
        value = null;
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            retrieved = info.TryGetMinMaxValue(name, out value);
        }
        return retrieved;
    }
    #endregion

    #region application
    public void RecordProductValue(GroupSelector selector, string application, string metric, double value)
    {
        lock(_locker)
        {
            FindOrCreateGroup(selector, true).SetApplicationValue(application, metric, value);
            _groupCounter ++;
        }
    }
    public bool TryGetProductValue(GroupSelector selector, string application, string metric, out double value)
    {
        bool retrieved = false;
        value = -1;
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            retrieved = info.TryGetApplicationValue(application, metric, out value);
        }
        return retrieved;
    }
    public void RecordTextValue(GroupSelector selector, string application, string valueName, string value)
    {
        lock(_locker)
        {
            FindOrCreateGroup(selector, true).SetApplicationCharacteristic(application, valueName, value);
            _groupCounter ++;
        }
    }
    public bool TryGetTextValue(GroupSelector selector, string application, string name, out string value)
    {
        bool retrieved = false;
        // "NONE" is returned when no group matches; otherwise the group's
        // TryGetApplicationCharacteristic sets the value.
        value = "NONE";
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            retrieved = info.TryGetApplicationCharacteristic(application, name, out value);
        }
        return retrieved;
    }
    public List<string> GetRegisteredVersions(GroupSelector selector)
    {
        List<string> versions = new List<string>();
        GroupInfo info = FindOrCreateGroup(selector, false);
        if (info != null)
        {
            versions = info.RegisteredProductVersions;
        }
        return versions;
    }
    #endregion

    #region xml
    /// <summary>
    /// Callers hold _locker. Each call appends a new DataInfo snapshot to _CompleteInfo and
    /// serializes the whole list, so the file grows with every save until a reload clears the list;
    /// loading reads only the last entry. The snapshot shares the live GroupInfos list rather than
    /// a copy. The XML goes to the temp file first and is then gzipped into the data file.
    /// </summary>
    public bool SaveDataFile()
    {
        string xmlFile = GetDataFilePath(),
               tempFile = GetTempFilePath();
        bool result = false;
        DateTime lastArchiveTime = GetLastArchiveTime();
        Global.Log.Info("WriteXmlSchema for File: " + xmlFile);

        _CompleteInfo.Add(
            new DataInfo()
            {
                _LastArchiveTime = lastArchiveTime,
                _SchemaVersion = _schemaVersion,
                _GroupInfos = GroupInfos
            });
        try
        {
            if (!Directory.Exists(SutGlobals.ServiceDataFolder))
            {
                Directory.CreateDirectory(SutGlobals.ServiceDataFolder);
            }

            Stopwatch watch = new Stopwatch();
            watch.Start();

            using (FileStream fs = new FileStream(tempFile, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<DataInfo>));
                serializer.Serialize(fs, _CompleteInfo);
            }

            watch.Stop();
            Global.Log.Info("Saved Home file in:" + watch.ElapsedMilliseconds.ToString() + " ms");

            // Errors inside are caught and only logged, so a failed compression still leaves
            // result true.
            Compress_SaveAsCorp(tempFile, xmlFile);
            File.Delete(tempFile);
            result = true;
        }
        catch (Exception er)
        {
            Global.Log.Error("Error in write data into data.", er);
        }
        return result;
    }
    private void Compress_SaveAsCorp(string inputFile, string outputFile)
    {
        try
        {
            if (!File.Exists(inputFile))
                return;

            FileStream sourceFile = File.OpenRead(inputFile);
            FileStream destinationFile = File.Create(outputFile);
            GZipStream compStream = new GZipStream(destinationFile, CompressionMode.Compress);

            byte[] buffer = new byte[2048];
            int bytesRead;
            while ((bytesRead = sourceFile.Read(buffer, 0, buffer.Length)) != 0)
            {
                compStream.Write(buffer, 0, bytesRead);
            }

            sourceFile.Close();
            compStream.Close();
            destinationFile.Close();

            // Replaces any full-control grant for Everyone on the data file with read-only access.
            FileSecurity sec = File.GetAccessControl(outputFile);
            SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            sec.RemoveAccessRuleAll(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
            sec.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.Read, AccessControlType.Allow));
            File.SetAccessControl(outputFile, sec);
        }
        catch (Exception er)
        {
            Global.Log.Error("Compress_SaveAsCorp", er);
        }
    }
    private bool Compress_LoadCorp(string inputFile, string outputFile)
    {
        bool result = false;
        try
        {
            if (!File.Exists(inputFile))
                return result;

            using (FileStream sourceFile = File.OpenRead(inputFile))
            {
                sourceFile.SetAccessControl(new FileSecurity(inputFile, AccessControlSections.Access));
                using (FileStream destinationFile = File.Create(outputFile))
                {
                    destinationFile.SetAccessControl(new FileSecurity(outputFile, AccessControlSections.Access));
                    using (GZipStream compStream = new GZipStream(sourceFile, CompressionMode.Decompress))
                    {
                        int byteRead = -1;
                        while ((byteRead = compStream.ReadByte()) != -1)
                        {
                            destinationFile.WriteByte((byte)byteRead);
                        }

                        result = true;
                    }
                }
            }
        }
        catch (Exception er)
        {
            Global.Log.Error("Compression of file to corp failed", er);
            result = false;
        }
        return result;
    }
    public void ReloadData()
    {
        Global.Log.Info("Read Xml from file container...");
        DateTime lastArchiveTime;
        List<GroupInfo> groupInfos;
        if (ReadXmlFromFile(GetDataFilePath(), out lastArchiveTime, out groupInfos))
        {
            ClearGroups();
            ArchivingData_SetTimestampToArchive(lastArchiveTime);
            GroupInfos = groupInfos;
        }
        Global.Log.Info(StringResolver.GetString(1056263217));
    }
    /// <summary>
    /// Returns false when the file is missing, cannot be decompressed, has no entries, or carries a
    /// different schema version. In that case groupInfos stays null, and it has already cleared the
    /// in-memory groups.
    /// </summary>
    private bool ReadXmlFromFile(string path, out DateTime lastArchiveTime, out List<GroupInfo> groupInfos)
    {
        FileStream fs = null;
        bool result = false;
        lastArchiveTime = DateTime.Now;
        groupInfos = null;
        Global.Log.Info("Read HomeFile data from:  " + path);
        string xmlFile = GetDataFilePath(),
               tempFile = GetTempFilePath();
        GroupInfos.Clear();
        _CompleteInfo.Clear();
        if (File.Exists(xmlFile))
        {
            try
            {
                if (Compress_LoadCorp(xmlFile, tempFile))
                {
                    Stopwatch watch = new Stopwatch();
                    watch.Start();
                    fs = new FileStream(tempFile, FileMode.Open);
                    XmlSerializer serializer = new XmlSerializer(typeof(List<DataInfo>));
                    _CompleteInfo = (List<DataInfo>)serializer.Deserialize(fs);
                    if (_CompleteInfo.Count > 0)
                    {
                        // Only the last snapshot is used, because each save appends a newer one.
                        lastArchiveTime = _CompleteInfo[_CompleteInfo.Count - 1]._LastArchiveTime;
                        string compatibleSchemaVersion = _CompleteInfo[_CompleteInfo.Count - 1]._SchemaVersion;
                        // The comparison ignores case. On a mismatch the stored groups are dropped
                        // and false is returned.
                        if (!compatibleSchemaVersion.Equals(_schemaVersion, StringComparison.OrdinalIgnoreCase))
                        {
                            Global.Log.Error("Database Schema and Stored Data Schema are not compatible. stored data:" + compatibleSchemaVersion + " Database:" + _schemaVersion);
                        }
                        else
                        {
                            groupInfos = _CompleteInfo[_CompleteInfo.Count - 1]._GroupInfos;
                            Global.Log.Info("Loaded Home file in:" + watch.ElapsedMilliseconds.ToString() + " ms");
                            result = true;
                        }
                    }
                    fs.Close();
                    watch.Stop();
                    File.Delete(tempFile);
                    return result;
                }
                Global.Log.Error("Can't decompress corp file: " + path);
            }
            catch (Exception er)
            {
                Global.Log.Error("Error in reading xml file.", er);
                result = false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        Global.Log.Info(StringResolver.GetString(1056260883) + result.ToString());
        return result;
    }
    /// <summary>
    /// Writes the raw, uncompressed group list to the temp path used by SaveDataFile and
    /// ReadXmlFromFile, so it can collide with them.
    /// </summary>
    public void SaveGroups()
    {
        FileStream fs = null;
        string tempFile = GetTempFilePath();
        Global.Log.Info(StringResolver.GetString(1056260924) + tempFile);
        try
        {
            fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None);
            XmlSerializer serializer = new XmlSerializer(typeof(List<GroupInfo>));
            Stopwatch watch = new Stopwatch();
            watch.Start();
            serializer.Serialize(fs, GroupInfos);
            watch.Stop();
            Global.Log.Info(StringResolver.GetString(1056261082) + watch.ElapsedMilliseconds.ToString() + " ms");
        }
        catch (Exception er)
        {
            Global.Log.Error(StringResolver.GetString(1056261115), er);
        }
        finally
        {
            if (fs != null)
                fs.Close();
        }
    }
    public void LoadGroups()
    {
        FileStream fs = null;
        string tempFile = GetTempFilePath();
        Global.Log.Info(StringResolver.GetString(1056261017) + tempFile);
        try
        {
            fs = new FileStream(tempFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            XmlSerializer serializer = new XmlSerializer(typeof(List<GroupInfo>));
            Stopwatch watch = new Stopwatch();
            watch.Start();
            GroupInfos = (List<GroupInfo>)serializer.Deserialize(fs);
            watch.Stop();
            Global.Log.Info(StringResolver.GetString(1056261048) + watch.ElapsedMilliseconds.ToString());
        }
        catch (Exception er)
        {
            Global.Log.Error(StringResolver.GetString(1056261031), er);
        }
        finally
        {
            if (fs != null)
                fs.Close();
        }
    }
    #endregion
}
