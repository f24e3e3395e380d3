using System;
using System.Globalization;
using System.Windows.Data;

namespace JaldeMex.BrandIdentity.Common.Converters
{

    /// <summary>
    /// This class implement IMultiValueConverter interface.<br/>
    /// Converts <c>Dimension Panel Size</c> and <c>Frameworkelement Size</c> to corresponding sizes require to draw
    /// wireframe in different dimensions.<br/>
    /// Input values:<br/>
    /// 0 - <c>Dimension Panel Size</c>.<br/>
    /// 1 - <c>Frameworkelement Size</c>.<br/>
    /// 2 - width or height<br/>
    /// </summary>
    public class WireframeDimensionControlSizeConverter : IMultiValueConverter
    {
        internal const double AddOnHeight = 21D;

        internal const double AddOnWidth = 21D;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var panelSize = (double)values[0];
            var size = (double)values[1];

            if ((string)values[2] == "Width")
            {
                return panelSize + AddOnWidth;
            }
            else
            {
                return size + AddOnHeight;
            }
        }

        /// <summary>
        /// Unsupported operation
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Xaml string to object conversion is not supported.");
        }
    }
}
