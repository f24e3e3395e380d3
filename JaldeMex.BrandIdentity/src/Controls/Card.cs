/*
 * Defines a content control whose whole look comes from a theme style keyed to its own type. The
 * class adds no behavior of its own; it only points WPF's default style lookup at that style.
 */
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Represents a contained <see cref="T:ContentControl"/> that can have its style set through ControlTemplate.
    /// <para><img src="../images/controls/card/CardSample.gif"/></para>
    /// <para><img src="../images/controls/card/Card.png"/>
    /// <img src="../images/controls/card/Card.en-US.png"/>
    /// <img src="../images/controls/card/Card.fr-FR.png"/>
    /// <img src="../images/controls/card/Card-Hover.png"/>
    /// <img src="../images/controls/card/Card-Hover.en-US.png"/></para>
    /// <para><img src="../images/controls/card/Samples.png"/>
    /// <img src="../images/controls/card/SamplesHover.png"/></para>
    /// <para><img src="../images/controls/card/Sizing.en-US.png"/>
    /// <img src="../images/controls/card/Texts.png"/>
    /// <img src="../images/controls/card/TextsHover.png"/></para>
    /// <para><img src="../images/controls/card/Content.en-US.png"/></para>
    /// <para><img src="../images/controls/card/Drag.en-US.png"/></para>
    /// </summary>
    public class Card : ContentControl
    {
        /// <summary>
        /// Initializes static members of the <see cref="T:Card"/> class.
        /// </summary>
        static Card()
        {
            // Overriding the default style key makes WPF look up the style keyed by typeof(Card)
            // in the theme resources instead of using ContentControl's template. Without it, a
            // Card would render as a plain ContentControl. This runs once for the type, before any
            // instance is created.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
        }
    }
}
