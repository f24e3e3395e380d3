/*
 * Backs one row of the hidden-updates list. It wraps a collection that normally holds a single
 * update, mirrors its check box into the settings view model's select-all flag and a checked
 * event, and offers a command to unhide that update. Unhiding clears the stored hidden state and
 * re-prepares fetched updates. When UpdateChecker.aor() is true, it also reports updates fetched
 * and calls apl on the settings view model.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using JaldeMex.SesuBrick;

public sealed class HiddenUpdatesViewModel : ObservableBase
{
    private bool isChecked;

    private System.EventHandler checkedHandler;

    private ObservableCollection<JaldeMex.SesuBrick.ISesuUpdate> hiddenUpdateInfo;

    public HiddenUpdatesViewModel()
    {
        HiddenUpdateInfo = new ObservableCollection<ISesuUpdate>();
    }

    public HiddenUpdatesViewModel(ISesuUpdate update)
    {
        HiddenUpdateInfo = new ObservableCollection<ISesuUpdate>() {update};
    }

    public bool IsChecked
    {
        get { return isChecked; }
        set
        {
            isChecked = value;
            OnPropertyChanged(StringLookup.qh(1046457512));
            // Recomputed on every change and before OnChecked, so checked handlers run after the
            // select-all flag is current.
            SettingsViewModel.rh().SelectAllIsChecked = SettingsViewModel.rh().apn();
            OnChecked();
        }
    }

    public void AddCheckedHandler(System.EventHandler handler)
    {
        // Lock-free subscribe: combine with the delegate last read and publish with
        // CompareExchange; if another thread swapped the field meanwhile, retry from the value it
        // now holds.
        var current = checkedHandler;
        System.EventHandler original;
        do
        {
            original = current;
            var combined = (System.EventHandler) System.Delegate.Combine(original, handler);
            current = System.Threading.Interlocked.CompareExchange(ref checkedHandler, combined, original);
        } while (current != original);
    }

    public void RemoveCheckedHandler(System.EventHandler handler)
    {
        var current = checkedHandler;
        System.EventHandler original;
        do
        {
            original = current;
            var reduced = (System.EventHandler) System.Delegate.Remove(original, handler);
            current = System.Threading.Interlocked.CompareExchange(ref checkedHandler, reduced, original);
        } while (current != original);
    }

    private void OnChecked()
    {
        // Read once into a local so an unsubscribe on another thread cannot null it between the
        // check and the call.
        var handler = checkedHandler;
        handler?.Invoke(this, System.EventArgs.Empty);
    }

    public ObservableCollection<JaldeMex.SesuBrick.ISesuUpdate> HiddenUpdateInfo
    {
        get { return hiddenUpdateInfo; }
        private set { hiddenUpdateInfo = value; }
    }

    public System.Windows.Input.ICommand UnhideUpdate
    {
        get { return new JaldeMex.SoftwareUpdate.RelayCommand(ExecuteUnhideUpdate); }
    }

    private void ExecuteUnhideUpdate()
    {
        // Only the entry at index 0 is unhidden.
        JaldeMex.SoftwareUpdate.UpdateManagerPersistent.SetHiddenState(HiddenUpdateInfo[0], false);
        JaldeMex.SoftwareUpdate.UpdateManager.PrepareFetchedUpdatesForUse();
        if (UpdateChecker.aor())
        {
            UpdateChecker.oa().oa(JaldeMex.SoftwareUpdate.CheckForUpdatesResult.INFO_UPDATES_FETCHED);
            SettingsViewModel.rh().apl();
        }
    }
}
