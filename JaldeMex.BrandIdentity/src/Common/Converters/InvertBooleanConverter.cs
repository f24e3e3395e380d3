/*
 * Negates a bound bool in both directions, so a two-way binding round-trips: a true source shows
 * as false, and false written back from the target is stored as true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JaldeMex.BrandIdentity.Common.Converters
{
    /// <summary>
    /// Inverts the value of a bool which is input to the binding and returns it back in terms of that bool value to be used
    /// on the UI.
    /// Useful when we need to trigger a Hidden/Collapsed or Visible behaviors for Visbility property on the controls.
    /// </summary>
    public class InvertBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Converts the value from Source to Target.
        /// </summary>
        /// <param name="value">The value to be converted. The incoming value will be a System.Nullable of bool type</param>
        /// <param name="targetType">The required target type to convert.</param>
        /// <param name="parameter">And option parameter.</param>
        /// <param name="culture">The current culture information of the application.</param>
        /// <returns>Returns a boolean value which is input to boolean of given value 
        /// so that it can be used apropriately on the UI.</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False is the fallback for null, so a null source converts to true.
            bool returnValue = false;
            if (null != value)
            {
                // The cast throws for any non-null value that is not a bool, such as the string
                // "true".
                returnValue = (bool)value;
            }
            // The result is always a boxed bool, whatever targetType asks for.
            return !returnValue;
        }

        /// <summary>
        /// Convers the value from Source to Target. 
        /// </summary>
        /// <param name="value">The value to be converted. The incoming value will be a System.Nullable of bool type</param>
        /// <param name="targetType">The required target type to convert. Not implemented here.</param>
        /// <param name="parameter">And option parameter.</param>
        /// <param name="culture">The current culture information of the application.</param>
        /// <returns>Returns a boolean value which is input to boolean of given value 
        /// so that it can be used apropriately on the UI</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack repeats the same logic because negation is its own inverse. A null
            // target value is written back as true.
            bool returnValue = false;
            if (null != value)
            {
                // The same cast rule holds here: only a boxed bool or null is accepted.
                returnValue = (bool)value;
            }
            return !returnValue;
        }
    }
}
