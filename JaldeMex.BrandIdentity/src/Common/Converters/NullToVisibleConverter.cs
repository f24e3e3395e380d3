/*
 * Shows an element only while its bound value is empty, giving the opposite result of the
 * collapsing converter for every input. Null, a whitespace-only string and an ICollection with a
 * Count of zero give Visible; any other value gives Collapsed.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JaldeMex.BrandIdentity.Common.Converters
{
    /// <summary>
    /// Converts the collection to Visibility.Visible if the collection is null or empty.
    /// </summary>
    public class NullToVisibleConverter : IValueConverter
    {
        /// <summary>
        /// Converts the value from Source to Target.
        /// </summary>
        /// <param name="value">The value to be converted. The incoming value will be a bool type</param>
        /// <param name="targetType">The required target type to convert.</param>
        /// <param name="parameter">And option parameter.</param>
        /// <param name="culture">The current culture information of the application.</param>
        /// <returns>Visibility.Visible when the value of incoming value is null; Visibility.Collapsed otherwise</returns>
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily",
                            Justification = "There is only in one place where this was casted additionally. This has been done to improve code readability.")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Collapsed is the starting value because a non-empty collection passes through its
            // branch without assigning anything.
            Visibility resultVisibility = Visibility.Collapsed;
            // This is null whenever value is not a string, so the whitespace test below applies
            // only to strings.
            string convertedString = value as string;

            if (value == null)
            {
                resultVisibility = Visibility.Visible;
            }
            else if(null != convertedString && convertedString.Trim().Length == 0)
            {
                // Whitespace-only strings such as "  " count as empty and show the element.
                resultVisibility = Visibility.Visible;
            }
            else if (value is ICollection)
            {
                // An array of length 0 shows the element, while an array with one item stays
                // Collapsed from the starting value.
                if (((ICollection)value).Count <= 0)
                {
                    resultVisibility = Visibility.Visible;
                }

            }
            else
            {
                // Any other value, such as a number or an enumerable that is not a collection,
                // keeps the element collapsed.
                resultVisibility = Visibility.Collapsed;
            }
            return resultVisibility;
        }

        /// <summary>
        /// Convers the value from Source to Target.
        /// </summary>
        /// <param name="value">The value to be converted. The incoming value will be a Visbility enumeration value, but not implemented here.</param>
        /// <param name="targetType">The required target type to convert.</param>
        /// <param name="parameter">And option parameter.</param>
        /// <param name="culture">The current culture information of the application.</param>
        /// <returns>A mirror image of the target value type.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writing back always throws, so bind one-way.
            throw new NotSupportedException("This method is not supported.");
        }
    }
}
