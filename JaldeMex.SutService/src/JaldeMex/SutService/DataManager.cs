/*
 * Keeps usage data reported per product and group in memory and writes it to disk. Setters change
 * a GroupInfo and count the change under _dataSetterAndSaveLock. A save loop writes the binary
 * file once enough changes or enough time have built up, and after 30 days it moves that file to
 * an archive and starts again with an empty list. A second loop loads the archive, uploads it
 * group by group and deletes it once every group has succeeded. LoadPersistentData restores the
 * list and archive time at start, and SaveBeforeShutdown writes any pending changes at the end.
 */
#region using

using log4net;
using JaldeMex.SesuDataCollectorBrick;
using JaldeMex.SoftwareUpdate;
using JaldeMex.SutContracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;

#endregion

namespace JaldeMex.SutService
{
    /// <summary>
    /// All group data lives in _groupInfos. Every write goes through the locked setters below,
    /// which also count changes, so the save loop can tell whether the file on disk is behind
    /// memory.
    /// </summary>
    public class DataManager
    {
        #region static fields

        /// <summary>
        /// Created during type initialization, so Instance never returns null and every caller and
        /// both loops share this one object.
        /// </summary>
        static DataManager _instance = new DataManager();

        #endregion

        #region fields

        /// <summary>
        /// Holds one GroupInfo per pair of product code and group name. GetGroupInfo keeps the
        /// pairs unique by searching before it adds. LoadPersistentData and RestoreFromXml replace
        /// the whole list.
        /// </summary>
        List<GroupInfo> _groupInfos;

        /// <summary>
        /// Written into every save file right after the archive time. Load compares it ignoring
        /// case and refuses to read the group list when it differs.
        /// </summary>
        readonly string SchemaVersion;

        readonly BackgroundWorker _cyclicSaveWorker;
        readonly BackgroundWorker _uploadWorker;

        /// <summary>
        /// In milliseconds. The save loop compares it with the time since LastSaveTime to decide
        /// whether a small number of pending changes may be saved yet.
        /// </summary>
        int _waitTimeBetweenTwoSaves;
        /// <summary>
        /// Milliseconds the save loop sleeps between passes. It also bounds how long that loop
        /// takes to notice a stop request.
        /// </summary>
        int _cycleTimeSaveWorker;
        /// <summary>
        /// Milliseconds the upload loop sleeps between archive checks. It also bounds how long that
        /// loop takes to notice a stop request.
        /// </summary>
        int _cycleTimeUploadWorker;   

        /// <summary>
        /// Guards _groupInfos and both setter counters. The setters, the save loop's
        /// check-and-save, SaveBeforeShutdown and both steps of archiving all take it.
        /// </summary>
        readonly object _dataSetterAndSaveLock = new object();
        bool _stopCyclicSaveWorker = false;
        /// <summary>
        /// Counts every completed setter call since start-up. The shown code only ever increments
        /// it.
        /// </summary>
        Int64 _numDataSetters = 0;
        /// <summary>
        /// Copy of _numDataSetters taken after the last successful save. The gap between the two is
        /// the number of changes not yet on disk.
        /// </summary>
        Int64 _numDataSettersAfterLastSave = 0;
        public bool CyclicSaveWorkIsRunning = false;

        /// <summary>
        /// Saved as the first value of every data file and restored by LoadPersistentData, so the
        /// 30-day archive period carries over across restarts.
        /// </summary>
        public DateTime LastArchiveTime { get; private set; }

        bool _stopUploadWorker = false;

        #endregion

        #region constructor

        /// <summary>
        /// Starts with an empty list and both times at now, so the first save and the first archive
        /// wait their full periods unless LoadPersistentData restores the archive time. Saves wait
        /// 10 minutes, the save loop runs every 10 minutes and the upload loop every hour.
        /// </summary>
        DataManager()
        {
            _groupInfos = new List<GroupInfo>();
            SchemaVersion = "1.0";

            _cyclicSaveWorker = new BackgroundWorker();
            _cyclicSaveWorker.DoWork += HandlerCyclicSaveWorker;
            _uploadWorker = new BackgroundWorker();
            _uploadWorker.DoWork += HandlerUploadWorker;

            _waitTimeBetweenTwoSaves = 10 * 60 * 1000;
            _cycleTimeSaveWorker = 10 * 60 * 1000;
            _cycleTimeUploadWorker = 60 * 60 * 1000;

            LastSaveTime = DateTime.Now;
            LastArchiveTime = DateTime.Now;
        }

        #endregion

        #region public constants, properties

        /// <summary>
        /// The live binary data file. Every Save overwrites it and archiving moves it away.
        /// </summary>
        public string PersistentStoragePath { get { return Path.Combine(SutGlobals.ServiceDataFolder, "SutServiceData"); } }
        /// <summary>
        /// Only one archive exists at a time. The upload loop treats the existence of this file as
        /// its signal that there is data to send.
        /// </summary>
        public string ArchiveStoragePath { get { return Path.Combine(SutGlobals.ServiceDataFolder, "SutServiceDataArchive"); } }

        public int WaitTimeBetweenTwoSaves
        {
            get { return _waitTimeBetweenTwoSaves; }
            set { _waitTimeBetweenTwoSaves = value; }
        }

        public int CycleTimeSaveWorker
        {
            get { return _cycleTimeSaveWorker; }
            set { _cycleTimeSaveWorker = value; }
        }

        public int CycleTimeUploadWorker
        {
            get { return _cycleTimeUploadWorker; }
            set { _cycleTimeUploadWorker = value; }
        }

        #endregion

        #region public methods

        public static DataManager Instance { get { return _instance; } }

        /// <summary>
        /// Empties the list in place. The setter counters and LastArchiveTime are left unchanged.
        /// </summary>
        public void ClearGroupInfos()
        {
            Global.Log.Info("ClearGroupInfos called");

            _groupInfos.Clear();
        }

        /// <summary>
        /// Resets both stop flags first, so an earlier stop request does not end the new loops at
        /// once. RunWorkerAsync throws InvalidOperationException while a worker is still busy, so
        /// after a stop wait until BackgroundWorkersAreRunning returns false.
        /// </summary>
        public void StartBackgroundWorkers()
        {
            Global.Log.Info("StartBackgroundWorkers called, Cycle Save=" + CycleTimeSaveWorker + ", Upload=" + CycleTimeUploadWorker);

            _stopCyclicSaveWorker = false;
            _stopUploadWorker = false;

            _cyclicSaveWorker.RunWorkerAsync();
            _uploadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Only raises the flags. Each loop finishes its current pass and sleep before it exits, so
        /// stopping can take up to one cycle time.
        /// </summary>
        public void StopBackgroundWorkersAsap()
        {
            Global.Log.Info("StopBackgroundWorkersAsap called");

            _stopCyclicSaveWorker = true;
            _stopUploadWorker = true;
        }

        public bool BackgroundWorkersAreRunning()
        {
            return (_cyclicSaveWorker.IsBusy || _uploadWorker.IsBusy);
        }

        public DateTime LastSaveTime { get; private set; }

        /// <summary>
        /// Repeats until _stopCyclicSaveWorker is set. Each pass saves pending changes if there are
        /// enough of them or enough time has passed, then archives once 30 days have passed since
        /// LastArchiveTime.
        /// </summary>
        void HandlerCyclicSaveWorker(object sender, DoWorkEventArgs e)
        {
            CyclicSaveWorkIsRunning = true;
            Global.Log.Info("HandlerCyclicSaveWorker: started, _numDataSetters=" + _numDataSetters + 
                ", _numDataSettersAfterLastSave=" + _numDataSettersAfterLastSave + 
                ", LastSaveTime=" + LastSaveTime);

            while (!_stopCyclicSaveWorker)
            {
                try
                {
                    // Reset on every pass, so a save only counts as done when it happened in this
                    // pass.
                    bool saveNeeded = false;
                    bool saveSucceeded = false;

                    // A lock is needed, because this code shall not run in parallel with
                    // some setters nor the save function.
                    lock (_dataSetterAndSaveLock)
                    {
                        // Check if a save is needed
                        if( _numDataSetters > _numDataSettersAfterLastSave)
                        {
                            // Check when the last save was done, if not too recently, trigger a save
                            if (  _numDataSetters - _numDataSettersAfterLastSave > 100 || 
                                (DateTime.Now - LastSaveTime).TotalMilliseconds > WaitTimeBetweenTwoSaves)
                            {
                                // Example: with 250 setter calls counted and 120 at the last save,
                                // 130 unsaved changes exceed 100 and force a save at once. With
                                // only 40 unsaved changes, the last save 2000 ms ago and a 60000
                                // ms wait, this pass skips saving.
                                saveNeeded = true;
                            }
                        }

                        if (saveNeeded)
                        {
                            // Runs inside the lock, so no setter can change _groupInfos while it
                            // is being serialized.
                            saveSucceeded = Save();
                            if (saveSucceeded)
                            {
                                // The counters and LastSaveTime move only on success, so a failed
                                // save is tried again on the next pass.
                                _numDataSettersAfterLastSave = _numDataSetters;
                                LastSaveTime = DateTime.Now;
                            }
                        }
                    }

                    if (saveSucceeded)
                    {
                        Global.Log.Info("HandlerCyclicSaveWorker: Save was done, _numDataSettersAfterLastSave is " + _numDataSettersAfterLastSave);
                    }

                    // Checked outside the lock because ArchiveAndResetData takes the lock itself.
                    // If archiving fails, LastArchiveTime stays old and archiving is tried again
                    // on every pass.
                    if (DateTime.Now - LastArchiveTime > new TimeSpan(30, 0, 0, 0))
                    {
                        ArchiveAndResetData();
                    }
                }
                catch( Exception ex)
                {
                    Global.Log.Error("HandlerCyclicSaveWorker: exception caught", ex);
                }

                // Sleeps even after an exception, so an error that keeps recurring is logged at
                // most once per cycle.
                Thread.Sleep(CycleTimeSaveWorker);
            }
        }

        /// <summary>
        /// Moves the live file to the archive path, clears the in-memory list and writes a fresh
        /// file that holds the new LastArchiveTime and an empty list. If the move throws, for
        /// example because no live file exists yet, LastArchiveTime and the list stay unchanged.
        /// </summary>
        private void ArchiveAndResetData()
        {
            try
            {
                lock (_dataSetterAndSaveLock)
                {
                    // File.Move throws when its destination exists, so an archive still waiting
                    // for upload is deleted first. Only the newest archive is kept.
                    if (File.Exists(ArchiveStoragePath))
                    {
                        File.Delete(ArchiveStoragePath);
                    }
                    File.Move(PersistentStoragePath, ArchiveStoragePath);
                    // Set before the fresh Save, so the new live file carries the new archive
                    // time.
                    LastArchiveTime = DateTime.Now;

                    // The data just moved away is dropped from memory, still under the lock, so no
                    // setter's change is cleared unarchived. From here on, the archive file is its
                    // only copy until the upload loop sends it.
                    ClearGroupInfos();
                }
                Global.Log.Info("ArchiveAndResetData: archive was created in " + ArchiveStoragePath);

                // save a fresh instance
                lock (_dataSetterAndSaveLock)
                {
                    // Writes the empty list together with the new archive time, so a restart
                    // before the next change still finds a file and keeps the new archive period.
                    Save();
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("ArchiveAndResetData: exception caught", ex);
            }             
        }

        /// <summary>
        /// Saves whenever at least one change is unsaved, without the 100-change and wait-time
        /// thresholds the save loop applies. Exceptions are logged and not rethrown.
        /// </summary>
        internal void SaveBeforeShutdown()
        {
            try
            {
                Global.Log.Info("SaveBeforeShutdown: started, _numDataSetters=" + _numDataSetters +
                    ", _numDataSettersAfterLastSave=" + _numDataSettersAfterLastSave);

                bool saveNeeded = false;
                bool saveSucceeded = false;

                // A lock is needed, because this code shall not run in parallel with
                // some setters nor the save function.
                lock (_dataSetterAndSaveLock)
                {
                    // Check if a save is needed
                    if (_numDataSetters > _numDataSettersAfterLastSave)
                    {
                        saveNeeded = true;
                    }

                    if (saveNeeded)
                    {
                        saveSucceeded = Save();
                        if (saveSucceeded)
                        {
                            _numDataSettersAfterLastSave = _numDataSetters;
                            LastSaveTime = DateTime.Now;
                        }
                    }
                }

                if (saveSucceeded)
                {
                    Global.Log.Info("SaveBeforeShutdown: Save was done, _numDataSettersAfterLastSave is now " + _numDataSettersAfterLastSave);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("SaveBeforeShutdown: exception caught", ex);
            }
        }

        /// <summary>
        /// Runs the upload side. It waits briefly, logs whether the server answers, then checks for
        /// an archive file every CycleTimeUploadWorker milliseconds until _stopUploadWorker is set.
        /// </summary>
        void HandlerUploadWorker(object sender, DoWorkEventArgs e)
        {
            //3 seconds delay, just so that the SESU clients can generate data for the starting on which triggers this service
            Thread.Sleep(3000);

            Global.Log.Info("HandlerUploadWorker: starting with a short delay, now checking internet connection ...");
            // Called once at start-up only. Its outcome is logged and nothing in the loop depends
            // on it.
            LogFncServerPingResult();

            while (!_stopUploadWorker)
            {
                try
                {
                    // The archive file is the unit of work. It is deleted only after a fully
                    // successful upload, so a failed or partial upload sends the whole archive
                    // again on the next cycle.
                    if (File.Exists(ArchiveStoragePath))
                    {
                        Global.Log.Info("HandlerUploadWorker: archive file detected");
                        // An archive made while this one is uploaded replaces the file; it is
                        // kept for the next cycle.
                        DateTime uploadedArchiveTime;
                        lock (_dataSetterAndSaveLock)
                        {
                            uploadedArchiveTime = LastArchiveTime;
                        }

                        bool success = DataManager.Instance.UploadAllData();
                        if (success && uploadedArchiveTime == LastArchiveTime)
                        {
                            Global.Log.Info("HandlerUploadWorker: archive file successfully uploaded; it is deleted now.");
                            File.Delete(ArchiveStoragePath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.Log.Error("HandlerUploadWorker: exception caught: ", ex);
                }

                Thread.Sleep(CycleTimeUploadWorker);
            }
        }

        /// <summary>
        /// Reads the archive into a local list and leaves _groupInfos untouched, then uploads each
        /// group. Returns true only when the archive loaded and every group's UploadData returned
        /// true. An archive with no groups therefore also yields true.
        /// </summary>
        private bool UploadAllData()
        {
            bool resultBool = false;

            Global.Log.Info("UploadAllData started, serverURL = " + SesuDataCollectorProfile.GetServerUrl());

            DateTime loadedTime;
            List<GroupInfo> loadedGroupInfos;

            string fncStorageFolder = SutGlobals.FncStorageFolder;
            try
            {
                if (Directory.Exists(fncStorageFolder))
                {
                    // Removes the folder left from an earlier run before uploading. If deleting
                    // fails, the error is logged and the upload still goes ahead.
                    Directory.Delete(fncStorageFolder, true);
                    Global.Log.Info("UploadAllData: FncStorage with old data successfully deleted");
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("UploadAllData: exception when deleting '" + fncStorageFolder + "'", ex);
            }

            try
            {
                bool resultLoad = Load(ArchiveStoragePath, out loadedTime, out loadedGroupInfos);
                if (resultLoad)
                {
                    resultBool = true;

                    foreach (GroupInfo groupInfoToUpload in loadedGroupInfos)
                    {
                        // Every group is attempted even after one fails. A single failure makes
                        // the overall result false.
                        resultLoad = groupInfoToUpload.UploadProfile();

                        if (!resultLoad)
                        {
                            resultBool = false;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Global.Log.Error("UploadAllData: exception caught: ", ex);
                resultBool = false;
            }

            Global.Log.Info("UploadAllData: result is " + resultBool);

            return resultBool;
        }

        /// <summary>
        /// Moves both times 40 days back. The next save-loop pass then sees more than 30 days since
        /// archiving and archives, and it treats pending changes as due for saving unless
        /// WaitTimeBetweenTwoSaves exceeds 40 days.
        /// </summary>
        public void SetSaveAndArchiveTime40DaysBack()
        {
            LastSaveTime = LastSaveTime - new TimeSpan(40,0,0,0);
            LastArchiveTime = LastArchiveTime - new TimeSpan(40, 0, 0, 0);
            Global.Log.Info("SetSaveAndArchiveTime40DaysBack: lastSave now = " + LastSaveTime + ". lastArchive=" + LastArchiveTime);           
        }

        /// <summary>
        /// Requests the ping page once and logs either its body or the exception. It never throws
        /// and returns nothing.
        /// </summary>
        void LogFncServerPingResult()
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    string serverUrl = SesuDataCollectorProfile.GetServerUrl();

                    // Normally, serverUrl ends with a slash '/'. It needs to be removed to prevent problems
                    // when the append the next strings.                                
                    int serverUrlLength = serverUrl.Length;
                    if (serverUrlLength > 0 && serverUrl[serverUrlLength - 1] == '/')
                    {
                        serverUrl = serverUrl.Substring(0, serverUrlLength - 1);
                    }

                    string urlPing = serverUrl + "/ping.asp";
                    Global.Log.Info("LogFncServerPingResult: trying to open WebClient for " + urlPing);
                    using (Stream stream = webClient.OpenRead(urlPing))
                    {
                        Global.Log.Info("LogFncServerPingResult: WebClient successfully opened");

                        using (StreamReader reader = new StreamReader(stream))
                        {                        
                            string content = reader.ReadToEnd();

                            Global.Log.Info("LogFncServerPingResult: ReadToEnd from opened WebClient was: " + content);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This could happen if FNC server is not reachable.
                Global.Log.Error("LogFncServerPingResult: exception when trying to call ping.asp from FNC server", ex);
            }
        }

        /// <summary>
        /// Matches the product code exactly and the group name ignoring case under the current
        /// culture, so a selector naming "Usage" finds a group stored as "USAGE". Only setters pass
        /// calledBySetMethod as true. They get a missing group created and appended, and they
        /// register the selector's product version on every call. Readers get null for a missing
        /// group and change nothing.
        /// </summary>
        public GroupInfo GetGroupInfo(GroupSelector groupSelector, bool calledBySetMethod = false)
        {
            GroupInfo groupInfo = null;

            // The getters come here without the lock, so the list is searched under it: a setter
            // may add a group on another thread.
            lock (_dataSetterAndSaveLock)
            {
                // find the group info object
                foreach (GroupInfo gi in _groupInfos)
                {
                    if (gi.ProductCode == groupSelector.ProductCode && gi.GroupName.Equals(groupSelector.GroupName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        groupInfo = gi;
                        break;
                    }
                }

                // if not found, create it
                if (groupInfo == null)
                {
                    if (calledBySetMethod) // no need to create it for the Get methods
                    {
                        groupInfo = new GroupInfo(groupSelector.ProductCode, groupSelector.GroupName);
                        _groupInfos.Add(groupInfo);
                    }
                }
            }

            // remember the product version, if needed
            if (groupInfo != null)
            {
                if (calledBySetMethod)
                {
                    groupInfo.AddRegisteredVersion(groupSelector.ProductVersion);
                }
            }

            return groupInfo;
        }

        /// <summary>
        /// Every setter follows the same steps: lock, find or create the group, change it, count
        /// the change. The count comes after the GroupInfo call, so a change whose call throws is
        /// not counted.
        /// </summary>
        public void SetProductValue(GroupSelector groupSelector, string valueName, double value)
        {
            lock (_dataSetterAndSaveLock)
            {
                GroupInfo groupInfo = GetGroupInfo(groupSelector, true);

                // set the values
                groupInfo.SetNumericValue(valueName, value);

                ++_numDataSetters;
            }
        }

        /// <summary>
        /// Same steps as the numeric overload, for text values.
        /// </summary>
        public void SetProductValue(GroupSelector groupSelector, string valueName, string value)
        {
            lock (_dataSetterAndSaveLock)
            {
                GroupInfo groupInfo = GetGroupInfo(groupSelector, true);

                // set the values
                groupInfo.SetStringValue(valueName, value);

                ++_numDataSetters;
            }
        }

        /// <summary>
        /// Returns false with value -1 when the group does not exist. Otherwise the result and the
        /// value come from the group.
        /// </summary>
        public bool GetProductValue(GroupSelector groupSelector, string valueName, out double value)
        {
            bool rValue = false;
            value = -1;

            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                rValue = groupInfo.TryGetNumericValue(valueName, out value);
            }

            return rValue;
        }

        /// <summary>
        /// Returns false with an empty string when the group does not exist.
        /// </summary>
        public bool GetProductValue(GroupSelector groupSelector, string valueName, out string value)
        {
            bool rValue = false;
            value = string.Empty;

            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                rValue = groupInfo.TryGetStringValue(valueName, out value);
            }

            return rValue;
        }

        /// <summary>
        /// Locked and counted like the setters, so each increment can trigger a save.
        /// </summary>
        public void IncreaseProductCounter(GroupSelector groupSelector, string valueName, double increment)
        {
            lock (_dataSetterAndSaveLock)
            {
            GroupInfo groupInfo = GetGroupInfo(groupSelector, true);

                // increment the value
                groupInfo.AddCounter(valueName, increment);

                ++_numDataSetters;
            }
        }

        /// <summary>
        /// Returns false with value -1 when the group does not exist.
        /// </summary>
        public bool GetProductCounter(GroupSelector groupSelector, string valueName, out double value)
        {
            bool rValue = false;
            value = -1;

            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                rValue = groupInfo.TryGetCounter(valueName, out value);
            }

            return rValue;
        }

        /// <summary>
        /// Builds each selector with a null product version, so the selectors identify groups only
        /// by product code and name.
        /// </summary>
        public void GetGroupSelectors(out List<GroupSelector> groupSelectors)
        {
            groupSelectors = new List<GroupSelector>();

            lock (_dataSetterAndSaveLock)
            {
                foreach (GroupInfo gi in _groupInfos)
                {
                    groupSelectors.Add(new GroupSelector(gi.ProductCode, null, gi.GroupName));
                }
            }
        }

        /// <summary>
        /// Returns true whenever the group exists, even if no version is registered for it.
        /// </summary>
        public bool GetRegisteredProductVersions(GroupSelector groupSelector, out List<string> versions)
        {
            bool rValue = false;
            versions = new List<string>();

            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                versions = groupInfo.RegisteredProductVersions;
                rValue = true;
            }

            return rValue;
        }

        /// <summary>
        /// Copies the counter names into a new list. The list stays empty when the group does not
        /// exist.
        /// </summary>
        public void GetProductCounterNames(GroupSelector groupSelector, out List<string> names)
        {
            names = new List<string>();
            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                foreach( string s in groupInfo.ProductCounters.Keys)
                {
                    names.Add(s);
                }
            }
        }

        /// <summary>
        /// Copies the numeric value names into a new list. The list stays empty when the group does
        /// not exist.
        /// </summary>
        public void GetNumericProductValueNames(GroupSelector groupSelector, out List<string> names)
        {
            names = new List<string>();
            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                foreach (string s in groupInfo.NumericProductValues.Keys)
                {
                    names.Add(s);
                }
            }
        }

        /// <summary>
        /// Copies the text value names into a new list. The list stays empty when the group does
        /// not exist.
        /// </summary>
        public void GetStringProductValueNames(GroupSelector groupSelector, out List<string> names)
        {
            names = new List<string>();

            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                foreach (string s in groupInfo.StringProductValues.Keys)
                {
                    names.Add(s);
                }
            }
        }

        /// <summary>
        /// Copies the min/max/average value names into a new list. The list stays empty when the
        /// group does not exist.
        /// </summary>
        public void GetProductMinMaxAvgValueNames(GroupSelector groupSelector, out List<string> names)
        {
            names = new List<string>();

            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                foreach (string s in groupInfo.ProductMinMaxAvgValues.Keys)
                {
                    names.Add(s);
                }
            }
        }

        /// <summary>
        /// Lists the keys of the group's application entries. The list stays empty when the group
        /// does not exist.
        /// </summary>
        public void GetApplications(GroupSelector groupSelector, out List<string> applications)
        {
            applications = new List<string>();
            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                foreach (string s in groupInfo.ApplicationInfos.Keys)
                {
                    applications.Add(s);
                }
            }
        }

        /// <summary>
        /// A missing group, a null dictionary or an unknown application each leave the returned
        /// list empty instead of throwing.
        /// </summary>
        public void GetApplicationValueNames(GroupSelector groupSelector, string application, out List<string> names)
        {
            names = new List<string>();

            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null
                && groupInfo.ApplicationInfos != null
                && groupInfo.ApplicationInfos.ContainsKey(application))
            {
                ApplicationInfo appInfo = groupInfo.ApplicationInfos[application];

                if(appInfo != null && appInfo.ApplicationValues != null)
                {
                    foreach(string s in appInfo.ApplicationValues.Keys)
                    {
                        names.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same guards as GetApplicationValueNames, but lists the characteristic names.
        /// </summary>
        public void GetApplicationCharacteristicNames(GroupSelector groupSelector, string application, out List<string> names)
        {
            names = new List<string>();

            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null
                && groupInfo.ApplicationInfos != null
                && groupInfo.ApplicationInfos.ContainsKey(application))
            {
                ApplicationInfo appInfo = groupInfo.ApplicationInfos[application];

                if (appInfo != null && appInfo.ApplicationCharacteristics != null)
                {
                    foreach (string s in appInfo.ApplicationCharacteristics.Keys)
                    {
                        names.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Locked and counted like the other setters.
        /// </summary>
        public void UpdateProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, double value)
        {
            lock (_dataSetterAndSaveLock)
            {
                GroupInfo groupInfo = GetGroupInfo(groupSelector, true);

                // set the values
                groupInfo.RecordMinMaxValue(valueName, value);

                ++_numDataSetters;
            }
        }

        /// <summary>
        /// minMaxAvg stays null and the result is false when the group does not exist.
        /// </summary>
        public bool GetProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, out MinMaxAvgNou minMaxAvg)
        {
            bool rValue = false;
            minMaxAvg = null;

            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                rValue = groupInfo.TryGetMinMaxValue(valueName, out minMaxAvg);
            }

            return rValue;
        }

        /// <summary>
        /// Locked and counted like the other setters. The group is created if needed before the
        /// application value is set.
        /// </summary>
        public void SetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, double value)
        {
            lock (_dataSetterAndSaveLock)
            {
                GroupInfo groupInfo = GetGroupInfo(groupSelector, true);

                // set the values
                groupInfo.SetApplicationValue(applicationId, valueName, value);

                ++_numDataSetters;
            }
        }

        /// <summary>
        /// Returns false with value -1 when the group does not exist.
        /// </summary>
        public bool GetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, out double value)
        {
            bool rValue = false;
            value = -1;

            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                rValue = groupInfo.TryGetApplicationValue(applicationId, valueName, out value);
            }

            return rValue;
        }

        /// <summary>
        /// Locked and counted like the other setters.
        /// </summary>
        public void SetApplicationCharacteristic(GroupSelector groupSelector, string applicationId, string characteristicName, string value)
        {
            lock (_dataSetterAndSaveLock)
            {
                GroupInfo groupInfo = GetGroupInfo(groupSelector, true);

                // set the values
                groupInfo.SetApplicationCharacteristic(applicationId, characteristicName, value);

                ++_numDataSetters;
            }
        }

        /// <summary>
        /// Returns false with "not_found" as the value when the group does not exist.
        /// </summary>
        public bool GetApplicationCharacteristic(GroupSelector groupSelector, string applicationId, string characteristicName, out string value)
        {
            bool rValue = false;
            value = "not_found";

            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                rValue = groupInfo.TryGetApplicationCharacteristic(applicationId, characteristicName, out value);
            }

            return rValue;
        }

        /// <summary>
        /// Uses the same lookup as the bool overload, but signals a missing group with an empty
        /// list instead of false.
        /// </summary>
        public List<string> GetRegisteredProductVersions(GroupSelector groupSelector)
        {
            List<string> versions = new List<string>();

            // get the group info
            GroupInfo groupInfo = GetGroupInfo(groupSelector);

            if (groupInfo != null)
            {
                versions = groupInfo.RegisteredProductVersions;
            }

            return versions;
        }

        /// <summary>
        /// Writes LastArchiveTime, SchemaVersion and then _groupInfos, the same order Load reads
        /// them back. FileMode.Create replaces any existing file. Returns true only after all three
        /// are written, and errors are logged rather than thrown. Callers in this file hold
        /// _dataSetterAndSaveLock while calling it.
        /// </summary>
        public bool Save()
        {
            bool saveSuccessfull = false;

            FileStream fs = null;

            string path = PersistentStoragePath;

            Global.Log.Info("Save: path is " + path);

            try
            {
                Directory.CreateDirectory(SutGlobals.ServiceDataFolder);
                fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryFormatter binFormatter = new BinaryFormatter();

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                binFormatter.Serialize(fs, LastArchiveTime);
                binFormatter.Serialize(fs, SchemaVersion);
                binFormatter.Serialize(fs, _groupInfos);
                stopWatch.Stop();
                Global.Log.Info("Save: binary serialize took " + stopWatch.ElapsedMilliseconds + "ms");
                saveSuccessfull = true;
            }
            catch (Exception ex)
            {
                Global.Log.Error("Save: exception caught", ex);
            }
            finally
            {
                if (null != fs)
                {
                    // Closing in finally releases the FileShare.None handle even after a failed
                    // write, so the next save can open the file again.
                    fs.Close();
                }
            }
            return saveSuccessfull;
        }

        /// <summary>
        /// Replaces the list and the archive time only when Load succeeds. A missing file or a
        /// different schema version leaves the data already in memory.
        /// </summary>
        public void LoadPersistentData()
        {
            Global.Log.Info("LoadPersistentData called ...");

            DateTime loadedTime;
            List<GroupInfo> loadedGroupInfos;

            bool result = Load(PersistentStoragePath, out loadedTime, out loadedGroupInfos);

            if (result)
            {
                ClearGroupInfos();
                LastArchiveTime = loadedTime;
                _groupInfos = loadedGroupInfos;
            }

            Global.Log.Info("LoadPersistentData finished");
        }

        /// <summary>
        /// Reads the three values in the order Save wrote them. Returns false, with groupInfos null
        /// and lastArchiveTime set to the current time, when the file is missing, the schema
        /// version differs or reading throws.
        /// </summary>
        private bool Load(string path, out DateTime lastArchiveTime, out List<GroupInfo> groupInfos)
        {
            bool loadSuccessfull = false;
            lastArchiveTime = DateTime.Now;
            groupInfos = null;
            FileStream fs = null;

            Global.Log.Info("Load: path is " + path);

            try
            {
                if (File.Exists(path))
                {

                    fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    BinaryFormatter binFormatter = new BinaryFormatter();

                    // Set before the first Deserialize call, so the binder applies to every object
                    // read from the file.
                    binFormatter.Binder = SecureSerializationBinder.Instance;

                    lastArchiveTime = (DateTime)(binFormatter.Deserialize(fs));
                    string readSchemaVersion = (string)(binFormatter.Deserialize(fs));

                    // On a mismatch the group list is not read at all and the result stays false.
                    if (!readSchemaVersion.Equals(SchemaVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        Global.Log.Error("Load: readSchemaVersion=" + readSchemaVersion + ", expected=" + SchemaVersion);
                    }
                    else
                    {
                        Stopwatch stopWatch = new Stopwatch();
                        stopWatch.Start();
                        groupInfos = (List<GroupInfo>)(binFormatter.Deserialize(fs));
                        stopWatch.Stop();
                        Global.Log.Info("Load: time needed to load group infos was " + stopWatch.ElapsedMilliseconds + "ms");
                        loadSuccessfull = true;
                    }
                }
                else
                {
                    Global.Log.Error("Load: file does not exist, path=" + path); 
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("exception during Load: ", ex);
            }
            finally
            {
                if (null != fs)
                {
                    fs.Close();
                }
            }

            Global.Log.Info("Load finished, result=" + loadSuccessfull);

            return loadSuccessfull;
        }

        /// <summary>
        /// Writes only the group list as XML to a separate file beside the binary data. The archive
        /// time and schema version are not included, and errors are logged.
        /// </summary>
        public void DumpToXml()
        {
            FileStream fileStream = null;

            string path = Path.Combine(SutGlobals.ServiceDataFolder, "SutServiceData.xml");

            Global.Log.Info("DumpToXml: path is " + path);

            try
            {
                fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                XmlSerializer serializer = new XmlSerializer(typeof(List<GroupInfo>));

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                serializer.Serialize(fileStream, _groupInfos);

                stopWatch.Stop();
                Global.Log.Info("DumpToXml: serialize took " + stopWatch.ElapsedMilliseconds + "ms");
            }
            catch (Exception ex)
            {
                Global.Log.Error("DumpToXml: exception caught", ex);
            }
            finally
            {
                if (null != fileStream)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Replaces _groupInfos with the list read from that XML file. If opening or reading fails,
        /// the assignment never happens and the current list stays.
        /// </summary>
        public void RestoreFromXml()
        {
            FileStream fileStream = null;

            string path = Path.Combine(SutGlobals.ServiceDataFolder, "SutServiceData.xml");

            Global.Log.Info("RestoreFromXml: path is " + path);

            try
            {
                fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                XmlSerializer serializer = new XmlSerializer(typeof(List<GroupInfo>));

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                _groupInfos = (List<GroupInfo>)serializer.Deserialize(fileStream);

                stopWatch.Stop();
                Global.Log.Info("sw RestoreFromXml = " + stopWatch.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                Global.Log.Error("exception during DumpToXml", ex);
            }
            finally
            {
                if (null != fileStream)
                {
                    fileStream.Close();
                }
            }
        }
        #endregion
    }
}
