namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Stage of the download 
    /// </summary>
    public enum DownloadStage
    {
		/// <summary>
		/// Download not started 
		/// </summary>
		FNC_IDLE,
		/// <summary>
		/// Download started 
		/// </summary>
		FNC_DOWNLOAD_START,
		/// <summary>
		/// Download progressing 
		/// </summary>
		FNC_DOWNLOADING,
		/// <summary>
		/// Download ended successfully. 
		/// </summary>
		FNC_DOWNLOAD_END,
		/// <summary>
		/// Download failed. 
		/// </summary>
		FNC_DOWNLOAD_FAIL,
		/// <summary>
		/// Execution Started 
		/// </summary>
		FNC_EXECUTION_START,
        /// <summary>
        /// Execution Ended 
        /// </summary>
        FNC_EXECUTION_END,
		/// <summary>
		/// Worker ending 
		/// </summary>
		WORKER_ENDING,
		/// <summary>
		/// Worker encountered a not handled exception 
		/// </summary>
		WORKER_EXCEPTION,
		/// <summary>
		/// Download was cancelled 
		/// </summary>
		WORKER_DOWNLOAD_CANCELLED,

		// The names that the app's screens read (TabUpdates/UpdateViewModel.cs and
		// ForcedUpdateViewModel.cs), for the stages above.
		PROGRESS_STARTED = FNC_DOWNLOAD_START,
		PROGRESS_DOWNLOAD = FNC_DOWNLOADING,
		DownloadProgress = FNC_DOWNLOADING,
		PROGRESS_VALIDATION = FNC_DOWNLOAD_END,
		DownloadEnded = FNC_DOWNLOAD_END,
		ERROR_VALIDATION = FNC_DOWNLOAD_FAIL,
		ValidationFailed = FNC_DOWNLOAD_FAIL,
		PROGRESS_EXECUTION = FNC_EXECUTION_START,
		DownloadExecuting = FNC_EXECUTION_START,
		PROGRESS_FINISHED = WORKER_ENDING,
		DownloadAndExecutionFinished = WORKER_ENDING,
		ERROR_ABORT_DL = WORKER_EXCEPTION,
		OtherError = WORKER_EXCEPTION,
		DOWNLOAD_CANCELLED = WORKER_DOWNLOAD_CANCELLED,
		Aborted = WORKER_DOWNLOAD_CANCELLED
    }
}
