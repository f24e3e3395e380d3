/*
 * Covers an element with a translucent layer and a centred indeterminate progress bar, hosted
 * inside one content presenter. Measuring takes the adorned element's render size, and arranging
 * fills that area and resizes the square bar.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls
{
    public class BusyAdorner : Adorner
    {
        VisualCollection visuals;
        ContentPresenter contentPresenter;
        ProgressBar progressBar;

        public BusyAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            Grid grid = new Grid();
            Border border = new Border()
            {
                Background = Application.Current.Resources["ControlBackgroundDisabled"] as Brush,
                Opacity = 0.3
            };

            this.progressBar = new ProgressBar()
            {
                IsIndeterminate = true,
                Padding = new Thickness(3),
                MinWidth = 21,
                MinHeight = 21,
                Background = Application.Current.Resources["ControlBackgroundDisabled"] as Brush,
                Style = Application.Current.Resources["ArcProgressBar"] as Style
            };

            grid.Children.Add(border);
            grid.Children.Add(this.progressBar);

            // The collection is parented to this adorner, and the two overrides below expose it so
            // WPF renders the presenter.
            this.visuals = new VisualCollection(this);
            this.contentPresenter = new ContentPresenter();
            this.visuals.Add(this.contentPresenter);
            this.contentPresenter.Content = grid;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return this.visuals.Count;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // The constraint is ignored, so the overlay always matches the adorned element's size.
            this.contentPresenter.Measure(this.AdornedElement.RenderSize);
            return this.AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.contentPresenter.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            // Half the shorter side, clamped to 21–60: a 200×100 area gives 50, 400×300 gives 60,
            // and 30×30 gives 21.
            this.progressBar.Width = Math.Min(60, Math.Max(21, Math.Min(finalSize.Width / 2, finalSize.Height / 2)));
            // Equal height keeps the arc bar square.
            this.progressBar.Height = this.progressBar.Width;
            return this.contentPresenter.RenderSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // Only index 0, the presenter, exists.
            return this.visuals[index];
        }
    }
}
