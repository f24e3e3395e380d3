using FlxDotNetClient;
using System.ComponentModel;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Describes the download parameters of a worker thread
    /// </summary>  
    public class DownloadContext
    {
        /// <summary>
        /// Gets or sets the background worker running the download
        /// </summary>
        public BackgroundWorker Worker;

        /// <summary>
        /// Gets or sets the Communication interface
        /// </summary>
        internal IComm Communicator = CommFactory.Create();

        /// <summary>
        /// Gets or sets the Update being downloaded
        /// </summary>
        public BaseUpdate Update;

        /// <summary>
        /// Gets or sets the path to the folder containing the downloaded file
        /// </summary>
        public string TargetFolderPath;

        /// <summary>
        /// Gets or sets the filename of the downloaded file.
        /// </summary>
        public string TargetFileName;

        /// <summary>
        /// Gets or sets if the update should be executed after download.
        /// </summary>
        public bool WithExecute;
    }
}
