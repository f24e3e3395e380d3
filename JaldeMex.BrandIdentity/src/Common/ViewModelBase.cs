/*
 * Base class for view models that gives derived classes one public method to raise
 * PropertyChanged, so bound WPF views re-read the named property after a setter changes it.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace JaldeMex.BrandIdentity.Common
{
    /// <summary>
    /// Represents a base implementation of the View Model.
    /// </summary>
    public class ViewModelBase :
        INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when the value of property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="propertyName">The public name of property.</param>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate",
                            Justification = "This cannot be replaced by an event, infact, this method raises an event. To make the method sound more verbal, the method has been named as RaisePropertyChanged.")]
        public void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional invoke reads the event once, so nothing happens when there are
            // no subscribers. The name is passed on unchecked, and WPF treats a null or empty name
            // as all properties changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
