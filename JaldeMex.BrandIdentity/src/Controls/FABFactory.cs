/*
 * Builds the button that FABAdorner shows, from settings read off the target items control. The
 * type setting picks one of three named application styles, or else the custom style. The button's
 * click is re-raised on the items control as a routed event, so handlers subscribe on the list
 * rather than on the button.
 */
using JaldeMex.BrandIdentity.Controls.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// A factory class to create a preset Button.
    /// </summary>
    public static class FABFactory
    {
        /// <summary>
        /// Creates the specified adorned list box.
        /// </summary>
        /// <param name="adornedItemsControl">The adorned items control.</param>
        /// <returns>The preset Button created.</returns>
        /// <exception cref="System.ArgumentNullException">AdornedListBox;AdornedListBox cannot be null for the factory to create a FAB.</exception>
        public static FrameworkElement Create(ItemsControl adornedItemsControl)
        {
            // A null control fails at once, before any style lookup or event wiring.
            if (adornedItemsControl == null)
            {
                throw new ArgumentNullException("adornedListBox", "AdornedListBox cannot be null for the factory to create a FAB.");
            }

            var fabType = adornedItemsControl.GetFloatingActionButtonType();

            var customStyle = adornedItemsControl.GetFloatingActionButtonCustomStyle();

            var fab = new Button();

            switch (fabType)
            {
                case FABType.Add:
                    // The style comes from Application.Current.Resources; a missing key, or a
                    // resource that isn't a Style, leaves the button with a null Style.
                    fab.Style = Application.Current.Resources["AddActionButton"] as Style;
                    break;
                case FABType.Remove:
                    fab.Style = Application.Current.Resources["RemoveActionButton"] as Style;
                    break;
                case FABType.Refresh:
                    fab.Style = Application.Current.Resources["RefreshActionButton"] as Style;
                    break;
                // Custom, and any enum value not listed above, falls through to the custom style
                // read from the control.
                case FABType.Custom:
                default:
                    fab.Style = customStyle;
                    break;
            }

            fab.Click += (sender, args) =>
            {
                // Each click is raised as FloatingActionButtonClickEvent on the items control, so
                // the event routes from the list. The lambda captures the control, tying it to the
                // button's lifetime.
                adornedItemsControl.RaiseEvent(new RoutedEventArgs(ControlEventExtensions.FloatingActionButtonClickEvent, args));
            };

            return fab;
        }
    }
}
