/*
 * Groups filter checkboxes under a category heading. FilterItem walks the CategoryItems of every
 * category to find the unchecked filters.
 */
using System.Collections.ObjectModel;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class FilterCategory : BaseViewModel
    {
        private ObservableCollection<FilterItem> _items = new ObservableCollection<FilterItem>();
        public string Category { get; set; }
        public ObservableCollection<FilterItem> CategoryItems
        {
            get { return _items; }
            set { _items = value; }
        }
    }
}
