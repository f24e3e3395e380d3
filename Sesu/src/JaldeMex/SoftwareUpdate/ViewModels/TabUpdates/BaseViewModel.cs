namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the bindings through ObservableBase.
    /// </summary>
    public class BaseViewModel : ObservableBase
    {
    }
}
