/*
 * Popup dialog settings that views can bind to. The constructor fills the four button captions
 * from the LocalizationManager singleton, and the enabled flags start true through their field
 * initializers. Each notifying setter stores the value and then raises PropertyChanged with its
 * own property name. PreferredSize, CustomIcon and ForceSoftwareAcceleration are plain
 * auto-properties that raise nothing, so a bound view only sees the value they hold when it first
 * reads them.
 */
using System.ComponentModel;
using System.Windows;
using JaldeMex.BrandIdentity.Common.Localization;

namespace JaldeMex.BrandIdentity.Windows
{
    /// <summary>
    /// Popup dialog options
    /// </summary>
    public class DialogOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the notifying properties below; the caption fields stay null until
        /// the constructor assigns them.
        /// </summary>
        private string okButtonText;
        private string cancelButtonText;
        private string yesButtonText;
        private string noButtonText;
        private object extendedCommands;
        /// <summary>
        /// Raised by every notifying setter. It is invoked with ?. so setting a property with no
        /// subscribers does nothing extra.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each button starts enabled unless a caller turns it off.
        /// </summary>
        private bool okButtonIsEnabled = true;
        private bool cancelButtonIsEnabled = true;
        private bool yesButtonIsEnabled = true;
        private bool noButtonIsEnabled = true;
        /// <summary>
        /// Focus mode starts on.
        /// </summary>
        private bool isFocusModeEnabled = true;

        public DialogOptions()
        {
            // If Localize returns null, ?. makes the caption null instead of throwing. Assigning
            // through the property raises PropertyChanged, but no one can have subscribed during
            // construction.
            this.OKButtonText = LocalizationManager.Instance.Localize("OKCommand")?.ToString();
            this.CancelButtonText = LocalizationManager.Instance.Localize("CancelCommand")?.ToString();
            this.YesButtonText = LocalizationManager.Instance.Localize("YesCommand")?.ToString();
            this.NoButtonText = LocalizationManager.Instance.Localize("NoCommand")?.ToString();
        }

        /// <summary>
        /// Builds a new instance on every read, so a caller can change the result without affecting
        /// other callers. The initializer repeats the constructor's lookups and the field defaults,
        /// so the result is equal in content to new DialogOptions().
        /// </summary>
        public static DialogOptions Default
        {
            get
            {
                return new DialogOptions()
                {
                    OKButtonText = LocalizationManager.Instance.Localize("OKCommand")?.ToString(),
                    CancelButtonText = LocalizationManager.Instance.Localize("CancelCommand")?.ToString(),
                    YesButtonText = LocalizationManager.Instance.Localize("YesCommand")?.ToString(),
                    NoButtonText = LocalizationManager.Instance.Localize("NoCommand")?.ToString(),

                    OKButtonIsEnabled = true,
                    CancelButtonIsEnabled = true,
                    YesButtonIsEnabled = true,
                    NoButtonIsEnabled = true
                };
            }
        }

        public string OKButtonText 
        { 
            get
            {
                return this.okButtonText;
            }

            set
            {
                // No equality check is made, so assigning the same text again still raises
                // PropertyChanged.
                this.okButtonText = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.OKButtonText)));
            }
        }

        public string CancelButtonText
        {
            get
            {
                return this.cancelButtonText;
            }

            set
            {
                this.cancelButtonText = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.CancelButtonText)));
            }
        }

        public string YesButtonText
        {
            get
            {
                return this.yesButtonText;
            }

            set
            {
                this.yesButtonText = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.YesButtonText)));
            }
        }

        public string NoButtonText
        {
            get
            {
                return this.noButtonText;
            }

            set
            {
                this.noButtonText = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.NoButtonText)));
            }
        }

        public bool OKButtonIsEnabled
        {
            get
            {
                return this.okButtonIsEnabled;
            }
            set
            {
                // Same store-then-notify pattern as the captions. Setting false only stores the
                // flag; any disabling happens wherever a view reads it.
                this.okButtonIsEnabled = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.OKButtonIsEnabled)));
            }
        }

        public bool CancelButtonIsEnabled
        {
            get
            {
                return this.cancelButtonIsEnabled;
            }
            set
            {
                this.cancelButtonIsEnabled = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.CancelButtonIsEnabled)));
            }
        }


        public bool YesButtonIsEnabled
        {
            get
            {
                return this.yesButtonIsEnabled;
            }
            set
            {
                this.yesButtonIsEnabled = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.YesButtonIsEnabled)));
            }
        }

        public bool NoButtonIsEnabled
        {
            get
            {
                return this.noButtonIsEnabled;
            }
            set
            {
                this.noButtonIsEnabled = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.NoButtonIsEnabled)));
            }
        }

        /// <summary>
        /// Typed as object, so this class places no limit on what is stored. The stored value is
        /// handed to listeners only through the property.
        /// </summary>
        public object ExtendedCommands 
        {
            get
            {
                return this.extendedCommands;
            }
            set
            {
                this.extendedCommands = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ExtendedCommands)));
            }
        }

        /// <summary>
        /// Preferred size of the dialog
        /// </summary>
        public Size PreferredSize
        {
            // Auto-property with no notification; it defaults to a 0 by 0 Size until set.
            get; set;
        }

        /// <summary>
        /// Option to add custom icon
        /// </summary>
        public object CustomIcon
        {
            // Defaults to null and raises no change notification, so it must be set before a view
            // reads it.
            get; set;
        }
        public bool IsFocusModeEnabled
        {
            get
            {
                return this.isFocusModeEnabled;
            }
            set
            {
                // Notifies like the other flags, so a bound view can react while the dialog is
                // shown.
                this.isFocusModeEnabled = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsFocusModeEnabled)));
            }
        }

        /// <summary>
        /// To decide whether the dialog will use software rendering
        /// </summary>
        public bool ForceSoftwareAcceleration
        {
            // Defaults to false and raises no notification, so it only counts if set before
            // whatever reads it.
            get;
            set;
        }
    }
}
