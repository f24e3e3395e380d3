namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Result of trying to start an update download
    /// </summary>
    public enum StartDownloadResult
    {
        /// <summary>
        /// Download started (and possibly aborted and finished again, but will not cause any further events raised)
        /// </summary>
        Succeeded,

        /// <summary>
        ///  StartDownload was called, but the update is currentltly downloaded and not finished yet
        /// </summary>
        UpdateIsCurrentlyDownloaded,

        /// <summary>
        /// StartDownload was called, but there are too many updates downloading currently
        /// </summary>
        MaxDownloadsInParallelReached,

        /// <summary>
        /// StartDownload was called, but all workers are busy
        /// </summary>
        NoWorkerFree,

        /// <summary>
        /// StartDownload was called, but the download failed to start,possibly caused by the last download was aborted?
        /// </summary>
        Failed,

        /// <summary>
        /// StartDownload was called, but the last usage of this update object was interupted when the caller used AbortDownload
        /// </summary>
        LastWasAborted,
    }
}
