/*
 * Keeps one shared record of the update checker's state and stores it on disk as gzip-compressed
 * XML in the local application data directory. That state covers notification and check
 * timestamps, a failure counter, one history entry per known update, and the product versions
 * marked as unmanaged. The static constructor runs Load, which can replace Instance with the
 * deserialized copy. Static accessors read and write the fields of Instance, and per-update
 * methods find the history entry whose Id matches the update's Id. Some mutators call Save
 * themselves and others leave saving to the caller. RefreshUpdateHistories brings the history in
 * line with each fetched update list and then saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;

namespace JaldeMex.SoftwareUpdate
{
   public class UpdateManagerPersistent
   {

      /// <summary>
      /// Static field initializers run before the static constructor body, so this default instance
      /// exists even when Load finds no file or fails. Creating it also sets the implicit download
      /// levels through the private constructor.
      /// </summary>
      internal static UpdateManagerPersistent Instance = new UpdateManagerPersistent();

      /// <summary>
      /// Reads the persisted state back before the class is first used.
      /// </summary>
      static UpdateManagerPersistent()
      {
         Load();
      }

      /// <summary>
      /// Backing delegate for SavePerformed, null while there are no subscribers; Save reads it
      /// directly to raise the event.
      /// </summary>
      private static System.EventHandler SavePerformedEvent;

      /// <summary>
      /// Subscribers are called by Save with a null sender and null arguments, on the saving thread
      /// and while Save's lock is held.
      /// </summary>
      public static event System.EventHandler SavePerformed
      {
         add
         {
            // Lock-free add: build the combined delegate from a snapshot, and publish it only if
            // the field still holds that snapshot. If another thread changed it in between,
            // CompareExchange returns the newer value and the loop retries with it.
            System.EventHandler handler = SavePerformedEvent;
            System.EventHandler assumed;
            do
            {
               assumed = handler;
               System.EventHandler combined = (System.EventHandler)System.Delegate.Combine(assumed, value);
               handler = System.Threading.Interlocked.CompareExchange(ref SavePerformedEvent, combined, assumed);
            } while (handler != assumed);
         }

         remove
         {
            System.EventHandler handler = SavePerformedEvent;
            System.EventHandler assumed;
            do
            {
               assumed = handler;
               // Same compare-and-retry scheme as add, so that concurrent add and remove calls
               // cannot drop each other's changes.
               System.EventHandler removed = (System.EventHandler)System.Delegate.Remove(assumed, value);
               handler = System.Threading.Interlocked.CompareExchange(ref SavePerformedEvent, removed, assumed);
            } while (handler != assumed);
         }
      }

      /// <summary>
      /// Public instance fields are what XmlSerializer writes and reads, which is why the state
      /// lives in these fields and the static properties only forward to Instance. Static members
      /// are not serialized.
      /// </summary>
      public DateTime LastInfoOnNewCriticalUpdatesPersistent;
      public DateTime LastInfoOnAvailableCriticalUpdatesPersistent;
      public DateTime LastInfoOnNewNormalUpdatesPersistent;
      public int CheckForUpdatesFailedCounterPersistent;
      public DateTime CheckForUpdatesFailedLastIncreasedPersistent;
      public DateTime LastCheckForUpdatesStartTimePersistent;
      public DateTime LastSuccessfulCheckForUpdatesEndTimePersistent;
      /// <summary>
      /// Serialized with the rest of the instance, but nothing in this class changes either
      /// counter.
      /// </summary>
      public int NumCyclicChecksTotal = 0;
      public int NumCyclicChecksFailed = 0;

      public static DateTime LastInfoOnNewCriticalUpdates
      {
         get { return Instance.LastInfoOnNewCriticalUpdatesPersistent; }
         set { Instance.LastInfoOnNewCriticalUpdatesPersistent = value; }
      }
      public static DateTime LastInfoOnAvailableCriticalUpdates
      {
         get { return Instance.LastInfoOnAvailableCriticalUpdatesPersistent; }
         set { Instance.LastInfoOnAvailableCriticalUpdatesPersistent = value; }
      }
      public static DateTime LastInfoOnNewNormalUpdates
      {
         get { return Instance.LastInfoOnNewNormalUpdatesPersistent; }
         set { Instance.LastInfoOnNewNormalUpdatesPersistent = value; }
      }
      public static void SetLastInfosToNowAndSave()
      {
         // One DateTime.Now value is used, so all three timestamps end up exactly equal.
         DateTime now = DateTime.Now;
         LastInfoOnNewNormalUpdates = now;
         LastInfoOnAvailableCriticalUpdates = now;
         LastInfoOnNewCriticalUpdates = now;
         Save();
      }
      public static void ResetLastInfoTimesAndSave()
      {
         // DateTime.MinValue is earlier than any timestamp DateTime.Now can produce.
         DateTime minValue = DateTime.MinValue;
         LastInfoOnNewNormalUpdates = minValue;
         LastInfoOnAvailableCriticalUpdates = minValue;
         LastInfoOnNewCriticalUpdates = minValue;
         Save();
      }
      public static DateTime LastCheckForUpdatesStartTime
      {
         get { return Instance.LastCheckForUpdatesStartTimePersistent; }
         set { Instance.LastCheckForUpdatesStartTimePersistent = value; }
      }
      public static DateTime LastSuccessfulCheckForUpdatesEndTime
      {
         get { return Instance.LastSuccessfulCheckForUpdatesEndTimePersistent; }
         set { Instance.LastSuccessfulCheckForUpdatesEndTimePersistent = value; }
      }

      public static int CheckForUpdatesFailedCounter
      {
         get { return Instance.CheckForUpdatesFailedCounterPersistent; }
         set { Instance.CheckForUpdatesFailedCounterPersistent = value; }
      }
      public static DateTime CheckForUpdatesFailedLastIncreased
      {
         get { return Instance.CheckForUpdatesFailedLastIncreasedPersistent; }
         set { Instance.CheckForUpdatesFailedLastIncreasedPersistent = value; }
      }

      public static bool IsNew(JaldeMex.SesuBrick.ISesuUpdate update)
      {
         bool result = false;

         if (update == null) { throw new ArgumentNullException("update"); }
         // List.Find scans linearly and returns the first entry with a matching Id. A missing
         // entry is only logged, and the method then returns false.
         var histForUpdate = Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
         if (histForUpdate != null)
         {
            result = histForUpdate.IsNew;
         }
         else
         {
            Global.Log.Error("UpdateHistory not found for update: " + update.Title);
         }

         return result;
      }

      public static void SetToAlreadySeen(JaldeMex.SesuBrick.ISesuUpdate update)
      {
         if (update == null) { throw new ArgumentNullException("update"); }

         bool hasChanged = false;
         var histForUpdate = Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
         if (histForUpdate != null)
         {
            // Save runs only when the flag actually flips from true to false, so repeated calls on
            // an already seen update do not touch the disk.
            if (histForUpdate.IsNew)
            {
               hasChanged = true;
            }
            histForUpdate.IsNew = false;
         }
         else
         {
            Global.Log.Error("UpdateHistory not found for update: " + update.Title);
         }
         if (hasChanged)
         {
            Save();
         }
      }

      public static void SetAllUpdatesToAlreadySeen()
      {
         Global.Log.Info("Set all update(s) to already seen, count: " + Instance.UpdateHistoriesPersistent.Count.ToString());
         // Saves unconditionally, even when the list is empty or nothing was new.
         foreach (UpdateHistory hist in Instance.UpdateHistoriesPersistent)
         {
            hist.IsNew = false;
         }
         Save();
      }

      public static void SetAllUpdatesToNew()
      {
         // Marking everything as new saves unconditionally as well.
         foreach (UpdateHistory hist in Instance.UpdateHistoriesPersistent)
         {
            hist.IsNew = true;
         }
         Save();
      }

      public static bool IsHidden(JaldeMex.SesuBrick.ISesuUpdate update)
      {
         bool result = false;
         if (update == null) { throw new ArgumentNullException("update"); }
         // A missing entry is logged, and the update is then reported as not hidden.
         var histForUpdate = Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
         if (histForUpdate != null)
         {
            result = histForUpdate.IsHidden;
         }
         else
         {
            Global.Log.Error("UpdateHistory not found for update: " + update.Title);
         }
         return result;
      }

      public static void SetHiddenState(JaldeMex.SesuBrick.ISesuUpdate update, bool newState)
      {
         if (update == null) { throw new ArgumentNullException("update"); }

         bool hasChanged = false;
         var histForUpdate = Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
         if (histForUpdate != null)
         {
            // Save runs only if the requested state differs from the stored one.
            if (newState != histForUpdate.IsHidden)
            {
               hasChanged = true;
            }
            histForUpdate.IsHidden = newState;
         }
         else
         {
            Global.Log.Error("UpdateHistory not found for update: " + update.Title);
         }
         if (hasChanged)
         {
            Save();
         }
      }

      public static void UnHideAllUpdates()
      {
         Global.Log.Info("Un-hide all update(s), count: " + Instance.UpdateHistoriesPersistent.Count.ToString());
         // Always saves, whatever the previous hidden flags were.
         foreach (UpdateHistory hist in Instance.UpdateHistoriesPersistent)
         {
            hist.IsHidden = false;
         }
         Save();
      }

      /// <summary>
      /// This method is for Legacy clients only.
      /// It retrieves the the GUIDs of updates that were marked as hidden in the new history style.
      /// </summary>
      /// <returns></returns>
      internal static List<string> GetHiddenUpdateGuidsForLegacyClients()
      {
         Global.Log.Info("Get Hidden for updates, count: " + Instance.UpdateHistoriesPersistent.Count.ToString());
         List<string> result = new List<string>();
         // Collects the Id text of every entry flagged hidden, in list order; the result is empty
         // when nothing is hidden.
         foreach (UpdateHistory hist in Instance.UpdateHistoriesPersistent)
         {
            if (hist.IsHidden)
            {
               result.Add(hist.Id.ToString());
            }
         }

         Global.Log.Info("Hidden updates: " + result.Count.ToString() + " / " + Instance.UpdateHistoriesPersistent.Count.ToString());
         return result;
      }

      public static string GetLastSuccessfulDownloadPath(JaldeMex.SesuBrick.ISesuUpdate update)
      {
         if (update == null) { throw new ArgumentNullException("update"); }
         string result = string.Empty;
         // Returns string.Empty when no entry exists. The stored path itself may be null or empty,
         // which callers such as IsFullyDownloaded treat as not downloaded.
         var histForUpdate = Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
         if (histForUpdate != null)
         {
            result = histForUpdate.LastSuccessfulDownloadPath;
         }
         else
         {
            Global.Log.Error("UpdateHistory not found for update: " + update.Title);
         }
         return result;
      }


      public static bool IsFullyDownloaded(JaldeMex.SesuBrick.ISesuUpdate update)
      {
         // Short-circuits, so the history lookup only happens when no download is running. A null
         // or empty stored path counts as not downloaded.
         return (!update.IsDownloadBusy && !string.IsNullOrEmpty(GetLastSuccessfulDownloadPath(update)));
      }

      #region Implicit Downloads
      /// <summary>
      /// Error count at which implicit downloads pause for ImplicitDownloadLevel2Timeout, counted
      /// from when the count first hit this value.
      /// </summary>
      private static int _implicitDownloadErrorLevel1;
      internal static int ImplicitDownloadErrorLevel1 { get { return _implicitDownloadErrorLevel1; } }
      private static void SetImplicitDownloadErrorLevel1(int newValue) { _implicitDownloadErrorLevel1 = newValue; }

      /// <summary>
      /// Error count at or above which implicit downloads stay blocked with no timeout.
      /// </summary>
      private static int _implicitDownloadErrorLevel2;
      internal static int ImplicitDownloadErrorLevel2 { get { return _implicitDownloadErrorLevel2; } }
      private static void SetImplicitDownloadErrorLevel2(int newValue) { _implicitDownloadErrorLevel2 = newValue; }

      /// <summary>
      /// These three values are static, so XmlSerializer does not persist them. Each construction
      /// of an instance sets them to 20, 40 and 7 days.
      /// </summary>
      private static TimeSpan _implicitDownloadLevel2Timeout;
      internal static TimeSpan ImplicitDownloadLevel2Timeout { get { return _implicitDownloadLevel2Timeout; } }
      private static void SetImplicitDownloadLevel2Timeout(TimeSpan newValue) { _implicitDownloadLevel2Timeout = newValue; }

      /// <summary>
      /// Initialize for unit tests.
      /// </summary>
      public static void ReduceImplicitDownloadErrorLevelsForUnitTestsOnly()
      {
         // With 2, 4 and 60 seconds, two errors pause an update for a minute and four errors block
         // it.
         SetImplicitDownloadErrorLevel1(2);
         SetImplicitDownloadErrorLevel2(4);
         SetImplicitDownloadLevel2Timeout(new TimeSpan(0, 0, 60));
      }

      public delegate long GetMaxSize();
      /// <summary>
      /// When left null, no size limit applies. The callback is called again, separately, when a
      /// rejection is logged.
      /// </summary>
      public static GetMaxSize GetMaxImplicitDownloadSizeCallback = null;

      public static bool IsAllowedForImplicitDownload(JaldeMex.SesuBrick.ISesuUpdate update)
      {
         if (update == null) { throw new ArgumentNullException("update"); }
         bool result = false;
         var histForUpdate = Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
         if (histForUpdate != null)
         {
            bool isCancelledOrPausedByUser = histForUpdate.IsCancelledOrPausedByUser;
            // Using the defaults 20, 40 and 7 days: 45 errors means blocked. 25 errors with level
            // 1 reached 3 days ago means blocked. 25 errors with level 1 reached 8 days ago means
            // allowed again until the count reaches 40.
            bool hitErrorCounterLimits = (histForUpdate.NumberImplicitDownloadErrors >= ImplicitDownloadErrorLevel2 ||
                                          ((histForUpdate.NumberImplicitDownloadErrors >= ImplicitDownloadErrorLevel1) &&
                                           ((DateTime.Now - histForUpdate.ImplicitDownloadErrorLevel1LastReached) < ImplicitDownloadLevel2Timeout)));

            result = (!isCancelledOrPausedByUser && !hitErrorCounterLimits);

            if (!result)
            {
               Global.Log.InfoFormat("Update {0} will not be downloaded now: IsPaused={1}, IsCancelledOrPausedByUser={2}, numberImplicitDownloadErrors={3}, implicitDownloadErrorLevel1LastReached={4}",
                                     update.Id,
                                     histForUpdate.IsPaused,
                                     histForUpdate.IsCancelledOrPausedByUser,
                                     histForUpdate.NumberImplicitDownloadErrors,
                                     histForUpdate.ImplicitDownloadErrorLevel1LastReached);
            }
         }
         else
         {
            // With no history entry, result stays false, so such an update is never implicitly
            // downloaded.
            Global.Log.Error("UpdateHistory not found for update: " + update.Title);
         }

         // no download for some update types
         if (update.UpdateType == JaldeMex.SesuBrick.UpdateType.WebUpdate)
         {
            // Web updates are refused even when the history would allow them.
            Global.Log.Info("Implicit downloads deactivated for update type: " + update.Title);
            result = false;
         }

         // no download for large updates
         if (result && GetMaxImplicitDownloadSizeCallback != null
            && update.DownloadSize > GetMaxImplicitDownloadSizeCallback())
         {
            Global.Log.Info("Update is too big for implicit download: " + update.Title);
            // The size check runs only while result is still true, so this log appears only for
            // updates that passed every earlier test.
            Global.Log.Info("UpdateSize: " + update.DownloadSize + ", MaxImplicitDownloadSize: " + GetMaxImplicitDownloadSizeCallback());
            result = false;
         }

         return result;
      }

      public static void IncreaseImplicitDownloadErrors(JaldeMex.SesuBrick.ISesuUpdate update, out bool level1Reached, out bool level2Reached)
      {
         if (update == null) { throw new ArgumentNullException("update"); }

         level1Reached = level2Reached = false;
         UpdateHistory histForUpdate = Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
         if (histForUpdate != null)
         {
            // Not saved here; the caller has to call Save to keep the new count.
            histForUpdate.NumberImplicitDownloadErrors++;
            Global.Log.InfoFormat("Increased implicit download errors {0} for update: {1}",
                                  histForUpdate.NumberImplicitDownloadErrors,
                                  update.Id);
            // Equality checks mean each flag is true only on the increment that lands exactly on
            // the level. With levels 20 and 40, the 20th error stamps the level-1 time and sets
            // level1Reached. The 21st does neither, and the 40th sets level2Reached. The count
            // keeps rising past level 2.
            if (histForUpdate.NumberImplicitDownloadErrors == ImplicitDownloadErrorLevel1)
            {
               histForUpdate.ImplicitDownloadErrorLevel1LastReached = DateTime.Now;
               level1Reached = true;
            }
            if (histForUpdate.NumberImplicitDownloadErrors == ImplicitDownloadErrorLevel2)
            {
               level2Reached = true;
            }
         }
         else
         {
            Global.Log.Error("UpdateHistory not found for update: " + update.Title);
         }
      }

      public static UpdateHistory GetUpdateHistory(JaldeMex.SesuBrick.ISesuUpdate update)
      {
         if (update == null) { throw new ArgumentNullException("update"); }

         // Returns null when no entry matches, and unlike the other lookups it logs nothing.
         return Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
      }

      public static void SetDownloadProgress(JaldeMex.SesuBrick.ISesuUpdate update, string successPath, int downloadProgress, long bytesDownloaded, bool isPaused)
      {
         if (update == null) { throw new ArgumentNullException("update"); }

         UpdateHistory histForUpdate = Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
         if (histForUpdate != null)
         {
            // Overwrites all four fields in one go, including the path, which may be empty while a
            // download is still running. Nothing is saved here.
            histForUpdate.LastSuccessfulDownloadPath = successPath;
            histForUpdate.DownloadProgress = downloadProgress;
            histForUpdate.BytesDownloaded = bytesDownloaded;
            histForUpdate.IsPaused = isPaused;
         }
         else
         {
            Global.Log.Error("UpdateHistory not found for update: " + update.Title);
         }
      }

      public static void MarkDownloadAsCancelledOrPausedByUser(JaldeMex.SesuBrick.ISesuUpdate update)
      {
         SetDownloadAsCancelledOrPausedByUser(update, true);
      }

      public static void ClearDownloadAsCancelledOrPausedByUser(JaldeMex.SesuBrick.ISesuUpdate update)
      {
         SetDownloadAsCancelledOrPausedByUser(update, false);
      }

      /// <summary>
      /// Checked in IsAllowedForImplicitDownload, so a true value here blocks implicit downloads
      /// until it is cleared or ResetAllImplicitDownloadErrors runs. No save.
      /// </summary>
      private static void SetDownloadAsCancelledOrPausedByUser(JaldeMex.SesuBrick.ISesuUpdate update, bool isCancelledOrPausedByUser)
      {
         if (update == null) { throw new ArgumentNullException("update"); }

         var histForUpdate = Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
         if (histForUpdate != null)
         {
            histForUpdate.IsCancelledOrPausedByUser = isCancelledOrPausedByUser;
         }
         else
         {
            Global.Log.Error("UpdateHistory not found for update: " + update.Title);
         }
      }

      public static void SetLastSuccessfulDownloadPath(JaldeMex.SesuBrick.ISesuUpdate update, string path)
      {
         if (update == null) { throw new ArgumentNullException("update"); }

         var histForUpdate = Instance.UpdateHistoriesPersistent.Find(obj => obj.Id == update.Id);
         if (histForUpdate != null)
         {
            // No save; the path is persisted only by a later Save.
            histForUpdate.LastSuccessfulDownloadPath = path;
         }
         else
         {
            Global.Log.Error("UpdateHistory not found for update: " + update.Title);
         }
      }

      #endregion

      #region Download Folder

      public static void ClearUpdateHistories()
      {
         Global.Log.Info("Cleanup previous UpdateHistories (count: " + Instance.UpdateHistoriesPersistent.Count.ToString());
         // Empties the in-memory list only; the file keeps the old entries until the next Save.
         Instance.UpdateHistoriesPersistent.Clear();
      }

      public static void ClearLastSuccessfulDownloadPaths()
      {
         foreach (UpdateHistory hist in Instance.UpdateHistoriesPersistent)
         {
            // Only clears the stored paths; the files on disk are left as they are, and nothing is
            // saved.
            hist.LastSuccessfulDownloadPath = string.Empty;
         }
      }

      public static void ResetAllImplicitDownloadErrors()
      {
         foreach (UpdateHistory hist in Instance.UpdateHistoriesPersistent)
         {
            // Also clears the user pause or cancel flag, so both blocks on implicit downloads are
            // lifted. The level-1 timestamp is left unchanged. No save.
            hist.NumberImplicitDownloadErrors = 0;
            hist.IsCancelledOrPausedByUser = false;
         }
      }

      public static void DeleteDownloadedFiles()
      {
         string updatePath = string.Empty;
         try
         {
            foreach (var update in Instance.UpdateHistoriesPersistent)
            {
               updatePath = update.LastSuccessfulDownloadPath;
               if (!string.IsNullOrEmpty(updatePath))
               {
                  // The path is cleared before the delete. If File.Delete throws, this entry
                  // already has no path, and the single try around the loop stops the remaining
                  // entries from being processed.
                  update.LastSuccessfulDownloadPath = string.Empty;
                  if (File.Exists(updatePath))
                  {
                     File.Delete(updatePath);
                  }
               }
            }
         }
         catch (Exception ex)
         {
            // updatePath still holds the path of the file that failed, so the log names the file
            // in question.
            Global.Log.Error("Exception when deleting last downloaded update: " + updatePath, ex);
         }
      }
      #endregion

      #region Unmanaged Product Versions
      public static void AddUnmanagedProductVersion(ProductDescription productDescription)
      {
         if (productDescription == null) { throw new ArgumentNullException("productDescription"); }

         // Uses the same match as IsProductVersionUnmanaged, so one code and version pair is
         // stored at most once through this method. No save.
         if (!IsProductVersionUnmanaged(productDescription))
         {
            Instance.UnmanagedProductVersions.Add(productDescription);
         }
      }

      public static bool RemoveUnmanagedProductVersion(ProductDescription productDescription)
      {
         if (productDescription == null) { throw new ArgumentNullException("productDescription"); }

         ProductDescription removeMarker = null;
         foreach (ProductDescription productD in Instance.UnmanagedProductVersions)
         {
            // Codes are compared with ==, and versions ignoring case in the invariant culture:
            // "1.2A" matches "1.2a".
            if (productD.Code == productDescription.Code
                && productD.Version.Equals(productDescription.Version, StringComparison.InvariantCultureIgnoreCase))
            {
               removeMarker = productD;
               break;
            }
         }
         if (removeMarker != null)
         {
            // Removes only the first match. The return value tells whether anything was removed.
            // No save.
            Instance.UnmanagedProductVersions.Remove(removeMarker);
         }

         return (removeMarker != null);
      }

      public static bool IsProductVersionUnmanaged(ProductDescription productDescription)
      {
         if (productDescription == null) { throw new ArgumentNullException("productDescription"); }

         ProductDescription sameProductVersion = null;
         foreach (ProductDescription productD in Instance.UnmanagedProductVersions)
         {
            if (productD.Code == productDescription.Code
                && productD.Version.Equals(productDescription.Version, StringComparison.InvariantCultureIgnoreCase))
            {
               sameProductVersion = productD;
               break;
            }
         }

         return (sameProductVersion != null);
      }
      #endregion

      #region Cleanup old Updates
      /// <summary>
      /// RefreshUpdateHistories drops an entry once its miss count exceeds this value. With 20, an
      /// update absent from 21 checks in a row is removed. Like the other statics, this value is
      /// not persisted.
      /// </summary>
      private static int _maxNumberNotFetchedDuringChecks = 20;
      public static int MaxNumberNotFetchedDuringChecks { get { return _maxNumberNotFetchedDuringChecks; } set { _maxNumberNotFetchedDuringChecks = value; } }
      #endregion

      #region File management

      public static string XmlFileDirectory
      {
         get
         {
            return JaldeMex.SesuBrick.Constants.SesuLocalAppDataDirectory;
         }
      }

      /// <summary>
      /// The compressed file has no extension. The plain XML name adds ".xml" and exists only
      /// briefly during Load and Save.
      /// </summary>
      public const string CompressedFileName = "UpdateManagerData";
      public const string DecompressedFileName = CompressedFileName + ".xml";

      public static void Load()
      {
         string path;
         string filenameCompressed = Path.Combine(XmlFileDirectory, CompressedFileName);
         path = Path.Combine(XmlFileDirectory, DecompressedFileName);
         try
         {
            // A plain XML file is read whether it came from Decompress just now or is left over
            // from an earlier Load or Save that did not finish. Decompress overwrites it with the
            // compressed copy when one exists.
            if (_useCompression && File.Exists(filenameCompressed))
            {
               Decompress(filenameCompressed, path);
            }

            if (File.Exists(path))
            {
               FileStream file = new FileStream(path, FileMode.Open);
               try
               {
                  XmlSerializer domSerializer = new XmlSerializer(typeof(UpdateManagerPersistent));
                  // Replaces the whole instance, so the in-memory state becomes exactly what the
                  // file held.
                  Instance = (UpdateManagerPersistent)domSerializer.Deserialize(file);
               }
               finally
               {
                  file.Close();
               }

               // Leaves only the compressed file on disk. If deserialization throws, this step is
               // skipped and the XML stays for the next Load.
               File.Delete(path);
            }
            else
            {
               Global.Log.InfoFormat("File not found, creating a new one: " + path);
            }

            Global.Log.Info("Loaded previous UpdateHistories, count: " + Instance.UpdateHistoriesPersistent.Count.ToString());
         }
         catch (Exception ex)
         {
            // Errors are only logged, and Instance keeps whatever it held before, for example the
            // default empty state on first use.
            Global.Log.Error("Exception in Load method", ex);
         }
      }

      /// <summary>
      /// Writes the plain XML first, then gzips it under the compressed name and deletes the XML.
      /// Errors are only logged. One save at a time: the check's worker and the thread that started
      /// the check save at the same moment.
      /// </summary>
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
      public static void Save()
      {
         string filename = Path.Combine(XmlFileDirectory, CompressedFileName);
         string filenameDecompressed = Path.Combine(XmlFileDirectory, DecompressedFileName);
         try
         {
            // Create directory for the data file (if not existent yet)
            if (!Directory.Exists(XmlFileDirectory))
            {
               Directory.CreateDirectory(XmlFileDirectory);
            }

            // FileMode.Create truncates any leftover XML, so no stale data remains at the end of
            // the file.
            FileStream file = new FileStream(filenameDecompressed, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            try
            {
               XmlSerializer domSerializer = new XmlSerializer(typeof(UpdateManagerPersistent));
               domSerializer.Serialize(file, Instance);
            }
            finally
            {
               file.Close();
            }

            // Compress overwrites the hidden compressed file, and the plain XML is deleted only
            // after compression succeeds.
            if (_useCompression)
            {
               Compress(filenameDecompressed, filename);

               File.Delete(filenameDecompressed);
            }
         }
         catch (Exception ex)
         {
            Global.Log.Error("Exception in Save method", ex);
         }

         // Raised after the catch, so subscribers are told even when writing the file failed.
         // Monitor locks are reentrant, so a handler that calls Save on the same thread runs Save
         // again and raises the event again.
         if (SavePerformedEvent != null)
         {
            SavePerformedEvent(null, null);
         }
      }

      public static void RefreshUpdateHistories(List<JaldeMex.SesuBrick.ISesuUpdate> lastFetchedUpdates)
      {
         Global.Log.Info("Start cleaning, current count: " + Instance.UpdateHistoriesPersistent.Count.ToString());
         // Entries to drop are collected first, because removing from a List while a foreach
         // enumerates it throws InvalidOperationException.
         List<UpdateHistory> updateHistoriesToRemove = new List<UpdateHistory>();
         foreach (var oldUpdateHist in Instance.UpdateHistoriesPersistent)
         {
            // An update seen in this fetch resets its miss count to 0. Any other entry gains one
            // miss, so an empty fetched list ages every entry.
            if (lastFetchedUpdates.Exists(obj => obj.Id == oldUpdateHist.Id))
            {
               oldUpdateHist.NumberNotFetchedDuringChecks = 0;
            }
            else
            {
               oldUpdateHist.NumberNotFetchedDuringChecks++;
               if (oldUpdateHist.NumberNotFetchedDuringChecks > MaxNumberNotFetchedDuringChecks)
               {
                  updateHistoriesToRemove.Add(oldUpdateHist);
               }
            }
         }

         // Removal comes before adding, so an entry dropped here cannot come back in the same
         // call, since it was absent from this fetch.
         foreach (var toRemove in updateHistoriesToRemove)
         {
            Instance.UpdateHistoriesPersistent.Remove(toRemove);
            Global.Log.Info("Removing update from history: " + toRemove.Id);
         }

         foreach (var update in lastFetchedUpdates)
         {
            if (!Instance.UpdateHistoriesPersistent.Exists(obj => obj.Id == update.Id))
            {
               // Updates appear here for the first time, so they start as new and get the current
               // time as their first detection.
               var newHistory = new UpdateHistory() { Id = update.Id, IsNew = true, FirstDetected = DateTime.Now };
               Instance.UpdateHistoriesPersistent.Add(newHistory);
               Global.Log.Info("Adding update to history: " + update.Id);
            }
         }
         // Always saves once at the end, whether or not anything changed.
         Save();
      }
      #endregion

      /// <summary>
      /// True if the persistence file should be compressed - should always be true in production.
      /// </summary>
      private static bool _useCompression = true;
      /// <summary>
      /// Public, so it is serialized along with the other instance fields.
      /// </summary>
      public DateTime LastUploadInternetConnectionStatistic = DateTime.MinValue;
      /// <summary>
      /// Private, so instances come only from the Instance initializer, and possibly from
      /// deserialization in Load. Each construction resets the static implicit download levels to
      /// 20, 40 and 7 days.
      /// </summary>
      private UpdateManagerPersistent()
      {
         SetImplicitDownloadErrorLevel1(20);
         SetImplicitDownloadErrorLevel2(40);
         SetImplicitDownloadLevel2Timeout(new TimeSpan(7, 0, 0, 0));
      }
      /// <summary>
      /// Both lists start empty, so a fresh instance with no file behind it has no history and no
      /// unmanaged versions.
      /// </summary>
      public List<UpdateHistory> UpdateHistoriesPersistent = new List<UpdateHistory>();
      public List<ProductDescription> UnmanagedProductVersions = new List<ProductDescription>();

      #region Private methods

      private static void Compress(string decompressedFilePath, string compressedFilePath)
      {
         using (FileStream sourceFile = File.OpenRead(decompressedFilePath))
         {
            // On Windows, File.Create with FileMode.Create throws UnauthorizedAccessException for
            // an existing hidden file. The Hidden flag is therefore removed first, and set again
            // at the end of the method.
            if (File.Exists(compressedFilePath))
            {
               File.SetAttributes(compressedFilePath, File.GetAttributes(compressedFilePath) & ~FileAttributes.Hidden);
            }
            // Disposing the GZipStream writes the gzip footer and closes the file from
            // File.Create. The plain XML stays open until that has happened.
            using (GZipStream newFile = new GZipStream(File.Create(compressedFilePath),
                                                       CompressionMode.Compress))
            {
               // Copies in 2048-byte chunks, writing only the nRead bytes returned by each Read,
               // until Read returns 0 at the end of the file.
               byte[] buffer = new byte[2048];
               int nRead = -1;

               while ((nRead = sourceFile.Read(buffer, 0, buffer.Length)) != 0)
               {
                  newFile.Write(buffer, 0, nRead);
               }
            }
         }

         // Grants the current Windows user full control of the data file before hiding it. Where
         // access control lists are not supported (Mono), the file keeps its default rights.
         try
         {
            FileSecurity fileSecurity = File.GetAccessControl(compressedFilePath);
            SecurityIdentifier sid = WindowsIdentity.GetCurrent().User;
            fileSecurity.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(compressedFilePath, fileSecurity);
         }
         catch (PlatformNotSupportedException ex)
         {
            Global.Log.Warn("Access rights of the data file not set: " + ex.Message);
         }
         // Hidden is set last, after the access rules, so every Save leaves the compressed file
         // hidden again.
         File.SetAttributes(compressedFilePath, File.GetAttributes(compressedFilePath) | FileAttributes.Hidden);
      }

      /// <summary>
      /// File.Create replaces any existing XML. The streams are disposed in reverse order, so the
      /// GZipStream closes before the files do.
      /// </summary>
      private static void Decompress(string compressedFilePath, string decompressedFilePath)
      {
         using (FileStream sourceFile = File.OpenRead(compressedFilePath))
         using (FileStream destFile = File.Create(decompressedFilePath))
         using (GZipStream decompStream = new GZipStream(sourceFile, CompressionMode.Decompress))
         {
            int nextByte;
            // ReadByte returns -1 at the end of the stream. Any other value is a single byte from
            // 0 to 255, which is why the cast is lossless.
            while ((nextByte = decompStream.ReadByte()) != -1)
            {
               destFile.WriteByte((byte)nextByte);
            }
         }
      }

      #endregion
   }
}
