/*
 * Builds the filter panel's data as a static list of two categories, all checked by default. The
 * first has one item per distinct product code among UpdateManager.AvailableUpdates, and the
 * second has fixed Mandatory and Optional severity items. When a rebuild keeps the selection,
 * check states are copied from the previous list by matching category title and then product code
 * or severity. Every build and reset replaces the collection instead of editing it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using App.Updates;
using JaldeMex.SesuBrick;

public static class FilterSettingsManager
{
    private static ObservableCollection<FilterCategory> filterSettings = new ObservableCollection<FilterCategory>();

    public static ObservableCollection<FilterCategory> FilterSettings
    {
        get { return filterSettings; }
    }

    public static void ResetFilterSettings()
    {
        // Holders of the instance returned earlier by FilterSettings keep the old items; they must
        // read the property again.
        filterSettings = new ObservableCollection<FilterCategory>();
    }

    public static void BuildFilterSettings(FilterViewModel viewModel, bool resetSelection)
    {
        // Kept only as the source of old check states.
        var previousSettings = filterSettings;
        filterSettings = new ObservableCollection<FilterCategory>();

        var productCategory = new FilterCategory()
        {
            Category = UiStrings.LocalizedText053,
            CategoryItems = CreateProductItems(viewModel)
        };

        var severityCategory = new FilterCategory()
        {
            Category = UiStrings.LocalizedText199(),
            CategoryItems = CreateSeverityItems(viewModel)
        };

        filterSettings.Add(productCategory);
        filterSettings.Add(severityCategory);

        // Example: the old list has product A unchecked and B checked, and the new build has A and
        // C; A becomes unchecked, C keeps its default of checked, and B is dropped. With
        // resetSelection true every item stays checked.
        if (!resetSelection)
        {
            foreach (var oldCategory in previousSettings)
            {
                foreach (var newCategory in filterSettings)
                {
                    // Categories pair up by title text, so a title that differs between builds
                    // carries no states over.
                    if (newCategory.Category == oldCategory.Category)
                    {
                        foreach (var oldItem in oldCategory.CategoryItems)
                        {
                            if (oldItem is ProductFilterItem)
                            {
                                foreach (var newItem in newCategory.CategoryItems)
                                {
                                    if (newItem is ProductFilterItem && (newItem as ProductFilterItem).ProductCode == (oldItem as ProductFilterItem).ProductCode)
                                    {
                                        newItem.Checked = oldItem.Checked;
                                    }
                                }
                            }
                            if (oldItem is SeverityNotification)
                            {
                                foreach (var newItem in newCategory.CategoryItems)
                                {
                                    if (newItem is SeverityNotification && (newItem as SeverityNotification).Severity == (oldItem as SeverityNotification).Severity)
                                    {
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

    private static ObservableCollection<FilterItem> CreateProductItems(FilterViewModel viewModel)
    {
        var items = new ObservableCollection<FilterItem>();
        foreach (var update in
            JaldeMex.SoftwareUpdate.UpdateManager.AvailableUpdates.GroupBy(p => p.ProductCode)
                .Select(p => p.First()))
        {
            var item = new ProductFilterItem()
            {
                ParentViewModel = viewModel,
                Checked = true,
                DisplayName = update.ProductName,
                ProductCode = update.ProductCode
            };
            items.Add(item);
        }
        return items;
    }

    private static ObservableCollection<FilterItem> CreateSeverityItems(FilterViewModel viewModel)
    {
        return new ObservableCollection<FilterItem>()
        {
            new SeverityNotification()
            {
                // Both severities start checked; no item is created for any severity other than
                // these two.
                ParentViewModel = viewModel,
                DisplayName = UiStrings.LocalizedText025,
                Checked = true,
                Severity = JaldeMex.SesuBrick.SeverityType.Mandatory
            },

            new SeverityNotification()
            {
                ParentViewModel = viewModel,
                DisplayName = UiStrings.LocalizedText041(),
                Checked = true,
                Severity = JaldeMex.SesuBrick.SeverityType.Optional
            }
        };
    }
}
