/*
 * A filter checkbox that, when unchecked, hides updates with this ProductCode.
 */
namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class ProductFilterItem : FilterItem
    {
        public string ProductCode { get; set; }
    }
}
