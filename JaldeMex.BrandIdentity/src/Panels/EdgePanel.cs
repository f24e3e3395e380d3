/*
 * Lays out each child at a corner, an edge midpoint or the center of the panel, inside or just
 * outside its bounds, as chosen per child by an attached Alignment value. Measure gives every
 * child the full available size and records the largest, and arrange then places children by their
 * desired sizes against the panel's own desired size from that measure pass. Outer placements use
 * negative or beyond-size coordinates, so those children draw outside the panel's box.
 */
namespace JaldeMex.BrandIdentity.Panels
{
    using System.Windows;
    using System.Windows.Controls;

    public class EdgePanel : Panel
    {
        /// <summary>
        /// Read per child during arrange; a child that never sets it sits outside the top-left
        /// corner, since that is the registered default.
        /// </summary>
        public static readonly DependencyProperty AlignmentProperty = DependencyProperty.RegisterAttached("Alignment", typeof(EdgeAlignment), typeof(EdgePanel), new PropertyMetadata(EdgeAlignment.OuterTopLeftCorner));

        protected override Size MeasureOverride(Size availableSize){
            // Width and height are tracked independently, so children of 30x10 and 10x40 give
            // 30x40, larger than either child.
            Size largestChild = new Size();
            // Each child is measured against the panel's whole available size, not a share of it,
            // because children overlap rather than divide the space.
            foreach (UIElement child in Children){
                child.Measure(availableSize);
                largestChild.Width = System.Math.Max(largestChild.Width, child.DesiredSize.Width);
                largestChild.Height = System.Math.Max(largestChild.Height, child.DesiredSize.Height);
            }

            // An unbounded size (in a stack panel or scroll viewer) can't be the desired size; the
            // largest child's size stands in for it.
            return new Size(double.IsInfinity(availableSize.Width) ? largestChild.Width : availableSize.Width,
                            double.IsInfinity(availableSize.Height) ? largestChild.Height : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize){
            foreach (UIElement child in Children){
                // Positions come from this.DesiredSize, the size measure produced, not from
                // finalSize. Example with panel 100x50 and child 20x10: OuterTopRightCorner
                // arranges at (100, -10), Center at (40, 20), InnerBottomRightCorner at (80, 40).
                switch (GetAlignment(child)){
                    case EdgeAlignment.OuterTopLeftCorner   : child.Arrange(new Rect(-child.DesiredSize.Width, -child.DesiredSize.Height, child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.OuterTopRightCorner  : child.Arrange(new Rect(this.DesiredSize.Width, -child.DesiredSize.Height, child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.OuterBottomLeftCorner: child.Arrange(new Rect(-child.DesiredSize.Width, this.DesiredSize.Height, child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.OuterBottomRightCorner:child.Arrange(new Rect(this.DesiredSize.Width, this.DesiredSize.Height, child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.InnerTopLeftCorner   : child.Arrange(new Rect(0, 0, child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.InnerTopRightCorner  : child.Arrange(new Rect(this.DesiredSize.Width - child.DesiredSize.Width, 0, child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.InnerBottomLeftCorner: child.Arrange(new Rect(0, this.DesiredSize.Height - child.DesiredSize.Height, child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.InnerBottomRightCorner:child.Arrange(new Rect(this.DesiredSize.Width - child.DesiredSize.Width, this.DesiredSize.Height - child.DesiredSize.Height, child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.Center               : child.Arrange(new Rect((this.DesiredSize.Width / 2.0) - (child.DesiredSize.Width / 2.0), (this.DesiredSize.Height / 2.0) - (child.DesiredSize.Height / 2.0), child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.OuterTop             : child.Arrange(new Rect((this.DesiredSize.Width / 2.0) - (child.DesiredSize.Width / 2.0), -child.DesiredSize.Height, child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.OuterBottom          : child.Arrange(new Rect((this.DesiredSize.Width / 2.0) - (child.DesiredSize.Width / 2.0), this.DesiredSize.Height, child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.OuterLeft            : child.Arrange(new Rect(-child.DesiredSize.Width, (this.DesiredSize.Height / 2.0) - (child.DesiredSize.Height / 2.0), child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    case EdgeAlignment.OuterRight           : child.Arrange(new Rect(this.DesiredSize.Width, (this.DesiredSize.Height / 2.0) - (child.DesiredSize.Height / 2.0), child.DesiredSize.Width, child.DesiredSize.Height)); break;
                    // Any value not listed above stretches the child over the whole panel area
                    // from the origin.
                    default                                 : child.Arrange(new Rect(0, 0, this.DesiredSize.Width, this.DesiredSize.Height)); break;
                }
            }

            // The panel reports exactly the arranged size, so children placed outside it do not
            // enlarge it.
            return finalSize;
        }

        /// <summary>
        /// This accessor pair follows the attached-property pattern, so XAML can set
        /// EdgePanel.Alignment on any element.
        /// </summary>
        public static EdgeAlignment GetAlignment(DependencyObject obj){
            return (EdgeAlignment)obj.GetValue(AlignmentProperty);
        }

        public static void SetAlignment(DependencyObject obj, EdgeAlignment value){
            obj.SetValue(AlignmentProperty, value);
        }
    }
}
