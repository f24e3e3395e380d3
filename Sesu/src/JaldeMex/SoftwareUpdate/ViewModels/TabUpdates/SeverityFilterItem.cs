/*
 * A filter checkbox that, when unchecked, hides updates of this Severity.
 */
using JaldeMex.SesuBrick;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class SeverityFilterItem : FilterItem
    {
        public SeverityType Severity { get; set; }
    }
}
