/*
 * Carries any filter object along with a routed event, so handlers anywhere along the event route
 * can read the value the raiser supplied. The filter may be null and can still be replaced after
 * construction.
 */
using System.Windows;

namespace JaldeMex.BrandIdentity.Controls
{

    /// <summary>
    /// Modified event arguments to store filter when event is raised.
    /// </summary>
    public class FilterBarEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterBarEventArgs"/> class.
        /// </summary>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="filter">The filter.</param>
        public FilterBarEventArgs(RoutedEvent routedEvent, object filter) : base(routedEvent)
        {
            this.Filter = filter;
        }

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>The filter.</value>
        public object Filter { get; set; }
    }
}
