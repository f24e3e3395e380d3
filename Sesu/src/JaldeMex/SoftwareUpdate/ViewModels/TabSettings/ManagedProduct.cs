/*
 * Presents one ProductDescription as a settings row whose only editable value is whether the
 * product is managed. Reading IsManaged checks the persisted unmanaged list; writing it adds or
 * removes the product there and saves at once. A product whose version was not found in the
 * registry shows a resource text as its version, is disabled and reads as unmanaged. Its
 * ISettingsItem members hand back the row itself and ignore writes, while DefaultValue just stores
 * whatever data is attached.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Windows;
using System.Runtime.CompilerServices;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    public sealed class ManagedProduct : ObservableBase, ISettingsProperty
    {
        private readonly ProductDescription description;
        private object attachedData;

        public ManagedProduct(ProductDescription description)
        {
            this.description = description;
        }

        public string ProductDisplayName
        {
            get { return description.DisplayName; }
        }

        public string ProductVersion
        {
            get { return description.VersionNotFoundInRegistry ? Properties.Resources.SettingsTab_ManagedProductsUnknown : description.Version; }
        }

        public bool IsManaged
        {
            // Reads false for a product with no registry version even when it is absent from the
            // unmanaged list.
            get { return !description.VersionNotFoundInRegistry && !UpdateManagerPersistent.IsProductVersionUnmanaged(description); }
            set
            {
                if (value) UpdateManagerPersistent.RemoveUnmanagedProductVersion(description);
                else UpdateManagerPersistent.AddUnmanagedProductVersion(description);

                // Each toggle is persisted immediately, so there is no separate apply step for
                // this row.
                UpdateManagerPersistent.Save();

                OnPropertyChanged("IsManaged");
            }
        }

        public bool IsEnabled
        {
            get { return !description.VersionNotFoundInRegistry; }
        }

        public string SettingsName
        {
            get { return ((ISettingsItem)this).ReadSettingsName(); }
        }

        public ManagedProduct SettingsValue
        {
            get { return ((ISettingsItem)this).SettingsValue; }
        }

        /// <summary>
        /// The setter is a no-op because the row's value is the object itself.
        /// </summary>
        object ISettingsItem.SettingsValueInFile
        {
            get { return this; }
            set { }
        }

        string ISettingsItem.ReadSettingsName()
        {
            return "ManagedProduct";
        }

        void ISettingsItem.WriteSettingsName(string name)
        {
        }

        object ISettingsItem.SettingsValue
        {
            get { return this; }
            set { }
        }

        object ISettingsItem.DefaultValue
        {
            get { return attachedData; }
            set { attachedData = value; }
        }
    }
}
