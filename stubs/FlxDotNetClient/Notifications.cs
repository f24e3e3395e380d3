// Stand-in for the outside update-notification client library (FlxDotNetClient): the notifications
// read from the server folder's notifications.xml (format in ServerFolder.cs), and the download of
// an update's file, copied from the server folder in chunks with progress callbacks, cancel and
// resume.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace FlxDotNetClient
{
    /// <summary>
    /// A notification of the server folder; its properties are the element's attributes.
    /// </summary>
    internal class ServerNotification : INotification
    {
        protected readonly XElement Element;
        protected readonly Product Product;
        private readonly uint index;

        internal ServerNotification(XElement element, Product product, uint index)
        {
            Element = element;
            Product = product;
            this.index = index;
            Hidden = string.Equals(Attribute("Hidden"), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The attribute of this name, or an empty string.</summary>
        protected string Attribute(string name)
        {
            return (string)Element.Attribute(name) ?? string.Empty;
        }

        public string AdditionalInfoURL { get { return Attribute("AdditionalInfoURL"); } }
        public string AvailabilityDate { get { return Attribute("AvailabilityDate"); } }
        public string Category { get { return Attribute("Category"); } }
        public string CompanyLogo { get { return Attribute("CompanyLogo"); } }
        public string Description { get { return Attribute("Description"); } }
        public string ExpirationDate { get { return Attribute("ExpirationDate"); } }
        public bool Hidden { get; set; }
        public string ID { get { return Attribute("ID"); } }
        public uint Index { get { return index; } }
        public string ProductCode { get { return (string)Element.Parent.Attribute("code"); } }
        public string ProductDisplayName { get { return Attribute("ProductDisplayName"); } }
        public string ProductLogo { get { return Attribute("ProductLogo"); } }
        public string ProductName { get { return Attribute("ProductName"); } }
        public string ProductVersion { get { return (string)Element.Parent.Attribute("version"); } }
        public string PublicKey { get { return Attribute("PublicKey"); } }
        public string SecurityType { get { return Attribute("SecurityType"); } }
        public string Title { get { return Attribute("Title"); } }

        public NotificationSeverity Severity
        {
            get { return Attribute("Severity").Length == 0 ? NotificationSeverity.STANDARD : (NotificationSeverity)Enum.Parse(typeof(NotificationSeverity), Attribute("Severity"), true); }
        }

        public void SendStatusMessage(NotificationStatusType status, uint errorCode)
        {
            ServerFolder.AppendStatus(Product, ID, status, errorCode);
        }
    }

    /// <summary>
    /// An update of the server folder: its file is the attribute File, relative to the server folder.
    /// </summary>
    internal sealed class ServerUpdate : ServerNotification, INotificationUpdate
    {
        /// <summary>Bytes copied between two progress callbacks.</summary>
        private const int ChunkSize = 16 * 1024;

        private readonly string sourcePath;
        private string targetPath;
        private bool execute;

        internal ServerUpdate(XElement element, Product product, string serverFolder, uint index)
            : base(element, product, index)
        {
            sourcePath = Path.Combine(serverFolder, Attribute("File"));
        }

        public string AdditionalInstallInstructions { get { return Attribute("AdditionalInstallInstructions"); } }
        public string AuthenticationFailureMessage { get { return Attribute("AuthenticationFailureMessage"); } }
        public string AuthenticationInformationURL { get { return Attribute("AuthenticationInformationURL"); } }
        public string AuthenticationQuestion { get { return Attribute("AuthenticationQuestion"); } }
        public bool AuthorizationRequired { get { return Attribute("AuthenticationQuestion").Length > 0; } }
        public string CalloutURL { get { return Attribute("CalloutURL"); } }
        public string CommandLine { get { return Attribute("CommandLine"); } }
        public string DataLocation { get { return Attribute("DataLocation"); } }
        public bool DownloadPaused { get; private set; }
        public long DownloadSize { get { return File.Exists(sourcePath) ? new FileInfo(sourcePath).Length : 0L; } }
        public string DownloadURL { get { return new Uri(Path.GetFullPath(sourcePath)).AbsoluteUri; } }
        public bool ElevationRequired { get { return string.Equals(Attribute("ElevationRequired"), "true", StringComparison.OrdinalIgnoreCase); } }
        public string LocalDirectory { get { return targetPath == null ? string.Empty : Path.GetDirectoryName(targetPath); } }
        public NotificationDownloadType DownloadType { get { return NotificationDownloadType.DOWNLOAD_TYPE_CLEAR; } }
        public string SecondaryURL { get { return Attribute("SecondaryURL"); } }
        public object UserData { get; set; }

        public NotificationPackageType PackageType
        {
            get { return Attribute("PackageType").Length == 0 ? NotificationPackageType.WINDOWS_SINGLE_INNOSETUP : (NotificationPackageType)Enum.Parse(typeof(NotificationPackageType), Attribute("PackageType"), true); }
        }

        public void Download(string localPath, string fileName, UpdateStatusDelegate statusCallback, IComm comm)
        {
            Start(localPath, fileName, false, statusCallback);
        }

        public void Download(string localPath, string fileName, UpdateStatusDelegate statusCallback)
        {
            Download(localPath, fileName, statusCallback, null);
        }

        public void DownloadAndExecute(string localPath, string fileName, UpdateStatusDelegate statusCallback, IComm comm)
        {
            Start(localPath, fileName, true, statusCallback);
        }

        public void DownloadAndExecute(string localPath, string fileName, UpdateStatusDelegate statusCallback)
        {
            DownloadAndExecute(localPath, fileName, statusCallback, null);
        }

        public void ResumeDownload(UpdateStatusDelegate statusCallback, IComm comm)
        {
            if (targetPath == null)
            {
                throw new InvalidOperationException("There is no download of update " + ID + " to resume.");
            }
            Transfer(File.Exists(targetPath) ? new FileInfo(targetPath).Length : 0L, statusCallback);
        }

        public void ResumeDownload(UpdateStatusDelegate statusCallback)
        {
            ResumeDownload(statusCallback, null);
        }

        /// <summary>
        /// Starts a download from the first byte; without a file name, the last part of DownloadURL is used.
        /// </summary>
        private void Start(string localPath, string fileName, bool withExecute, UpdateStatusDelegate statusCallback)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = DownloadURL.Substring(DownloadURL.LastIndexOf('/') + 1);
            }
            Directory.CreateDirectory(localPath);
            targetPath = Path.Combine(localPath, fileName);
            execute = withExecute;
            Transfer(0L, statusCallback);
        }

        /// <summary>
        /// Copies the file from the given offset in chunks, asking the callback after each one; a
        /// CANCELLED answer leaves the download paused, to be resumed.
        /// </summary>
        private void Transfer(long offset, UpdateStatusDelegate statusCallback)
        {
            ServerFolder.Require(Product.NotificationServer);
            long total = DownloadSize;
            long completed = offset;
            DownloadPaused = true;
            if (Report(statusCallback, NotificationUpdateStage.DownloadBegin, completed, total, null) == NotificationUpdateStatus.CANCELLED)
            {
                return;
            }
            try
            {
                using (FileStream source = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (FileStream target = new FileStream(targetPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
                {
                    target.SetLength(completed);
                    source.Seek(completed, SeekOrigin.Begin);
                    target.Seek(completed, SeekOrigin.Begin);
                    byte[] buffer = new byte[ChunkSize];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        completed += read;
                        if (Report(statusCallback, NotificationUpdateStage.FILE_DOWNLOADING, completed, total, null) == NotificationUpdateStatus.CANCELLED)
                        {
                            return;
                        }
                    }
                }
            }
            catch (IOException ex)
            {
                Report(statusCallback, NotificationUpdateStage.DownloadError, completed, total, ex);
                throw new ExternalCommException("The download of " + DownloadURL + " failed: " + ex.Message, ex);
            }
            DownloadPaused = false;

            if (SecurityType == "1" && !string.Equals(Attribute("Signature"), Hash(targetPath), StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidSignatureException("The signature of " + targetPath + " does not match update " + ID + ".");
            }
            Report(statusCallback, PackageType == NotificationPackageType.FILE_SYNC ? NotificationUpdateStage.FILE_SYNCED : NotificationUpdateStage.DownloadEnd, completed, total, null);
            if (execute)
            {
                Report(statusCallback, NotificationUpdateStage.ExecutionBegin, completed, total, null);
                Process.Start(new ProcessStartInfo(targetPath, CommandLine) { UseShellExecute = true });
                Report(statusCallback, NotificationUpdateStage.ExecutionEnd, completed, total, null);
            }
        }

        private NotificationUpdateStatus Report(UpdateStatusDelegate statusCallback, NotificationUpdateStage stage, long completed, long total, Exception ex)
        {
            return statusCallback == null ? NotificationUpdateStatus.NORMAL : statusCallback(stage, completed, total, this, ex);
        }

        private static string Hash(string path)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return string.Concat(sha.ComputeHash(stream).Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
            }
        }
    }
}
