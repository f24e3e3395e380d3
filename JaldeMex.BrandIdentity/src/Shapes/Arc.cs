/*
 * Draws an open elliptical arc that starts at the element's top center and runs clockwise to
 * EndAngle degrees. The ellipse is inset by the stroke thickness and shifted by half of it, so the
 * stroke stays inside the element's bounds, and changing EndAngle triggers a redraw with a freshly
 * built geometry.
 */
namespace JaldeMex.BrandIdentity.Shapes
{
    using System;
    using System.Windows;
    using System.Windows.Shapes;
    using System.Windows.Media;

    public class Arc : Shape
    {
        public static readonly DependencyProperty EndAngleProperty;

        static Arc(){
            EndAngleProperty = DependencyProperty.Register("EndAngle", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnEndAngleChanged));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Arc), new FrameworkPropertyMetadata(typeof(Arc)));
        }

        public double EndAngle{
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        protected override Geometry DefiningGeometry{
            get { return CreateGeometry(); }
        }

        private static void OnEndAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e){
            ((Arc)d).InvalidateVisual();
        }

        private Geometry CreateGeometry(){
            Point startPoint    = new Point((this.ActualWidth - this.StrokeThickness) / 2.0, 0);
            Point endPoint      = FindPointAtAngle(this.EndAngle);
            // Radii are half the inset size, clamped at zero when the stroke is thicker than the
            // element.
            Size arcSize        = new Size(Math.Max(0, (this.ActualWidth - this.StrokeThickness) / 2.0), Math.Max(0, (this.ActualHeight - this.StrokeThickness) / 2.0));
            bool largeArc       = IsLargeArc(this.EndAngle);

            StreamGeometry arcGeometry = new StreamGeometry();

            using (StreamGeometryContext context = arcGeometry.Open()){
                context.BeginFigure(startPoint, false, false);
                context.ArcTo(endPoint, arcSize, 0.0, largeArc, SweepDirection.Clockwise, true, false);
            }

            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(new TranslateTransform(this.StrokeThickness / 2.0, this.StrokeThickness / 2.0));

            arcGeometry.Transform = transformGroup;

            return arcGeometry;
        }

        private Point FindPointAtAngle(double angle){
            // Angles run clockwise from the top: subtracting 90 moves zero from the +x axis to
            // twelve o'clock, so EndAngle 90 becomes 0 and lands at the right-hand middle point.
            angle -= 90.0;
            angle = angle >= 360.0 ? angle % 360.0 : angle;
            // EndAngle 360 maps to 270, which is exactly the start point; 269.9 keeps the end
            // distinct so ArcTo still draws a nearly full circle.
            angle = angle == 270.0 ? 269.9 : angle;

            double radians  = angle * (Math.PI / 180.0);

            double centerX = (this.ActualWidth  - this.StrokeThickness) / 2.0;
            double centerY = (this.ActualHeight - this.StrokeThickness) / 2.0;

            double x = centerX + (centerX * Math.Cos(radians));
            double y = centerY + (centerY * Math.Sin(radians));

            return new Point(x, y);
        }

        /// <summary>
        /// From 180 degrees the large-arc flag is set, so 200 takes the long way round and 90 the
        /// short one.
        /// </summary>
        private bool IsLargeArc(double angle){
            bool result = false;

            angle = angle > 360 ? angle % 360 : angle;

            if (angle >= 180)
                result = true;

            return result;
        }
    }
}
