/*
 * Fakes an update notification source for tests. GetUpdates maps known test product codes and
 * versions to fixed lists of MockupUpdate objects, each wrapped in a MultiPlatformUpdate that
 * shares one SesuConnect and the registry-based NotificationServer. The constructor fills the
 * notification fields either with the details of one fixed real update or with names, dates, sizes
 * and IDs derived from the update suffix. Download simulates a transfer by reporting twenty
 * progress steps through the status delegate, pacing them with random sleeps scaled by a registry
 * speed value. It then writes a file of the fake size filled with 'A' bytes, and the other
 * download entry points forward to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Threading;
using FlxDotNetClient;
using Microsoft.Win32;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Mockup Update Notification, which simulates a remote Update download
    /// </summary>
    internal class MockupUpdate : INotificationUpdate
    {
        /// <summary>
        /// Counter for generated IDs; every construction advances it, but the three known product
        /// codes then replace the taken value with a fixed base.
        /// </summary>
        private static int _nextId = 100;
        /// <summary>
        /// Static, so every MockupUpdate shares the SesuConnect created by the latest GetUpdates
        /// call, and disposing any one instance disposes and clears it for all of them.
        /// </summary>
        private static SesuConnect _connect = null;
        /// <summary>
        /// Holds the file being written by Download until it is closed there or released by
        /// Dispose.
        /// </summary>
        private FileStream _stream = null;

        #region Internal (static) Methods

        /// <summary>
        /// Only the unit test product at ProductVersion_1_0 gets updates in the first branch; its
        /// other versions except 1.1 throw InvalidProductVersionException, and 1.1 goes on to the
        /// later branches, which test other product codes. The exceptions leave before the progress
        /// delay.
        /// </summary>
        internal static Collection<ISesuUpdate> GetUpdates(Guid productCode, string productVersion)
        {
            // Each call assigns a new shared connection; updates built by an earlier call keep the
            // instance they were wrapped with.
            _connect = new SesuConnect();

            NotificationServer notificationServer = NotificationServer.FromRegistry;
            Collection<ISesuUpdate> updateList = new Collection<ISesuUpdate>();

            // One signed "XX" update plus three unsigned ones, whose suffixes 01 to 03 become
            // their availability day, size factor and ID offset.
            if ((productCode == Constants.ProductCodeUnitTestProduct1) && productVersion.Equals(Constants.ProductVersion_1_0, StringComparison.InvariantCulture))
            {
                MockupUpdate mockupUpdate1 = new MockupUpdate(productCode, productVersion, "XX");
                updateList.Add(new MultiPlatformUpdate(mockupUpdate1, _connect, notificationServer));

                MockupUpdate mockupUpdate2 = new MockupUpdate(productCode, productVersion, "01");
                updateList.Add(new MultiPlatformUpdate(mockupUpdate2, _connect, notificationServer));

                MockupUpdate mockupUpdate3 = new MockupUpdate(productCode, productVersion, "02");
                updateList.Add(new MultiPlatformUpdate(mockupUpdate3, _connect, notificationServer));

                MockupUpdate mockupUpdate4 = new MockupUpdate(productCode, productVersion, "03");
                updateList.Add(new MultiPlatformUpdate(mockupUpdate4, _connect, notificationServer));
            }
            else if ((productCode == Constants.ProductCodeUnitTestProduct1) && !productVersion.Equals("1.1", StringComparison.InvariantCulture))
            {
                // known info: the Graphical UI Test does use version 1.0 always
                // known info: the Unit Test does use version 1.1 always 
                throw new InvalidProductVersionException("product version " + productVersion + " not supported by Mockup");
            }
            else if ((productCode == Constants.ProductCodeGuiUnitTestProduct1) && productVersion.Equals(Constants.ProductVersion_1_0, StringComparison.InvariantCulture))
            {
                // 4 updates for the Graphical UI Test
                MockupUpdate mockupUpdate1 = new MockupUpdate(productCode, productVersion, "1");
                // Suffixes 1 to 4 give IDs 99911 to 99914, availability dates 1 to 4 May 2015 and
                // sizes from 113664 to 454656 bytes (suffix times 111 KiB).
                updateList.Add(new MultiPlatformUpdate(mockupUpdate1, _connect, notificationServer));

                MockupUpdate mockupUpdate2 = new MockupUpdate(productCode, productVersion, "2");
                updateList.Add(new MultiPlatformUpdate(mockupUpdate2, _connect, notificationServer));

                MockupUpdate mockupUpdate3 = new MockupUpdate(productCode, productVersion, "3");
                updateList.Add(new MultiPlatformUpdate(mockupUpdate3, _connect, notificationServer));

                MockupUpdate mockupUpdate4 = new MockupUpdate(productCode, productVersion, "4");
                updateList.Add(new MultiPlatformUpdate(mockupUpdate4, _connect, notificationServer));
            }
            else if ((productCode == Constants.ProductCodeFLM) && productVersion.Equals("1.6.0.0", StringComparison.InvariantCulture))
            {
                MockupUpdate mockupUpdate1 = new MockupUpdate(productCode, productVersion, "2015_01");
                updateList.Add(new MultiPlatformUpdate(mockupUpdate1, _connect, notificationServer));

                MockupUpdate mockupUpdate2 = new MockupUpdate(productCode, productVersion, "01");
                updateList.Add(new MultiPlatformUpdate(mockupUpdate2, _connect, notificationServer));
            }
            else
            {
                throw new InvalidProductCodeException("product code " + productCode + " not supported by Mockup");
            }
            // delay so that we see some progress with GUI
            Thread.Sleep(200);

            return updateList;
        }

        #endregion Internal (static) Methods

        #region Constructor

        /// <summary>
        /// The three known product codes set the product name and a fixed ID base; any other code
        /// keeps the counter value taken here, e.g. 100 for the first construction.
        /// </summary>
        public MockupUpdate(Guid productCode, string productVersion, string updateSuffix)
        {
            int id = _nextId++;

            if (productCode == Constants.ProductCodeFLM)
            {
                _productName = "JaldeMex Floating License Manager (MP)";
                id = 99900;
            }
            else if (productCode == Constants.ProductCodeGuiUnitTestProduct1)
            {
                _productName = "SESU_GUI_UT_Product1";
                id = 99910;
            }
            else if (productCode == Constants.ProductCodeUnitTestProduct1)
            {
                _productName = Constants.ProductNameUnitTestProduct1;
                id = 99920;
            }
            else
            {
                _productName = "Unknown_Product";
            }


            // The real-update data is used only for this exact product, version and suffix,
            // compared ignoring case; it keeps the field initial values for the info URL, download
            // URL and expiration date.
            if ((productCode == Constants.ProductCodeFLM) && productVersion.Equals("1.6.0.0", StringComparison.InvariantCultureIgnoreCase) && updateSuffix.Equals("2015_01", StringComparison.InvariantCultureIgnoreCase))
            {
                #region "Real Update: SWLic_2015_01"
                _productCode = productCode;
                _productVersion = productVersion;

                _productDisplayName = _productName + " V" + productVersion;
                _title = "SWLic_2015_01 (Security Update for JaldeMex Floating License Manager)";
                _additionalInstallInstructions = "You must have admin rights to execute this Update.";
                _description = "This update is fixing an \"unquoted service path\" vulnerability in one of the services used by JaldeMex Floating License Manager.";
                // A fixed size, so both the progress totals and the written file are 27384 bytes
                // for this update.
                _downloadSize = 27384;
                _availabilityDate = new DateTime(2015, 7, 1);
                _securityType = SecurityType.NotSigned;
                _severity = NotificationSeverity.Critical;
                _notificationPackageType = NotificationPackageType.PackageIsEXE;
                _id = id;
                #endregion "REAL Update: SWLic_2015_01"
            }
            else
            {
                #region "Standard Fake Updates"
                _productCode = productCode;
                _productVersion = productVersion;
                _productDisplayName = _productName + " V" + productVersion;

                // All texts derive from one name, e.g. product SESU_GUI_UT_Product1 with suffix 2
                // gives the title SESU_GUI_UT_Product1_Update2_Title.
                string updateName = _productName + "_Update" + updateSuffix;
                _title = updateName + "_Title";
                _additionalInstallInstructions = updateName + "_InstallationInstruction";
                _additionalInfoURL = "http://" + updateName + "_AdditionalInformationUrl";
                _description = updateName + "_Description";

                // A suffix containing XX marks the signed, critical CAB update; it keeps the
                // default download size and uses the ID base without an offset.
                if (updateSuffix.Contains("XX"))
                {
                    // signed update
                    _availabilityDate = new DateTime(2015, 1, 1);
                    _securityType = SecurityType.Signed;
                    _severity = NotificationSeverity.Critical;
                    _notificationPackageType = NotificationPackageType.PackageIsCab;
                    _id = id;
                }
                else
                {
                    // The suffix must parse to a number from 1 to 31, because it becomes the day
                    // of the May availability date; an unparsable suffix leaves 0, which the
                    // DateTime constructor rejects with ArgumentOutOfRangeException.
                    int updateNumber = 0;
                    int.TryParse(updateSuffix, out updateNumber);

                    _availabilityDate = new DateTime(2015, 5, updateNumber);
                    _securityType = SecurityType.NotSigned;
                    _severity = NotificationSeverity.Optional;
                    _notificationPackageType = NotificationPackageType.PackageIsEXE;
                    // Size is the suffix number times 111 KiB, e.g. 03 gives 3 * 111 * 1024 =
                    // 340992 bytes; the ID adds the same number, e.g. 99920 + 3 = 99923.
                    _downloadSize = updateNumber * 111 * 1024;
                    _id = id + updateNumber;
                }
                #endregion "Standard Fake Updates"
            }
        }

        #endregion Constructor

        #region INotification Members

        private string _additionalInfoURL = "http://www.google.com";
        private DateTime _availabilityDate = new DateTime(2015, 6, 1);
        private string _description = "this is the description of an update ...";
        private DateTime _expirationDate = new DateTime(2050, 1, 1);
        private Guid _productCode;
        private string _productDisplayName = "Display name";
        private string _productName = "_ MyProduct";
        private string _productVersion = "V1.0";
        private SecurityType _securityType = SecurityType.NotSigned;
        private NotificationSeverity _severity = NotificationSeverity.Optional;
        private string _title = "Update Title";

        string INotification.AdditionalInfoURL { get { return _additionalInfoURL; } }

        /// <summary>
        /// Formatted with the invariant culture's short date pattern, like ID.
        /// </summary>
        string INotification.AvailabilityDate { get { return _availabilityDate.ToString("d", CultureInfo.InvariantCulture); } }

        string INotification.Category { get { return "category"; } }

        string INotification.CompanyLogo { get { return "JaldeMex"; } }

        string INotification.Description { get { return _description; } }

        string INotification.ExpirationDate { get { return _expirationDate.ToShortDateString(); } }

        private bool _hidden = false;

        bool INotification.Hidden
        {
            get { return _hidden; }
            set { _hidden = value; }
        }

        private int _id = 0;

        string INotification.ID { get { return _id.ToString(CultureInfo.InvariantCulture); } }

        uint INotification.Index
        {
            get { throw new NotImplementedException(); }
        }

        string INotification.ProductCode
        {
            // Guid.ToString() gives the lower-case hyphenated form without braces, so the braces
            // are added here; ConnectDictionary's directory names use the upper-case braced form
            // instead.
            get { return "{" + _productCode.ToString() + "}"; }
        }

        string INotification.ProductDisplayName { get { return _productDisplayName; } }

        string INotification.ProductLogo { get { return "Logo"; } }

        string INotification.ProductName
        {
            get { return _productName; }
        }

        string INotification.ProductVersion { get { return _productVersion; } }

        string INotification.PublicKey
        {
            get { throw new NotImplementedException(); }
        }

        string INotification.SecurityType { get { return _securityType.ToString(); } }

        /// <summary>
        /// Status reports are only logged; errorType is ignored.
        /// </summary>
        void INotification.SendStatusMessage(NotificationStatusType statusType, uint errorType)
        {
            Logger.LogInfo("SendStatusMessage called, statusType=" + statusType.ToString());
        }

        NotificationSeverity INotification.Severity { get { return _severity; } }

        string INotification.Title { get { return _title; } }

        #endregion

        #region INotificationUpdate Members

        private string _additionalInstallInstructions = "this are additional install instructions";
        private string _calloutURL = "CalloutUrl";

        string INotificationUpdate.AdditionalInstallInstructions
        {
            get { return _additionalInstallInstructions; }
        }

        string INotificationUpdate.AuthenticationFailureMessage
        {
            get { throw new NotImplementedException(); }
        }

        string INotificationUpdate.AuthenticationInformationURL
        {
            get { throw new NotImplementedException(); }
        }

        string INotificationUpdate.AuthenticationQuestion
        {
            get { throw new NotImplementedException(); }
        }

        private bool _authorizationRequired = false;

        bool INotificationUpdate.AuthorizationRequired { get { return _authorizationRequired; } }

        string INotificationUpdate.CalloutURL
        {
            get { return _calloutURL; }
        }

        string INotificationUpdate.CommandLine
        {
            get { throw new NotImplementedException(); }
        }

        string INotificationUpdate.DataLocation
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Reports begin, twenty progress steps and end to statusDelegate, then creates the target
        /// file; comm is not used. Without a delegate no progress is reported and the paced wait is
        /// skipped, but the file is still written.
        /// </summary>
        void INotificationUpdate.Download(string targetFolderPath, string targetFileName,
            UpdateStatusDelegate statusDelegate, IComm comm)
        {
            long downloadSize = _downloadSize;

            // An empty name is taken from the text after the last slash of the download URL. The
            // initial value DownloadUrl has no slash, and a URL ending in a slash has nothing
            // after it, so both give unknown_filename.exe.
            if (String.IsNullOrEmpty(targetFileName))
            {
                int pos = _downloadURL.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);
                if ((pos >= 0) && (_downloadURL.Length > pos + 1))
                {
                    targetFileName = _downloadURL.Substring(pos + 1);
                }
                else
                {
                    targetFileName = "unknown_filename.exe";
                }
            }

            if (statusDelegate != null)
            {
                statusDelegate.Invoke(NotificationUpdateStage.DownloadBegin, 0, downloadSize, this, null);
            }
            System.Threading.Thread.Sleep(50);

            // The seed keeps only the low 16 bits of the tick count, so it lies between 0 and
            // 65535.
            Random random = new Random((int)DateTime.Now.Ticks & 0xFFFF);
            double downloadSpeed = 1.0;
            string downloadSpeedString = GetMockupDownloadSpeedFromRegistry();
            // The registry text is parsed with the current culture, without group separators; when
            // that fails, the decimal separator is swapped once and parsed again.
            bool parseSuccess = double.TryParse(downloadSpeedString, NumberStyles.Float, CultureInfo.CurrentCulture, out downloadSpeed);
            if(!parseSuccess)
            {
                // try to convert to string different region settings ("." and ",")
                if (downloadSpeedString.Contains("."))
                {
                    downloadSpeedString = downloadSpeedString.Replace(".", ",");
                }
                else if (downloadSpeedString.Contains(","))
                {
                    downloadSpeedString = downloadSpeedString.Replace(",", ".");
                }
                double.TryParse(downloadSpeedString, out downloadSpeed);
            }

            // Each step sleeps from lowerLimit to upperLimit - 1 ms, because Random.Next excludes
            // the upper bound. Speed 1 gives 10 to 89 ms, speed 0.5 gives 20 to 179 ms, and speed
            // 100 is clamped to 1 and 2, so every step sleeps 1 ms.
            int lowerLimit = (int)(10 / downloadSpeed);
            if (lowerLimit < 1)
            {
                lowerLimit = 1;
            }
            int upperLimit = (int)(90 / downloadSpeed);
            if (upperLimit < 2)
            {
                upperLimit = 2;
            }
            for (int i = 0; (i < 20) && (statusDelegate != null); i++)
            {
                // Cumulative bytes so far: with 227328 bytes, step 0 reports 11366 and step 19
                // reports the full 227328. Multiplying before dividing makes the last step reach
                // the total exactly.
                long readBytes = (i + 1) * downloadSize / 20;
                NotificationUpdateStatus statusDelegateResult = statusDelegate.Invoke(NotificationUpdateStage.DownloadProgress,
                    readBytes, downloadSize, this, null);
                // On cancellation the delegate first gets DownloadError, then the exception ends
                // the method before any folder or file is created.
                if (statusDelegateResult == NotificationUpdateStatus.UpdateCanceled)
                {
                    statusDelegate.Invoke(NotificationUpdateStage.DownloadError, readBytes, downloadSize, this, null);

                    // the sesu download tries to resume downloads even in case of cancelations and errors
                    throw new MockupDownloadCanceledException("Download cancelled by user");
                }
                System.Threading.Thread.Sleep(random.Next(lowerLimit, upperLimit));
            }

            if (!Directory.Exists(targetFolderPath))
            {
                Logger.LogInfo("targetFolderPath '" + targetFolderPath + "'does not exist, trying to create it ...");
                Directory.CreateDirectory(targetFolderPath);
            }
            string fullPathToDownloadFile = Path.Combine(targetFolderPath, targetFileName);

            _stream = null;
            Exception exception = null;
            // Only IOException is retried, up to 100 times with 500 ms pauses (about 50 seconds in
            // all); any other exception leaves the method. FileMode.Create truncates an existing
            // file, and FileShare.Read lets others read it meanwhile.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    _stream = new FileStream(fullPathToDownloadFile, FileMode.Create, FileAccess.Write, FileShare.Read);
                }
                catch (IOException e)
                {
                    Logger.LogError("IOException caught when opening file for write, message=" + e.Message);
                    exception = e;
                    Thread.Sleep(500);
                    continue;
                }
                break;
            }
            // All attempts failed: the last IOException is passed with DownloadError, and
            // DownloadEnd is not sent.
            if (_stream == null)
            {
                if (statusDelegate != null)
                {
                    statusDelegate.Invoke(NotificationUpdateStage.DownloadError, 0, downloadSize, this, exception);
                }
                return;
            }

            try
            {
                // Writes one byte at a time up to the size field, so the file length equals
                // DownloadSize (27384 for the real update, 123456789 by default).
                for (long i = 0; i < _downloadSize; i++)
                {
                    _stream.WriteByte( (byte) 'A');
                }
                _stream.Close();
            }
            catch (Exception e)
            {
                // A write error is reported to the delegate and ends the download without the
                // DownloadEnd report below.
                System.Console.WriteLine("Exception when writing the file, " + e.Message);
                if (statusDelegate != null)
                {
                    statusDelegate.Invoke(NotificationUpdateStage.DownloadError, 0, downloadSize, this, e);
                }
                return;
            }
            finally
            {
                _stream.Dispose();
            }

            if (statusDelegate != null)
            {
                statusDelegate.Invoke(NotificationUpdateStage.DownloadEnd, 0, downloadSize, this, null);
            }

        }

        [Serializable]
        public class MockupDownloadCanceledException : Exception
        {
            public MockupDownloadCanceledException(string message) : base(message)
            {}
        }

        /// <summary>
        /// Read registry value "MockupDownloadSpeed" under "Software\JaldeMex\Software Update" under "HKEY_LOCAL_MACHINE"
        /// </summary>
        /// <returns></returns>
        private string GetMockupDownloadSpeedFromRegistry()
        {
            // Defaults to "1" when the key or value is missing; the 32-bit registry view is opened
            // explicitly, so a 64-bit process reads the same value a 32-bit one would.
            string downloadSpeed = "1";
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (RegistryKey registryKey = baseKey.OpenSubKey(Constants.FncUrlRegistryKeyName, false))
                {
                    if (registryKey != null)
                    {
                        // The stored value is turned into text whatever its registry type, so
                        // Download's parsing always receives a string.
                        downloadSpeed = registryKey.GetValue(Constants.MockupDownloadSpeedRegistryValueName, downloadSpeed).ToString();
                    }
                }
            }
            return downloadSpeed;
        }

        void INotificationUpdate.Download(string targetFolderPath, string targetFileName, UpdateStatusDelegate statusDelegate)
        {
            (this as INotificationUpdate).Download(targetFolderPath, targetFileName, statusDelegate, null);
        }

        /// <summary>
        /// Only downloads; nothing is executed here.
        /// </summary>
        void INotificationUpdate.DownloadAndExecute(string targetFolderPath, string targetFileName,
            UpdateStatusDelegate statusDelegate, IComm comm)
        {
            (this as INotificationUpdate).Download(targetFolderPath, targetFileName, statusDelegate, comm);
        }

        void INotificationUpdate.DownloadAndExecute(string targetFolderPath, string targetFileName,
            UpdateStatusDelegate statusDelegate)
        {
            (this as INotificationUpdate).DownloadAndExecute(targetFolderPath, targetFileName, statusDelegate, null);
        }

        private bool _downloadPaused = false;

        bool INotificationUpdate.DownloadPaused { get { return _downloadPaused; } }

        /// <summary>
        /// Default size used when the constructor does not set one, as for the signed XX updates.
        /// </summary>
        private long _downloadSize = 123456789;

        long INotificationUpdate.DownloadSize { get { return _downloadSize; } }

        private string _downloadURL = "DownloadUrl";

        string INotificationUpdate.DownloadURL { get { return _downloadURL; } }

        private bool _elevationRequired = false;

        bool INotificationUpdate.ElevationRequired { get { return _elevationRequired; } }

        private string _localDirectory = "LocalDirectory";

        string INotificationUpdate.LocalDirectory { get { return _localDirectory; } }

        private NotificationPackageType _notificationPackageType = NotificationPackageType.PackageIsEXE;

        NotificationPackageType INotificationUpdate.PackageType { get { return _notificationPackageType; } }

        NotificationDownloadType INotificationUpdate.DownloadType { get { return NotificationDownloadType.NotSpecified; } }

        void INotificationUpdate.ResumeDownload(UpdateStatusDelegate statusDelegate, IComm comm)
        {
            throw new NotImplementedException();
        }

        void INotificationUpdate.ResumeDownload(UpdateStatusDelegate statusDelegate)
        {
            throw new NotImplementedException();
        }

        private string _secondaryURL = "SecondaryUrl";

        string INotificationUpdate.SecondaryURL { get { return _secondaryURL; } }

        private object _userData = null;

        object INotificationUpdate.UserData
        {
            get { return _userData; }
            set { _userData = value; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resource used by this class
        /// </summary>
        /// <param name="disposing">Indicating whether the Dispose method was invoked by user code</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources
                if (_connect != null)
                {
                    // Disposing any instance releases the connection shared by all mock updates,
                    // not just this instance's resources.
                    _connect.Dispose();
                    _connect = null;
                }
                // An open download stream, such as one left after a write error, is released here.
                if (_stream != null)
                {
                    _stream.Dispose();
                    _stream = null;
                }
            }
        }

        #endregion

    }
}
