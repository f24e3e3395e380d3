/*
 * Four movement directions plus a fade, for choosing an animation.
 */
namespace JaldeMex.BrandIdentity.Controls.Extensions
{
    public enum AnimationDirection
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop,
        FadeIn
    }
}
