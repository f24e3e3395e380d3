using System;
using System.IO;

namespace JaldeMex.SesuBrick
{
	/// <summary>
	/// Progress events are raised by StartDownload
	/// </summary>
	public interface ISesuUpdate : ISesuNotification
	{
		/// <summary>
		/// Gets the download address.
		/// </summary>
		/// <value>The download address.</value>
		string DownloadAddress { get; }

		/// <summary>
		/// Gets the download URI.
		/// </summary>
		/// <value>The download URI.</value>
		Uri DownloadUri { get; }

		/// <summary>
		/// Gets the size of the download.
		/// </summary>
		/// <value>The size of the download.</value>
		long DownloadSize { get; }

		/// <summary>
		/// Gets the additional install instructions.
		/// </summary>
		/// <value>The additional install instructions.</value>
		string AdditionalInstallInstructions { get; }

		/// <summary>
		/// Type of update
		/// </summary>
		UpdateType UpdateType { get; }

		/// <summary>
		/// Path and file name of download from last started download (if any)
		/// </summary>
		string LastTriedDownloadPath { get; }

		/// <summary>
		/// Errors from last download (if any)
		/// </summary>
		string ErrorsDuringLastDownload { get; }

		/// <summary>
		/// Routine that can be called to abort a download in progress.
		/// </summary>
		/// <returns></returns>
		bool CancelDownloadAsap();

		/// <summary>
		/// Routine that can be called to abort a download in progress.
		/// 
		/// Does the same as CancelDownload, but with reason for abort included.
		/// Used to notify to CRM if it is timeout or something else that happens
		/// unexpected.
		/// </summary>
		/// <param name="reason"></param>
		void AbortDownload(string reason);

        /// <summary>
        /// Get number of download process events raised
        /// </summary>
        long NumDownloadProgressEvents { get; }

        /// <summary>
        /// Download progress event
        /// </summary>
        event System.EventHandler<DownloadProgressEventArgs> DownloadProgress;

        /// <summary>
        /// Start asynchronous download (and executeion) of this update
        /// </summary>
        /// <param name="targetFolderPath">Full path to target [Directory name] ending without "\"</param>
        /// <param name="targetFileName">[Optional] Target file name, used to store downloaded file. If null or empty, the downloaded file name is used. If the target already exists, a number is used in the name.</param>
        /// <param name="proxyDescription">[Optional] Proxy description for download</param>
        /// <param name="withExecute">[Optional] If true, the resulting file will be executed via ShellExecute. If false, only report download progress and finished</param>
        /// <returns>Status of the download, one of: STARTED, ALREADY_ACTIVE, FAILED</returns>
        StartDownloadResult StartDownload(string targetFolderPath, string targetFileName, ProxyDescription proxyDescription = null, bool withExecute = false);

        /// <summary>
        /// Is this update currently busy downloading
        /// </summary>
        Boolean IsDownloadBusy { get; }

        /// <summary>
        /// A callback into THE APPLICATION (not the sesubrick nor the update) asking the application if it currently is reasonable to download
        /// </summary>
        DownloadThrottleCallback ThrottleCallback { get; set; }
    }
}
