/*
 * Keeps the product name, percentage and step text for a running update check. These are updated
 * from UpdateManager's progress event and announced to bindings through OnPropertyChanged. The
 * values stay as last reported until the next event arrives.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using JaldeMex.SesuBrick;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class CheckingForUpdatesViewModel : TabUpdates.BaseViewModel
    {
        public CheckingForUpdatesViewModel()
        {
            UpdateManager.ProgressCheckForUpdates += UpdateManager_ProgressCheckForUpdates;
        }

        public string CurrentProduct
        {
            get; 
            private set;
        }

        public int Progress
        {
            get;
            private set;
        }

        public string CurrentStep
        {
            get;
            private set;
        }

        void UpdateManager_ProgressCheckForUpdates(object sender, ProgressCheckForUpdatesEventArgs eventArgs)
        {
            CurrentProduct = eventArgs.ProductDisplayName + @" - Version " + eventArgs.ProductVersion;
            // With a total of 0, the percentage and step text keep their old values. Example:
            // product number 2 of 8 gives Progress 25 and CurrentStep "3/8", since the step shows
            // the number plus one.
            if (eventArgs.TotalNumberOfProducts > 0)
            {
                Progress = (int)(((double)eventArgs.CurrentProductNumber / eventArgs.TotalNumberOfProducts) * 100);
                CurrentStep = (eventArgs.CurrentProductNumber + 1).ToString(CultureInfo.InvariantCulture) + @"/" +
                       eventArgs.TotalNumberOfProducts.ToString(CultureInfo.InvariantCulture);
            }
            OnPropertyChanged("CurrentProduct");
            OnPropertyChanged("CurrentStep");
            OnPropertyChanged("Progress");
        }
    }
}
