/*
 * Shows the products from UpdateManager.CheckedProducts as a settings list of ManagedProduct
 * entries, sorted by display name. The list is rebuilt whenever UpdateManager raises
 * ConfiguredProductsUpdated, and ResetSettings marks every listed product as managed again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeMex.SoftwareUpdate.Properties;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    public class ManagedProductsViewModel : SettingsBaseViewModel
    {
        public ManagedProductsViewModel()
            : base(Resources.SettingsTab_ManagedProductsTitle)
        {
            LoadManagedProducts();
            UpdateManager.ConfiguredProductsUpdated += UpdateManager_ConfiguredProductsUpdated;
        }


        void UpdateManager_ConfiguredProductsUpdated(object sender, EventArgs e)
        {
            LoadManagedProducts();
        }


        /// <summary>
        /// Builds a new Settings collection instead of editing the old one in place, then raises a
        /// change for Settings so bindings pick up the new collection. A null CheckedProducts gives
        /// an empty list.
        /// </summary>
        public void LoadManagedProducts()
        {
            var observableCollection = new ObservableCollection<ManagedProduct>();

            var managedProducts = new List<ManagedProduct>();
            if (UpdateManager.CheckedProducts != null)
            {
                managedProducts.AddRange(UpdateManager.CheckedProducts.Select(desc => new ManagedProduct(desc)));
            }

            // Compares with the current culture, so the order shown follows the user's language
            // settings.
            managedProducts.Sort((x, y) => string.Compare(x.ProductDisplayName, y.ProductDisplayName, StringComparison.CurrentCulture));

            foreach (var managedProduct in managedProducts)
            {
                observableCollection.Add(managedProduct);
            }

            Settings = new ObservableCollection<ISettingsProperty>(observableCollection);

            OnPropertyChanged("Settings");
        }

        public override void ResetSettings()
        {
            // Only ManagedProduct entries are changed. The change notice names IsManaged on this
            // view model and is raised once per product.
            foreach(var settingsProperty in Settings.Where(settingsProperty => settingsProperty as ManagedProduct != null))
            {
                var managedProduct = settingsProperty as ManagedProduct;

                if(managedProduct!=null)
                {
                    managedProduct.IsManaged = true;
                }

                OnPropertyChanged("IsManaged");
            }
        }
    }
}
