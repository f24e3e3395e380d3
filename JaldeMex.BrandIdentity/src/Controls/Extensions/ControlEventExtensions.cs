/*
 * Declares two bubbling routed events, one for a floating action button click and one for an item
 * double-click, plus the static Add and Remove handler pairs that let XAML attach listeners to
 * them on any element. When a control raises either event deep inside its template, the event
 * travels up the visual tree, so an ancestor such as a page can handle clicks from all its
 * children in one place. All four methods share the same guard: they act only when the target is a
 * UIElement.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace JaldeMex.BrandIdentity.Controls.Extensions
{
    [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", 
        Justification = "This type holds all the attached events and therefore cannot be marked as static.")]
    public class ControlEventExtensions
    {
        /// <summary>
        /// Represents the <see cref="FloatingActionButtonClickEvent"/> routed event.
        /// </summary>
        public static readonly RoutedEvent FloatingActionButtonClickEvent = EventManager.RegisterRoutedEvent("FloatingActionButtonClick",
                                                                                                             RoutingStrategy.Bubble,
                                                                                                             typeof(RoutedEventHandler),
                                                                                                             typeof(ControlEventExtensions));

        /// <summary>
        /// Represents the <see cref="ItemDoubleClickEvent"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ItemDoubleClickEvent = EventManager.RegisterRoutedEvent("ItemDoubleClick",
                                                                                                   RoutingStrategy.Bubble,
                                                                                                   typeof(RoutedEventHandler),
                                                                                                   typeof(ControlEventExtensions));


        /// <summary>
        /// Adds the <see cref="FrameworkElement.AddHandler"/> event handler for <see cref="FloatingActionButtonClickEvent"/>.
        /// </summary>
        /// <param name="dependencyObject">The <see cref="UIElement"/> containing the handler.</param>
        /// <param name="handler">The <see cref="RoutedEventHandler"/> to add.</param>
        public static void AddFloatingActionButtonClickHandler(DependencyObject dependencyObject, RoutedEventHandler handler)
        {
            // The as-cast means that a ContentElement or any other non-UIElement target gets no
            // handler and raises no error, so XAML that attaches the event to such an object is
            // silently ignored.
            UIElement element = dependencyObject as UIElement;
            if (element == null)
            {
                return;
            }

            // AddHandler is called without handledEventsToo, so this handler is skipped once an
            // element lower in the route marks the event as handled.
            element.AddHandler(FloatingActionButtonClickEvent, handler);
        }


        /// <summary>
        /// Removes the <see cref="FrameworkElement.AddHandler"/> event handler for <see cref="FloatingActionButtonClickEvent"/>.
        /// </summary>
        /// <param name="dependencyObject">The <see cref="UIElement"/> containing the handler.</param>
        /// <param name="handler">The <see cref="RoutedEventHandler"/> to remove.</param>
        public static void RemoveFloatingActionButtonClickHandler(DependencyObject dependencyObject, RoutedEventHandler handler)
        {
            UIElement element = dependencyObject as UIElement;
            if (element == null)
            {
                return;
            }

            // Removal must pass the same delegate instance that was added. Removing a delegate
            // that was never added leaves the element's handlers unchanged.
            element.RemoveHandler(FloatingActionButtonClickEvent, handler);
        }


        /// <summary>
        /// Adds the <see cref="FrameworkElement.AddHandler"/> event handler for <see cref="ItemDoubleClickEvent"/>.
        /// </summary>
        /// <param name="dependencyObject">The <see cref="UIElement"/> containing the handler.</param>
        /// <param name="handler">The <see cref="RoutedEventHandler"/> to add.</param>
        public static void AddItemDoubleClickHandler(DependencyObject dependencyObject, RoutedEventHandler handler)
        {
            UIElement element = dependencyObject as UIElement;
            if (element == null)
            {
                return;
            }

            // This follows the same pattern as the floating action button pair. The double-click
            // bubbles from the item that raised it, so a list container can handle it for every
            // item, and the handler runs only while the event is still unhandled.
            element.AddHandler(ItemDoubleClickEvent, handler);
        }


        /// <summary>
        /// Removes the <see cref="FrameworkElement.AddHandler"/> event handler for <see cref="ItemDoubleClickEvent"/>.
        /// </summary>
        /// <param name="dependencyObject">The <see cref="UIElement"/> containing the handler.</param>
        /// <param name="handler">The <see cref="RoutedEventHandler"/> to remove.</param>
        public static void RemoveItemDoubleClickHandler(DependencyObject dependencyObject, RoutedEventHandler handler)
        {
            UIElement element = dependencyObject as UIElement;
            if (element == null)
            {
                return;
            }

            element.RemoveHandler(ItemDoubleClickEvent, handler);
        }
    }
}
