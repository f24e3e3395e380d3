/*
 * Sizes a grid row or column to zero while its bound Visibility is Collapsed or Hidden; otherwise
 * the inherited helper reads the size from the converter parameter. For example, Visible with
 * parameter 3* gives a 3-star size, Visible with no parameter gives Auto, and Collapsed gives 0
 * pixels whatever the parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JaldeMex.BrandIdentity.Common.Converters
{
    /// <summary>
    /// Converts the Visibility.Collapsed and Visibility.Hidden to a zero GridLength value,
    /// else to the GridLength given by the parameter.
    /// </summary>
    public class CollapsedToGridLengthZeroConverter : AbstractBaseGridLengthConverter, IValueConverter
    {
        /// <summary>
        /// Converts the Visibility to a System.Windows.GridLength based on whether the incoming value is
        /// Visible or Collapsed.
        /// </summary>
        /// <param name="value">A Visibility value comming from the source object.</param>
        /// <param name="targetType">Specifies the type of value to be returned from the converter.</param>
        /// <param name="parameter">An optional parameter which takes format of "nn*" where 'nn' is the value to be applied when it is *.</param>
        /// <param name="culture">Specifies the type culture information which cannot be null.</param>
        /// <returns>A zero System.Windows.GridLength when the incoming value was Collapsed or Hidden; else the
        /// GridLength given by the parameter.</returns>
        public object Convert(object value, Type targetType, 
                              object parameter, CultureInfo culture)
        {
            System.Windows.GridLength result = System.Windows.GridLength.Auto;
            // Unboxing throws for null or for a value that is not a Visibility.
            Visibility currentVisibility = (Visibility)value;

            if (currentVisibility == Visibility.Collapsed ||
                currentVisibility == Visibility.Hidden)
            {
                // A zero pixel length removes the row or column completely, unlike Auto, which
                // would still size to its content.
                result = new System.Windows.GridLength(0, System.Windows.GridUnitType.Pixel);
            }
            else
            {
                // The trailing Visibility argument makes the compiler choose the inherited params
                // overload rather than this four-argument method. As a result, only Visible counts
                // as a match, and the parameter decides the size.
                result = Convert(value, targetType, parameter, Visibility.Visible);
            }
            return result;
        }

        /// <summary>
        /// Converts the value back, which is not supported and throws <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="value">The value to be converted. The incoming value will be a GridLength</param>
        /// <param name="targetType">The required target type to convert.</param>
        /// <param name="parameter">And option parameter.</param>
        /// <param name="culture">The current culture information of the application.</param>
        public object ConvertBack(object value, System.Type targetType, 
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            // Delegates to the base method, which always throws NotSupportedException.
            return ConvertBack(value, targetType, parameter);
        }
    }
}
