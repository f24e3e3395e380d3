/*
 * Produces the colour complement of a bound Color or SolidColorBrush while keeping its alpha.
 * Invert works on the floating-point scRGB channels. Convert returns the same kind of object it
 * receives: a new brush for a brush, a Color for a Color, and null for anything else.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace JaldeMex.BrandIdentity.Common.Converters
{
    /// <summary>
    /// Converts the Color into invert color by subtracting 1.0 from all components like red, green and blue.
    /// </summary>
    public class InvertColorConverter : IValueConverter
    {
        /// <summary>
        /// Inverts the supplied color.
        /// </summary>
        /// <param name="originalColor">The original color to invert.</param>
        /// <returns>An inverted copy of the original color.</returns>
        public static Color Invert(Color originalColor)
        {
            // Each channel becomes 1 minus its scRGB value; for example, ScR 0.25 becomes 0.75.
            // ScA is copied, so opacity is kept. Setting the Sc channels also updates the byte R,
            // G and B values.
            return new Color
            {
                ScR = 1.0f - originalColor.ScR,
                ScG = 1.0f - originalColor.ScG,
                ScB = 1.0f - originalColor.ScB,
                ScA = originalColor.ScA
            };
        }


        /// <summary>
        /// Converts an <see cref="Color"/> into an inverted <see cref="Color"/> that can be binded with the target brush.
        /// </summary>
        /// <param name="value">The value to be converted. The incoming value will be a System.Nullable of bool type</param>
        /// <param name="targetType">The type of target which is defined by the binding, not implemented here.</param>
        /// <param name="parameter">An option parameter.</param>
        /// <param name="culture">The current culture information of the application.</param>
        /// <returns>Returns a instance of SolidColorBrush whose value is inverted version of Color.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily",
                            Justification = "There is only in one place where this was casted additionally. This has been done to improve code readability.")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null stays the result for null, for gradient or image brushes and for any other
            // type, so the target property then receives null.
            object convertedValue = null;
            // Check if the passed value is of type Solid Color Brush.
            if (value is SolidColorBrush)
            {
                // Create a clone of the brush with the inverted value.
                SolidColorBrush originalBrush = (SolidColorBrush)value;
                // Cloning gives an unfrozen copy, so the Color can be set even when the source
                // brush is frozen, and the original brush is left unchanged. Other brush settings,
                // such as Opacity, carry over to the copy.
                SolidColorBrush clonedBrush = originalBrush.Clone();
                clonedBrush.Color = Invert(originalBrush.Color);

                convertedValue = clonedBrush;
            }
            // Else, check the incoming value is of type Color then invert it and return the value.
            else if (value is Color)
            {
                // Color is a value type, so the inverted colour is a separate value and the source
                // is not affected.
                convertedValue = Invert((Color)value);
            }
            return convertedValue;
        }

        /// <summary>
        /// Front back conversion is not implemented or supported this converter, Hence this always throws <see cref="NotSupportedException"/>.
        /// </summary>
        /// <param name="value">The value which was returned from the converter after <see cref="Convert"/>. </param>
        /// <param name="targetType">The type to which the value needs to be <see cref="Convert"/>ed. </param>
        /// <param name="parameter">Option parameter</param>
        /// <param name="culture">The information around the current culture of the application.</param>
        /// <returns>An instance derived of type <see cref="SolidColorBrush"/> or <see cref="Color"/>.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writing back always throws, so bind one-way.
            throw new NotSupportedException("This method is not supported.");
        }
    }
}
