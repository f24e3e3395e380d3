/*
 * Checks a bound text value as a hexadecimal group: empty or null input passes, otherwise the text
 * must parse as hex and fall within Minimum..Maximum, and a failure carries Message or a generated
 * range text.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls
{
    public class GroupValidationRule : ValidationRule
    {
        public GroupValidationRule()
        {
            // Also runs the check when the bound source pushes a value into the target, not only
            // on user edits.
            ValidatesOnTargetUpdated = true;
            Minimum = 0;
            Maximum = 0xFFFF;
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

            if ( string.IsNullOrEmpty( value?.ToString() ) )
            {
                result = true;
            }
            else
            {
                // HexNumber takes digits without a 0x prefix, so "FFFF" gives 65535 and passes
                // while "0xFF" fails to parse; "FFFFFFFF" wraps to -1 and then fails the range
                // check.
                if ( int.TryParse( value?.ToString(),
                                   NumberStyles.HexNumber,
                                   CultureInfo.CurrentCulture,
                                   out int groupValue ) )
                {
                    if ( ( groupValue >= Minimum ) && ( groupValue <= Maximum ) )
                    {
                        result = true;
                    }
                }
            }

            return new ValidationResult( result,
                                         result
                                             ? null
                                             : Message ?? $"Group should be between " +
                                                          $"{Minimum} and " +
                                                          $"{Maximum}" );
        }
    }
}
