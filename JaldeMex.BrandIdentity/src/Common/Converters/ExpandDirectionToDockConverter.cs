/*
 * Maps an ExpandDirection to a DockPanel Dock value. Left and Right keep their names, while Down
 * and Up map to the opposite edges, Top and Bottom. Only the source-to-target direction is
 * implemented.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace JaldeMex.BrandIdentity.Common.Converters
{
    /// <summary>
    /// Converts the direction from <see cref="ExpandDirection"/> to <see cref="Dock"/>.
    /// </summary>
    public class ExpandDirectionToDockConverter : IValueConverter
    {
        /// <summary>
        /// Converts the Expand Direction value to a Dock value.
        /// </summary>
        /// <param name="value">The incoming value from the binding of type <see cref="ExpandDirection"/>.</param>
        /// <param name="targetType">The type of the binding target property, nothing.</param>
        /// <param name="parameter">The expand direction to test against, Nothing</param>
        /// <param name="culture">The culture to represent the conversion, Nothing</param>
        /// <returns>The outgoing value to teh binding of type <see cref="Dock" /> value based on incoming value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Top is the fallback for any value outside the four named members, such as an integer
            // cast to ExpandDirection.
            Dock returnDirection = Dock.Top; // Specify top as default.
            // Unboxing throws if value is null or not an ExpandDirection, so the binding must
            // supply one.
            switch ((ExpandDirection)value)
            {
                case ExpandDirection.Down:
                    // Down maps to Top, so expanding downward puts the docked element on the top
                    // edge.
                    returnDirection = Dock.Top;
                    break;
                case ExpandDirection.Left:
                    // Left and Right map straight across to the same edge.
                    returnDirection = Dock.Left;
                    break;
                case ExpandDirection.Right:
                    returnDirection = Dock.Right;
                    break;
                case ExpandDirection.Up:
                    // Up maps to Bottom, mirroring the Down case.
                    returnDirection = Dock.Bottom;
                    break;
                default:
                    returnDirection = Dock.Top;
                    break;
            }
            return returnDirection;
        }

        /// <summary>
        /// Converts the Expand Direction value to a Dock value, throws NotSupported exception
        /// </summary>
        /// <param name="value">The incoming value from the binding of type <see cref="ExpandDirection"/>.</param>
        /// <param name="targetType">The type of the binding target property, nothing.</param>
        /// <param name="parameter">The expand direction to test against, Nothing</param>
        /// <param name="culture">The culture to represent the conversion, Nothing</param>
        /// <returns>The outgoing value to the binding of type <see cref="Dock" /> value based on incoming value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writing back through the binding always throws, so bind one-way.
            throw new NotSupportedException("This method is not supported.");
        }
    }
}
