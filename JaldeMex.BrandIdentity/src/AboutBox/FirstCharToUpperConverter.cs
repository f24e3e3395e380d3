using System;
using System.Globalization;
using System.Windows.Data;

namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// Converts a text to the same text with its first character in upper case, e.g. a culture's
    /// native name "deutsch (Deutschland)" to "Deutsch (Deutschland)".
    /// </summary>
    public class FirstCharToUpperConverter : IValueConverter
    {
        /// <summary>
        /// Returns the text with its first character in upper case; null and empty text are
        /// returned as they are.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The converted text.</returns>
        public static string FirstCharToUpper(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return char.ToUpper(text[0], CultureInfo.CurrentCulture) + text.Substring(1);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FirstCharToUpper(value as string);
        }

        /// <summary>
        /// Unsupported operation
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("ConvertBack is not supported.");
        }
    }
}
