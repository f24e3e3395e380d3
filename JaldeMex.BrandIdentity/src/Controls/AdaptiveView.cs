/*
 * Three layout size classes, from Small through Large.
 */
namespace JaldeMex.BrandIdentity.Controls
{
    public enum AdaptiveView
    {
        Small,
        Medium,
        Large
    }
}
