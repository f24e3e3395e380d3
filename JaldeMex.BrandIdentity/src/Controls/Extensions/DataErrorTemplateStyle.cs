/*
 * Named visual styles for choosing how data errors are shown.
 */
namespace JaldeMex.BrandIdentity.Controls.Extensions
{
    public enum DataErrorTemplateStyle
    {
        Base,
        Minimal,
        Modern
    }
}
