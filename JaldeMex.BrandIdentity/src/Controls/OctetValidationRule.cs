/*
 * Checks a bound text value as a decimal octet: empty or null input passes, otherwise it must
 * parse as an integer within Minimum..Maximum, by default 0 to 255, and a failure carries Message
 * or a generated range text.
 */
using System;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls
{
    public class OctetValidationRule : ValidationRule
    {
        public OctetValidationRule()
        {
            ValidatesOnTargetUpdated = true;
            Minimum = 0;
            Maximum = 255;
        }

        public int Minimum
        {
            get;
            set;
        }

        public int Maximum
        {
            get;
            set;
        }

        public String Message
        {
            get;
            set;
        }

        public override ValidationResult Validate( object value,
                                                   System.Globalization.CultureInfo cultureInfo )
        {
            bool result = false;

            // Empty input counts as valid, so a blank field raises no error.
            if ( string.IsNullOrEmpty( value?.ToString() ) )
            {
                result = true;
            }
            else
            {
                // Decimal parse: "256" parses but fails the range, "-1" fails Minimum, and text
                // beyond int range such as "99999999999" fails here.
                if ( int.TryParse( value?.ToString(),
                                   out int octetValue ) )
                {
                    if ( ( octetValue >= Minimum ) && ( octetValue <= Maximum ) )
                    {
                        result = true;
                    }
                }
            }

            return new ValidationResult( result,
                                         result
                                             ? null
                                             : Message ?? $"Octet should be between " +
                                                          $"{Minimum} and {Maximum}" );
        }
    }
}
