/*
 * Turns the wizard's page collection into a list of (index, metadata) pairs, one per page in
 * enumeration order. A step header can then show each page's position and its wizard page metadata
 * without holding the pages themselves. Conversion is one-way only.
 */
using JaldeMex.BrandIdentity.Controls.Extensions;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Windows;

using System.Windows.Data;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Converts items into a list of index and wizard page metadata pairs.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class ItemsToPlaceholderAndMetadataConverter : IValueConverter
    {
        /// <summary>
        /// Converts a source value to the specified target type for the binding engine to use.
        /// </summary>
        /// <param name="value">The source object.</param>
        /// <param name="targetType">The type of the target property, as a type reference (System.Type for Microsoft .NET, a TypeName helper struct for Visual C++ component extensions (C++/CX)).</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a collection: a null or non-enumerable value leaves items
            // null, and the loop below then throws NullReferenceException.
            IEnumerable items = value as IEnumerable;

            IList<Tuple<int, WizardPageMetadata>> zippedPage = new List<Tuple<int, WizardPageMetadata>>();

            int count = 0;
            // The counter follows enumeration order: three pages produce pairs numbered 0, 1 and
            // 2.
            foreach (var item in items)
            {
                // An item that isn't a DependencyObject reaches GetWizardPageMetadata as null
                // through the as cast.
                zippedPage.Add(new Tuple<int, WizardPageMetadata>(count, (item as DependencyObject).GetWizardPageMetadata()));

                count++;
            }

            // A new list is built on each conversion, so the target reflects changes in the source
            // collection only when the binding re-evaluates.
            return zippedPage;
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetType">The type of the target property, as a type reference (System.Type for Microsoft .NET, a TypeName helper struct for Visual C++ component extensions (C++/CX)).</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A Array of objects, which have been converted from the target value back to the source values.
        /// </returns>
        /// <exception cref="System.NotSupportedException">ConvertBack is not supported.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any attempt to write back through the binding throws, so it must be used one-way.
            throw new NotSupportedException("ConvertBack is not supported.");
        }
    }
}
