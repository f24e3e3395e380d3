/*
 * Holds the shared logic for marking wizard steps: given an item index and the current step index,
 * it returns a bool. Depending on a flag, the bool says whether the item is the current step or a
 * step already passed. The signatures mirror IMultiValueConverter, so a multi-value converter can
 * forward its Convert and ConvertBack here.
 */
using System;
using System.Globalization;
using System.Windows;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Converters items between types.
    /// </summary>
    public static class ItemConverterHelper
    {
        /// <summary>
        /// Convert items for wizard.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="isItemIsIndex">if set to <c>true</c> compare item with index object; otherwise compare item with object type.</param>
        /// <returns>
        /// The result of the convert function.
        /// </returns>
        public static object Convert(object[] values, Type targetType, object parameter, CultureInfo culture, bool isItemIsIndex = false)
        {
            bool isCurrent = false;
            // While the second binding hasn't resolved, WPF passes DependencyProperty.UnsetValue;
            // the method then returns false instead of failing the int cast.
            if (values[1] != DependencyProperty.UnsetValue)
            {
                // values[0] must be the item's index and values[1] the current index, both boxed
                // ints; any other type throws InvalidCastException.
                int itemIndex = (int)values[0];
                int currentItemIndex = (int)values[1];
                // With the flag set, only the item at the current index is true: with current
                // index 2, item 2 gives true and item 1 gives false.
                if (isItemIsIndex)
                {
                    if (itemIndex == currentItemIndex)
                    {
                        isCurrent = true;
                    }
                }
                else if (itemIndex < currentItemIndex)
                {
                    // Otherwise every item before the current one is true and the current one
                    // itself is false: with current index 2, items 0 and 1 give true and item 2
                    // gives false.
                    isCurrent = true;
                }
            }

            return isCurrent;
        }

        /// <summary>
        /// Convert back isn't supported.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Will never return, ConvertBack isn't supported.
        /// </returns>
        /// <exception cref="System.NotSupportedException">ConvertBack is not supported.</exception>
        public static object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Any attempt to push a value back through the binding throws, so bindings that use
            // this must be one-way.
            throw new NotSupportedException("ConvertBack is not supported.");
        }
    }
}
