/*
 * Collapses an element when its bound value is empty and shows it otherwise. Empty means null, a
 * string of only whitespace, or an ICollection whose Count is zero. Every other value, including
 * numbers, non-empty strings and enumerables that are not an ICollection, gives Visible, and
 * Hidden is never returned.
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
    /// Converts the collection to Visibility.Collapsed if the collection is null or empty.
    /// </summary>
    public class NullToCollapsedConverter : IValueConverter
    {
        /// <summary>
        /// Converts the value from Source to Target.
        /// </summary>
        /// <param name="value">The value to be converted. The incoming value will be a bool type</param>
        /// <param name="targetType">The required target type to convert.</param>
        /// <param name="parameter">And option parameter.</param>
        /// <param name="culture">The current culture information of the application.</param>
        /// <returns>Visibility.Collapsed when the value of incoming value is 
        /// List is either null or empty; Visibility.Visible otherwise</returns>
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily",
                            Justification = "There is only in one place where this was casted additionally. This has been done to improve code readability.")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility resultVisibility = Visibility.Visible;
            if (value == null)
            {
                resultVisibility = Visibility.Collapsed;
            }
            else
            {
                // Both casts are tried at once because a string is not an ICollection, so at most
                // one of them is non-null.
                string convertedString = value as string;
                ICollection collection = value as ICollection;
                // Trim makes whitespace count as empty: "  " collapses the element, while " a "
                // keeps it visible.
                if (null != convertedString && convertedString.Trim().Length == 0)
                {
                    resultVisibility = Visibility.Collapsed;
                }
                else if (null != collection && collection.Count <= 0)
                {
                    // An empty list or array collapses the element; a single item makes it
                    // visible.
                    resultVisibility = Visibility.Collapsed;
                }
                else
                {
                    // A lazily evaluated sequence that is not an ICollection reaches this branch
                    // even when it has no items, because its count is never checked.
                    resultVisibility = Visibility.Visible;
                }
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
            // Visibility cannot be turned back into a value, so writing back always throws.
            throw new NotSupportedException("This method is not supported.");
        }
    }
}
