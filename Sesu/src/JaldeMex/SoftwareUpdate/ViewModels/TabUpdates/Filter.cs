using System.Linq;

using System.Collections.ObjectModel;


using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;
using JaldeMex.SoftwareUpdate.Properties;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    /// <summary>
    /// This class represents all the filter data, also support add/update/delete for filter.
    /// </summary>
    public static class Filter
    {
        /// <summary>
        /// Holds all the filter data.
        /// </summary>
        private static ObservableCollection<FilterCategory> _filter = new ObservableCollection<FilterCategory>();

        /// <summary>
        /// This property represents all the filter data, we only need to add new FilterCategory to this property.
        /// </summary>
        public static ObservableCollection<FilterCategory> FilterSettings
        {
            get
            {
                return _filter;
            }
        }

        /// <summary>
        /// Replaces the shared collection so each test starts from an empty filter; anything still
        /// holding the old collection keeps its stale contents.
        /// </summary>
        public static void ResetFilterForUnitTestsOnly()
        {
            _filter = new ObservableCollection<FilterCategory>();
        }

        /// <summary>
        /// This method will update the filter data, the specification of update logic:
        ///  Update the filter items to latest state -- when we do refresh, we will get the latest available updates list, 
        ///  the list include new products and severity, we need update our filter to latest state. 
        ///  Taking the example, We will get the new products from latest available updates list, and display to the filter UI list, Same for severity
        /// </summary>
        public static void UpdateFilter(UpdatesAvailableViewModel parentViewModel, bool reset)
        {
            // The previous collection is kept only so its Checked states can be copied onto the
            // rebuilt items when reset is false.
            var oldFilter = _filter;
            // A new collection is built rather than cleared, so bindings to the old FilterSettings
            // instance do not see the rebuild; callers must read FilterSettings again afterwards.
            _filter = new ObservableCollection<FilterCategory>();

            var productsFilterCategory = new FilterCategory
            {
                Category = Resources.General_Product,
                CategoryItems = GetProductFilterItems(parentViewModel)
            };

            var severityFilterCategory = new FilterCategory
                                             {
                                                 Category = Resources.UpdatesTab_Severity,
                                                 CategoryItems = GetSeverityFilterItems(parentViewModel)
                                             };
            // Order is fixed: products first, then severity, which is the order the categories are
            // listed in.
            _filter.Add(productsFilterCategory);
            _filter.Add(severityFilterCategory);

            // Just use the stored filter settings if not asked to  reset
            if (!reset)
            {
                // Only duplicate special settings for products and severities 
                foreach (FilterCategory oldCat in oldFilter)
                {
                    foreach (FilterCategory newCat in _filter)
                    {
                        // Categories are matched by their localized display text, so a category
                        // carried over across a language change finds no match and falls back to
                        // all checked.
                        if (newCat.Category == oldCat.Category)
                        {
                            foreach (FilterItem oldItem in oldCat.CategoryItems)
                            {
                                // Naming really is a shame here:
                                //
                                // Products ...
                                if ((oldItem as ProductFilterItem) != null)
                                {
                                    foreach (FilterItem newItem in newCat.CategoryItems)
                                    {
                                        if ((newItem as ProductFilterItem) != null
                                            && (newItem as ProductFilterItem).ProductCode
                                                == (oldItem as ProductFilterItem).ProductCode)
                                        {
                                            // Only products present in both lists keep their
                                            // state; new products stay checked and products that
                                            // disappeared are dropped.
                                            newItem.Checked = oldItem.Checked;
                                        }
                                    }
                                }

                                // ... and severities.
                                if ((oldItem as SeverityFilterItem) != null)
                                {
                                    foreach (FilterItem newItem in newCat.CategoryItems)
                                    {
                                        if ((newItem as SeverityFilterItem) != null
                                            && (newItem as SeverityFilterItem).Severity
                                                == (oldItem as SeverityFilterItem).Severity)
                                        {
                                            // Severities are matched by enum value, so both fixed
                                            // severity items keep the user's choice across
                                            // refreshes.
                                            newItem.Checked = oldItem.Checked;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method will dynamically generate the available products included in AvailableUpdate list, 
        /// use ProductName to distinguish products.
        /// </summary>
        private static ObservableCollection<FilterItem> GetProductFilterItems(UpdatesAvailableViewModel parentViewModel)
        {
            var filterItems = new ObservableCollection<FilterItem>();

            // Groups by ProductName and keeps the first update of each group, so two updates with
            // the same name but different ProductCode give one item carrying the first code. An
            // empty AvailableUpdates gives an empty product list.
            var allProducts =
                UpdateManager.AvailableUpdates.GroupBy(x => x.ProductName).Select(group => group.First());

            foreach (SesuBrick.ISesuUpdate item in allProducts)
            {
                var productFilterItem = new ProductFilterItem
                {
                    Checked = true, 
                    DisplayName = item.ProductName, 
                    ProductCode = item.ProductCode, 
                    ParentViewModel = parentViewModel
                };
                filterItems.Add(productFilterItem);
            }
            return filterItems;
        }

        /// <summary>
        /// This method will generate severity items. 
        /// </summary>
        private static ObservableCollection<FilterItem> GetSeverityFilterItems(UpdatesAvailableViewModel parentViewModel)
        {
            // Only Critical and Normal are offered; updates with any other severity have no item
            // here. Both start checked.
            return new ObservableCollection<FilterItem>
                       {
                           new SeverityFilterItem
                               {
                                   DisplayName = Resources.General_Critical, 
                                   Checked = true, 
                                   Severity = SesuBrick.SeverityType.Critical, 
                                   ParentViewModel = parentViewModel
                               }, 
                           new SeverityFilterItem
                               {
                                   DisplayName = Resources.General_Normal, 
                                   Checked = true, 
                                   Severity = SesuBrick.SeverityType.Normal, 
                                   ParentViewModel = parentViewModel
                               }
                       };
        }
    }
}
