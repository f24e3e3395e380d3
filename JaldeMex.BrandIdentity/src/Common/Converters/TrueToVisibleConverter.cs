/*
 * Turns a bound bool into a Visibility: true shows the element, and anything else hides it. The
 * parameter chooses how it is hidden. A parameter that parses as true gives Hidden, which keeps
 * the layout space, while no parameter or any other parameter gives Collapsed, which frees it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JaldeMex.BrandIdentity.Common.Converters
{
    /// <summary>
    /// TrueToVisibleConverter converts a bool value (nullable also) to a mirrored Visibility value.
    /// Example: When the value is true, Visibility.Visible is returned.
    /// When the value is false, Visibility.Collapsed is returned. The default behavior can be changed through
    /// a parameter explained in Convert method.
    /// </summary>
    public class TrueToVisibleConverter : IValueConverter
    {
        /// <summary>
        /// Converts the value from Source to Target.
        /// </summary>
        /// <param name="value">The value to be converted. The incoming value will be a bool type</param>
        /// <param name="targetType">The required target type to convert.</param>
        /// <param name="parameter">And option parameter.</param>
        /// <param name="culture">The current culture information of the application.</param>
        /// <returns>A Visibility value of Visibility.Visible if the incoming value is true;
        /// Visibility.Hidden if the parameter type is false; Visibility.Collapsed otherwise.</returns>
        /// <remarks>
        /// The parameter takes only Boolean values, if the value of parameter cannot be parsed as Boolean,
        /// Visibility.Collapsed is returned. 
        /// If true is passed as parameter, Visibility.Hidden will be returned.
        /// If false is passed as parameter, Visibility.Collapsed will be returned.
        /// </remarks>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            bool result = false;
            if (null == value)
            {
                result = false;
            }

            // The as-cast yields null for any value that is not a bool, so the string "True" or
            // the int 1 is treated as false.
            bool? convertedValue = value as Nullable<bool>;

            if (null != value)
            {
                // For a null value this step is skipped, and result stays false.
                result = convertedValue.HasValue ? convertedValue.Value : false;
            }

            if (result)
            {
                // True gives Visible whatever the parameter says.
                visibility = Visibility.Visible;
            }
            else
            {

                // The parameter's text is trimmed first, so a whitespace-only parameter counts as
                // absent and yields Collapsed.
                if (parameter != null && !string.IsNullOrEmpty(parameter.ToString()?.Trim()) )
                {
                    bool hidden;
                    // Both conditions are needed. "True" or "true" parses to true and gives
                    // Hidden, "False" parses but is false and gives Collapsed, and "yes" fails to
                    // parse and gives Collapsed.
                    visibility = bool.TryParse(parameter.ToString().Trim(), out hidden) && hidden ? Visibility.Hidden : Visibility.Collapsed;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }
            }

            return visibility;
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
