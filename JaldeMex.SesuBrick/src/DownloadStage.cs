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
		WORKER_DOWNLOAD_CANCELLED
    }
}
