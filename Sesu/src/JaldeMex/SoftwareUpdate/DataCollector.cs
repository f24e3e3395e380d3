/*
 * Gathers machine, user, installation, licensing and settings facts into a profile held by a
 * SesuDataCollector, asks it to upload them, and then becomes a long-running monitor for values
 * queued at run time. SendProfileDataAndMonitorRuntimeQueue runs the collection passes in order,
 * each writing entries through the profile and uploading only while profile activation is on, and
 * then blocks in MonitorRuntimeQueue until StopRuntimeQueueMonitor is called. Other threads,
 * including the statistics event handler hooked up in the constructor, add name/value pairs to a
 * concurrent queue, and the monitor drains it each cycle into the Sesu section and uploads. Most
 * collection helpers catch their own failures and store an "ERROR" or "SNA" text in place of the
 * value, cut in length by TrimString. The static LastInstanciated, the cycle time, the
 * pending-upload flag and the added-items counter are shared by all instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using JaldeMex.SesuBrick;
using JaldeMex.SesuDataCollectorBrick;
using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;

namespace JaldeMex.SoftwareUpdate
{
	/// <summary>
	/// One instance is expected per process; the constructor logs an error for a second one but
	/// still lets it replace LastInstanciated.
	/// </summary>
	public class DataCollector
	{
		#region Member

		#region Constants
		/// <summary>
		/// Names of runtime queue entries; HandleItems counts entries named ImplicitDownloadError
		/// separately, using an exact, case-sensitive comparison.
		/// </summary>
		public const string ImplicitDownloadError = "ImplicitDownloadError";
        public const string CyclicChecksTotal = "CyclicChecksTotal";
        public const string CyclicChecksFailed = "CyclicChecksFailed";
        public const string HiddenUpdates = "HiddenUpdates";
        public const string InvalidSignature = "InvalidSignature";
        public const string UnexpectedPingError = "UnexpectedPingError";
        #endregion

        #region Public Fields
        /// <summary>
        /// Every constructor call sets this to the new instance, so it points at the most recently
        /// created one, not the first.
        /// </summary>
        public static DataCollector LastInstanciated;
		#endregion

		#region Private Fields
		/// <summary>
		/// Owns the profile that every Add and CollectAndUpload method writes into and on which
		/// every upload is triggered.
		/// </summary>
		private readonly SesuDataCollector _profiler;

        /// <summary>
        /// Prefix for the fallback values stored when a lookup fails, for example "ERROR:unknown".
        /// </summary>
        private readonly string ErrorStr = "ERROR";

        /// <summary>
        /// Set by StopRuntimeQueueMonitor and read by the MonitorRuntimeQueue loop; nothing in this
        /// class clears it, so a later call to MonitorRuntimeQueue on the same instance returns at
        /// once.
        /// </summary>
        private bool _isStopRuntimeQueueMonitorCalled;
        /// <summary>
        /// Static, so it counts enqueues across all instances and is raised with
        /// Interlocked.Increment; the read counters below are per instance and are changed only
        /// inside HandleItems.
        /// </summary>
        private static int _numItemsAddedToRuntimeQueue;
        private int _numItemsReadFromRuntimeQueue;
        private int _numImplicitDownloadErrors;
        private string _lastValueReadFromRuntimeQueue;

        /// <summary>
        /// Scratch accumulators that GetFncClientIds resets on each call and that
        /// AddToExistingFncClientIdsAndErrors appends to, with FncHelper.EnumeratedFormatDelimiter
        /// between entries.
        /// </summary>
        private string _fncClientIds = string.Empty;
        private string _fncClientIdErrors = string.Empty;

        //collected items related to uploading can be accessed from any threads, so make it thread safe:
        private readonly ConcurrentQueue<RuntimeQueueItem> _itemsRelatedToUploading = new ConcurrentQueue<RuntimeQueueItem>();
        #endregion

        #region Constructors
        /// <summary>
        /// Reads the upload version and the registry proxy before building the profiler, so uploads
        /// go through the configured proxy with its credential. It also subscribes to the static
        /// UpdateManagerStatistic event, so every instance enqueues statistics whenever that event
        /// fires.
        /// </summary>
        public DataCollector()
		{
			string qualifiedVersionForProfileUpload = Global.GetSesuVersionForProfileUpload();
            ProxyDescription proxyDescription = RegistryUtilities.GetProxyDescription();

            _profiler = new SesuDataCollector(new DirectoryInfo(DataCollectorFncStoragePath), Constants.ProductCodeSesu, qualifiedVersionForProfileUpload, proxyDescription.ProxyAddress, proxyDescription.ProxyCredential);
            if (LastInstanciated != null)
            {
                Global.Log.Error("Constructor of class DataCollector instanciated more than once");
            }
            LastInstanciated = this;

            UpdateManagerStatistic.StatisticReadyToUpload += NotifyStatisticsReadyToUpload;
        }
        #endregion

        #endregion

        #region Properties

        public string DataCollectorFncStoragePath
        {
            get
            {
                // Computed on each read from Constants.FncStoragePath; this is also the first
                // folder that GetFncClientIds scans for a client id.
                return Path.Combine(Constants.FncStoragePath, "DataCollector");
            }
        }

        #endregion

        #region Methods

        private bool IsProfileUploadActivated()
		{
			// A new ProfileActivation is built on every call and this class keeps no activation
			// state, so each upload decision uses whatever the object reports at that moment.
			ProfileActivation profileActivation = new ProfileActivation();
			return profileActivation.IsActivated;
		}

		/// <summary>
		/// Blocks the calling thread: after the one-time collection it enters MonitorRuntimeQueue
		/// and returns only after StopRuntimeQueueMonitor has been called.
		/// </summary>
		public void SendProfileDataAndMonitorRuntimeQueue()
		{
            Global.Log.Debug("SendProfileDataAndMonitorRuntimeQueue started...");
			// All four passes share this one try, so an exception escaping any of them skips the
			// passes after it. For example, an uncaught drive lookup failure in
			// CollectAndUploadSettings leaves the fulfilment data uncollected. The monitor still
			// starts because it sits outside the try.
			try
			{
				CollectAndUploadGeneralData();
				CollectAndUploadHardwareData();
				CollectAndUploadSettings();
				
				// When no WPF Application exists, the fulfilment pass is skipped.
				if (System.Windows.Application.Current != null)//skip for unit tests
				{
                    CollectAndUploadFulfilmentData();
                }
			}
			catch (Exception ex)
			{
                Global.Log.Error("Collecting and uploading profile data failed", ex);
			}
			MonitorRuntimeQueue();
		}

		/// <summary>
		/// The two WMI passes catch and log their own errors, but the screen-size pass does not.
		/// Its exceptions therefore reach the caller before any upload happens.
		/// </summary>
		public void CollectAndUploadHardwareData()
		{
			CollectAndUploadWin32_BIOSProfileData();
			CollectAndUploadWin32_ProcessorProfileData();
            CollectAndUploadSystemParametersProfileData();

			if (IsProfileUploadActivated() == true)
			{
				_profiler.Profile.UploadProfileData(false);
			}
		}

        private void CollectAndUploadSystemParametersProfileData()
        {
            // WPF gives these sizes in device-independent units, formatted with the current
            // culture, so a 1920-pixel-wide screen at 125% scaling is stored as 1536.
            AddHardwareProfileData("PrimaryScreenHeight", SystemParameters.PrimaryScreenHeight.ToString());
            AddHardwareProfileData("PrimaryScreenWidth", SystemParameters.PrimaryScreenWidth.ToString());
            AddHardwareProfileData("VirtualScreenHeight", SystemParameters.VirtualScreenHeight.ToString());
            AddHardwareProfileData("VirtualScreenWidth", SystemParameters.VirtualScreenWidth.ToString());
		}

		private void CollectAndUploadWin32_ProcessorProfileData()
		{
			try
			{
				// Only the first result that is a ManagementObject is used, and its "name" is
				// stored under the Hardware type. A null name makes ToString throw; the catch
				// below handles it and the entry is not written.
				using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
				using (ManagementObjectCollection results = searcher.Get())
				foreach (ManagementBaseObject baseObject in results)
				{
					ManagementObject queryObj = baseObject as ManagementObject;
					if (queryObj != null)
					{
						AddHardwareProfileData("name", queryObj["name"].ToString());
						break;
					}
				}
			}
			catch (Exception ex)
			{
                Global.Log.Error("Collecting WMI profile data failed", ex);
			}
		}

		private void CollectAndUploadWin32_BIOSProfileData()
		{
			try
			{
				// ReleaseDate is stored as the raw text of the WMI property, without conversion to
				// a date type.
				using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS"))
				using (ManagementObjectCollection results = searcher.Get())
				foreach (ManagementBaseObject baseObject in results)
				{
					ManagementObject queryObj = baseObject as ManagementObject;
					if (queryObj != null)
					{
						AddHardwareProfileData("BIOSVersion", queryObj["BIOSVersion"].ToString());
						AddHardwareProfileData("ReleaseDate", queryObj["ReleaseDate"].ToString());

						// Convert.ToInt32 turns a null property into 0, which falls into the
						// "Secondary BIOS" case. Any value without its own case, such as 4, 7 or
						// 8, is stored as "Undefined PrimaryBIOS".
						switch (Convert.ToInt32(queryObj["PrimaryBIOS"]))
						{
							case 0:
								AddHardwareProfileData("PrimaryBIOS", "Secondary BIOS");
								break;

							case 1:
								AddHardwareProfileData("PrimaryBIOS", "Primary BIOS");
								break;

							case 2:
								AddHardwareProfileData("PrimaryBIOS", "Both Primary and Secondary BIOS");
								break;

							case 3:
								AddHardwareProfileData("PrimaryBIOS", "Secondary BIOS with Shadowed Primary BIOS");
								break;

							case 5:
								AddHardwareProfileData("PrimaryBIOS", "Neither Primary nor Secondary BIOS");
								break;

							case 6:
								AddHardwareProfileData("PrimaryBIOS", "Primary BIOS with Shadowed Secondary BIOS");
								break;

							case 9:
                                AddHardwareProfileData("PrimaryBIOS", "Both Primary/Secondary BIOS, No Shadowed");
                                break;

							default:
								AddHardwareProfileData("PrimaryBIOS", "Undefined PrimaryBIOS");
								break;
						}

						// Only the first BIOS object is used. The searcher and its results are
						// disposed by the using blocks, also when an exception is thrown.
						break;  // should only be one instance
					}
				}
			}
			catch (Exception ex)
			{
                Global.Log.Error("Collecting WMI profile data failed", ex);
			}
		}

		/// <summary>
		/// Every hardware entry goes into the "Hardware" section of the profile, while general
		/// entries use the OperatingSystem type through AddProfileValue.
		/// </summary>
		private void AddHardwareProfileData(string entryName, string value)
		{
			_profiler.Profile.CreateProfileData("Hardware", entryName, value);
		}

		/// <summary>
		/// Writes each operating system, locale, identity and installation fact in turn, then
		/// uploads once at the end if activation is on. The helpers return text even when they
		/// fail, so nearly every entry is written; the DPI entry is skipped when it comes back
		/// empty.
		/// </summary>
		public void CollectAndUploadGeneralData()
		{
			string value;
            
            value = GetDotPerInch();
            if (!string.IsNullOrEmpty(value))
            {
                AddProfileValue(DataCollectorNames.DotsPerInch, value);
            }

            AddProfileValue("VersionString", Environment.OSVersion.VersionString);
            AddProfileValue(DataCollectorNames.FriendlyOSName, RegistryUtilities.GetFriendlyOperatingSystemName());
            AddProfileValue(DataCollectorNames.WindowsReleaseId, RegistryUtilities.GetWindowsReleaseId());

            // Invariant culture makes this "True" or "False" regardless of the user's language.
            AddProfileValue("Is64BitOperatingSystem", Environment.Is64BitOperatingSystem.ToString(CultureInfo.InvariantCulture));

            AddProfileValue("FrameWork_Version", Environment.Version.ToString());
            AddProfileValue("FrameWork_ClrVersion", RegistryUtilities.GetClrVersionFromRegistry());

            AddProfileValue(DataCollectorNames.Culture, Thread.CurrentThread.CurrentCulture.Name);
            AddProfileValue(DataCollectorNames.TimeZone, TimeZoneInfo.Local.DisplayName);
            AddProfileValue(DataCollectorNames.UtcOffset, GetUtcOffset());
            AddProfileValue(DataCollectorNames.GeoRegion, GetUserGeoRegion());
            AddProfileValue(DataCollectorNames.KeyboardLayout, GetKeyboardLayout());
            AddProfileValue(DataCollectorNames.IsVirtualMachine, _profiler.IsVirtualMachine.ToString(CultureInfo.InvariantCulture));

            // The DnsDomain value stored earlier is read back first, so suffixes seen in earlier
            // runs are kept and only new ones are prepended.
            string existingDnsDomains = _profiler.Profile.GetProfileDataValue(DataCollectorTypes.OperatingSystem, DataCollectorNames.DnsDomain);
            value = GetDnsDomains(existingDnsDomains);
            AddProfileValue(DataCollectorNames.DnsDomain, value);

			GetSesuInstallationType();

            // The UserName entry receives the admin check result ("Yes", "No" or error text), not
            // the account name.
            AddProfileValue(DataCollectorNames.UserName, CheckIfUserIsInAdminGroup());
            AddProfileValue(DataCollectorNames.SesuIsLocatedInProgramFilesFolder, CheckSesuInstallationPath());

            AddProfileValue(DataCollectorNames.FncClientIds, GetFncClientIds());

			if (IsProfileUploadActivated() == true)
			{
				_profiler.Profile.UploadProfileData(false);
			}
        }

        /// <summary>
        /// Takes the offset at a fixed date in the code rather than the current date, so the value
        /// does not change over the year. The Croatian number format uses a comma as decimal
        /// separator with one digit, so UTC+1 gives "1,0" and UTC-3:30 gives "-3,5". On failure the
        /// result is "ERROR:" followed by the message.
        /// </summary>
        private string GetUtcOffset()
        {
            string tzString;

            try
            {
                TimeSpan tzTimeSpan;
                double tzHours;
                NumberFormatInfo tzNumberFormat;

                tzTimeSpan = TimeZoneInfo.Local.GetUtcOffset(new DateTime(2017, 1, 1));
                tzHours = tzTimeSpan.TotalHours;
                tzNumberFormat = new System.Globalization.CultureInfo("hr-HR", false).NumberFormat;
                tzNumberFormat.NumberDecimalDigits = 1;
                tzString = tzHours.ToString("F1", tzNumberFormat);
            }
            catch (Exception ex)
            {
                Global.Log.Error("Retrieving TimeSpan TotalHours failed", ex);
                tzString = "ERROR:" + ex.Message;
            }
            return tzString;
        }

		/// <summary>
		/// Asks the UI thread for the main window's scale with a synchronous Dispatcher.Invoke,
		/// because the presentation source belongs to that thread. If there is no current
		/// Application, the Dispatcher access throws; the catch below handles it and an empty
		/// string is returned.
		/// </summary>
		private string GetDotPerInch()
		{
			string dotPerInch = string.Empty;
			double scale = -1;
			
            try
			{
                Application.Current.Dispatcher.Invoke(
                    new Action(
                        delegate
                        {
                            scale = GetWindowsResolutionScale();
                        }
                        ));

                // scale stays -1 when there is no main window or no presentation source, and the
                // caller then skips the DotsPerInch entry.
                if (scale > 0)
                {
					// Rounds the scale to the nearest quarter and expresses it as a percentage:
					// 1.25 gives 5 / 0.04 = 125, 1.1 gives round(4.4) = 4 and so 100, and 1.5
					// gives 150. Convert.ToInt32 rounds the quotient to the nearest integer, which
					// absorbs the floating point error of dividing by 0.04.
					dotPerInch = Convert.ToString(Convert.ToInt32(Math.Round(scale * 4.0, 0) / 0.04), CultureInfo.InvariantCulture);
				}
			}
			catch (Exception ex)
			{
                Global.Log.Error("Resolution provider failed", ex);
			}

			return dotPerInch;
		}

        /// <summary>
        /// M11 is the horizontal factor from device-independent units to pixels, 1.0 at 96 DPI. The
        /// method returns -1 when there is no Application, main window or presentation source, and
        /// on any error. It must run on the UI thread, which GetDotPerInch arranges.
        /// </summary>
        private double GetWindowsResolutionScale()
        {
            double scale = -1;
            try
            {
                Application application = Application.Current;
                if (application != null && application.MainWindow != null)
                {
                    PresentationSource source = PresentationSource.FromVisual(Application.Current.MainWindow);
                    if (source != null)
                    {
                        scale = source.CompositionTarget.TransformToDevice.M11;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("GetWindowsResolutionScale_old failed", ex);
            }
            return scale;
        }

        /// <summary>
        /// Looks up the user's nation GeoID and default locale, then asks for the nation's
        /// three-letter ISO code, such as "DEU", trimmed of spaces. Only an exception produces the
        /// "ERROR:" text, because the return value of GetGeoInfo is not read.
        /// </summary>
        private string GetUserGeoRegion()
        {
            string regionName;

            try
            {
                // Get the default information from the settings and current user's profile.
                int geoID = NativeMethods.GetUserGeoID(NativeMethods.GeoClass.Nation);
                int lcid = NativeMethods.GetUserDefaultLCID();

                // Capacity is an estimate, if it is too small setting will return an error
                StringBuilder temp = new StringBuilder(100);
                NativeMethods.GetGeoInfo(geoID, 0x05 /*GEO_ISO3*/, temp, temp.Capacity, lcid);
                regionName = temp.ToString().Trim();
            }
            catch (Exception ex)
            {
                Global.Log.Error("Retrieving User Geo Region failed", ex);
                regionName = "ERROR:" + ex.Message;
            }

            return regionName;
        }

        /// <summary>
        /// Reads the input layout of the thread that owns the foreground window, not the layout of
        /// this process. The low 16 bits of the layout handle are a language id: 0x04070407 masked
        /// gives 0x0407, which CultureInfo names "de-DE". An id that CultureInfo does not know
        /// throws and yields "ERROR:" text.
        /// </summary>
        private string GetKeyboardLayout()
        {
            string layoutString;//example result : de-DE

            try
            {
                /*search currently focused window and get location id for its thread*/
                int lcid = NativeMethods.GetKeyboardLayout(NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), IntPtr.Zero)).ToInt32() & 0xFFFF;

                if (lcid == 0)
                {
                    layoutString = "System Default";
                }
                else
                {
                    layoutString = new CultureInfo(lcid).ToString();
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("Retrieving Keyboard Layout failed", ex);
                layoutString = "ERROR:" + ex.Message;
            }
            return layoutString;
        }

		/// <summary>
		/// Derives the package code and version from the registered icon of the "sesu" class in
		/// HKEY_CLASSES_ROOT. Both default to "ERROR" and stay that way when the value has no "exe"
		/// after position 0. On an exception only the version is replaced, with an "SNA" message. A
		/// missing key makes OpenSubKey return null, so the next call throws into that catch.
		/// </summary>
		private void GetSesuInstallationType()
		{
            string sesuPackageCode = ErrorStr;
			string sesuPackageVersion = ErrorStr;
			RegistryKey sesuReg = null;
			string sesuPath = string.Empty;
			
			try
			{
                sesuReg = Registry.ClassesRoot.OpenSubKey(@"sesu\DefaultIcon", false);
                // Lower-casing the path lets the "exe" searches below match regardless of the
                // registry value's case.
                sesuPath = sesuReg.GetValue(null).ToString().ToLower();

                if (!string.IsNullOrEmpty(sesuPath))
                {
                    int exePos = sesuPath.LastIndexOf("exe");

                    if (exePos > 0)
                    {
                        string sesuExePath = string.Empty;
                        bool startsWithAt = sesuPath.StartsWith("@");
                        int startIndex = startsWithAt ? 1 : 0;
                        // For "@c:\app\pkg.exe,0", "exe" is found at 12; startIndex 1 skips the
                        // "@", and the length 12 + 3 - 1 = 14 yields "c:\app\pkg.exe", dropping
                        // the icon index after the comma.
                        sesuExePath = sesuPath.Substring(startIndex, exePos + 3 - startIndex);
                        string sesuFileName = Path.GetFileName(sesuExePath);
                        
                        if (!string.IsNullOrEmpty(sesuFileName))
                        {
                            exePos = sesuFileName.LastIndexOf("exe");
                            // The code is the file name up to "exe", so "pkg.exe" yields "pkg."
                            // with the dot kept; the version is the ProductVersion read from that
                            // file.
                            sesuPackageCode = sesuFileName.Substring(0, exePos);
                            
                            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(sesuExePath);
                            sesuPackageVersion = fileVersionInfo.ProductVersion;
                        }
                    }
                }
			}
			catch (Exception exc)
			{
                // TrimString cuts a long message, so the stored value is at most 410 characters.
                sesuPackageVersion = TrimString("SNA due to failure (" + exc.GetType()?.ToString() + " : " + exc.Message + ") while reading sesu\\DefaultIcon in registry at: " + sesuPath);
            }
			finally
			{
				// Closing the key in finally releases it on both the success and the failure path.
				if (sesuReg != null)
				{
					sesuReg.Close();
				}
			}
            AddProfileValue(DataCollectorNames.SesuPackageCode, sesuPackageCode);
            AddProfileValue(DataCollectorNames.SesuPackageVersion, sesuPackageVersion);
        }

        /// <summary>
        /// All general entries go under the OperatingSystem type, the same type
        /// CollectAndUploadGeneralData reads the stored DNS domains from.
        /// </summary>
        private void AddProfileValue(string entryName, string value)
        {
            _profiler.Profile.CreateProfileData(DataCollectorTypes.OperatingSystem, entryName, value);
        }

        /// <summary>
        /// Merges the DNS suffixes of all network interfaces into the stored list, newest first,
        /// each followed by ";". Starting from "a.com;" with two interfaces reporting "b.com" gives
        /// "b.com;a.com;", because the second copy is already contained. The test is a substring
        /// test, so a suffix that appears inside an existing entry is not added. Any exception
        /// replaces the whole value, earlier domains included, with an "SNA" message.
        /// </summary>
        private string GetDnsDomains(string existingDnsDomains)
        {
            if (string.IsNullOrEmpty(existingDnsDomains))
            {
                existingDnsDomains = string.Empty;
            }
            string dnsDomains = existingDnsDomains;
            IPInterfaceProperties ipProperties;
            List<string> dnsSuffixes = new List<string>();

            try
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    ipProperties = networkInterface.GetIPProperties();
                    if (ipProperties != null && !string.IsNullOrEmpty(ipProperties.DnsSuffix))
                    {
                        dnsSuffixes.Add(ipProperties.DnsSuffix);
                    }
                }

                foreach (string dnsSuffix in dnsSuffixes)
                {
                    if (dnsSuffix.Length > 0 && !dnsDomains.Contains(dnsSuffix))
                    {
                        dnsDomains = dnsSuffix + ";" + dnsDomains;
                    }
                }
            }
            catch (Exception ex)
            {
                dnsDomains = TrimString("SNA due to failure (" + ex.GetType()?.ToString() + ") : " + ex.Message);
            }

            return dnsDomains;
        }

        /// <summary>
        /// Checks the current Windows identity by its name and reports "Yes", "No" or text starting
        /// with "ERROR". Exceptions from getting the identity are logged and turned into that text.
        /// </summary>
        public string CheckIfUserIsInAdminGroup()
        {
            string retVal = ErrorStr + ":unknown";

            try
            {
                using (WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent())
                {
                    Global.Log.Info("Determine whether current user is in admin by domain group for: " + windowsIdentity.Name);
                    retVal = CheckIfUserIsInAdminGroup(windowsIdentity.Name);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Info("Determine if user is in admin by recycling login failed ", ex);
                retVal = TrimString(ErrorStr + ":" + ex.Message);
            }
            Global.Log.Info("User in admin group by recycling login: " + retVal);

            return retVal;
        }

        /// <summary>
        /// Prefers a domain context and falls back to the local machine context when the computer
        /// is not in a domain or no controller answers. On a workgroup computer GetComputerDomain
        /// throws ActiveDirectoryObjectNotFoundException, which leaves the context null.
        /// </summary>
        private string CheckIfUserIsInAdminGroup(string userName)
        {
            string RetVal = ErrorStr + ":unknown";

            //Restrict AD query to Domain only. query for Machine failes in domain world.
            PrincipalContext principalContext = null;

            try
            {
                System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();

                try
                {
                    principalContext = new PrincipalContext(ContextType.Domain);
                }
                catch (PrincipalServerDownException pex)
                {
                    Global.Log.Info("No Domain controller found", pex);
                }
            }
            catch (ActiveDirectoryObjectNotFoundException dex)
            {
                Global.Log.Info("No Domain controller found, Work group", dex);
            }
            catch (Exception ex)
            {
                Global.Log.Info("No Domain controller found", ex);
            }

            if (principalContext == null)
            {
                try
                {
                    Global.Log.Info("workgroup or no domain controller found ");
                    principalContext = new PrincipalContext(ContextType.Machine);
                }
                catch (Exception ex)
                {
                    Global.Log.Info("No group lookup for ", ex);
                    RetVal = TrimString(ErrorStr + " no domain controller found " + ex.Message);
                }
            }
            
            // Without any context, the error text set by the machine-context attempt above is
            // returned.
            if (principalContext != null)
            {
                UserPrincipal user = null;
                try
                {
                    user = UserPrincipal.FindByIdentity(principalContext, userName);
                }
                catch (Exception ex)
                {
                    Global.Log.Info("No user found", ex);
                    RetVal = TrimString(ErrorStr + " user not found " + ex.Message);
                }

                // FindByIdentity returns null for an unknown user, which leaves the result at
                // "ERROR:unknown" or at the lookup error text.
                if (user != null)
                {
                    RetVal = "No";
                    // GetAuthorizationGroups also returns groups the user belongs to through other
                    // groups, so nested membership counts. The first group matching any of the
                    // four well-known administrator SIDs yields "Yes" and ends the scan.
                    foreach (System.DirectoryServices.AccountManagement.Principal p in user.GetAuthorizationGroups())
                    {
                        if (p.Sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid)
                            || p.Sid.IsWellKnown(WellKnownSidType.AccountDomainAdminsSid)
                            || p.Sid.IsWellKnown(WellKnownSidType.AccountAdministratorSid) 
                            || p.Sid.IsWellKnown(WellKnownSidType.AccountEnterpriseAdminsSid))
                        {
                            RetVal = "Yes";
                            break;
                        }
                    }
                }
            }

            return RetVal;
        }

        /// <summary>
        /// Compares the directory of the running assembly with the Program Files folder, ignoring
        /// case. The result is "Yes", or "No" followed by the actual path or the exception message,
        /// cut to 400 characters when it is longer than 410.
        /// </summary>
        private string CheckSesuInstallationPath()
        {
            string retVal = ErrorStr;
            try
            {
                string sesuPath = Global.GetExecutingAssemblyDirectory(); //User is normally allowed to read his directory path
				string programFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

				if (sesuPath.StartsWith(programFilesFolder, StringComparison.CurrentCultureIgnoreCase))
				{
					retVal = "Yes";
				}
				else
				{
                    retVal = TrimString("No " + sesuPath);
				}
            }
            catch (Exception ex)
            {
                Global.Log.Info("Check of Sesu install failed", ex);
                retVal = TrimString("No " + ex.Message);
            }
            Global.Log.Info("SesuIsLocatedInProgramFilesFolder:" + retVal);
            return retVal;
        }

        /// <summary>
        /// Collects client ids first from the data collector folder, then from every subfolder of
        /// Constants.FncStoragePath and of SutGlobals.FncStorageFolder whose name starts with
        /// FncClientIdFolder followed by "_". A failure while listing folders ends the scan but
        /// keeps the ids found so far and adds a fixed error text. The result is the ids joined by
        /// the delimiter, then " Errors: " and the joined errors if there are any, trimmed last.
        /// </summary>
        public string GetFncClientIds()
        {
            _fncClientIds = string.Empty;
            _fncClientIdErrors = string.Empty;
            string RetVal;

            try
            {
                AddToExistingFncClientIdsAndErrors(DataCollectorFncStoragePath);

                var subDirs = Directory.GetDirectories(Constants.FncStoragePath, SutContracts.SutGlobals.FncClientIdFolder + "_*");
                foreach (string subDir in subDirs)
                {
                    AddToExistingFncClientIdsAndErrors(subDir);
                }

                var sutSubDirs = Directory.GetDirectories(SutContracts.SutGlobals.FncStorageFolder, SutContracts.SutGlobals.FncClientIdFolder + "_*");
                foreach (string sutSubDir in sutSubDirs)
                {
                    AddToExistingFncClientIdsAndErrors(sutSubDir);
                }

            }
            catch (Exception ex)
            {
                Global.Log.Info("Exception while finding FNC storage folder.", ex);
                if (_fncClientIdErrors.Length > 0)
                {
                    _fncClientIdErrors += FncHelper.EnumeratedFormatDelimiter;
                }
                _fncClientIdErrors += "Exception while finding FNC storage folder.";
            }
            RetVal = _fncClientIds;

            if (_fncClientIdErrors.Length > 0)
            {
                RetVal += " Errors: " + _fncClientIdErrors;
            }
            Global.Log.Info("FncClientIds reported: " + RetVal);
            RetVal = TrimString(RetVal);
            return RetVal;
        }

        /// <summary>
        /// Reads the file Constants.IdFileNameRingBuffer01 in one folder and appends either its id
        /// or one error text to the shared accumulators. The checks run in order, each only if no
        /// error was found yet: the file must exist, be at most 102400 bytes, contain
        /// "/&gt;&lt;id&gt;" in any case, and have a "&lt;" after that pattern.
        /// </summary>
        private void AddToExistingFncClientIdsAndErrors(string subDir)
        {
            string error = string.Empty;
            string fncClientIdPath = Path.Combine(subDir, Constants.IdFileNameRingBuffer01);

            try
            {
                if (!File.Exists(fncClientIdPath))
                {
                    Global.Log.Error("AddClientIdAndErrors reports file not exists: " + fncClientIdPath);
                    error = "client id file not found";
                }

                if (String.IsNullOrEmpty(error))
                {
                    FileInfo myfileInfo = new FileInfo(fncClientIdPath);
                    if (myfileInfo.Length > 1 * 100 * 1024)
                    {
                        Global.Log.Error("AddClientIdAndErrors reports has huge content Path=" + fncClientIdPath);
                        error = "file size huge";
                    }
                }

                if (String.IsNullOrEmpty(error))
                {
                    string contents = File.ReadAllText(fncClientIdPath);
                    string readIdPattern = "/><id>";
                    int readIdPatternPos = contents.IndexOf(readIdPattern, 0, StringComparison.InvariantCultureIgnoreCase);
                    if (readIdPatternPos >= 0)
                    {
                        // For contents "<a/><id>X9</id>", the id is the text between the pattern
                        // and the next "<", here "X9".
                        string idAndRest = contents.Substring(readIdPatternPos + readIdPattern.Length);
                        readIdPatternPos = idAndRest.IndexOf("<", 0, StringComparison.InvariantCultureIgnoreCase);
                        if (readIdPatternPos >= 0)
                        {
                            string clientId = idAndRest.Substring(0, readIdPatternPos);
                            // The duplicate test is a substring test on the joined list, so an id
                            // contained in an earlier id is skipped. An empty id, as in "/><id><",
                            // is always skipped because every string contains the empty string.
                            if (!_fncClientIds.Contains(clientId)) //do not duplicate
                            {
                                if (_fncClientIds.Length > 0)
                                {
                                    _fncClientIds += FncHelper.EnumeratedFormatDelimiter;
                                }
                                _fncClientIds += clientId;
                            }
                        }
                        else
                        {
                            Global.Log.Error("'<' missing " + fncClientIdPath);
                            error = "'<' missing behind pattern     /><id>";
                        }
                    }
                    else
                    {
                        Global.Log.Error("'<id>' missing missing in  " + fncClientIdPath);
                        error = "'<id>' missing";
                    }
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("Exception     " + fncClientIdPath);
                Global.Log.Error("Exception     " + ex.ToString());
                error = "Exception while reading ClientId - message=" + ex.Message + " at " + fncClientIdPath;
            }

            // Each folder adds at most one error text.
            if (error.Length > 0)
            {
                if (_fncClientIdErrors.Length > 0)
                {
                    _fncClientIdErrors += FncHelper.EnumeratedFormatDelimiter;
                }
                _fncClientIdErrors += error;
            }
        }

        /// <summary>
        /// Strings longer than 410 characters are cut to 400, while lengths 401 to 410 pass
        /// unchanged; 405 stays 405 and 411 becomes 400. The input must not be null.
        /// </summary>
        private static string TrimString(string original)
        {
            string result = original;
            const int MaxStringLength = 410;
            if (result.Length > MaxStringLength)
            {
				result = result.Substring(0, 400);
            }
            return result;
        }

        /// <summary>
        /// A registry value of 1 stops the license ids from being read, and a marker entry is
        /// written instead; a missing value counts as 0. Otherwise IdManager reads the ids, which
        /// fill five LicensingIds entries. On any exception the marker entry holds the exception
        /// message. The upload follows in every case while activation is on.
        /// </summary>
        public void CollectAndUploadFulfilmentData()
        {
            try
            {
                int fulfillmentLicensingIdsBlockState = RegistryUtilities.HKLM_TryGetInt(Constants.RegistryKeyApplicationSesuFull, Constants.LicensingIdsWritingDisabledValueName) ?? 0;

                if (fulfillmentLicensingIdsBlockState == 1)
                {
                    Global.Log.Warn("FulfillmentLicensingIds are currently not written and thus not uploaded for security reasons!");
                    _profiler.Profile.CreateProfileData(Constants.LicensingIds, Constants.FulfillmentLicensingIdsUploadDisabled, "Access to license IDs is disabled.");
                }
                else
                {
                    //read Ids and upload
                    IdManager.ReadOneLicensingIds();

                    AddFulfillmentData(DataCollectorNames.FullCodeLicensingIds, IdManager.FullCodeIds);
                    AddFulfillmentData(DataCollectorNames.ShortCodeLicensingIds, IdManager.ShortCodeIds);
                    AddFulfillmentData(DataCollectorNames.TrialLicensingIds, IdManager.TrialIds);
                    AddFulfillmentData(DataCollectorNames.DisabledLicensingIds, IdManager.DisabledIds);
                    AddFulfillmentData(DataCollectorNames.UntrustedLicensingIds, IdManager.UntrustedIds);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Warn("Unable to read and upload FulfillmentLicensingIds", ex);

                _profiler.Profile.CreateProfileData(Constants.LicensingIds, Constants.FulfillmentLicensingIdsUploadDisabled, ex.Message);
            }

            if (IsProfileUploadActivated())
            {
                _profiler.Profile.UploadProfileData(false);
            }
        }

        /// <summary>
        /// An empty list removes an existing entry instead of writing an empty one, so ids from an
        /// earlier run are not uploaded again. Otherwise the ids are joined with ';', so ["A","B"]
        /// gives "A;B"; a list of only empty strings joins to empty text and is stored as ";".
        /// </summary>
        private void AddFulfillmentData(string name, List<string> value)
        {
            string profileValue;
            if (value.Count == 0)
            {
                if (_profiler.Profile.GetProfileDataValue(Constants.LicensingIds, name) != null)//remove before upload
                {
                    _profiler.Profile.RemoveProfileDataValue(Constants.LicensingIds, name);
                }
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                foreach (string licenseId in value)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(';');
                    }
                    sb.Append(licenseId);
                }
                profileValue = sb.ToString();
                if (string.IsNullOrEmpty(profileValue))
                {
                    Global.Log.Error("AddLicensingIdDatas reports profileValue is null or empty Name= " + name);
                    profileValue = ";";
                }
                _profiler.Profile.CreateProfileData(Constants.LicensingIds, name, profileValue);
            }
        }

        /// <summary>
        /// Uploads settings only from the groups allowed by IsAllowedDataCollectorService, leaving
        /// out the excluded items. It then adds the proxy-enabled flag and the derived
        /// download-drive facts, all under the Settings type. It needs
        /// TabSettingsViewModel.Instance and the proxy setting to be available.
        /// </summary>
        public void CollectAndUploadSettings()
        {
            foreach (SettingsBaseViewModel settingGroup in TabSettingsViewModel.Instance.SettingsViews)
            {
                if (IsAllowedDataCollectorService(settingGroup))
                {
                    foreach (ISettingsItem settingsItem in settingGroup.Settings)
                    {
                        if (IsAllowedDataCollectorServiceSetting(settingsItem))
                        {
                            CollectAndUploadSetting(settingsItem.ReadSettingsName(), settingsItem.SettingsValue);

                            Global.Log.InfoFormat("Uploading Settings {0}: {1}", settingsItem.ReadSettingsName(), settingsItem.SettingsValue);
                        }
                    }
                }
            }

            ProxyEnabledSetting proxyEnabledSetting = ProxySettingViewModel.ProxyEnabledSetting;
            CollectAndUploadSetting(proxyEnabledSetting.SettingsName, proxyEnabledSetting.SettingsValue);

            Global.Log.InfoFormat("Uploading Settings {0}: {1}", proxyEnabledSetting.SettingsName, proxyEnabledSetting.SettingsValue);

            CollectAndUploadSettingsGlobal();

            if (IsProfileUploadActivated() == true)
            {
                _profiler.Profile.UploadProfileData(false);
            }
        }

        private bool IsAllowedDataCollectorService(SettingsBaseViewModel settingGroup)
        {
            // The is tests also accept types derived from these four view models.
            return settingGroup is NotificationSettingsViewModel || settingGroup is LanguageSettingsViewModel ||
                   settingGroup is DownloadSettingsViewModel || settingGroup is DownloadBehaviourViewModel;
        }

        private bool IsAllowedDataCollectorServiceSetting(ISettingsItem settingsItem)
        {
            bool RetVal = true;

            // The download folder and the profile activation are excluded from upload even within
            // allowed groups.
            if (settingsItem is DownloadLocationSettingProperty || settingsItem is ProfileActivation)
            {
                RetVal = false;
            }
            return RetVal;
        }

        /// <summary>
        /// Reports facts about the drive that holds the download folder: its type, whether the
        /// folder is the default download location, whether it is on the Windows system drive, its
        /// size and free space in whole gigabytes, and the minimum space threshold. Exceptions are
        /// not caught here; they end the collection in SendProfileDataAndMonitorRuntimeQueue.
        /// </summary>
        private void CollectAndUploadSettingsGlobal()
        {
            DirectoryInfo downloadFolder = TabSettingsViewModel.Instance.DownloadSettings.DownloadLocation;
			
            DriveInfo drive = new DriveInfo(downloadFolder.FullName);
            string driveTypeString = drive.DriveType.ToString();
            CollectAndUploadSetting(DataCollectorNames.DownloadDriveType, driveTypeString);

            string sutDownloadFolder = DownloadLocationSettingProperty.DefaultDownloadLocation;
            bool isSutDownloadFolder = downloadFolder.FullName.Equals(sutDownloadFolder, StringComparison.OrdinalIgnoreCase);
            CollectAndUploadSetting(DataCollectorNames.DownloadFolderIsSutFolder, isSutDownloadFolder);

            string windowsPath = Path.GetPathRoot(Environment.SystemDirectory);
            bool isWindowsDrive = downloadFolder.Root.FullName.Equals(windowsPath, StringComparison.OrdinalIgnoreCase);
            CollectAndUploadSetting(DataCollectorNames.DownloadFolderIsWindowsDrive, isWindowsDrive);

            // Integer division truncates, so 499.9 GB is reported as 499; 1024 * 1024 * 1024 still
            // fits in an int.
            long driveSizeGb = drive.TotalSize / (1024 * 1024 * 1024);
            CollectAndUploadSetting(DataCollectorNames.DownloadDriveSizeGb, driveSizeGb);

            long driveFreeGb = drive.TotalFreeSpace / (1024 * 1024 * 1024);
            CollectAndUploadSetting(DataCollectorNames.DownloadDriveFreeGb, driveFreeGb);
            
			// MinimumDiskSpace is parsed as a whole number of gigabytes, turned into bytes and
			// then divided by 1024 * 1024. A setting of "5" gives 5368709120 bytes and reports
			// 5120. A product equal to long.MaxValue is reported as 0.
			long driveThresholdMb = Convert.ToInt64(TabSettingsViewModel.Instance.DownloadSettings.MinimumDiskSpace, CultureInfo.InvariantCulture) * 1024 * 1024 * 1024;
            if (driveThresholdMb == long.MaxValue)
            {
                driveThresholdMb = 0;
            }
            else
            {
                driveThresholdMb /= (1024 * 1024);
            }
            CollectAndUploadSetting(DataCollectorNames.DownloadDriveThresholdMb, driveThresholdMb);
        }

        /// <summary>
        /// Convert.ToString turns a null value into an empty string and booleans into "True" or
        /// "False"; every value ends up under the Settings type.
        /// </summary>
        private void CollectAndUploadSetting(string name, object value)
        {
            string profValue = Convert.ToString(value);
            _profiler.Profile.CreateProfileData(Constants.Settings, name, profValue);
        }

        /// <summary>
        /// Only sets the flag. The monitor sees it after its current sleep, so stopping can take up
        /// to one cycle time: 10 minutes, or 15 seconds in speedup mode.
        /// </summary>
        public void StopRuntimeQueueMonitor()
        {
            _isStopRuntimeQueueMonitorCalled = true;
        }
        
        /// <summary>
        /// Static like its field, so it is the total across all instances since the process
        /// started.
        /// </summary>
        public static int NumItemsAddedToRuntimeQueue
        {
            get
            {
                return _numItemsAddedToRuntimeQueue;
            }
            private set
            {
                _numItemsAddedToRuntimeQueue = value;
            }
        }

        /// <summary>
        /// Per-instance counts, raised only by HandleItems on the monitor thread.
        /// </summary>
        public int NumItemsReadFromRuntimeQueue
        {
            get
            {
                return _numItemsReadFromRuntimeQueue;
            }
            private set
            {
                _numItemsReadFromRuntimeQueue = value;
            }
        }

        public int NumImplicitDownloadErrorsReadFromRuntimeQueue
        {
            get
            {
                return _numImplicitDownloadErrors;
            }
            private set
            {
                _numImplicitDownloadErrors = value;
            }
        }

        /// <summary>
        /// The value of the most recently handled queue item; null before the first one.
        /// </summary>
        public string LastValueReadFromRuntimeQueue
        {
            get
            {
                return _lastValueReadFromRuntimeQueue;
            }
            private set
            {
                _lastValueReadFromRuntimeQueue = value;
            }
        }

        /// <summary>
        /// Shared by all instances. Nothing in this class restores the 10 minutes once it has been
        /// shortened.
        /// </summary>
        private static TimeSpan _runtimeQueueCycleTime = new TimeSpan(0, 10, 0);//every 10 minutes
        /// <summary>
        /// Set only when handling items throws, so the next cycle retries the upload even when the
        /// queue is empty; cleared after an upload that does not throw.
        /// </summary>
        private static bool _sendProfileDataRequired;

        /// <summary>
        /// Changes the shared cycle to 15 seconds for every monitor, including one already
        /// sleeping, from its next sleep on.
        /// </summary>
        public static void SpeedupRuntimeQueueCycleTime()
        {
            _runtimeQueueCycleTime = new TimeSpan(0, 0, 15);
        }

        /// <summary>
        /// Runs on the caller's thread until stopped. Each cycle sleeps first, then handles items
        /// only if the queue holds something or an earlier attempt failed.
        /// </summary>
        public void MonitorRuntimeQueue()
        {
            if (Global.AreSesuCyclesInSpeedupMode())
            {
                SpeedupRuntimeQueueCycleTime();
            }
            Global.Log.Info("MonitorRuntimeQueue cycle: " + _runtimeQueueCycleTime.TotalSeconds);

            while (!_isStopRuntimeQueueMonitorCalled)
            {
                // The cycle time is read again on every pass, so a speedup takes effect from the
                // next sleep.
                Thread.Sleep((int)_runtimeQueueCycleTime.TotalMilliseconds);
                if (_itemsRelatedToUploading.Count > 0 || _sendProfileDataRequired) //avoid output when nothing to do
                {
                    HandleItems();
                }
            }
            Global.Log.Info("MonitorRuntimeQueue stopped");
        }

        /// <summary>
        /// Moves queued values into the Sesu section of the profile and uploads at most once per
        /// call. When activation is off, items are still written to the profile but not uploaded,
        /// and the pending flag stays as it was.
        /// </summary>
        private void HandleItems()
        {
            try
            {
                RuntimeQueueItem item;
                // The count is taken before dequeuing so the loop ends even while other threads
                // keep enqueueing. Items added in the meantime wait for the next cycle.
                int itemCount = _itemsRelatedToUploading.Count;
                bool dataCreated = false;

                // check for queued items to be handed to the profile
                // only dequeue the number of items currently in the queue. if more items are added while processing
                // then that is awesome, but need to cap the logic at some point to allow update check cycles to proceed
                for (int i = 0; i < itemCount; i++)
                {
                    if (_itemsRelatedToUploading.TryDequeue(out item))
                    {
                        Global.Log.InfoFormat("Adding to profile data {0}: {1}", item.Name, item.GetValue());

                        // Every item goes under the Sesu type with its own name.
                        _profiler.Profile.CreateProfileData(DataCollectorTypes.Sesu, item.Name, item.GetValue());
                        LastValueReadFromRuntimeQueue = item.GetValue();

                        NumItemsReadFromRuntimeQueue++;

                        if (!string.IsNullOrEmpty(item.Name) && item.Name.Equals(ImplicitDownloadError))
                        {
                            NumImplicitDownloadErrorsReadFromRuntimeQueue++;
                        }

                        dataCreated = true;
                    }
                }
            
				// upload profile data if it is possible
				if (dataCreated == false) //retry only if there is something to do
				{
					if (_sendProfileDataRequired == false) //avoid output when nothing to do
					{
						return;
					}
				}
			
				if (IsProfileUploadActivated() == true)
				{
                    Global.Log.Info("items=" + itemCount + " _sendProfileDataRequired=" + _sendProfileDataRequired);

                    _profiler.Profile.UploadProfileData(false);
                    // Cleared only after the upload call has returned without throwing.
                    _sendProfileDataRequired = false;
				}
			}
			catch (Exception ex)
			{
                Global.Log.Error("Handling uploading related items failed", ex);
				// Any failure, including one from the upload, marks an upload as pending so the
				// next cycle tries again.
				_sendProfileDataRequired = true;
			}
		}

        /// <summary>
        /// Can be called from any thread. The name must be non-empty or ArgumentException is
        /// thrown, and the value may be null. The item waits for the next monitor cycle.
        /// </summary>
        public void EnqueueRuntimeProfileValue(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name must not be empty or null");
            }

            RuntimeQueueItem item = new RuntimeQueueItem { Name = name };
            item.SetValue(value);
            _itemsRelatedToUploading.Enqueue(item);

            // The increment is atomic, so concurrent callers from different threads lose no
            // counts.
            Interlocked.Increment(ref _numItemsAddedToRuntimeQueue);
        }

        /// <summary>
        /// Turns one statistics event into two or three queue items: the total and failed cyclic
        /// check counts and, when the id list is present, the hidden updates. The hidden updates
        /// value is the count followed by each id, all separated by
        /// FncHelper.ProfileValueDelimiter. If that delimiter were "|", ids "a" and "b" would give
        /// "2|a|b", and an empty list gives "0".
        /// </summary>
        private void NotifyStatisticsReadyToUpload(object sender, StatisticReadyToUploadEventArgs e)
        {
            if (e != null)
            {
                EnqueueRuntimeProfileValue(CyclicChecksTotal, e.NumCyclicChecksTotal.ToString());
                EnqueueRuntimeProfileValue(CyclicChecksFailed, e.NumCyclicChecksFailed.ToString());

                if (e.HiddenUpdateIds != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(e.HiddenUpdateIds.Count.ToString());
                    if (e.HiddenUpdateIds.Count > 0)
                    {
                        sb.Append(FncHelper.ProfileValueDelimiter);
                        for (int hiddenIdIndex = 0; hiddenIdIndex < e.HiddenUpdateIds.Count; hiddenIdIndex++)
                        {
                            sb.Append(e.HiddenUpdateIds[hiddenIdIndex]);
                            if (hiddenIdIndex < e.HiddenUpdateIds.Count - 1)
                            {
                                sb.Append(FncHelper.ProfileValueDelimiter);
                            }
                        }
                    }
                    EnqueueRuntimeProfileValue(HiddenUpdates, sb.ToString());
                }
            }
        }

        /// <summary>
        /// Holds one queued name and value; the value is set after construction through SetValue.
        /// </summary>
        private sealed class RuntimeQueueItem
        {
            private string _value;

            #region Constructors
            public RuntimeQueueItem()
            {
            }
            #endregion

            #region Properties
            public string Name
            {
                get;
                internal set;
            }
            #endregion

            #region Methods
            public string GetValue()
            {
                return _value;
            }

            internal void SetValue(string value)
            {
                _value = value;
            }
            #endregion
        }
        #endregion
    }
}
