namespace JaldeMex.SoftwareUpdate
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Counts the cyclic checks for updates in the persisted state and hands the counts, with the
    /// hidden updates, to the upload once a day.
    /// </summary>
    public static class UpdateManagerStatistic
    {
        /// <summary>
        /// The time between two uploads of the statistic.
        /// </summary>
        private static readonly TimeSpan _UploadPeriod = new TimeSpan(24, 0, 0);

        /// <summary>
        /// Occurs when the statistic is due for upload.
        /// </summary>
        public static event EventHandler<StatisticReadyToUploadEventArgs> StatisticReadyToUpload;

        /// <summary>
        /// Counts one cyclic check for updates, and a failed one if it did not succeed.
        /// </summary>
        /// <param name="succeeded">True if the check for updates succeeded.</param>
        public static void IncreaseNumCyclicChecks(bool succeeded)
        {
            UpdateManagerPersistent.Instance.NumCyclicChecksTotal++;
            if (!succeeded)
            {
                UpdateManagerPersistent.Instance.NumCyclicChecksFailed++;
            }

            UpdateManagerPersistent.Save();
        }

        /// <summary>
        /// Gets the number of cyclic checks since the last upload.
        /// </summary>
        public static int GetNumCyclicChecksTotal()
        {
            return UpdateManagerPersistent.Instance.NumCyclicChecksTotal;
        }

        /// <summary>
        /// Gets the number of failed cyclic checks since the last upload.
        /// </summary>
        public static int GetNumCyclicChecksFailed()
        {
            return UpdateManagerPersistent.Instance.NumCyclicChecksFailed;
        }

        /// <summary>
        /// Gets the time of the last upload of the statistic.
        /// </summary>
        public static DateTime GetLastStatisticUpload()
        {
            return UpdateManagerPersistent.Instance.LastUploadInternetConnectionStatistic;
        }

        /// <summary>
        /// Sets the last upload one upload period back, so the next call of
        /// <see cref="UploadInternetConnectionStatisticIfNeeded"/> uploads.
        /// </summary>
        public static void SetBackLastStatisticUpload()
        {
            UpdateManagerPersistent.Instance.LastUploadInternetConnectionStatistic = DateTime.Now - _UploadPeriod;
            UpdateManagerPersistent.Save();
        }

        /// <summary>
        /// Raises <see cref="StatisticReadyToUpload"/> when the last upload is one upload period ago
        /// and someone listens, then starts counting anew.
        /// </summary>
        public static void UploadInternetConnectionStatisticIfNeeded()
        {
            if (DateTime.Now - UpdateManagerPersistent.Instance.LastUploadInternetConnectionStatistic < _UploadPeriod)
            {
                return;
            }

            EventHandler<StatisticReadyToUploadEventArgs> handler = StatisticReadyToUpload;
            if (handler == null)
            {
                Global.Log.Info("Statistic is due for upload, but no one uploads it yet");
                return;
            }

            Global.Log.Info("Statistic ready to upload, cyclic checks: " + GetNumCyclicChecksTotal().ToString() + ", failed: " + GetNumCyclicChecksFailed().ToString());
            handler(null, new StatisticReadyToUploadEventArgs(GetNumCyclicChecksTotal(), GetNumCyclicChecksFailed(), UpdateManagerPersistent.GetHiddenUpdateGuidsForLegacyClients()));

            UpdateManagerPersistent.Instance.NumCyclicChecksTotal = 0;
            UpdateManagerPersistent.Instance.NumCyclicChecksFailed = 0;
            UpdateManagerPersistent.Instance.LastUploadInternetConnectionStatistic = DateTime.Now;
            UpdateManagerPersistent.Save();
        }
    }

    /// <summary>
    /// Event data of <see cref="UpdateManagerStatistic.StatisticReadyToUpload"/>.
    /// </summary>
    public class StatisticReadyToUploadEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StatisticReadyToUploadEventArgs"/> class.
        /// </summary>
        /// <param name="numCyclicChecksTotal">The number of cyclic checks.</param>
        /// <param name="numCyclicChecksFailed">The number of failed cyclic checks.</param>
        /// <param name="hiddenUpdateIds">The ids of the hidden updates.</param>
        public StatisticReadyToUploadEventArgs(int numCyclicChecksTotal, int numCyclicChecksFailed, List<string> hiddenUpdateIds)
        {
            NumCyclicChecksTotal = numCyclicChecksTotal;
            NumCyclicChecksFailed = numCyclicChecksFailed;
            HiddenUpdateIds = hiddenUpdateIds;
        }

        /// <summary>
        /// Gets the number of cyclic checks since the last upload.
        /// </summary>
        public int NumCyclicChecksTotal { get; private set; }

        /// <summary>
        /// Gets the number of failed cyclic checks since the last upload.
        /// </summary>
        public int NumCyclicChecksFailed { get; private set; }

        /// <summary>
        /// Gets the ids of the hidden updates.
        /// </summary>
        public List<string> HiddenUpdateIds { get; private set; }
    }
}
