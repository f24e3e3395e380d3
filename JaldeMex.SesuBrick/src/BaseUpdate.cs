/*
 * Manages background downloads for updates, allowing only a limited number to run at once across
 * all instances. Every instance shares one static list of DownloadContext slots, guarded by one
 * static lock. StartDownload works out the local file name, then either reuses a free slot or adds
 * a new one. It hands the slot to this update and starts its BackgroundWorker with the caller's
 * DoWork handler. IsDownloadBusy and CancelDownloadAsap later find this instance's slot by
 * reference. ErrorsDuringLastDownload collects error text and is cleared each time a start is
 * attempted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace JaldeMex.SesuBrick
{
    public class BaseUpdate
    {
        /// <summary>
        /// Full local path of the most recent start attempt, set before any slot is checked, so it
        /// holds a value even when the start is refused.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string _lastTriedDownloadPath = null;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string _errorsDuringLastDownload = null;
        /// <summary>
        /// Only read in this class. When true, IsDownloadBusy returns false without taking the lock
        /// or scanning the slots.
        /// </summary>
        protected bool _downloadAborted = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool _cancelDownloadRequested = false;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        long _numDownloadProgressEvents = 0L;
        /// <summary>
        /// StartDownload compares this with the number of slots that are busy or still hold an
        /// update. Changing it affects every instance, because it is static.
        /// </summary>
        public static int MaxDownloadsInParallel = 2;
        /// <summary>
        /// Guards the static DownloadContexts list and the count against MaxDownloadsInParallel.
        /// This keeps two threads from picking the same free slot or both slipping under the limit.
        /// </summary>
        protected static readonly object StartDownloadLock = new object();
        protected static List<DownloadContext> DownloadContexts = new List<DownloadContext>();
        public string LastTriedDownloadPath
        {
            get
            {
                return _lastTriedDownloadPath;
            }
            protected set
            {
                _lastTriedDownloadPath = value;
            }
        }
        public string ErrorsDuringLastDownload
        {
            get
            {
                return _errorsDuringLastDownload;
            }
            // Null or empty clears the text, and a first non-empty value replaces it. Later values
            // are appended after a CRLF. Example: setting "a" then "b" gives "a\r\nb", and setting
            // "" clears it again.
            set
            {
                if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(_errorsDuringLastDownload))
                {
                    _errorsDuringLastDownload = value;
                }
                else
                {
                    _errorsDuringLastDownload = _errorsDuringLastDownload + "\r\n" + value;
                }
            }
        }
        public bool IsDownloadBusy
        {
            get
            {
                bool returnValue = false;
                // An aborted download counts as not busy, even if its worker is still running.
                if (!_downloadAborted)
                {
                    lock (StartDownloadLock)
                    {
                        // Matches this instance by reference. It is busy only if its slot's worker
                        // reports IsBusy, so a slot that still names this update after finishing
                        // does not count.
                        foreach (var downloadContext in DownloadContexts)
                        {
                            if (this == downloadContext.Update && downloadContext.Worker.IsBusy)
                            {
                                returnValue = true;
                            }
                        }
                    }
                }
                return returnValue;
            }
        }
        public long NumDownloadProgressEvents
        {
            get
            {
                return _numDownloadProgressEvents;
            }
            protected set
            {
                _numDownloadProgressEvents = value;
            }
        }
        /// <summary>
        /// Returns true only when a busy download was found and the flag was raised. Otherwise it
        /// changes nothing and returns false.
        /// </summary>
        public bool CancelDownloadAsap()
        {
            bool returnValue = false;
            if (IsDownloadBusy)
            {
                this._cancelDownloadRequested = true;
                returnValue = true;
            }
            return returnValue;
        }
        /// <summary>
        /// Passed by value, so the file name StartDownload fills in only changes its local copy,
        /// not the caller's struct.
        /// </summary>
        public struct DownloadProperties
        {
            public string TargetFolderPath;
            public string TargetFileName;
            public string DownloadAddress;
        }
        /// <summary>
        /// Returns Succeeded only after a worker has been started. It returns
        /// UpdateIsCurrentlyDownloaded if this update already holds a slot, and
        /// MaxDownloadsInParallelReached when the limit is met. It throws UnknownSesuException when
        /// no file name can be taken from the address.
        /// </summary>
        internal StartDownloadResult StartDownload(BaseUpdate.DownloadProperties downloadProperties, bool executeAfterDownload, DoWorkEventHandler doWorkEventHandler, ProxyDescription proxyDescription)
        {
            StartDownloadResult returnValue = StartDownloadResult.Succeeded;
            // Clears earlier errors, because an empty value resets the accumulated text rather
            // than appending.
            ErrorsDuringLastDownload = string.Empty;
            if (string.IsNullOrEmpty(downloadProperties.TargetFileName))
            {
                string downloadAddress = downloadProperties.DownloadAddress;
                // Takes the text after the last slash. For example, ".../pkg/setup.exe" gives
                // "setup.exe", while an address ending in "/" or with no slash throws.
                int pos = downloadAddress.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase);
                if (pos >= 0 && downloadAddress.Length > pos + 1)
                {
                    downloadProperties.TargetFileName = downloadAddress.Substring(pos + 1);
                }
                else
                {
                    throw new UnknownSesuException("could not create local file name from download address " + downloadProperties.DownloadAddress);
                }
            }

            LastTriedDownloadPath = Path.Combine(downloadProperties.TargetFolderPath, downloadProperties.TargetFileName);

            lock (StartDownloadLock)
            {
                DownloadContext currentSessionDownloadContext = null;
                int numberOfBusyDownloads = 0;
                for (int i = 0; i < DownloadContexts.Count; i++)
                {
                    DownloadContext downloadContext = DownloadContexts[i];
                    // A slot counts as taken while its worker runs or while it still names an
                    // update. Only slots with neither are free, and the first free one is
                    // remembered.
                    if (downloadContext.Worker.IsBusy || downloadContext.Update != null)
                    {
                        numberOfBusyDownloads++;
                        if (this == downloadContext.Update)
                        {
                            // Stops the scan early, so the count is partial. This does not matter,
                            // because every later step checks that the result is still Succeeded.
                            returnValue = StartDownloadResult.UpdateIsCurrentlyDownloaded;
                            break;
                        }
                    }
                    else if (currentSessionDownloadContext == null)
                    {
                        currentSessionDownloadContext = downloadContext;
                    }
                }
                // A new slot is added only when none is free and the count is under the limit. The
                // list therefore grows to at most MaxDownloadsInParallel free-or-busy slots from
                // this path.
                if (returnValue == StartDownloadResult.Succeeded && numberOfBusyDownloads < MaxDownloadsInParallel && currentSessionDownloadContext == null)
                {
                    Logger.LogInfo("INFO create download context");
                    currentSessionDownloadContext = new DownloadContext();
                    currentSessionDownloadContext.Worker = new BackgroundWorker();
                    DownloadContexts.Add(currentSessionDownloadContext);
                }
                // When the count has reached the limit, even an existing free slot is left unused
                // and the start is refused below.
                if (returnValue == StartDownloadResult.Succeeded && numberOfBusyDownloads < MaxDownloadsInParallel && currentSessionDownloadContext != null)
                {
                    Logger.LogInfo("INFO Initialize download context");
                    this._cancelDownloadRequested = false;
                    currentSessionDownloadContext.TargetFolderPath = downloadProperties.TargetFolderPath;
                    currentSessionDownloadContext.TargetFileName = downloadProperties.TargetFileName;
                    currentSessionDownloadContext.WithExecute = executeAfterDownload;
                    currentSessionDownloadContext.Update = this;
                    // Default credentials are turned on for every start. A proxy address and
                    // credentials are then set or cleared, so a reused slot does not keep the
                    // previous update's proxy.
                    currentSessionDownloadContext.Communicator.ProxyUseDefaultCredentials = true;
                    if (proxyDescription != null)
                    {
                        currentSessionDownloadContext.Communicator.Server = proxyDescription.ProxyAddress;
                        currentSessionDownloadContext.Communicator.ProxyCredentials = proxyDescription.ProxyCredential;
                        Logger.LogInfo("INFO proxyAddress=" + proxyDescription.ProxyAddress);
                    }
                    else
                    {
                        currentSessionDownloadContext.Communicator.Server = null;
                        currentSessionDownloadContext.Communicator.ProxyCredentials = null;
                    }
                    // Adds the handler to the slot's worker. The slot itself is passed as the work
                    // argument, so the handler can read the target folder, file name, execute flag
                    // and owning update from it.
                    currentSessionDownloadContext.Worker.DoWork += doWorkEventHandler;
                    currentSessionDownloadContext.Worker.RunWorkerAsync(currentSessionDownloadContext);
                }
                // Example: with the limit at 2 and two slots busy, the count is 2, nothing is
                // started, and MaxDownloadsInParallelReached is returned.
                if (returnValue == StartDownloadResult.Succeeded && numberOfBusyDownloads >= MaxDownloadsInParallel)
                {
                    Logger.LogWarn("exceeding max downloads in parallel! " + MaxDownloadsInParallel.ToString() + " < " + numberOfBusyDownloads.ToString());
                    returnValue = StartDownloadResult.MaxDownloadsInParallelReached;
                }
                if (returnValue == StartDownloadResult.Succeeded && currentSessionDownloadContext == null)
                {
                    Logger.LogError("ERROR: no worker free for download!");
                    returnValue = StartDownloadResult.NoWorkerFree;
                }
            }

            return returnValue;
        }
    }
}
