/*
 * Supplies a PropertyChanged event and a protected method that raises it, so subclasses can report
 * changed properties by name.
 */
using System.ComponentModel;

public class ObservableBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        // With no subscribers the event is null, so nothing is raised.
        if (this.PropertyChanged != null)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
