/*
 * Runs the telemetry Windows service: an installer registers it, UpdateService starts it, and
 * SutService2 answers client calls over a local named pipe. On start the service checks its
 * library DLLs, switches logging, loads the UsageDataCache singleton and starts its workers. It
 * then opens the WCF host on a BackgroundWorker so that start-up returns quickly. Every
 * SutService2 call is handed to the same UsageDataCache instance. OnStop and OnShutdown flush that
 * cache and set stopRequest, which the worker loop polls before it closes the host.
 * TypeWhitelistBinder is a SerializationBinder that rejects any type name outside a fixed set of
 * prefixes and exact names.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install; // needed for the installer
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

using System.ServiceModel;

using System.ServiceProcess;
using System.ComponentModel;

using log4net;

using JaldeMex.SoftwareUpdate;
using JaldeMex.SutContracts;
using Global = JaldeMex.SoftwareUpdate.Global;

/// <summary>
/// RunInstaller(true) lets installer tools such as InstallUtil find this class by reflection and
/// run its installers to register the service.
/// </summary>
[System.ComponentModel.RunInstaller(true)]
public sealed class WindowsServiceInstaller : Installer
{
    #region fields
    private System.ComponentModel.IContainer components = null;
    private ServiceProcessInstaller serviceProcessInstaller1;
    private ServiceInstaller serviceInstaller1;
    #endregion

    #region constructors/destructors
    /// <summary>
    /// Builds the two child installers in InitializeComponent so they exist before the install
    /// tooling reads the Installers collection.
    /// </summary>
    public WindowsServiceInstaller()
    {
        this.InitializeComponent();
    }
    #endregion

    #region methods
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// The service runs as LocalSystem, so the null Username and Password are never asked for.
    /// ServiceName has to match the ServiceName set in UpdateService.InitializeComponent, or the
    /// service control manager cannot tie the installed entry to the running ServiceBase. Automatic
    /// start means the service comes up at boot with no manual step.
    /// </summary>
    private void InitializeComponent()
    {
        serviceProcessInstaller1 = new ServiceProcessInstaller();
        serviceInstaller1 = new ServiceInstaller();
        serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
        serviceProcessInstaller1.Password = null;
        serviceProcessInstaller1.Username = null;
        serviceInstaller1.Description = "JaldeMex Software Update Telemetry Service.";
        serviceInstaller1.DisplayName = "JaldeMex Software Update";
        serviceInstaller1.ServiceName = "JaldeMex Software Update";
        serviceInstaller1.StartType = ServiceStartMode.Automatic;
        Installers.AddRange(new Installer[] { serviceProcessInstaller1, serviceInstaller1 });
    }
    #endregion
}

public sealed class UpdateService : ServiceBase
{
    #region fields
    /// <summary>
    /// Static, so every UpdateService instance in the process shares one worker thread.
    /// </summary>
    private static readonly BackgroundWorker _worker = new BackgroundWorker();
    /// <summary>
    /// Set by OnStop or OnShutdown and read by the polling loop in worker_DoWork, which closes the
    /// host once it sees true.
    /// </summary>
    private bool stopRequest = false;
    private ServiceHost myServiceHost;
    #endregion

    #region constructors/destructors
    /// <summary>
    /// CanShutdown lets the service control manager deliver OnShutdown at system shutdown.
    /// CanHandlePowerEvent lets it deliver OnPowerEvent.
    /// </summary>
    public UpdateService()
    {
        this.InitializeComponent();
        CanShutdown = true;
        CanHandlePowerEvent = true;
    }
    #endregion

    #region methods   

    /// <summary>
    /// Public wrapper around the protected OnStart. It runs the same start-up sequence with no
    /// arguments, so a caller can start the service outside the service control manager.
    /// </summary>
    public void RunOnStart()
    {
        OnStart(null);
    }

    protected override void OnStart(string[] args)
    {
        // The integrity check runs before the logging configuration is switched. Any DLL failure
        // is therefore logged under whatever configuration is active at that point. The thrown
        // exception stops OnStart, so the service never opens its endpoint.
        List<string> dllsWithInvalidHashes = IntegrityCheckForUsedDlls.DllIntegrityCheck();
        if (dllsWithInvalidHashes.Count > 0)
        {
            Global.Log.Fatal("Integration problem discovered in our dlls: ");
            foreach (string dll in dllsWithInvalidHashes)
                Global.Log.Info("  - " + dll);

            throw new Exception("Integration problem discovered in lib dlls.");
        }

        // Loads SutServiceLogging.xml from the executable's folder and writes to
        // SutServiceLog.log. Every log line after this one uses that configuration.
        Global.UseNonDefaultLoggingConfig(Path.Combine(Global.GetExecutingAssemblyDirectory(), "SutServiceLogging.xml"), "SutServiceLog.log");
        // log this info to log file
        LogSomeServiceInfo();
        // Called before any cache work, so later outgoing connections made in this process can
        // negotiate TLS 1.2.
        JaldeMex.SoftwareUpdate.InternetUtilities.EnableTls12();

        Global.Log.Info("");
        // load the datastorage file, prepare everything before we start listening
        UsageDataCache.GetInstance().ReloadData();
        // The cache data is reloaded and its loop delays are adjusted before StartWorkers, so the
        // workers begin with the loaded data and the changed delays.
        ResetSaveAndArchiveTimes();

        // create and start a named pipe service
        Global.Log.Info("create and start a named pipe service");
        UsageDataCache.GetInstance().StartWorkers();

        // the creation of the service host/endpoint involves some i/o, so we want to spawn off this process
        // it will spawn the request to start the named pipe endpoint
        Global.Log.Info("# start the service async, otherwise the windows service startup service will delay the startup for some seconds");
        // The handler is attached on each call to OnStart. The host opens on the worker thread,
        // and OnStart returns to the service control manager without waiting for it.
        _worker.DoWork += worker_DoWork;
        _worker.RunWorkerAsync();
    }

    protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
    {
        Global.Log.Info("Power event received: " + powerStatus.ToString());
        // Logs the event and then defers to the base class for the return value.
        return base.OnPowerEvent(powerStatus);
    }

    /// <summary>
    /// Saves the cache before setting stopRequest. The host itself closes only on the worker's next
    /// poll, which can be up to 10 seconds later.
    /// </summary>
    protected override void OnStop()
    {
        Global.Log.Info("OnStop(): Saving xml data to file, stop the service");
        
        // save data now
        UsageDataCache.GetInstance().FlushNow();
        // stop the request for the main run routine, which will shut down the service
        stopRequest = true;

        base.OnStop();            
    }

    /// <summary>
    /// Same sequence as OnStop. It is reached at system shutdown because CanShutdown is set in the
    /// constructor.
    /// </summary>
    protected override void OnShutdown ()
    {
        Global.Log.Info("OnShutdown(): saving xml data to file, stop the service");

        // save data now
        UsageDataCache.GetInstance().FlushNow();
        // stop the request for the main run routine, which will shut down the service
        stopRequest = true;

        base.OnShutdown();
    }

    /// <summary>
    /// If the force-archive marker file exists in the service data folder, the cache's save and
    /// load loop delays are set to 10000 and 15000. Any exception, such as one from the file check,
    /// is logged and start-up carries on with the existing delays.
    /// </summary>
    private void ResetSaveAndArchiveTimes()
    {
        try
        {
            if (File.Exists(Path.Combine(SutGlobals.ServiceDataFolder, SutGlobals.InitialArchiveForceFileNameWithoutPath)))
            {
                UsageDataCache.GetInstance().SetSaveLoopDelay(10000);
                UsageDataCache.GetInstance().SetLoadLoopDelay(15000);
            }
        }
        catch (Exception ex)
        {
            Global.Log.Error("Unable to reset save and archive times", ex);
        }
    }

    /// <summary>
    /// Runs on the BackgroundWorker thread. It opens a WCF ServiceHost bound to a single
    /// SutService2 object, because the ServiceHost(object) constructor needs the
    /// InstanceContextMode.Single behaviour set on that class. The thread then blocks in a loop
    /// until stopRequest turns true. If opening fails, the error is logged and the service process
    /// keeps running with no endpoint.
    /// </summary>
    private void worker_DoWork(object sender, DoWorkEventArgs e)
    {
        try
        {
            Global.Log.Info("worker_DoWork()");

            string myWorkingDir = Directory.GetCurrentDirectory();
            Global.Log.Info(" -> Main.CurrentDirectory = " + myWorkingDir);
            string myDataPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Global.Log.Info(" -> Executing assembly directory = " + myDataPath);

            // service begins here, lets start listening
            string endpointurl = "net.pipe://localhost/smudaservice";

            // One object serves every client, so any state it keeps is shared by all connections.
            SutService2 myInstance = new SutService2();
            myServiceHost = new ServiceHost(myInstance);

            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
            myServiceHost.AddServiceEndpoint(typeof(ISutService), binding, endpointurl);
            Global.Log.Info("   added service endpoint to " + endpointurl + " and \"JaldeMex.SutContracts.ISutService\"");

            myServiceHost.Open();

            Global.Log.Info("    started.");

            // keep the main routine running (and hence the service), it will wait in a loop until the stopRequest is received. This terminates the host, the windows service and the server
            while (stopRequest == false)
            {
                // Polls every 10 seconds. After stopRequest is set, the host can therefore stay
                // open for up to one more sleep before Close runs.
                System.Threading.Thread.Sleep(10000);
            }

            Global.Log.Info("    leaving looping, stop the service host and assume done");
            myServiceHost.Close();
        }
        catch (Exception ex)
        {
            Global.Log.Error("    was not able to started the service host", ex);
        }
    }
    #region Service Status Report
    private void LogSomeServiceInfo()
    {
        int logLineEndPadding = 50;

        AssemblyName name = Assembly.GetExecutingAssembly().GetName();
        Global.Log.Info("Software Update Service Info:");
        // name.Version is read straight from the assembly name. The version string is padded, not
        // the label.
        Global.Log.Info("  - SUService Version" + name.Version.ToString().PadRight(logLineEndPadding));
        Global.Log.Info("  - OSVersion" + Environment.OSVersion.ToString().PadRight(logLineEndPadding));
        Global.Log.Info("  - FriendlyOSName" + RegistryUtilities.GetFriendlyOperatingSystemName().PadRight(logLineEndPadding));
        Global.Log.Info("  - 64 Bit OS" + Environment.Is64BitOperatingSystem.ToString().PadRight(logLineEndPadding));
        Global.Log.Info("  - .NET Version" + Environment.Version.ToString().PadRight(logLineEndPadding));
        Global.Log.Info("  - User Name" + Environment.UserName.PadRight(logLineEndPadding));
        Global.Log.Info("  - User Domain Name" + Environment.UserDomainName.PadRight(logLineEndPadding));
        Global.Log.Info("  - CurrentCulture" + System.Threading.Thread.CurrentThread.CurrentCulture.ToString().PadRight(logLineEndPadding));
        Global.Log.Info("  - Current Directory" + Environment.CurrentDirectory.PadRight(logLineEndPadding));
        Global.Log.Info("  - Executing Assembly Directory" + Global.GetExecutingAssemblyDirectory().PadRight(logLineEndPadding));
        Global.Log.Info("Software Update Service Info:");
    }
    #endregion
    #endregion

    #region Component Designer generated code
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        this.ServiceName = "JaldeMex Software Update";
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #endregion
}

/// <summary>
/// Used as a SerializationBinder during deserialization. A type name that matches none of the
/// allowed prefixes or exact strings makes BindToType throw, which aborts that deserialization.
/// </summary>
public sealed class TypeWhitelistBinder : SerializationBinder
{
    #region fields
    private static TypeWhitelistBinder _instance;
    #endregion

    #region constructors/destructors
    public TypeWhitelistBinder()
    {
    }
    #endregion

    #region methods
    public override Type BindToType(string assemblyName, string typeName)
    {
        Global.Log.Debug("asked for " + typeName + "    " + assemblyName);
        // A name is allowed when it starts with one of the listed prefixes or equals one of the
        // two exact strings. Any generic List whose element type name starts with "System.", and
        // any generic Dictionary, also passes through the broad prefixes. For example,
        // "SutContracts.GroupSelector" passes the "SutContracts" prefix, while
        // "System.IO.FileInfo" matches nothing and is rejected.
        if (!typeName.StartsWith("SoftwareUpdateService3.SharedTypes", StringComparison.Ordinal) &&
            !typeName.StartsWith("SutContracts", StringComparison.Ordinal) &&
            !typeName.Equals("System.Collections.Generic.Dictionary`2[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]], mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", StringComparison.Ordinal) &&
            !typeName.Equals("System.Collections.Generic.List`1[[SutContracts.GroupSelector, SutService, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]", StringComparison.Ordinal) &&
            !typeName.StartsWith("System.Collections.Generic.List`1[[System.", StringComparison.Ordinal) &&
            !typeName.StartsWith("System.Collections.Generic.Dictionary`2[[", StringComparison.Ordinal) &&
            !typeName.StartsWith("System.Collections.Generic.List`1[[SutContracts.GroupSelector, SutService, Version=", StringComparison.Ordinal)
            )
        {
            // disallow all unknown type names, otherwise this is a security error!
            Global.Log.Error("Someone is asking for a type, which is not allowed! Â«" + typeName.ToString());
            Global.Log.Error("     -- assembly name was Â«" + assemblyName.ToString());
            // The exception ends the bind. The rejected type and its assembly name were logged
            // first.
            throw new ArgumentException("Someone is asking for a type, which is not allowed! " + typeName.ToString());
        }

        // Returning null from BindToType tells the formatter to resolve the type itself from the
        // given assembly and type names.
        return null;
    }

    /// <summary>
    /// Creates the single binder on the first call and returns that same object on every later
    /// call.
    /// </summary>
    public static TypeWhitelistBinder GetInstance()
    {
        if (_instance == null)
        {
            _instance = new TypeWhitelistBinder();
        }
        return _instance;
    }
    #endregion
}

/// <summary>
/// The single-instance behaviour matches the ServiceHost(object) constructor used in worker_DoWork.
/// </summary>
[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)] // all clients use the same instance
public sealed class SutService2 : ISutService
{
    #region constructors/destructors
    public SutService2()
    {
    }
    #endregion

    #region methods
    #region IService interface implementation
    /// <summary>
    /// Explicit interface implementation, reachable only through ISutService. It logs the test
    /// value and always returns true, so a client can confirm the pipe endpoint answers.
    /// </summary>
    bool ISutService.Ping(int testData)
    {
        Global.Log.Info("NPHandler.Ping(): received test data Â«" + testData.ToString());
        return true;
    }

    /// <summary>
    /// All the Set and Increase methods share one pattern. They log the selector and arguments,
    /// record the value in the cache only if IsValidForSetMethods is true, and return true only
    /// after the cache call succeeds. Any exception is logged and turned into a false result. A
    /// null selector fails in the first DebugFormat, so the caller gets false.
    /// </summary>
    public bool SetNumericProductValue(GroupSelector selector, string name, double value)
    {
        bool result = false;
        try
        {
            Global.Log.DebugFormat("ISutService.SetNumericProductValue(): ({0},{1},{2})", selector.ProductCode, selector.ProductVersion, selector.GroupName);
            Global.Log.DebugFormat("    argument(s): {0},{1}", name, value);

            if (selector.IsValidForSetMethods())
            {
                // enter all other values into the storage
                UsageDataCache.GetInstance().RecordNumericValue(selector, name, value);
                result = true;
            }
            else
            {
                Global.Log.ErrorFormat("    the groupselector ({0},{1},{2}) is invalid and not allowed for further processing! Please provide correct gorup data.", selector.ProductCode, selector.ProductVersion, selector.GroupName);
            }
        }
        catch (Exception ex)
        {
            Global.Log.Error("Problem in ISutService.SetNumericProductValue()", ex);
        }
        return result;
    }

    public bool SetStringProductValue(GroupSelector selector, string name, string value)
    {
        bool result = false;
        try
        {
            Global.Log.DebugFormat("ISutService.SetStringProductValue(): ({0},{1},{2})", selector.ProductCode, selector.ProductVersion, selector.GroupName);
            Global.Log.DebugFormat("    argument(s): {0},{1}", name, value);

            if (selector.IsValidForSetMethods())
            {
                // enter all other values into the storage
                UsageDataCache.GetInstance().RecordStringValue(selector, name, value);
                result = true;
            }
            else
            {
                Global.Log.ErrorFormat("    the groupselector ({0},{1},{2}) is invalid and not allowed for further processing! Please provide correct gorup data.", selector.ProductCode, selector.ProductVersion, selector.GroupName);
            }
        }
        catch (Exception ex)
        {
            Global.Log.Error("Problem in ISutService.SetStringProductValue()", ex);
        }
        return result;
    }

    /// <summary>
    /// The default offset of 1 applies to C# callers of this concrete type. Each call hands the
    /// offset to RecordAggregateValue for the named counter.
    /// </summary>
    public bool IncreaseProductCounter(GroupSelector selector, string name, double offset = 1)
    {
        bool result = false;
        try
        {
            Global.Log.DebugFormat("ISutService.IncreaseProductCounter(): ({0},{1},{2})", selector.ProductCode, selector.ProductVersion, selector.GroupName);
            Global.Log.DebugFormat("    argument(s): {0},{1}", name, offset);

            if (selector.IsValidForSetMethods())
            {
                // enter all other values into the storage
                UsageDataCache.GetInstance().RecordAggregateValue(selector, name, offset);
                result = true;
            }
            else
            {
                Global.Log.ErrorFormat("    the groupselector ({0},{1},{2}) is invalid and not allowed for further processing! Please provide correct gorup data.", selector.ProductCode, selector.ProductVersion, selector.GroupName);
            }
        }
        catch (Exception ex)
        {
            Global.Log.Error("Problem in ISutService.IncreaseProductCounter()", ex);
        }
        return result;
    }

    /// <summary>
    /// Each value is passed to RecordCountedValue, the same cache call the Get counterpart reads
    /// back through TryGetMinMaxAvg.
    /// </summary>
    public bool UpdateProductMinMaxAvgValue(GroupSelector selector, string name, double value)
    {
        bool result = false;
        try
        {
            Global.Log.DebugFormat("ISutService.UpdateProductMinMaxAvgValue(): ({0},{1},{2})", selector.ProductCode, selector.ProductVersion, selector.GroupName);
            Global.Log.DebugFormat("    argument(s): {0},{1}", name, value);

            if (selector.IsValidForSetMethods())
            {
                // enter all other values into the storage
                UsageDataCache.GetInstance().RecordCountedValue(selector, name, value);
                result = true;
            }
            else
            {
                Global.Log.ErrorFormat("    the groupselector ({0},{1},{2}) is invalid and not allowed for further processing! Please provide correct gorup data.", selector.ProductCode, selector.ProductVersion, selector.GroupName);
            }
        }
        catch (Exception ex)
        {
            Global.Log.Error("Problem in ISutService.UpdateProductMinMaxAvgValue()", ex);
        }
        return result;
    }

    /// <summary>
    /// Records 3000 counted values under the names name + "0" through name + "2999", each with the
    /// value equal to its index. The selector is not checked here. Only the exception message is
    /// logged, and nothing is returned.
    /// </summary>
    public void UpdateManyProductMinMaxAvgValues(GroupSelector selector, string name)
    {
        try
        {
            for (int i = 0; i < 3000; i++)
            {
                UsageDataCache.GetInstance().RecordCountedValue(selector, name + i.ToString(), i);
            }
        }
        catch (Exception ex)
        {
            Global.Log.Error("UpdateManyProductMinMaxAvgValues()-error: " + ex.Message);
        }
    }

    /// <summary>
    /// Stores a numeric value under an application name inside the selected group through
    /// RecordProductValue. Otherwise it follows the same validation and error pattern as the other
    /// Set methods.
    /// </summary>
    public bool SetApplicationValue(GroupSelector selector, string application, string name, double value)
    {
        bool result = false;
        try
        {
            Global.Log.DebugFormat("ISutService.SetApplicationValue(): ({0},{1},{2},{3})", selector.ProductCode, selector.ProductVersion, selector.GroupName, application);
            Global.Log.DebugFormat("    argument(s): {0},{1}", name, value);

            if (selector.IsValidForSetMethods())
            {
                // enter all other values into the storage
                UsageDataCache.GetInstance().RecordProductValue(selector, application, name, value);
                result = true;
            }
            else
            {
                Global.Log.ErrorFormat("    the groupselector ({0},{1},{2}) is invalid and not allowed for further processing! Please provide correct gorup data.", selector.ProductCode, selector.ProductVersion, selector.GroupName);
            }
        }
        catch (Exception ex)
        {
            Global.Log.Error("Problem in ISutService.SetApplicationValue()", ex);
        }
        return result;
    }

    /// <summary>
    /// Text counterpart of SetApplicationValue. It stores a string value through RecordTextValue.
    /// </summary>
    public bool SetApplicationCharacteristic(GroupSelector selector, string application, string name, string value)
    {
        bool result = false;
        try
        {
            Global.Log.DebugFormat("ISutService.SetApplicationCharacteristic(): ({0},{1},{2},{3})", selector.ProductCode, selector.ProductVersion, selector.GroupName, application);
            Global.Log.DebugFormat("    argument(s): {0},{1}", name, value);

            if (selector.IsValidForSetMethods())
            {
                // enter all other values into the storage
                UsageDataCache.GetInstance().RecordTextValue(selector, application, name, value);
                result = true;
            }
            else
            {
                Global.Log.ErrorFormat("    the groupselector ({0},{1},{2}) is invalid and not allowed for further processing! Please provide correct gorup data.", selector.ProductCode, selector.ProductVersion, selector.GroupName);
            }
        }
        catch (Exception ex)
        {
            Global.Log.Error("Problem in ISutService.SetApplicationCharacteristic()", ex);
        }
        return result;
    }

    /// <summary>
    /// Writes the cached groups out through SaveGroups straight away, outside the cache's own save
    /// loop.
    /// </summary>
    public void DumpDataToXml()
    {
        UsageDataCache.GetInstance().SaveGroups();
    }

    /// <summary>
    /// The Get methods skip the selector check and the try/catch. Their bool result and out value
    /// come straight from the matching cache TryGet call, and any exception passes to the WCF
    /// layer.
    /// </summary>
    public bool GetNumericProductValue(GroupSelector selector, string name, out double value)
    {
        return UsageDataCache.GetInstance().TryGetNumericValue(selector, name, out value);
    }

    public bool GetStringProductValue(GroupSelector selector, string name, out string value)
    {
        return UsageDataCache.GetInstance().TryGetStringValue(selector, name, out value);
    }

    public bool GetProductCounter(GroupSelector selector, string name, out double value)
    {
        return UsageDataCache.GetInstance().TryGetAggregateValue(selector, name, out value);
    }

    public bool GetProductMinMaxAvgValue(GroupSelector selector, string name, out MinMaxAvgNou value)
    {
        return UsageDataCache.GetInstance().TryGetMinMaxAvg(selector, name, out value);
    }

    public bool GetApplicationValue(GroupSelector selector, string application, string name, out double value)
    {
        return UsageDataCache.GetInstance().TryGetProductValue(selector, application, name, out value);
    }

    public bool GetApplicationCharacteristic(GroupSelector selector, string application, string name, out string value)
    {
        return UsageDataCache.GetInstance().TryGetTextValue(selector, application, name, out value);
    }

    /// <summary>
    /// This and the other name-listing methods have no return value. Their result comes back only
    /// through the out list that the cache fills.
    /// </summary>
    public void GetGroupSelectors(out List<GroupSelector> selectors)
    {
        UsageDataCache.GetInstance().GetAllSelectors(out selectors);
    }

    public bool GetRegisteredProductVersions(GroupSelector selector, out List<string> productVersions)
    {
        return UsageDataCache.GetInstance().TryGetRegisteredVersions(selector, out productVersions);
    }

    public void GetProductCounterNames(GroupSelector selector, out List<string> names)
    {
        UsageDataCache.GetInstance().GetCounterNames(selector, out names);
    }

    public void GetProductMinMaxAvgValueNames(GroupSelector selector, out List<string> names)
    {
        UsageDataCache.GetInstance().GetMinMaxValueNames(selector, out names);
    }

    public void GetNumericProductValueNames(GroupSelector selector, out List<string> names)
    {
        UsageDataCache.GetInstance().GetNumericValueNames(selector, out names);
    }

    public void GetStringProductValueNames(GroupSelector selector, out List<string> names)
    {
        UsageDataCache.GetInstance().GetStringValueNames(selector, out names);
    }

    public void GetApplications(GroupSelector selector, out List<string> names)
    {
        UsageDataCache.GetInstance().GetApplicationNames(selector, out names);
    }

    public void GetApplicationValueNames(GroupSelector selector, string application, out List<string> names)
    {
        UsageDataCache.GetInstance().GetApplicationValueNames(selector, application, out names);
    }

    public void GetApplicationCharacteristicNames(GroupSelector selector, string application, out List<string> names)
    {
        UsageDataCache.GetInstance().GetApplicationCharacteristicNames(selector, application, out names);
    }

    /// <summary>
    /// Both time getters return whatever DateTime the cache reports. They do no conversion.
    /// </summary>
    public DateTime GetLastSaveTime()
    {
        return UsageDataCache.GetInstance().GetLastWriteTime();
    }

    public DateTime GetLastArchiveTime()
    {
        return UsageDataCache.GetInstance().GetLastArchiveTime();
    }

    /// <summary>
    /// Hands off to ShiftTimestampsBack on the cache, so the effect on the save and archive times
    /// is decided there.
    /// </summary>
    public void SetSaveAndArchiveTime40DaysBack()
    {
        UsageDataCache.GetInstance().ShiftTimestampsBack();
    }
    #endregion
    #endregion
}
