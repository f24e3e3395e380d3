/*
 * An about-box view that also carries its own view metadata.
 */
namespace JaldeMex.BrandIdentity.AboutBox
{
    public interface IExtendedView : IView
    {
        ViewMetadata Metadata { get; }
    }
}
