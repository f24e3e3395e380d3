using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using JaldeMex.SoftwareUpdate.Properties;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    /// <summary>
    /// The notification page: how often the user is told about new critical updates, reminded of
    /// available critical updates and told about new normal updates. A period of zero (Never)
    /// means no notification of that kind. These are the settings of the cyclic check for updates.
    /// </summary>
    public class NotificationSettingsViewModel : SettingsBaseViewModel, INotificationSettings
    {
        private static readonly NotificationPeriodSetting NewCriticalUpdatePeriodSetting = new NotificationPeriodSetting(RegistryKeys.RegistryKeyNewCriticalUpdatePeriod, TimeSpan.FromDays(1));
        private static readonly NotificationPeriodSetting AvailableCriticalUpdatePeriodSetting = new NotificationPeriodSetting(RegistryKeys.RegistryKeyAvailableCriticalUpdatePeriod, TimeSpan.FromDays(7));
        private static readonly NotificationPeriodSetting NewNormalUpdatePeriodSetting = new NotificationPeriodSetting(RegistryKeys.RegistryKeyNewNormalUpdatePeriod, TimeSpan.FromDays(7));

        private readonly ObservableCollection<NotificationPeriodSelectableValue> _periodSelectableValues = new ObservableCollection<NotificationPeriodSelectableValue>
        {
            new NotificationPeriodSelectableValue { DisplayValue = Resources.SettingsTab_Daily, Period = TimeSpan.FromDays(1) },
            new NotificationPeriodSelectableValue { DisplayValue = Resources.SettingsTab_Weekly, Period = TimeSpan.FromDays(7) },
            new NotificationPeriodSelectableValue { DisplayValue = Resources.SettingsTab_Bi_Weekly, Period = TimeSpan.FromDays(14) },
            new NotificationPeriodSelectableValue { DisplayValue = Resources.SettingsTab_Monthly, Period = TimeSpan.FromDays(30) },
            new NotificationPeriodSelectableValue { DisplayValue = Resources.SettingsTab_Quarterly, Period = TimeSpan.FromDays(91) },
            new NotificationPeriodSelectableValue { DisplayValue = Resources.SettingsTab_Never, Period = TimeSpan.Zero }
        };

        public NotificationSettingsViewModel()
            : base(Resources.SettingsTab_UpdateNotifications, new Collection<ISettingsProperty>
            {
                NewCriticalUpdatePeriodSetting,
                AvailableCriticalUpdatePeriodSetting,
                NewNormalUpdatePeriodSetting,
            })
        {
        }

        #region INotificationSettings

        public TimeSpan NewCriticalUpdatePeriod
        {
            get { return NewCriticalUpdatePeriodSetting.Period; }
        }

        public TimeSpan AvailableCriticalUpdatePeriod
        {
            get { return AvailableCriticalUpdatePeriodSetting.Period; }
        }

        public TimeSpan NewNormalUpdatePeriod
        {
            get { return NewNormalUpdatePeriodSetting.Period; }
        }

        /// <summary>
        /// The cyclic check looks every hour whether it is time to check or to inform.
        /// </summary>
        public TimeSpan SleepPeriod
        {
            get { return TimeSpan.FromHours(1); }
        }

        /// <summary>
        /// At the latest one day after the last check, the cyclic check checks again.
        /// </summary>
        public TimeSpan MaxTimeToNextCheckForUpdates
        {
            get { return TimeSpan.FromDays(1); }
        }

        public event EventHandler SettingsChanged;

        #endregion

        /// <summary>
        /// The choices of each period: daily, weekly, every two weeks, monthly, quarterly, never.
        /// </summary>
        public ObservableCollection<NotificationPeriodSelectableValue> PeriodSelectableValues
        {
            get { return _periodSelectableValues; }
        }

        public NotificationPeriodSelectableValue SelectedNewCriticalUpdatePeriod
        {
            get { return GetSelectableValue(NewCriticalUpdatePeriodSetting); }
            set { SetPeriod(NewCriticalUpdatePeriodSetting, value, "SelectedNewCriticalUpdatePeriod"); }
        }

        public NotificationPeriodSelectableValue SelectedAvailableCriticalUpdatePeriod
        {
            get { return GetSelectableValue(AvailableCriticalUpdatePeriodSetting); }
            set { SetPeriod(AvailableCriticalUpdatePeriodSetting, value, "SelectedAvailableCriticalUpdatePeriod"); }
        }

        public NotificationPeriodSelectableValue SelectedNewNormalUpdatePeriod
        {
            get { return GetSelectableValue(NewNormalUpdatePeriodSetting); }
            set { SetPeriod(NewNormalUpdatePeriodSetting, value, "SelectedNewNormalUpdatePeriod"); }
        }

        /// <summary>
        /// The choice of the stored period; a stored period that is no choice shows the default's.
        /// </summary>
        private NotificationPeriodSelectableValue GetSelectableValue(NotificationPeriodSetting setting)
        {
            return _periodSelectableValues.FirstOrDefault(x => x.Period == setting.Period)
                ?? _periodSelectableValues.First(x => x.Period == setting.DefaultPeriod);
        }

        private void SetPeriod(NotificationPeriodSetting setting, NotificationPeriodSelectableValue value, string propertyName)
        {
            if (value == null)
            {
                return;
            }
            setting.Period = value.Period;
            OnPropertyChanged(propertyName);
            OnSettingsChanged();
        }

        private void OnSettingsChanged()
        {
            var handler = SettingsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resets the periods, shows them and lets the cyclic check use them.
        /// </summary>
        public override void ResetSettings()
        {
            base.ResetSettings();
            OnPropertyChanged("SelectedNewCriticalUpdatePeriod");
            OnPropertyChanged("SelectedAvailableCriticalUpdatePeriod");
            OnPropertyChanged("SelectedNewNormalUpdatePeriod");
            OnSettingsChanged();
        }
    }

    public class NotificationPeriodSelectableValue
    {
        public string DisplayValue { get; internal set; }
        public TimeSpan Period { get; internal set; }
    }

    /// <summary>
    /// A notification period, stored as days.hours:minutes:seconds.
    /// </summary>
    public class NotificationPeriodSetting : RegistrySetting
    {
        public NotificationPeriodSetting(string registryName, TimeSpan defaultPeriod)
            : base(registryName, defaultPeriod.ToString("c", CultureInfo.InvariantCulture))
        {
            DefaultPeriod = defaultPeriod;
        }

        public TimeSpan DefaultPeriod { get; private set; }

        /// <summary>
        /// A stored value that is no period is reset to the default.
        /// </summary>
        public TimeSpan Period
        {
            get
            {
                TimeSpan period;
                if (!TimeSpan.TryParse(SettingsValue, CultureInfo.InvariantCulture, out period))
                {
                    ResetSetting();
                    period = DefaultPeriod;
                }
                return period;
            }
            set { SettingsValue = value.ToString("c", CultureInfo.InvariantCulture); }
        }
    }
}
