/*
 * Collects statistics for one product and logical group in memory, and later turns them into
 * profile entries of a SesuDataCollector for upload. The setter methods upsert plain numbers and
 * strings, add to counters, feed min/max trackers, and store values or characteristics per
 * application in the public maps; versions go into a list without duplicates. UploadProfile reads
 * all of these in a fixed order and formats numbers with one decimal under a fixed Slovenian
 * number format. It then aggregates the per-application data across applications and finally calls
 * UploadProfileData. The Try getters return false and a fixed placeholder in the out value when a
 * key is absent.
 */
namespace JaldeMex.SutService
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Xml.Serialization;
	using JaldeMex.SutContracts;
	using JaldeMex.SoftwareUpdate;
	using JaldeMex.SesuDataCollectorBrick;


	[Serializable]
	public sealed partial class GroupInfo
	{
    #region Public members

    /// <summary>
    /// Versions in insertion order without duplicates (see AddRegisteredVersion); UploadProfile
    /// reports only the first one.
    /// </summary>
    public List<string>                     RegisteredProductVersions       = new List<string>();
    public ValueMap<string, double>         NumericProductValues            = new ValueMap<string, double>(); 
    public ValueMap<string, string>         StringProductValues             = new ValueMap<string, string>();
    /// <summary>
    /// Running totals: AddCounter adds to an existing entry instead of replacing it.
    /// </summary>
    public ValueMap<string, double>         ProductCounters                 = new ValueMap<string, double>();
    /// <summary>
    /// One tracker per key; RecordMinMaxValue feeds it, and the upload emits four entries per key.
    /// </summary>
    public ValueMap<string, MinMaxAvgNou>   ProductMinMaxAvgValues          = new ValueMap<string, MinMaxAvgNou>();
    /// <summary>
    /// Keyed by application name; each ApplicationInfo is created on the first set call for that
    /// name and aggregated across all applications at upload.
    /// </summary>
    public ValueMap<string, ApplicationInfo> ApplicationInfos                 = new ValueMap<string, ApplicationInfo>();


    #endregion

    #region Public interface

    /// <summary>
    /// XmlSerializer requires a public parameterless constructor; ProductCode and GroupName stay at
    /// their defaults until set.
    /// </summary>
    public GroupInfo()
    {
    }

    public GroupInfo(Guid productCode, string groupName)
    {
        ProductCode     = productCode;
        GroupName       = groupName;            
    }

    // Product data code
    [XmlAttribute]
    public Guid ProductCode { get; set; }

    // Product logical group name
    [XmlAttribute]
    public string GroupName { get; set; }
    

    public void AddRegisteredVersion(string version)
    {
        // Ignores a version already present, so the list keeps insertion order without repeats;
        // the first version added is the one UploadProfile uses.
        if(!RegisteredProductVersions.Contains(version))
        {
            RegisteredProductVersions.Add(version);
        }
    }

    /// <summary>
    /// Dodavanje nove vrijednosti ili update postojece.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void SetNumericValue(string key, double value)
    {
        // Upsert: an existing key is overwritten and a new one added, e.g. setting "x" to 1 and
        // then 3 leaves 3.
        if(NumericProductValues.ContainsKey(key))
        {
            NumericProductValues[key] = value;
        }
        else
        {
            NumericProductValues.Add(key, value);
        }        
    }

    /// <summary>
    /// Dodavanje novog Stringa ili update postojeceg
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void SetStringValue(string key, string value)
    {
        // Same upsert as SetNumericValue, for strings.
        if (StringProductValues.ContainsKey(key))
        {
            StringProductValues[key] = value;
        }
        else
        {
            StringProductValues.Add(key, value);
        }  
    }

    internal bool TryGetNumericValue(string key, out double value)
    {
        bool returnValue = false;
        // Placeholder left in the out value when the key is missing; callers must rely on the
        // return value, not on this number.
        value = -1.2345;
        if (NumericProductValues.ContainsKey(key))
        {
            value = NumericProductValues[key];
            returnValue = true;
        }            
        return returnValue;            
    }

    internal bool TryGetStringValue(string key, out string value)
    {
        bool returnValue = false;
        // An absent key yields string.Empty together with false.
        value = string.Empty;
        if (StringProductValues.ContainsKey(key))
        {
            value = StringProductValues[key];
            returnValue = true;
        }
        return returnValue;   
    }

    /// <summary>
    /// Increments the counter by the given value.
    /// If no counter with this key exists, a new one is created with the given value.
    /// </summary>
    public void AddCounter(string key, double value)
    {
        // Accumulates rather than overwrites: AddCounter("x", 2) then AddCounter("x", 3) leaves 5,
        // while the first call simply stores 2.
        if (ProductCounters.ContainsKey(key))
        {
            ProductCounters[key] += value;
        }
        else
        {
            ProductCounters.Add(key, value);
        }
    }

    internal bool TryGetCounter(string key, out double value)
    {
        bool returnValue = false;
        // A stored counter may also be -1, so only the return value tells a miss from a hit.
        value = -1;
        if (ProductCounters.ContainsKey(key))
        {
            value = ProductCounters[key];
            returnValue = true;
        }
        return returnValue;              
    }

    internal void RecordMinMaxValue(string key, double value)
    {
        // The tracker is a reference type (TryGetMinMaxValue assigns it null), so TakeNewValue
        // updates the stored instance in place and no write-back is needed; the first value for a
        // key goes through the constructor instead.
        if(ProductMinMaxAvgValues.ContainsKey(key))
        {
            MinMaxAvgNou mma = ProductMinMaxAvgValues[key];
            mma.TakeNewValue(value);
        }
        else
        {
            MinMaxAvgNou mma = new MinMaxAvgNou(value);
            ProductMinMaxAvgValues.Add(key, mma);
        }        
    }

    internal bool TryGetMinMaxValue(string key, out MinMaxAvgNou value)
    {
        bool returnValue = false;
        // null with false when the key is absent.
        value = null;
        if (ProductMinMaxAvgValues.ContainsKey(key))
        {
            value = ProductMinMaxAvgValues[key];
            returnValue = true;
        }
        return returnValue; 
    }

    /// <summary>
    /// Add new application data
    /// </summary>
    /// <param name="applicationName"></param>
    /// <param name="appKey"></param>
    /// <param name="appValue"></param>
    internal void SetApplicationValue(string applicationName, string appKey, double appValue)
    {
        ApplicationInfo app;

        // Creates the ApplicationInfo on first use of an application name; its constructor has
        // already allocated both maps, so the upsert below can use them directly.
        if (ApplicationInfos.ContainsKey(applicationName))
        {
            app = ApplicationInfos[applicationName];
        }
        else
        {
            app = new ApplicationInfo();
            ApplicationInfos.Add(applicationName, app);
        }

        // Upsert inside this application's numeric map only; other applications holding the same
        // key are untouched.
        if (app.ApplicationValues.ContainsKey(appKey))
        {
            app.ApplicationValues[appKey] = appValue;
        }
        else
        {
            app.ApplicationValues.Add(appKey, appValue);
        }   
    }    

    /// <summary>
    /// Get application value
    /// </summary>
    /// <param name="applicationName"></param>
    /// <param name="appKey"></param>
    /// <param name="appValue"></param>
    /// <returns></returns>
    internal bool TryGetApplicationValue(string applicationName, string appKey, out double appValue)
    {
        bool returnValue = false;
        // -1 with false when either the application or the key is missing.
        appValue = -1;

        if (ApplicationInfos.ContainsKey(applicationName))
        {
            ApplicationInfo app = ApplicationInfos[applicationName];
            if (app.ApplicationValues.ContainsKey(appKey))
            {
                appValue = app.ApplicationValues[appKey];
                returnValue = true;
            }
        }

        return returnValue; 
    }

    /// <summary>
    /// Add application characteristics
    /// </summary>
    /// <param name="applicationName"></param>
    /// <param name="appKey"></param>
    /// <param name="appValue"></param>
    internal void SetApplicationCharacteristic(string applicationName, string appKey, string appValue)
    {
        ApplicationInfo app;

        // Same on-demand creation as SetApplicationValue, so values and characteristics of one
        // application share a single ApplicationInfo.
        if (ApplicationInfos.ContainsKey(applicationName))
        {
            app = ApplicationInfos[applicationName];
        }
        else
        {
            app = new ApplicationInfo();
            ApplicationInfos.Add(applicationName, app);
        }

        if (app.ApplicationCharacteristics.ContainsKey(appKey))
        {
            app.ApplicationCharacteristics[appKey] = appValue;
        }
        else
        {
            app.ApplicationCharacteristics.Add(appKey, appValue);
        }
    }

    /// <summary>
    /// Get application characteristics
    /// </summary>
    /// <param name="applicationName"></param>
    /// <param name="appKey"></param>
    /// <param name="appValue"></param>
    /// <returns></returns>
    internal bool TryGetApplicationCharacteristic(string applicationName, string appKey, out string appValue)
    {
        bool returnValue = false;
        // Unlike TryGetStringValue, a miss yields the literal "empty" rather than string.Empty,
        // together with false.
        appValue = "empty";

        if (ApplicationInfos.ContainsKey(applicationName))
        {
            ApplicationInfo app = ApplicationInfos[applicationName];
            if (app.ApplicationCharacteristics.ContainsKey(appKey))
            {
                appValue = app.ApplicationCharacteristics[appKey];
                returnValue = true;
            }
        }

        return returnValue;
    }

    internal bool UploadProfile()
    {            
        SesuDataCollector dataCollectorBrick;
        NumberFormatInfo wg1NfInfo;
        bool returnValue = true;

        // With no registered version nothing is passed to a collector and only an error is logged;
        // returnValue stays true here, and false is returned only when an exception reaches the
        // catch below.
        if (RegisteredProductVersions.Count == 0)
        {
            // Cannot report about nonexisting product versions. 
            Global.Log.Error("No registred versions for: " + ProductCode.ToString() + ", Group: "+ GroupName);
        }
        else
        {
            try
            {
                // Only the first registered version is reported even when several were added.
                string productVersion = RegisteredProductVersions[0];

                Global.Log.Info("**Start process: ProductCode: " + ProductCode.ToString() + ", Version: " + productVersion + ", Group: " + GroupName);
                // The collector's folder is named after the product code in "B" format, the GUID
                // wrapped in braces, under SutGlobals.FncStorageFolder.
                dataCollectorBrick = new SesuDataCollector(new DirectoryInfo(System.IO.Path.Combine(SutGlobals.FncStorageFolder , ProductCode.ToString("B"))), ProductCode, productVersion, null, null);

                // A fixed sl-SI culture without user overrides keeps output independent of machine
                // settings and uses a comma as decimal separator; the "F1" format below overrides
                // NumberDecimalDigits, so 3.14159 becomes "3,1".
                wg1NfInfo = new CultureInfo("sl-SI", false).NumberFormat;
                wg1NfInfo.NumberDecimalDigits = 6;
                wg1NfInfo.NumberGroupSizes = new Int32[] { 0 };


                // Add string values
                foreach (System.Collections.Generic.KeyValuePair<string, string> pair in StringProductValues)
                {
                    // Strings are passed through unformatted.
                    CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key, pair.Value);
                    Global.Log.DebugFormat(@"Group; {0} item: {1} {2}", GroupName, pair.Key, pair.Value);
                }

                // Add numeric values
                foreach (System.Collections.Generic.KeyValuePair<string, double> pair in NumericProductValues)
                {
                    string formattedValue = pair.Value.ToString("F1", wg1NfInfo);
                    CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key, formattedValue);
                    Global.Log.DebugFormat(@"Group; {0} item: {1} {2}", GroupName, pair.Key, formattedValue );
                }

                // Add counters
                foreach (System.Collections.Generic.KeyValuePair<string, double> pair in ProductCounters)
                {
                    // Counters use the same one-decimal format as the numeric values.
                    string formattedValue = pair.Value.ToString("F1", wg1NfInfo);
                    CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key, formattedValue);
                    Global.Log.DebugFormat(@"Group; {0} item: {1} {2}", GroupName, pair.Key, formattedValue);
                }

                // Add min avg max
                foreach (System.Collections.Generic.KeyValuePair<string, MinMaxAvgNou> pair in ProductMinMaxAvgValues)
                {
                    string minPairValue = pair.Value.Min.ToString("F1", wg1NfInfo);
                    string maxPairValue = pair.Value.Max.ToString("F1", wg1NfInfo);
                    string avgPairValue = pair.Value.Avg.ToString("F1", wg1NfInfo);

                    // The update count is formatted without wg1NfInfo.
                    string numOUpdatesVal = pair.Value.NumberOfUpdates.ToString();

                    // Each tracker expands into four items sharing the key as prefix, e.g. "load"
                    // gives load_MIN, load_MAX, load_AVG and load_NumOfUpd.
                    CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key + "_MIN", minPairValue);
                    CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key + "_MAX", maxPairValue);
                    CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key + "_AVG", avgPairValue);
                    CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key + "_NumOfUpd", numOUpdatesVal);

                    Global.Log.DebugFormat(@"Group; {0} item: {1} {2}, {3}, {4}, {5}", new object[] { GroupName, pair.Key, minPairValue, maxPairValue, avgPairValue, numOUpdatesVal });
                }

                // Per-application data is added after the product-level values and before the
                // upload, so it goes out in the same call.
                AddMeasurements(dataCollectorBrick, wg1NfInfo);

                AddAppCharacteristics(dataCollectorBrick);

                Global.Log.Info("**Uploading data to theWebGateway: ProductCode: " + ProductCode.ToString() + ", Version: " + productVersion + ", Group: " + GroupName);
                // Uploads everything created above; an exception here or while building the
                // collector is caught below and makes the method return false, while failures of
                // single entries are already swallowed in CreateProfileEntry.
                dataCollectorBrick.Profile.UploadProfileData(true);
                Global.Log.Info("**Data uploaded: ProductCode: " + ProductCode.ToString() + ", Version: " + productVersion + ", Group: " + GroupName);
            }
            catch (Exception ex)
            {
                Global.Log.Error("Error saving WG1 data", ex);
                returnValue = false;
            }
            
        }

        return returnValue;
    }

    internal void CreateProfileEntry(SesuDataCollector dataCollector, string groupName, string itemName, string itemValue)
    {
        // Errors for one entry are logged and swallowed so the remaining entries and the upload
        // still proceed.
        try
        {
            dataCollector.Profile.CreateProfileData(groupName, itemName, itemValue);
        }
        catch (Exception ex)
        {
            Global.Log.Error("WebGateway1 AddMeasuremnet", ex);
        }
    }

    /// <summary>
    /// Merges ApplicationValues of all applications by key into temporary trackers, giving one set
    /// of statistics per key across applications. Example: app A has "cpu" 2 and app B has "cpu" 4;
    /// the tracker is built with 2, then takes 4, and four entries cpu_MIN, cpu_MAX, cpu_AVG and
    /// cpu_NumOfUpd are created.
    /// </summary>
    private void AddMeasurements(SesuDataCollector dataCollectorBrick, NumberFormatInfo wg1NfInfo)
    {
        // Local, so the stored ApplicationInfos are not changed by the aggregation and each upload
        // starts from nothing.
        Dictionary<string, MinMaxAvgNou> tmpMinMaxAvg = new Dictionary<string, MinMaxAvgNou>();

        //First gather data
        foreach (ApplicationInfo app in ApplicationInfos.Values)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, double> pair in app.ApplicationValues)
            {
                if (tmpMinMaxAvg.ContainsKey(pair.Key))
                {
                    MinMaxAvgNou mma = tmpMinMaxAvg[pair.Key];
                    mma.TakeNewValue(pair.Value);
                }
                else
                {
                    MinMaxAvgNou mma = new MinMaxAvgNou(pair.Value);
                    tmpMinMaxAvg.Add(pair.Key, mma);
                }
            }
        }

        //Then add the gathered values
        foreach (System.Collections.Generic.KeyValuePair<string, MinMaxAvgNou> pair in tmpMinMaxAvg)
        {
            string strMinPairValue = pair.Value.Min.ToString("F1", wg1NfInfo);
            string strMaxPairValue = pair.Value.Max.ToString("F1", wg1NfInfo);
            string strAvgPairValue = pair.Value.Avg.ToString("F1", wg1NfInfo);

            string strNumOfUpdatesValue = pair.Value.NumberOfUpdates.ToString();

            CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key + "_MIN", strMinPairValue);
            CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key + "_MAX", strMaxPairValue);
            CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key + "_AVG", strAvgPairValue);
            CreateProfileEntry(dataCollectorBrick, GroupName, pair.Key + "_NumOfUpd", strNumOfUpdatesValue);

            Global.Log.DebugFormat(@"Group; {0} item: {1} {2}, {3}, {4}, {5}", new object[] { GroupName, pair.Key, strMinPairValue, strMaxPairValue, strAvgPairValue, strNumOfUpdatesValue });
        }
    }

    /// <summary>
    /// Counts, for each characteristic key, how many applications hold each distinct value, and
    /// emits one entry per key and value, named key_value, with the count. Example: two
    /// applications with "os" = "win" and one with "linux" give os_win = "2" and os_linux = "1".
    /// </summary>
    private void AddAppCharacteristics(SesuDataCollector dataCollectorBrick)
    {
        Dictionary<string, ValueCounter> characteristicCounters = new Dictionary<string, ValueCounter>();

        foreach (ApplicationInfo app in ApplicationInfos.Values)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, string> pair in app.ApplicationCharacteristics)
            {
                // The counter for a key is created the first time the key is seen, so the indexer
                // on the next line always finds it.
                if (!characteristicCounters.ContainsKey(pair.Key))
                {
                    characteristicCounters.Add(pair.Key, new ValueCounter());
                }

                characteristicCounters[pair.Key].AddVal(pair.Value); 
            }
        }

        foreach (System.Collections.Generic.KeyValuePair<string, ValueCounter> pairAppChar in characteristicCounters)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, int> pairCharrKeyVal in pairAppChar.Value.Counts)
            {
                // The count is formatted without the number format used for the measurements.
                CreateProfileEntry(dataCollectorBrick, GroupName, pairAppChar.Key + "_" + pairCharrKeyVal.Key, pairCharrKeyVal.Value.ToString() );
                Global.Log.DebugFormat(@"APP char Group; {0} item: {1} {2}", GroupName, pairAppChar.Key + "_" + pairCharrKeyVal.Key, pairCharrKeyVal.Value);
            }
        }

    }

    private sealed partial class ValueCounter
    {
        /// <summary>
        /// Maps each distinct value to how many times AddVal saw it.
        /// </summary>
        public Dictionary<string, int> Counts = new Dictionary<string, int>();

        /// <summary>
        /// Counts one more occurrence of the value.
        /// </summary>
        public void AddVal(string value)
        {
            int count;
            // TryGetValue leaves count at 0 for an unseen value, so its first occurrence stores 1
            // without a separate branch.
            Counts.TryGetValue(value, out count);
            Counts[value] = count + 1;
        }
    }

    #endregion 

    }
}
