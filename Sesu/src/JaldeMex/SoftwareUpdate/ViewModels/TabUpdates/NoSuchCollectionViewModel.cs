using System;
using System.IO;
using System.Windows.Input;
using JaldeMex.SesuBrick;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class NoSuchCollectionViewModel : BaseViewModel
    {
        #region ctor

        public NoSuchCollectionViewModel()
        {
        }

        #endregion

        #region DataBinding

        /// <summary>
        /// Shows the error text from the last update check.
        /// </summary>
        public string NoConnectionErrorDetails
        {
            get { return UpdateManager.LastCheckForUpdatesError; }
        }

        #endregion

        #region FixCollectionErrorCommand

        public ICommand FixCollectionError
        {
            get { return new RelayCommand(OnFixCollectionError); }
        }

        /// <summary>
        /// Deletes the brick's FNC storage folder and its contents, then always restarts, even if the delete
        /// fails, for example because the folder is missing.
        /// </summary>
        private void OnFixCollectionError()
        {
            try
            {
                Directory.Delete(Constants.FncStoragePath, true);
            }
            catch (Exception ex)
            {
                Global.Log.Error("Exception was thrown while trying to delete FNCStorage folder. Exception message:" + ex.ToString());
            }

            // Restarts with no arguments.
            RestartSesu.RestartSesuWithArguments(string.Empty);
        }

        #endregion
    }
}
