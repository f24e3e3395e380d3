/*
 * Provides a checkbox in the update filter panel. Ticking or unticking any item recomputes the
 * visibility of all available updates from the unchecked items in every category. An update stays
 * visible only if neither its product code nor its severity belongs to an unchecked filter. After
 * visibility is set, the parent view model is told through FilterChanged.
 */
using System.Linq;
using System.Windows;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class FilterItem : BaseViewModel
    {
        private bool _checked;

        public bool Checked
        {
            get { return _checked; }
            set
            {
                // Setting Checked always recomputes, even when the value does not change.
                _checked = value;
                OnPropertyChanged("Checked");
                UpdateView();
            }
        }

        public string DisplayName { get; set; }

        public UpdatesAvailableViewModel ParentViewModel { get; set; }

        private void UpdateView()
        {
            // Without a parent or its FilterSettings, a change only updates this item's flag.
            if (ParentViewModel != null && ParentViewModel.FilterSettings != null)
            {
                // Flattens the items of all categories and keeps the unchecked ProductFilterItem
                // entries.
                var filterProducts =
                    ParentViewModel.FilterSettings.SelectMany(
                        filterCategory => filterCategory.CategoryItems, (filterCategory, filter) => new { category = filterCategory, filter = filter })
                        .Where(e => !e.filter.Checked)
                        .Where(e => e.filter is ProductFilterItem)
                        .Select(e => e.filter)
                        .ToList();

                // Does the same pass for unchecked SeverityFilterItem entries.
                var filterSeverity =
                    ParentViewModel.FilterSettings.SelectMany(
                        filterCategory => filterCategory.CategoryItems, (filterCategory, filter) => new { category = filterCategory, filter = filter })
                        .Where(e => !e.filter.Checked)
                        .Where(e => e.filter is SeverityFilterItem)
                        .Select(e => e.filter)
                        .ToList();

                SetVisibilityForUpdates(filterProducts, filterSeverity);

                ParentViewModel.FilterChanged();
            }
        }

        /// <summary>
        /// Every update is first made visible so that earlier hiding is undone, and then each
        /// unchecked filter collapses the updates it matches. Example: with product A and severity
        /// Critical unchecked, a Critical update of product B is collapsed by the severity pass.
        /// </summary>
        private void SetVisibilityForUpdates(System.Collections.Generic.List<FilterItem> products, System.Collections.Generic.List<FilterItem> severity)
        {
            // reset first
            foreach (var update in ParentViewModel.AvailableUpdates)
            {
                update.UpdateVisibility = Visibility.Visible;
            }

            foreach(var filterItem in products)
            {
                var filter = (filterItem as ProductFilterItem);
                if(filter != null)
                {
                    foreach (var update in ParentViewModel.AvailableUpdates)
                    {
                        // Matches against the first UpdateInfo entry of each update only.
                        if (update.UpdateInfo[0].ProductCode == filter.ProductCode)
                        {
                            update.UpdateVisibility = Visibility.Collapsed;
                        }
                    }
                }
                
            }

            foreach (var filterItem in severity)
            {
                var filter = (filterItem as SeverityFilterItem);
                if (filter != null)
                {
                    foreach (var update in ParentViewModel.AvailableUpdates)
                    {
                        if (update.UpdateInfo[0].Severity == filter.Severity)
                        {
                            update.UpdateVisibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }
    }
}
