// Stand-in for the outside update-notification client library (FlxDotNetClient): the interfaces,
// delegate and enums that the callers use, with only the members they call. See ServerFolder.cs
// for the server folder (FLX_SERVER_DIR) that this stand-in talks to instead of a server.
using System;
using System.Collections.Generic;
using System.Net;

namespace FlxDotNetClient
{
    /// <summary>
    /// A client connection kept in a storage folder: the client id and the registered products.
    /// The object that ConnectFactory returns is also a <see cref="FlxConnectClient.IClient"/>.
    /// </summary>
    public interface IConnect
    {
        /// <summary>Version of the client library.</summary>
        string Version { get; }
        /// <summary>Full path of the storage folder.</summary>
        string StoragePath { get; }
        /// <summary>Id of this client, generated once and kept in the storage folder.</summary>
        string ClientId { get; }
        /// <summary>The registered product with this code, or null.</summary>
        IProduct GetProduct(string productCode);
        /// <summary>Registers a product for the current culture and platform.</summary>
        IProduct RegisterProduct(string productCode, string productVersion);
        /// <summary>Removes a product's registration.</summary>
        void UnregisterProduct(IProduct product);
    }

    /// <summary>
    /// A registered product: where its notifications come from, how to reach them, and its profile.
    /// </summary>
    public interface IProduct
    {
        /// <summary>Url of the notification server.</summary>
        string NotificationServer { get; set; }
        /// <summary>Communication (proxy) settings.</summary>
        IComm Comm { get; }
        /// <summary>The profile data of this product on this client.</summary>
        IProfile Profile { get; }
        /// <summary>Asks the server for the notifications of this product's code, version and language.</summary>
        List<INotification> NotificationCollectionCreate(bool includeHidden);
    }

    /// <summary>
    /// Communication settings.
    /// </summary>
    public interface IComm
    {
        bool ProxyUseDefaultCredentials { get; set; }
        string ProxyServer { get; set; }
        string Server { get; set; }
        NetworkCredential ProxyCredentials { get; set; }
    }

    /// <summary>
    /// Profile items of a product, kept in groups, sent to the server on upload.
    /// </summary>
    public interface IProfile
    {
        bool DemographicsAllowed { get; set; }
        void SetItem(string group, string name, string value);
        /// <summary>The value of the item, or null when there is none.</summary>
        string GetItem(string group, string name);
        void RemoveGroup(string group);
        void RemoveItem(string group, string name);
        /// <summary>Sends the profile to the server.</summary>
        void Upload(bool all);
    }

    /// <summary>
    /// A notification served for a product.
    /// </summary>
    public interface INotification
    {
        string AdditionalInfoURL { get; }
        string AvailabilityDate { get; }
        string Category { get; }
        string CompanyLogo { get; }
        string Description { get; }
        string ExpirationDate { get; }
        bool Hidden { get; set; }
        string ID { get; }
        uint Index { get; }
        string ProductCode { get; }
        string ProductDisplayName { get; }
        string ProductLogo { get; }
        string ProductName { get; }
        string ProductVersion { get; }
        string PublicKey { get; }
        string SecurityType { get; }
        void SendStatusMessage(NotificationStatusType status, uint errorCode);
        NotificationSeverity Severity { get; }
        string Title { get; }
    }

    /// <summary>
    /// A notification that offers an update to download.
    /// </summary>
    public interface INotificationUpdate : INotification
    {
        string AdditionalInstallInstructions { get; }
        string AuthenticationFailureMessage { get; }
        string AuthenticationInformationURL { get; }
        string AuthenticationQuestion { get; }
        bool AuthorizationRequired { get; }
        string CalloutURL { get; }
        string CommandLine { get; }
        string DataLocation { get; }
        void Download(string localPath, string fileName, UpdateStatusDelegate statusCallback, IComm comm);
        void Download(string localPath, string fileName, UpdateStatusDelegate statusCallback);
        void DownloadAndExecute(string localPath, string fileName, UpdateStatusDelegate statusCallback, IComm comm);
        void DownloadAndExecute(string localPath, string fileName, UpdateStatusDelegate statusCallback);
        bool DownloadPaused { get; }
        long DownloadSize { get; }
        string DownloadURL { get; }
        bool ElevationRequired { get; }
        string LocalDirectory { get; }
        NotificationPackageType PackageType { get; }
        NotificationDownloadType DownloadType { get; }
        void ResumeDownload(UpdateStatusDelegate statusCallback, IComm comm);
        void ResumeDownload(UpdateStatusDelegate statusCallback);
        string SecondaryURL { get; }
        object UserData { get; set; }
    }

    /// <summary>
    /// Progress of a download; the answer CANCELLED stops it.
    /// </summary>
    public delegate NotificationUpdateStatus UpdateStatusDelegate(NotificationUpdateStage stage, long bytesCompleted, long bytesTotal, INotificationUpdate update, Exception ex);

    /// <summary>
    /// Severity of a notification. Names that stand for one value share it.
    /// </summary>
    public enum NotificationSeverity
    {
        CRITICAL = 0,
        Critical = CRITICAL,
        STANDARD = 1,
        Info = STANDARD,
        Optional = STANDARD
    }

    /// <summary>
    /// Kind of package an update offers. Names that stand for one value share it.
    /// </summary>
    public enum NotificationPackageType
    {
        WINDOWS_SINGLE_INNOSETUP = 0,
        Standard = WINDOWS_SINGLE_INNOSETUP,
        PackageIsEXE = WINDOWS_SINGLE_INNOSETUP,
        FILE_SYNC = 1,
        WINDOWS_MANIFEST = 2,
        WEBUPDATE = 3,
        PackageIsCab = 4,
        Serviceable = PackageIsCab
    }

    /// <summary>
    /// How an update's file is transferred.
    /// </summary>
    public enum NotificationDownloadType
    {
        DOWNLOAD_TYPE_CLEAR = 0,
        NotSpecified = DOWNLOAD_TYPE_CLEAR
    }

    /// <summary>
    /// Stage reported to <see cref="UpdateStatusDelegate"/>. Names that stand for one value share it;
    /// the numbers follow JaldeMex.SesuBrick.DownloadStage (1 start, 2 downloading, 3 end, 4 fail).
    /// </summary>
    public enum NotificationUpdateStage
    {
        DownloadBegin = 1,
        FirstRequest = DownloadBegin,
        FILE_DOWNLOADING = 2,
        Download = FILE_DOWNLOADING,
        DownloadProgress = FILE_DOWNLOADING,
        DownloadEnd = 3,
        DownloadCompleted = DownloadEnd,
        DownloadError = 4,
        Error = DownloadError,
        ExecutionBegin = 5,
        ExecutionEnd = 6,
        FILE_SYNCED = 7
    }

    /// <summary>
    /// Answer of <see cref="UpdateStatusDelegate"/>. Names that stand for one value share it.
    /// </summary>
    public enum NotificationUpdateStatus
    {
        NORMAL = 0,
        CANCELLED = 1,
        CancelRequested = CANCELLED,
        UpdateCanceled = CANCELLED
    }

    /// <summary>
    /// Status a client reports back about a notification.
    /// </summary>
    public enum NotificationStatusType
    {
    }

    /// <summary>
    /// Status code in a server's error answer.
    /// </summary>
    public enum MessageStatusCode
    {
        ProductNotFound,
        VersionNotFound,
        LanguageNotSupported
    }

    /// <summary>
    /// One status entry of a server's error answer.
    /// </summary>
    public interface IStatusInformation
    {
        MessageStatusCode Code { get; }
    }

    /// <summary>
    /// Licensing information of this machine.
    /// </summary>
    public interface ILicensing : IDisposable
    {
        /// <summary>The license manager; it is a <see cref="FlxConnectClient.IVirtualMachineInformation"/>.</summary>
        object LicenseManager { get; }
    }
}

namespace FlxConnectClient
{
    using FlxDotNetClient;

    /// <summary>
    /// The client view of a connection, with registration for a language and platform.
    /// </summary>
    public interface IClient
    {
        string ClientId { get; }
        IProduct GetProduct(string productCode);
        /// <summary>Registers a product; a null platform is detected from the running process.</summary>
        IProduct RegisterProduct(string productCode, string productVersion, string lcid, string platform);
    }

    /// <summary>
    /// Kind of machine the client runs on.
    /// </summary>
    public enum MachineTypeEnum
    {
        Physical,
        Virtual,
        Unknown
    }

    /// <summary>
    /// Virtual-machine detection.
    /// </summary>
    public interface IVirtualMachineInformation
    {
        MachineTypeEnum VirtualMachineType { get; }
    }
}
