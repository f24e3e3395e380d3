/*
 * Exposes UpdateManager's last check-for-updates error text, read again on each access, for
 * binding.
 */
namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class UnknownErrorViewModel : BaseViewModel
    {
        #region ctor

        public UnknownErrorViewModel()
        {
        }

        #endregion

        #region DataBinding

        public string UnknownErrorDetails
        {
            get { return UpdateManager.LastCheckForUpdatesError; }
        }

        #endregion

    }
}
