/*
 * Placements relative to another element's bounds: outer corners 0–3, inner corners 4–7, Center 8,
 * Fill 9, outer edges 10–13.
 */
namespace JaldeMex.BrandIdentity.Panels
{
    public enum EdgeAlignment
    {
        OuterTopLeftCorner = 0,
        OuterTopRightCorner = 1,
        OuterBottomLeftCorner = 2,
        OuterBottomRightCorner = 3,
        InnerTopLeftCorner = 4,
        InnerTopRightCorner = 5,
        InnerBottomLeftCorner = 6,
        InnerBottomRightCorner = 7,
        Center = 8,
        Fill = 9,
        OuterTop = 10, 
        OuterBottom = 11,
        OuterLeft = 12,
        OuterRight = 13
    };
}
