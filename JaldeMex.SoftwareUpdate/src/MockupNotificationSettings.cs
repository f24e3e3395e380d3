using System;

namespace JaldeMex.SoftwareUpdate
{
    public interface INotificationSettings
    {
        #region SettingsStructure = 12h;24h;8h;S1h;T1d;
        /// <summary>
        /// Time interval for identifying new critical updates.
        /// </summary>
        TimeSpan NewCriticalUpdatePeriod { get; }

        /// <summary>
        /// Time interval for identifying critical updates that are already notified to the user.
        /// </summary>
        TimeSpan AvailableCriticalUpdatePeriod { get; }

        /// <summary>
        /// Time interval for identifying new normal updates.
        /// </summary>
        TimeSpan NewNormalUpdatePeriod { get; }

        /// <summary>
        /// Time span of sleep mode.
        /// </summary>
        TimeSpan SleepPeriod { get; }

        /// <summary>
        /// Time span between sleep mode to the next check for updates.
        /// </summary>
        TimeSpan MaxTimeToNextCheckForUpdates { get; }
        #endregion

        /// <summary>
        /// Notification that is raised to indicate that the settings have changed. 
        /// This has been done because a settings change might require restarting of activities.
        /// </summary>
        event EventHandler SettingsChanged;
    }

    public class MockupNotificationSettings : INotificationSettings
    {
        public MockupNotificationSettings()
        {
        }

        #region Implementation of INotificationSettings

        /// <summary>
        /// Time interval for identifying new critical updates.
        /// </summary>
        public TimeSpan NewCriticalUpdatePeriod => new TimeSpan(4, 0, 0);

        public TimeSpan AvailableCriticalUpdatePeriod => new TimeSpan(24, 0, 0);

        public TimeSpan NewNormalUpdatePeriod => new TimeSpan(8, 0, 0);

        public TimeSpan SleepPeriod => new TimeSpan(1, 0, 0);

        /// <summary>
        /// Seven days, written as days, hours, minutes, seconds; the other periods use hours,
        /// minutes, seconds.
        /// </summary>
        public TimeSpan MaxTimeToNextCheckForUpdates => new TimeSpan(7, 0, 0, 0);
        
        /// <summary>
        /// Notification that is raised to indicate that the settings have changed. 
        /// This has been done because a settings change might require restarting of activities.
        /// </summary>
        public event EventHandler SettingsChanged;

        /// <summary>
        /// Nothing in this class calls this method, and the event is only tested for subscribers,
        /// never invoked, so SettingsChanged handlers never run; with a subscriber this only writes
        /// a console line.
        /// </summary>
        private void OnSettingsChanged()
        {
            if (SettingsChanged != null)
            {
                Console.WriteLine("@System message: Settings have changed.");
            }
        }

        #endregion
    }
}
