/*
 * Wraps a notification update from the Flx client for the Sesu update interfaces, passing most
 * properties through and turning server strings and enums into this library's types. A download
 * begins in StartDownload, which passes the DoWork handler DownloadThread to the inherited
 * StartDownload overload. DownloadThread calls the Flx Download or DownloadAndExecute with
 * RealDownloadThread as the progress callback. That callback turns each Flx stage into a
 * DownloadProgress event, throttles when asked, and answers CANCELLED once the abort or cancel
 * flags are set. When the Flx call returns, DownloadThread reports any exception, then the ending
 * or cancelled stage, and detaches itself from the worker.
 */
using FlxDotNetClient;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// A simple wrapper for INotificationUpdate, useful for existing applications
    /// </summary>
    public class MultiPlatformUpdate : BaseUpdate, ISesuUpdate, ISesuNotification
    {
        /// <summary>
        /// Source of nearly every property below; each getter reads it on every call, so values
        /// follow the Flx object rather than a snapshot.
        /// </summary>
        private readonly INotificationUpdate FlxUpdate;
        private readonly SesuConnect Connect;
        private readonly NotificationServer Server;
        /// <summary>
        /// Time of the last progress callback, used to size throttle sleeps; reset to null at the
        /// start of each download so that its first throttled event never sleeps.
        /// </summary>
        private DateTime? _lastReceivedProgressEventTime;
        /// <summary>
        /// Overrides the server's product name in ProductName when non-empty; empty by default so
        /// the server name is used.
        /// </summary>
        private string _productName = string.Empty;

        internal MultiPlatformUpdate(INotificationUpdate update, SesuConnect connect, NotificationServer server)
        {
            // Only connect is checked here; update may be null.
            if (connect == null)
            {
                throw new ArgumentNullException(Resources.ConnectNullException);
            }
            this.Connect = connect;
            this.Server = server;
            FlxUpdate = update;
            // Starts empty and is later overwritten by download errors, the file-sync notice or
            // the abort reason.
            ErrorsDuringLastDownload = string.Empty;
        }

        /// <summary>
        /// Title of the notification
        /// <example><see cref="String.Empty"/></example>
        /// </summary>
        public string Title
        {
            get { return FlxUpdate.Title; }
        }

        /// <summary>
        /// Unique Code of the notification as registered on FNC
        /// <example>68aee674-27e2-4811-ace0-0c8d0f03c3f7</example>
        /// </summary>
        public string ProductCode
        {
            get { return FlxUpdate.ProductCode; }
        }

        /// <summary>
        /// Product Name set by LU settings
        /// </summary>
        public string ProductNameFromLuSettingsFile
        {
            set { _productName = value; }
        }

        /// <summary>
        /// Product name if different from FNC reference
        /// <example><see cref="String.Empty"/></example>
        /// </summary>
        public string ProductName
        {
            // A null or empty override falls back to the server name, so setting
            // ProductNameFromLuSettingsFile to "" restores the server value.
            get { return string.IsNullOrEmpty(_productName) ? FlxUpdate.ProductName : _productName; }
        }

        /// <summary>
        /// The product name of the software update as set on fulfill new generation console.
        /// </summary>
        public string ProductNameOnServer
        {
            get { return FlxUpdate.ProductName; }
        }

        /// <summary>
        /// Product name as seen by the user
        /// <example>SEAUN</example>
        /// </summary>
        public string ProductDisplayName
        {
            get { return FlxUpdate.ProductDisplayName; }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.ProductVersion"/>
        /// </summary>
        public string ProductVersion
        {
            get { return FlxUpdate.ProductVersion; }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.Id"/>
        /// </summary>
        public string Id
        {
            get { return FlxUpdate.ID; }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.Description"/>
        /// </summary>
        public string Description
        {
            // Trailing whitespace from the server text is removed; leading whitespace is kept.
            get { return FlxUpdate.Description.TrimEnd(); }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.SecurityType"/>
        /// </summary>
        public SecurityType SecurityType
        {
            get
            {
                SecurityType securityType;
                // Only the exact string "1" counts as signed; "0", " 1", null or any other value
                // gives NotSigned.
                if (FlxUpdate.SecurityType == "1")
                {
                    securityType = SecurityType.Signed;
                }
                else
                {
                    securityType = SecurityType.NotSigned;
                }
                return securityType;
            }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.AvailabilityDate"/>
        /// </summary>
        public DateTime AvailabilityDate
        {
            get
            {
                try
                {
                    // The server's fixed format is parsed with the invariant culture, so the same
                    // server string gives the same date on every machine. On a FormatException this
                    // returns DateTime.MinValue (new DateTime()) instead of throwing.
                    return Convert.ToDateTime(FlxUpdate.AvailabilityDate, CultureInfo.InvariantCulture);
                }
                catch (FormatException exc)
                {
                    Logger.LogError(Resources.AvailabilityDateFormatException + exc.Message);
                    return new DateTime();
                }
            }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.AdditionalInfoAddress"/>
        /// </summary>
        public string AdditionalInfoAddress
        {
            get { return FlxUpdate.AdditionalInfoURL; }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.AdditionalInfoUri"/>
        /// </summary>
        public Uri AdditionalInfoUri
        {
            get
            {
                Uri uri = null;
                // A null address gives null without logging anything; a string that is not an
                // absolute URI, such as "page.html", fails in the constructor and also gives null,
                // with the error logged.
                if (FlxUpdate.AdditionalInfoURL != null)
                {
                    try
                    {
                        uri = new System.Uri(FlxUpdate.AdditionalInfoURL);
                    }
                    catch (ArgumentNullException exc)
                    {
                        Logger.LogError("ArgumentNullException " + exc.Message);
                        uri = null;
                    }
                    catch (UriFormatException exc)
                    {
                        Logger.LogError("UriFormatException " + exc.Message);
                        uri = null;
                    }
                    catch (Exception exc)
                    {
                        Logger.LogError("new Uri( Exception " + exc.Message);
                        uri = null;
                    }
                }
                return uri;
            }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.Severity"/>
        /// </summary>
        public SeverityType Severity
        {
            get
            {
                SeverityType severity;
                // CRITICAL maps to Critical; STANDARD and every other or future severity fall back
                // to Normal.
                switch (FlxUpdate.Severity)
                {
                    case NotificationSeverity.CRITICAL:
                        severity = SeverityType.Critical;
                        break;
                    case NotificationSeverity.STANDARD:
                        severity = SeverityType.Normal;
                        break;
                    default:
                        severity = SeverityType.Normal;
                        break;
                }
                return severity;
            }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.DownloadAddress"/>
        /// </summary>
        public string DownloadAddress
        {
            get { return FlxUpdate.DownloadURL; }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.DownloadUri"/>
        /// </summary>
        public Uri DownloadUri
        {
            get
            {
                try
                {
                    // A null DownloadAddress raises ArgumentNullException and a relative or
                    // malformed one raises UriFormatException; both are logged and give null,
                    // while other exception types are not caught here.
                    return new Uri(DownloadAddress);
                }
                catch (ArgumentNullException exc)
                {
                    Logger.LogError("ArgumentNullException " + exc.Message);
                    return null;
                }
                catch (UriFormatException exc)
                {
                    Logger.LogError("UriFormatException " + exc.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.DownloadSize"/>
        /// </summary>
        public long DownloadSize
        {
            get { return FlxUpdate.DownloadSize; }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.AdditionalInstallInstructions"/>
        /// </summary>
        public string AdditionalInstallInstructions
        {
            get { return FlxUpdate.AdditionalInstallInstructions; }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.UpdateType"/>
        /// </summary>
        public UpdateType UpdateType
        {
            get
            {
                UpdateType updatetype;
                // The four known package types map one to one; any other package type gives
                // Unknown rather than an exception.
                switch (FlxUpdate.PackageType)
                {
                    case NotificationPackageType.WINDOWS_SINGLE_INNOSETUP:
                        updatetype = UpdateType.SingleFile;
                        break;
                    case NotificationPackageType.FILE_SYNC:
                        updatetype = UpdateType.FileSync;
                        break;
                    case NotificationPackageType.WINDOWS_MANIFEST:
                        updatetype = UpdateType.Manifest;
                        break;
                    case NotificationPackageType.WEBUPDATE:
                        updatetype = UpdateType.WebUpdate;
                        break;
                    default:
                        updatetype = UpdateType.Unknown;
                        break;
                }
                return updatetype;
            }
        }

        /// <summary>
        /// Asked on each FILE_DOWNLOADING callback; returning true makes RealDownloadThread sleep
        /// before answering the Flx client.
        /// </summary>
        private DownloadThrottleCallback _downloadThrottleCallback;
        /// <summary>
        /// <see cref="ISesuUpdate.ThrottleCallback"/>
        /// </summary>
        public DownloadThrottleCallback ThrottleCallback
        {
            get { return _downloadThrottleCallback; }
            set { _downloadThrottleCallback = value; }
        }

        /// <summary>
        /// <see cref="ISesuUpdate.DownloadProgress"/>
        /// </summary>
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;

        /// <summary>
        /// <see cref="ISesuUpdate.StartDownload( string targetFolderPath, string targetFileName, ProxyDescription proxyDescription, bool withExecute )"/>
        /// </summary>
        public StartDownloadResult StartDownload( string targetFolderPath, string targetFileName, ProxyDescription proxyDescription = null, bool withExecute = false )
        {
            // The download address is read from the Flx update now, at start, and handed to the
            // base class together with the caller's target folder and file name.
            DownloadProperties downloadProperties = new DownloadProperties()
            {
                DownloadAddress = DownloadAddress,
                TargetFileName = targetFileName,
                TargetFolderPath = targetFolderPath
            };

            StartDownloadResult returnVal;
            // Once AbortDownload has run, every later start on this instance is refused, because
            // nothing in this class clears the flag again.
            if( _downloadAborted )
            {
                returnVal = StartDownloadResult.LastWasAborted;
            }
            else
            {
                // DownloadThread is passed as the worker method; it unsubscribes itself from the
                // worker's DoWork when it finishes.
                returnVal = StartDownload( downloadProperties, withExecute, DownloadThread, proxyDescription );
            }
            return returnVal;
        }

        /// <summary>
        /// Downloading using the real http flx api.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">used for starting a new thread</param>
        [SuppressMessage( "Microsoft.Usage", "CA1801" )]
        private static void DownloadThread( object sender, System.ComponentModel.DoWorkEventArgs e )
        {
            // A null argument fails this type test too, so the null check on the context below
            // only guards a missing Update.
            if( !( e.Argument is DownloadContext ) )
            {
                throw new ArgumentException( Resources.DoWorkEventArgsArgumentMustBeDownloadContext );
            }

            DownloadContext downloadContext = e.Argument as DownloadContext;
            if( downloadContext == null || downloadContext.Update == null )
            {
                throw new ArgumentException( Resources.DownloadContextUpdateNull );
            }

            Exception downloadException = null;

            // Update is typed as BaseUpdate on the context; the worker needs the concrete type to
            // reach FlxUpdate and the private callback.
            MultiPlatformUpdate update = downloadContext.Update as MultiPlatformUpdate;
            if( update == null )
            {
                throw new UnknownSesuException( Resources.DownloadContextUpdateIsNotMultiPlatformUpdateType );
            }

            try
            {
                // Clears the throttle timestamp so the time since a previous download is never
                // counted as transfer time.
                update._lastReceivedProgressEventTime = null;
                Logger.LogInfo( "Starting real download thread, withExecute=" + downloadContext.WithExecute + " `" + update.DownloadAddress );
                // Both branches block until the Flx client finishes, calling RealDownloadThread
                // for each stage; its return value is how a cancel or abort reaches the client.
                if( downloadContext.WithExecute )
                {
                    // Download with Execute
                    update.FlxUpdate.DownloadAndExecute( downloadContext.TargetFolderPath, downloadContext.TargetFileName, update.RealDownloadThread, downloadContext.Communicator );
                }
                else
                {
                    // Download
                    update.FlxUpdate.Download( downloadContext.TargetFolderPath, downloadContext.TargetFileName, update.RealDownloadThread, downloadContext.Communicator );
                }
            }
            catch( Exception e1 )
            {
                // Any exception from the Flx call is caught so the thread can still delete a bad
                // file, raise events and detach; the text kept here is the exception type and
                // message.
                update.ErrorsDuringLastDownload = Resources.DownloadThreadException + e1.GetType() + ": " + e1.Message;
                Logger.LogError( update.ErrorsDuringLastDownload );
                downloadException = e1;
            }

            // The exact type is compared, so a subclass of InvalidSignatureException does not
            // trigger deletion; otherwise the file is removed unless the shared helper says
            // bad-signature files are kept.
            if( downloadException != null && downloadException.GetType() == typeof( FlxDotNetClient.InvalidSignatureException ) && !SharedBrickHelpers.KeepFilesWithBadSignature() )
            {
                try
                {
                    string filePath = Path.Combine( downloadContext.TargetFolderPath, downloadContext.TargetFileName );
                    Logger.LogInfo( Resources.DownloadThreadDeleteingFileWithBadSignature + filePath );
                    File.Delete( filePath );
                }
                catch( Exception e1 )
                {
                    // A failed delete is only logged, so the ending events below are still raised.
                    Logger.LogError( Resources.DownloadThreadErrorDuringDeleteingFileWithBadSignature + e1.Message );
                }
            }

            // Subscribers see the exception first as WORKER_EXCEPTION, then always a closing
            // event, so a handler can treat the closing event as the end of the download.
            if( downloadException != null && update.DownloadProgress != null )
            {
                DownloadProgressEventArgs downloadProgressEventArgs = new DownloadProgressEventArgs( DownloadStage.WORKER_EXCEPTION, -1, -1, downloadException );
                update.DownloadProgress( update, downloadProgressEventArgs );
            }

            if( update.DownloadProgress != null )
            {
                DownloadProgressEventArgs ev = new DownloadProgressEventArgs( DownloadStage.WORKER_ENDING, -1, -1, null );
                // A pending cancel turns the closing stage into WORKER_DOWNLOAD_CANCELLED and the
                // flag is cleared, so the next download does not start out cancelled.
                if( update._cancelDownloadRequested )
                {
                    ev.SetStage( DownloadStage.WORKER_DOWNLOAD_CANCELLED );
                    update._cancelDownloadRequested = false;
                }
                update.DownloadProgress( update, ev );
            }
            Logger.LogInfo( "New download thread ending for `" + update.Title );
            // The same lock guards starting downloads, so detaching the handler and clearing
            // Update cannot interleave with a new start on the same worker.
            lock( StartDownloadLock )
            {
                downloadContext.Worker.DoWork -= new System.ComponentModel.DoWorkEventHandler( DownloadThread );
                downloadContext.Update = null;
            }
        }

        [SuppressMessage( "Microsoft.Performance", "CA1804", MessageId = "status" ), SuppressMessage( "Microsoft.Performance", "CA1804", MessageId = "ex" )]
        private NotificationUpdateStatus RealDownloadThread( NotificationUpdateStage stage, long bytesCompleted, long bytesTotal, INotificationUpdate flxupd, Exception ex )
        {
            // Called by the Flx client on its download thread; exceptions thrown here go back
            // through Download and end up in DownloadThread's catch.
            if( flxupd == null )
            {
                ErrorsDuringLastDownload = Resources.ArgumentEmptyException;
                throw new ArgumentException( ErrorsDuringLastDownload );
            }

            // The callback must belong to this wrapper's update; a mismatch is recorded with both
            // ids, the stage and the number of download contexts before throwing.
            if( flxupd.ID != this.Id )
            {
                string s = "flxupd.ID != this.Id this.Id={0} flxupd.ID={1} stage:{2} FlxUpdateContexts:{3}";
                ErrorsDuringLastDownload = string.Format( s , Id, flxupd.ID, stage, DownloadContexts.Count );
                throw new UnknownSesuException( ErrorsDuringLastDownload );
            }

            NotificationUpdateStatus status;
            // After an abort no progress event is raised; the client is only told to cancel.
            if( _downloadAborted )
            {
                Logger.LogError( String.Format( "RealDownloadThread download aborted this.Id:{0}, ctx.Update.Title:{1}", Id, Title ) );
                status = NotificationUpdateStatus.CANCELLED;
            }
            else
            {
                // The counter counts every callback; FILE_DOWNLOADING is logged only on every 25th
                // one (the 25th, the 50th and so on), while every other stage is always logged.
                NumDownloadProgressEvents++;
                if( stage != NotificationUpdateStage.FILE_DOWNLOADING || ( stage == NotificationUpdateStage.FILE_DOWNLOADING && ( NumDownloadProgressEvents % 25 ) == 0 ) )
                {
                    Logger.LogInfo( "PROGRESS stage:" + stage + ", `" + flxupd.ID + "', `" + flxupd.Title + "', " + bytesCompleted + "/" + bytesTotal + ", " + ex );
                }

                if( stage == NotificationUpdateStage.FILE_SYNCED )
                {
                    // A finished file sync is recorded through the error text; an exception in the
                    // same callback overwrites it below.
                    ErrorsDuringLastDownload = Resources.FileSyncDone;
                }

                if( ex != null )
                {
                    ErrorsDuringLastDownload = Resources.DownloadNotificationException + ex.Message;
                }

                DownloadProgressEventArgs ev = new DownloadProgressEventArgs( ToDownloadStage( stage ), bytesCompleted, bytesTotal, ex );

                if( DownloadProgress != null )
                {
                    DownloadProgress( this, ev );
                }

                if( _cancelDownloadRequested )
                {
                    Logger.LogInfo( "RealDownloadThread cancel pending detected status" + stage.ToString() );
                }

                // The throttle callback is asked only while bytes are moving, and only when a
                // ThrottleCallback is set.
                if( stage == NotificationUpdateStage.FILE_DOWNLOADING && ThrottleCallback != null && ThrottleCallback() )
                {
                    if( _lastReceivedProgressEventTime != null )
                    {
                        TimeSpan duration = DateTime.Now - _lastReceivedProgressEventTime.Value;
                        // The cast applies to the milliseconds before doubling, so 40.7 ms since
                        // the last callback sleeps 80 ms; about a third of the time is then spent
                        // transferring.
                        int sleepMs = (int)duration.TotalMilliseconds * 2;

                        if( sleepMs > 0 )
                        {
                            System.Threading.Thread.Sleep( sleepMs );
                            if( ( NumDownloadProgressEvents % 25 ) == 0 )
                            {
                                Logger.LogInfo( "Throttle callback returned true, sleeping for " + sleepMs );
                            }
                        }
                    }
                }
                // Stamped after any sleep, so the next interval measures download time only and
                // sleeps do not feed on each other.
                _lastReceivedProgressEventTime = DateTime.Now;

                // Cancel is checked after the event and the throttle, so a handler that requests a
                // cancel while handling this event has it answered in the same callback.
                if( _cancelDownloadRequested )
                {
                    status = NotificationUpdateStatus.CANCELLED;
                }
                else
                {
                    status = NotificationUpdateStatus.NORMAL;
                }
            }

            return status;
        }

        /// <summary>
        /// The download stage for a stage reported by the Flx client, matched by name
        /// </summary>
        /// <param name="stage">stage reported by the Flx client</param>
        private static DownloadStage ToDownloadStage( NotificationUpdateStage stage )
        {
            // Both DownloadEnd and FILE_SYNCED map to FNC_DOWNLOAD_END, so subscribers cannot tell
            // a file sync from a download finishing; unlisted stages report FNC_IDLE.
            switch( stage )
            {
                case NotificationUpdateStage.DownloadBegin:
                    return DownloadStage.FNC_DOWNLOAD_START;
                case NotificationUpdateStage.FILE_DOWNLOADING:
                    return DownloadStage.FNC_DOWNLOADING;
                case NotificationUpdateStage.DownloadEnd:
                case NotificationUpdateStage.FILE_SYNCED:
                    return DownloadStage.FNC_DOWNLOAD_END;
                case NotificationUpdateStage.DownloadError:
                    return DownloadStage.FNC_DOWNLOAD_FAIL;
                case NotificationUpdateStage.ExecutionBegin:
                    return DownloadStage.FNC_EXECUTION_START;
                case NotificationUpdateStage.ExecutionEnd:
                    return DownloadStage.FNC_EXECUTION_END;
                default:
                    return DownloadStage.FNC_IDLE;
            }
        }

        /// <summary>
        /// Aborts the current download
        /// </summary>
        /// <param name="reason">Reason for aborting the current download</param>        
        public void AbortDownload( string reason )
        {
            // The flag is set first and is read by the progress callback, so a running download is
            // answered with CANCELLED at its next callback.
            _downloadAborted = true;

            // The abort message and the FNC_DOWNLOAD_FAIL event are only produced when a handler
            // is attached; with reason "timeout" the text is "Notification download aborted -
            // Reason: timeout".
            if( DownloadProgress != null )
            {
                string s = "Notification download aborted";
                if( !string.IsNullOrEmpty( reason ) )
                {
                    s += " - Reason: " + reason;
                }
                ErrorsDuringLastDownload = s;
                DownloadProgressEventArgs ev = new DownloadProgressEventArgs( DownloadStage.FNC_DOWNLOAD_FAIL, -1, -1, null );
                DownloadProgress( this, ev );
            }
        }
    }
}
