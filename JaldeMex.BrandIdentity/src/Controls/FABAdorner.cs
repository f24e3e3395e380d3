/*
 * Draws a floating action button as an adorner layered over an items control, so the button floats
 * above the list without being part of its template. The constructor asks FABFactory for a styled
 * button built from the adorned control and keeps it as the adorner's only visual child. Layout
 * measures the button at its desired size, then places it in the adorned element's bottom-right
 * corner with a 15-unit margin.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// <para>Represents a Floating Action Adorner. It's based on :</para>
    /// <para><a href="https://material.google.com/components/buttons-floating-action-button.html">Floating Action Button Documentation from Google Material Design</a></para>
    /// <para><a href="http://www.codeproject.com/Articles/199745/Chat-heads-in-WPF">Chat-heads in WPF documentation from Code project</a></para>
    /// <para><img src="../images/controls/floatingActionButton/FABSample.gif"/></para>
    /// <para><img src="../images/controls/floatingActionButton/FABAdorner.png" /></para>
    /// </summary>
    public class FABAdorner : System.Windows.Documents.Adorner
    {
        /// <summary>
        /// Adding to this collection makes the button a visual child of the adorner. The count and
        /// indexer overrides below expose it to WPF for rendering and hit-testing.
        /// </summary>
        private VisualCollection visualCollection;
        private FrameworkElement fab;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:FABAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">The adorned element.</param>
        public FABAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            visualCollection = new VisualCollection(this);

            // A non-ItemsControl element becomes null through the as cast, which makes the factory
            // throw ArgumentNullException. This adorner therefore works only on items controls.
            fab = FABFactory.Create(adornedElement as System.Windows.Controls.ItemsControl);
            visualCollection.Add(fab);
        }

        /// <summary>
        /// Gets the number of visual child elements within this element.
        /// </summary>
        /// <returns>An overridden collection of child visual elements.</returns>
        protected override int VisualChildrenCount
        {
            get
            {
                // WPF walks the children through this count and GetVisualChild; without both
                // overrides the button would be parented but never drawn.
                return visualCollection.Count;
            }
        }

        /// <summary>
        /// Returns a Visual child element at the specified index position.
        /// </summary>
        /// <param name="index">A 32-bit signed integer that represents the index position of the child element.</param>
        /// <returns>
        /// Returns the element at the specified index position.
        /// </returns>
        protected override Visual GetVisualChild(int index)
        {
            return visualCollection[index];
        }

        /// <summary>
        /// When overridden in a derived class, implements layout logic for a <see cref="T:System.Windows.Documents.Adorner"/> for size measuring.
        /// </summary>
        /// <param name="constraint">The size that is available.</param>
        /// <returns>
        /// The size that is required for the <see cref="T:System.Windows.Documents.Adorner"/>.
        /// </returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // The button is measured against the full constraint, and the adorner asks for exactly
            // the button's desired size.
            this.fab.Measure(constraint);

            return this.fab.DesiredSize;
        }

        /// <summary>
        /// When overridden in a derived class, when overridden in a derived class, implements layout logic for an <see cref="T:System.Windows.Documents.Adorner"/> that is wrapping an element.
        /// </summary>
        /// <param name="finalSize">The size that is finally allotted to the <see cref="T:System.Windows.Documents.Adorner"/>.</param>
        /// <returns>
        /// The size that is required by the <see cref="T:System.Windows.Documents.Adorner"/>.
        /// </returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The cast throws if the adorned element isn't a FrameworkElement; ActualWidth and
            // ActualHeight give the list's rendered size.
            var adornedWidth = ((FrameworkElement)this.AdornedElement).ActualWidth;
            var adornedHeight = ((FrameworkElement)this.AdornedElement).ActualHeight;

            // Places the button so its right and bottom edges sit 15 units inside the adorned
            // element's. For a 300×200 list and a 56×56 size, the rect starts at (229, 129).
            this.fab.Arrange(new Rect(adornedWidth - finalSize.Width - 15, adornedHeight - finalSize.Height - 15, finalSize.Width, finalSize.Height));

            // Returns the button's rendered size after arranging, so the adorner claims the same
            // space as the button.
            return this.fab.RenderSize;
        }
    }
}
