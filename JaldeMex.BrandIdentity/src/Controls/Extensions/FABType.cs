/*
 * Preset FAB kinds: add, remove, refresh, or a custom one.
 */
namespace JaldeMex.BrandIdentity.Controls.Extensions
{
    public enum FABType
    {
        Add,
        Remove,
        Refresh,
        Custom
    }
}
