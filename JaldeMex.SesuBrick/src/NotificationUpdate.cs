/*
 * Supplies canned update notifications for a few known product codes and versions, for tests.
 * CreateUpdates builds fixed sets of NotificationUpdate objects and wraps each in a
 * MultiPlatformUpdate sharing one static SesuConnect. Other requests throw. The constructor
 * derives title, id, dates, size and package type from the product code and aCode. Download
 * simulates a transfer: it reports progress through the status callback in 20 paced steps, which
 * the caller can cancel. It then writes a file of DownloadSize bytes and reports completion.
 * Dispose releases the shared connection and any open download stream.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using FlxDotNetClient;
using Microsoft.Win32;
using JaldeMex.SesuBrick;

internal sealed class NotificationUpdate : INotificationUpdate, INotification, IDisposable
{
    /// <summary>
    /// Static and shared by all instances. Each CreateUpdates call replaces it, and any instance's
    /// Dispose disposes it and sets it to null.
    /// </summary>
    static SesuConnect _sesuConnect;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    FileStream _downloadStream;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool _hidden;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    int _id;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    Guid _productCode;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool _authorizationRequired;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool _downloadPaused;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool _elevationRequired;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    object _userData;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _additionalInfoUrl = "http://localhost";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    DateTime _availabilityDate = new DateTime(2015, 6, 1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _description = "http://localhost";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    DateTime _expirationDate = new DateTime(2050, 1, 1);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _productDisplayName = "http://localhost";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _productName = "Sesu Brick Product";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _productVersion = "10";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    SecurityType _securityType = SecurityType.NotSigned;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    NotificationSeverity _severity = NotificationSeverity.Info;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _title = "Product V1.0.1";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _additionalInstallInstructions = "additional install instructions";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _calloutUrl = "http://localhost";
    /// <summary>
    /// Default size kept only by updates whose aCode contains "E". The sample branch and numeric
    /// codes overwrite it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    long _downloadSize = 123456789;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _downloadUrl = "http://localhost";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _localDirectory = "C:\\SesuBrickDownloadInUnifiedConfig";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    NotificationPackageType _packageType = NotificationPackageType.Standard;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string _secondaryUrl = "http://localhost";
    /// <summary>
    /// The id starts from the global counter. Three known product codes replace it with a fixed
    /// base, which the numeric branch then offsets by the parsed aCode.
    /// </summary>
    public NotificationUpdate(Guid productCode, string productVersion, string aCode)
    {
        int id = _nextId++;
        if (productCode == Constants.ProductCodeFLM)
        {
            _productName = "FLM Tool";
            id = 99900;
        }
        else if (productCode == Constants.ProductCodeGuiUnitTestProduct1)
        {
            _productName = "GuiUnitTest Product";
            id = 99910;
        }
        else if (productCode == Constants.ProductCodeUnitTestProduct1)
        {
            _productName = Constants.ProductNameUnitTestProduct1;
            id = 99920;
        }
        else
        {
            _productName = "Product";
        }

        // The ProductCodeFLM code with version "2.4.0" and aCode "1" gets a fixed sample
        // notification. Its id is the bare base 99900, without the numeric offset.
        if (productCode == Constants.ProductCodeFLM && productVersion.Equals("2.4.0", StringComparison.InvariantCultureIgnoreCase) && aCode.Equals("1", StringComparison.InvariantCultureIgnoreCase))
        {
            this._productCode = productCode;
            this._productVersion = productVersion;
            this._productDisplayName = _productName + " V" + productVersion;
            this._title = "Sample Notifications";
            this._additionalInstallInstructions = "remember to test the installation before distribution";
            this._description = "Available Sample notifications";
            this._downloadSize = 27384;
            this._availabilityDate = new DateTime(2015, 7, 1);
            this._securityType = SecurityType.NotSigned;
            this._severity = NotificationSeverity.Critical;
            this._packageType = NotificationPackageType.Standard;
            this._id = id;
        }
        else
        {
            this._productCode = productCode;
            this._productVersion = productVersion;
            this._productDisplayName = _productName + " V" + productVersion;
            string titlePrefix = _productName + " Update ";
            this._title = titlePrefix + aCode;
            this._additionalInstallInstructions = titlePrefix + aCode + " additional install instructions";
            this._additionalInfoUrl = "http://localhost" + "/main/" + titlePrefix + aCode + ".html";
            this._description = titlePrefix + aCode + " description";
            // Any aCode containing "E" takes this branch before parsing. This keeps k from ever
            // being computed for such codes.
            if (aCode.Contains("E"))
            {
                this._availabilityDate = new DateTime(2015, 1, 1);
                this._securityType = SecurityType.Signed;
                this._severity = NotificationSeverity.Critical;
                this._packageType = NotificationPackageType.Serviceable;
                this._id = id;
            }
            else
            {
                // A failed parse leaves k at 0. Because k becomes the day of the month, aCode must
                // parse to a value from 1 to 31 or the DateTime constructor throws.
                int k = 0;
                Int32.TryParse(aCode, out k);
                this._availabilityDate = new DateTime(2015, 5, k);
                this._securityType = SecurityType.NotSigned;
                this._severity = NotificationSeverity.Info;
                this._packageType = NotificationPackageType.Standard;
                // Example: aCode "5" gives 5 * 111 * 1024 = 568320 bytes.
                this._downloadSize = k * 111 * 1024;
                // Example: for ProductCodeUnitTestProduct1 the codes "1", "5" and "10" give ids
                // 99921, 99925 and 99930, and "E" gives 99920.
                this._id = id + k;
            }
        }
    }
    /// <summary>
    /// Counter for products without a fixed id base. It is static and not synchronized, and it
    /// advances on every construction, even when a fixed base replaces the value.
    /// </summary>
    static int _nextId = 100;
    /// <summary>
    /// Returns four updates for the unit-test product at ProductVersion_1_0 and four for the GUI
    /// test product at ProductVersion_1_0. The ProductCodeFLM code at "2.4.0" gets two. Any other
    /// unit-test version except "1.0.1" throws InvalidProductVersionException, and any other
    /// combination throws InvalidProductCodeException.
    /// </summary>
    internal static Collection<ISesuUpdate> CreateUpdates(Guid productCode, string productVersion)
    {
        // A new connection replaces the shared one without disposing the previous instance.
        _sesuConnect = new SesuConnect();
        NotificationServer notificationServer = NotificationServer.FromRegistry;
        Collection<ISesuUpdate> updates = new Collection<ISesuUpdate>();
        if (productCode == Constants.ProductCodeUnitTestProduct1 && productVersion.Equals(Constants.ProductVersion_1_0, StringComparison.InvariantCulture))
        {
            NotificationUpdate notification = new NotificationUpdate(productCode, productVersion, "E");
            updates.Add(new MultiPlatformUpdate(notification, _sesuConnect, notificationServer));
            notification = new NotificationUpdate(productCode, productVersion, "1");
            updates.Add(new MultiPlatformUpdate(notification, _sesuConnect, notificationServer));
            notification = new NotificationUpdate(productCode, productVersion, "5");
            updates.Add(new MultiPlatformUpdate(notification, _sesuConnect, notificationServer));
            notification = new NotificationUpdate(productCode, productVersion, "10");
            updates.Add(new MultiPlatformUpdate(notification, _sesuConnect, notificationServer));
        }
        else
        {
            // Version "1.0.1" of the unit-test product passes this check, but no branch below
            // handles that product code, so it still ends in InvalidProductCodeException.
            if (productCode == Constants.ProductCodeUnitTestProduct1 && !productVersion.Equals("1.0.1", StringComparison.InvariantCulture))
            {
                throw new InvalidProductVersionException("product version " + productVersion + " is not supported!");
            }

            if (productCode == Constants.ProductCodeGuiUnitTestProduct1 && productVersion.Equals(Constants.ProductVersion_1_0, StringComparison.InvariantCulture))
            {
                NotificationUpdate notification = new NotificationUpdate(productCode, productVersion, "2");
                updates.Add(new MultiPlatformUpdate(notification, _sesuConnect, notificationServer));
                notification = new NotificationUpdate(productCode, productVersion, "3");
                updates.Add(new MultiPlatformUpdate(notification, _sesuConnect, notificationServer));
                notification = new NotificationUpdate(productCode, productVersion, "4");
                updates.Add(new MultiPlatformUpdate(notification, _sesuConnect, notificationServer));
                notification = new NotificationUpdate(productCode, productVersion, "5");
                updates.Add(new MultiPlatformUpdate(notification, _sesuConnect, notificationServer));
            }
            else if (productCode == Constants.ProductCodeFLM && productVersion.Equals("2.4.0", StringComparison.InvariantCulture))
            {
                NotificationUpdate notification = new NotificationUpdate(productCode, productVersion, "1");
                updates.Add(new MultiPlatformUpdate(notification, _sesuConnect, notificationServer));
                notification = new NotificationUpdate(productCode, productVersion, "E");
                updates.Add(new MultiPlatformUpdate(notification, _sesuConnect, notificationServer));
            }
            else
            {
                throw new InvalidProductCodeException("product code " + productCode.ToString() + " is not supported!");
            }
        }

        Thread.Sleep(200);
        return updates;
    }
    string INotification.AdditionalInfoURL
    {
        get
        {
            return this._additionalInfoUrl;
        }
    }
    string INotification.AvailabilityDate
    {
        get
        {
            // Invariant "d" gives month/day/year with a fixed format. ExpirationDate below uses
            // the current culture's short date instead.
            return this._availabilityDate.ToString("d", CultureInfo.InvariantCulture);
        }
    }
    string INotification.Category
    {
        get
        {
            return "only test category";
        }
    }
    string INotification.CompanyLogo
    {
        get
        {
            return "http://localhost/some.jpg";
        }
    }
    string INotification.Description
    {
        get
        {
            return this._description;
        }
    }
    string INotification.ExpirationDate
    {
        get
        {
            return this._expirationDate.ToShortDateString();
        }
    }
    bool INotification.Hidden
    {
        get
        {
            return _hidden;
        }
        set
        {
            _hidden = value;
        }
    }
    string INotification.ID
    {
        get
        {
            return this._id.ToString(CultureInfo.InvariantCulture);
        }
    }
    uint INotification.Index
    {
        get
        {
            throw new NotImplementedException();
        }
    }
    string INotification.ProductCode
    {
        get
        {
            // The GUID is wrapped in braces, matching its default "D" string form with "{" and "}"
            // added.
            return "{" + _productCode.ToString() + "}";
        }
    }
    string INotification.ProductDisplayName
    {
        get
        {
            return this._productDisplayName;
        }
    }
    string INotification.ProductLogo
    {
        get
        {
            return "http://somewhere/some.jpg";
        }
    }
    string INotification.ProductName
    {
        get
        {
            return this._productName;
        }
    }
    string INotification.ProductVersion
    {
        get
        {
            return this._productVersion;
        }
    }
    string INotification.PublicKey
    {
        get
        {
            throw new NotImplementedException();
        }
    }
    string INotification.SecurityType
    {
        get
        {
            return _securityType.ToString();
        }
    }
    void INotification.SendStatusMessage(NotificationStatusType status, uint errorCode)
    {
        Logger.LogInfo("::SendStatusMessage: " + status.ToString());
    }
    NotificationSeverity INotification.Severity
    {
        get
        {
            return this._severity;
        }
    }
    string INotification.Title
    {
        get
        {
            return this._title;
        }
    }
    string INotificationUpdate.AdditionalInstallInstructions
    {
        get
        {
            return this._additionalInstallInstructions;
        }
    }
    string INotificationUpdate.AuthenticationFailureMessage
    {
        get
        {
            throw new NotImplementedException();
        }
    }
    string INotificationUpdate.AuthenticationInformationURL
    {
        get
        {
            throw new NotImplementedException();
        }
    }
    string INotificationUpdate.AuthenticationQuestion
    {
        get
        {
            throw new NotImplementedException();
        }
    }
    bool INotificationUpdate.AuthorizationRequired
    {
        get
        {
            return this._authorizationRequired;
        }
    }
    string INotificationUpdate.CalloutURL
    {
        get
        {
            return this._calloutUrl;
        }
    }
    string INotificationUpdate.CommandLine
    {
        get
        {
            throw new NotImplementedException();
        }
    }
    string INotificationUpdate.DataLocation
    {
        get
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// The comm argument is not used. The sequence is FirstRequest, then 20 Download steps, then
    /// either DownloadCompleted or Error. A cancel returned by the callback throws
    /// DownloadCanceledException after reporting Error.
    /// </summary>
    void INotificationUpdate.Download(string localPath, string fileName, UpdateStatusDelegate statusCallback, IComm comm)
    {
        long downloadSize = _downloadSize;

        // Without a file name, the text after the download URL's last slash is used. If the URL
        // ends in a slash or has none, a fixed name is used.
        if (string.IsNullOrEmpty(fileName))
        {
            int pos = _downloadUrl.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);
            if (pos >= 0 && _downloadUrl.Length > pos + 1)
            {
                fileName = _downloadUrl.Substring(pos + 1);
            }
            else
            {
                fileName = "dummyFileName.wxs";
            }
        }
        if (statusCallback != null)
        {
            statusCallback(NotificationUpdateStage.FirstRequest, 0L, downloadSize, this, null);
        }
        // With no callback, the progress loop is skipped, but the file is still written.
        Thread.Sleep(50);

        double factor = 1.0;
        string sFactor = GetUnitTestDownloadSpeedFactor();
        // The registry value may use either decimal separator; on a failed parse the separator is
        // swapped and parsing is retried under the current culture. Group separators are not
        // allowed, so the other culture's decimal separator fails the first parse.
        if (!double.TryParse(sFactor, NumberStyles.Float, CultureInfo.CurrentCulture, out factor))
        {
            // Example: "0,5" that fails under a culture using "." becomes "0.5" and parses as 0.5.
            // The second attempt uses the overload that also allows group separators.
            if (sFactor.Contains("."))
            {
                sFactor = sFactor.Replace('.', ',');
            }
            else if (sFactor.Contains(","))
            {
                sFactor = sFactor.Replace(',', '.');
            }
            double.TryParse(sFactor, out factor);
        }

        // The seed keeps only the low 16 bits of the tick count, so it stays within 0 to 65535.
        Random rnd = new Random(((int)DateTime.Now.Ticks) & 0x0000FFFF);
        // Pacing scales inversely with the factor. At 1.0 each step sleeps 10 to 89 ms. At 20 the
        // bounds become 1 and 4, and at 100 they are clamped to 1 and 2.
        int minSleepTime = (int)(10 / factor);
        if (minSleepTime < 1)
            minSleepTime = 1;
        int maxSleepTime = (int)(90 / factor);
        if (maxSleepTime < 2)
            maxSleepTime = 2;
        for (int i = 0; i < 20 && statusCallback != null; i++)
        {
            // Each step reports one twentieth more. For 568320 bytes that is 28416, 56832, and so
            // on up to the full size on the twentieth step.
            long progress = (i + 1) * downloadSize / 20L;
            if (statusCallback(NotificationUpdateStage.Download, progress, downloadSize, this, null) == NotificationUpdateStatus.CancelRequested)
            {
                statusCallback(NotificationUpdateStage.Error, progress, downloadSize, this, null);
                throw new DownloadCanceledException("Download aborted during unit test");
            }
            Thread.Sleep(rnd.Next(minSleepTime, maxSleepTime));
        }

        // Now create fake file
        if (!Directory.Exists(localPath))
        {
            Logger.LogInfo("INFO created " + localPath + " in ::Download");
            Directory.CreateDirectory(localPath);
        }
        string targetFilePath = Path.Combine(localPath, fileName);
        _downloadStream = null;
        Exception exception = null;
        int tryCounter;
        // Up to 100 attempts, 500 ms apart, so about 50 seconds, while the file is locked. Only
        // IOException is retried, and other exceptions leave the method.
        for (tryCounter = 0; tryCounter < 100; tryCounter++)
        {
            try
            {
                _downloadStream = new FileStream(targetFilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            }
            catch (IOException e)
            {
                Logger.LogError("ERROR: Exception during ::Download: " + e.Message);
                exception = e;
                Thread.Sleep(500);
                continue;
            }
            break;
        }

        // After all retries fail, Error is reported with the last IOException and the method
        // returns without throwing.
        if (_downloadStream == null)
        {
            if (statusCallback != null)
            {
                statusCallback(NotificationUpdateStage.Error, 0L, downloadSize, this, exception);
            }
            return;
        }
        try
        {
            long i;
            // Writes DownloadSize bytes one at a time, all the same byte value, so the file length
            // equals the reported size.
            for (i = 0; i < downloadSize; i++)
                _downloadStream.WriteByte(0x41);

            _downloadStream.Close();
        }
        catch (Exception e)
        {
            Console.WriteLine("ERROR: Exception during ::Download: " + e.Message);
            if (statusCallback != null)
            {
                statusCallback(NotificationUpdateStage.Error, 0L, downloadSize, this, e);
            }
            // A write error ends the download without the completed stage.
            return;
        }
        finally
        {
            // After a write failure the stream is closed here too.
            _downloadStream.Dispose();
        }

        if (statusCallback != null)
        {
            statusCallback(NotificationUpdateStage.DownloadCompleted, 0L, downloadSize, this, null);
        }
    }
    /// <summary>
    /// Reads the value from HKLM in the 32-bit registry view. It returns "1.0" when the key is
    /// missing, and GetValue falls back to the same default when the value is absent.
    /// </summary>
    private string GetUnitTestDownloadSpeedFactor()
    {
        string speedFactor = "1.0";
        using (RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
        {
            using (RegistryKey subKey = localMachineKey.OpenSubKey("SOFTWARE\\JaldeMex\\Secure Download", false))
            {
                if (subKey != null)
                {
                    speedFactor = subKey.GetValue("SesuBrickUnitTestDownloadSpeedFactor", speedFactor).ToString();
                }
            }
        }

        return speedFactor;
    }
    /// <summary>
    /// Both overloads without comm pass null. DownloadAndExecute only repeats the simulated
    /// download, and nothing is executed here.
    /// </summary>
    void INotificationUpdate.Download(string localPath, string fileName, UpdateStatusDelegate statusCallback)
    {
        ((INotificationUpdate)this).Download(localPath, fileName, statusCallback, null);
    }
    void INotificationUpdate.DownloadAndExecute(string localPath, string fileName, UpdateStatusDelegate statusCallback, IComm comm)
    {
        ((INotificationUpdate)this).Download(localPath, fileName, statusCallback, comm);
    }
    void INotificationUpdate.DownloadAndExecute(string localPath, string fileName, UpdateStatusDelegate statusCallback)
    {
        ((INotificationUpdate)this).DownloadAndExecute(localPath, fileName, statusCallback, null);
    }
    bool INotificationUpdate.DownloadPaused
    {
        get
        {
            return this._downloadPaused;
        }
    }
    long INotificationUpdate.DownloadSize
    {
        get
        {
            return this._downloadSize;
        }
    }
    string INotificationUpdate.DownloadURL
    {
        get
        {
            return this._downloadUrl;
        }
    }
    bool INotificationUpdate.ElevationRequired
    {
        get
        {
            return this._elevationRequired;
        }
    }
    string INotificationUpdate.LocalDirectory
    {
        get
        {
            return _localDirectory;
        }
    }
    NotificationPackageType INotificationUpdate.PackageType
    {
        get
        {
            return this._packageType;
        }
    }
    /// <summary>
    /// Fixed for every notification, independent of the constructor inputs.
    /// </summary>
    NotificationDownloadType INotificationUpdate.DownloadType
    {
        get
        {
            return NotificationDownloadType.DOWNLOAD_TYPE_CLEAR;
        }
    }
    void INotificationUpdate.ResumeDownload(UpdateStatusDelegate statusCallback, IComm comm)
    {
        throw new NotImplementedException();
    }
    void INotificationUpdate.ResumeDownload(UpdateStatusDelegate statusCallback)
    {
        throw new NotImplementedException();
    }
    string INotificationUpdate.SecondaryURL
    {
        get
        {
            return this._secondaryUrl;
        }
    }
    object INotificationUpdate.UserData
    {
        get
        {
            return this._userData;
        }
        set
        {
            _userData = value;
        }
    }
    /// <summary>
    /// Thrown by Download when the status callback returns CancelRequested. The caller's progress
    /// callback therefore decides cancellation.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors"), SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic")]
    public sealed class DownloadCanceledException : Exception
    {
        public DownloadCanceledException(string message)
            : base(message)
        {
        }
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Disposes the static connection, so disposing one instance affects every update
            // created by the same CreateUpdates call.
            if (_sesuConnect != null)
            {
                _sesuConnect.Dispose();
                _sesuConnect = null;
            }
            if (_downloadStream != null)
            {
                _downloadStream.Dispose();
                _downloadStream = null;
            }
        }
    }
}
