/*
 * Bindable text source that resolves its Key through the localization singleton. It raises
 * PropertyChanged for Value whenever the culture changes, and that notice is delivered weakly so
 * that listening does not keep the object alive.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace JaldeMex.BrandIdentity.Common.Localization
{
    public class LocalizedData : INotifyPropertyChanged, IWeakEventListener
    {
        public LocalizedData()
        {
            CultureChangeEventManager.AddListener(this);
        }

        public LocalizedData(string key)
        {
            Key = key;
            CultureChangeEventManager.AddListener(this);
        }

        ~LocalizedData()
        {
            CultureChangeEventManager.RemoveListener(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; set; }

        public object Value
        {
            get
            {
                // Value is looked up on every read and never cached, which is why raising
                // PropertyChanged is enough to show the new culture's text.
                return LocalizationManager.Instance.Localize(this.Key);
            }
        }


        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            bool handled = false;

            // The method returns true only for this manager, which tells WPF the event was
            // handled. Events from other manager types are ignored.
            if (managerType == typeof(CultureChangeEventManager))
            {
                handled = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }

            return handled;
        }
    }
}
