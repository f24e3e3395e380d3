/*
 * Shared helper for converters that turn a Visibility into a GridLength for row or column
 * definitions. Convert checks the value against a caller-supplied list of visibilities. With no
 * match the size is Auto; with a match, the parameter can turn the size into a star value such as
 * 5*. Subclasses implement IValueConverter and delegate to these methods.
 */
using System.Text.RegularExpressions;
using System.Windows;

namespace JaldeMex.BrandIdentity.Common.Converters
{
    /// <summary>
    /// Provides the conversion around <see cref="Visibility"/> to GridLength value. This class is useful for converters
    /// that are tightly focused on converting the Visibility to GridLength for ColumnDefinitions and RowDefinitions.
    /// </summary>
    public abstract class AbstractBaseGridLengthConverter
    {
        /// <summary>
        /// Group 1 captures the leading digits and group 2 the star. Match takes the first
        /// occurrence anywhere in the text, so "width 3*" yields "3" and "*".
        /// </summary>
        private static Regex starValueRegex = new Regex(@"(\d*)(\*)");

        /// <summary>
        /// Performs the conversion from a Visibility instance to a GridLength instance.
        /// </summary>
        /// <param name="value">The value coming from the binding source which is of type <see cref="Visibility"/>.</param>
        /// <param name="parameter">
        /// If specified, the value passed in this parameter must be of the pattern <c>\d*(\*)</c>. This parameter 
        /// indicates the proportion of the expanded GridLength value.
        /// 1. If the parameter value is <c>1*</c> or <c>*</c>, the resultant value would be <c>*</c>.
        /// 2. If the parameter value is <c>5*</c>, the resultant value would be <c>5*</c>.
        /// 3. Any other value passed as parameter will result in <c>Auto</c> value.
        /// 4. If parameter is not specified, the value is treated as <c>Auto</c>.
        /// </param>
        /// <param name="requiredVisibilityWhenTrue">
        /// The list of visibilities, one of which must be matched with the Visibility passed in the value.
        /// </param>
        /// <returns>A GridLength value whose value depends on the whether the incoming Visibility matches with the passed values or not.</returns>
        public System.Windows.GridLength Convert(object value, System.Type targetType, object parameter, params System.Windows.Visibility[] requiredVisibilityWhenTrue
                                                )
        {
            System.Windows.GridLength result = System.Windows.GridLength.Auto;
            // Unboxing throws if value is null or not a Visibility, so the binding source must
            // supply one.
            Visibility visibilityValue = (Visibility)value;
            string parameterValue = null;
            if (null != parameter)
            {
                parameterValue = parameter.ToString();
            }

            // The loop does not stop at the first match, but every match sets the same result, so
            // duplicates and list order do not change the outcome. An empty list always gives
            // Auto.
            foreach (Visibility visibilityToCheck in requiredVisibilityWhenTrue)
            {
                if (visibilityValue == visibilityToCheck)
                {
                    result = new System.Windows.GridLength(0, System.Windows.GridUnitType.Auto);
                    if (!string.IsNullOrEmpty(parameterValue))
                    {
                        // When nothing matches, the result stays Auto.
                        Match match = starValueRegex.Match(parameterValue);

                        double proportion = 1;
                        // The out argument replaces the default of 1. For "5*", group 1 is "5", so
                        // proportion becomes 5 and the result below is a 5-star length. A bare "*"
                        // has no digits and keeps the proportion 1.
                        if (match.Success && (match.Groups[1].Value.Length == 0 || double.TryParse(match.Groups[1].Value, out proportion)))
                        {
                            if (string.Compare(match.Groups[2].Value, "*", System.StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                result = new System.Windows.GridLength(proportion, System.Windows.GridUnitType.Star);
                            }
                            else
                            {
                                result = new System.Windows.GridLength(proportion, System.Windows.GridUnitType.Pixel);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Converts the GridLength, throws <see cref="System.NotSupportedException"/> when invoked.
        /// </summary>
        /// <param name="value">The GridLength value.</param>
        /// <param name="targetType">The type of Visibility.</param>
        /// <param name="parameter">Nothing.</param>
        public object ConvertBack(object value, System.Type targetType, object parameter)
        {
            // Writing a size back always fails, so only one-way bindings can use these converters.
            throw new System.NotSupportedException("This method is not supported.");
        }
    }
}
