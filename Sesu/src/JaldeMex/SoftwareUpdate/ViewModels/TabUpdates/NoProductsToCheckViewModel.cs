/*
 * Empty view model that adds no members or behaviour to BaseViewModel.
 */
namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class NoProductsToCheckViewModel : BaseViewModel
    {
        #region ctor

        public NoProductsToCheckViewModel()
        {
        }
    
        #endregion
    }
}
