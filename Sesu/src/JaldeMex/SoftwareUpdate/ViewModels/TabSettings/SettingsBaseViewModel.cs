/*
 * Base class for a settings category. It holds a title and a collection of setting objects, and it
 * disables its view while a download worker runs. Both constructors subscribe to DownloadManager's
 * started and completed events. The started handler clears ViewEnabled and shows the disabled
 * notice on TabSettingsViewModel.Instance. The completed handler reverses both.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    public class SettingsBaseViewModel : BaseViewModel, ISettingsViewModel
    {
        bool _viewEnabled;

        public SettingsBaseViewModel(string title, Collection<ISettingsProperty> settings)
        {
            // The given settings are copied into a new ObservableCollection, so adding to the
            // passed collection later does not change Settings.
            Settings = new ObservableCollection<ISettingsProperty>(settings);
            Title = title;
            _viewEnabled = true;

            DownloadManager.DownloadWorkerCompleted += DownloadManager_DownloadWorkerCompleted;
            DownloadManager.DownloadWorkerStarted += DownloadManager_DownloadWorkerStarted;
        }
        
        /// <summary>
        /// This constructor leaves Settings null, so ResetSettings does nothing for this category
        /// unless Settings is assigned afterwards.
        /// </summary>
        public SettingsBaseViewModel(string title)
        {
            Title = title;
            _viewEnabled = true;

            DownloadManager.DownloadWorkerCompleted += DownloadManager_DownloadWorkerCompleted;
            DownloadManager.DownloadWorkerStarted += DownloadManager_DownloadWorkerStarted;
        }

        public string Title { get; set; }

        public bool ViewEnabled
        {
            get { return _viewEnabled; }
            set
            {
                _viewEnabled = value;
                OnPropertyChanged("ViewEnabled");
            }
        }

        /// <summary>
        /// Method to reset the GUI settings
        /// </summary>
        public virtual void ResetSettings()
        {
            if (Settings != null)
            {
                foreach (ISettingsProperty setting in Settings)
                {
                    // Each setting gets its own DefaultValue. Subclasses raise the matching
                    // PropertyChanged events after calling this.
                    setting.SettingsValue = setting.DefaultValue;
                }
            }
        }

        public ObservableCollection<ISettingsProperty> Settings { get; set; }

        private void DownloadManager_DownloadWorkerStarted(object sender, EventArgs e)
        {
            ViewEnabled = false;

            // This relies on TabSettingsViewModel.Instance existing when a download starts.
            TabSettingsViewModel.Instance.VisibilityOfSettingsDisabledTextbox = Visibility.Visible;
        }

        private void DownloadManager_DownloadWorkerCompleted(object sender, EventArgs e)
        {
            ViewEnabled = true;

            TabSettingsViewModel.Instance.VisibilityOfSettingsDisabledTextbox = Visibility.Collapsed;
        }
    }
}
