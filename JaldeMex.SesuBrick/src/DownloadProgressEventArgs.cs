using System;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Holds internal variables for a Download progress
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        private DownloadStage _stage;
        private long _currentSize;
        private long _totalSize;
        private Exception _exception;

        /// <summary>
        /// The setters run in the same order as the parameters. Sizes of -1 mean the size is
        /// unknown, and a null exception means no error occurred.
        /// </summary>
        internal DownloadProgressEventArgs(DownloadStage stage, long currentSize, long totalSize, Exception exception)
        {
            SetStage(stage);
            SetCurrentSize(currentSize);
            SetTotalSize(totalSize);
            SetException(exception);
        }

        /// <summary>
        /// Gets the stage of the current download process
        /// </summary>
        public DownloadStage Stage
        {
            get { return _stage; }
        }

        /// <summary>
        /// This is internal so the download thread can change a WORKER_ENDING event to
        /// WORKER_DOWNLOAD_CANCELLED after the object is built.
        /// </summary>
        internal void SetStage(DownloadStage stage)
        {
            _stage = stage;
        }

        /// <summary>
        /// Gets the size downloaded so far, -1 if unknown
        /// </summary>
        public long CurrentSize
        {
            get { return _currentSize; }
        }

        internal void SetCurrentSize(long currentSize)
        {
            _currentSize = currentSize;
        }

        /// <summary>
        /// Gets the total size of the current update, -1 if unknown
        /// </summary>
        public long TotalSize
        {
            get { return _totalSize; }
        }

        internal void SetTotalSize(long totalSize)
        {
            _totalSize = totalSize;
        }

        /// <summary>
        /// Gets the exception encountered during current download, null if none
        /// </summary>
        public Exception Exc
        {
            get { return _exception; }
        }

        /// <summary>
        /// This is private, so the exception can only be set through the constructor.
        /// </summary>
        private void SetException(Exception exception)
        {
            _exception = exception;
        }
    }
}
