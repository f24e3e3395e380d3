/*
 * Holds a wizard page's label, step number and icon glyph as dependency properties, so XAML can
 * set them and bindings can track changes. Each CLR property only forwards to GetValue or
 * SetValue, so the registered property is the single store, and values set by styles or bindings
 * show through the wrapper.
 */
using System.Windows;

namespace JaldeMex.BrandIdentity.Controls.Extensions
{
    /// <summary>
    /// Represents the XAML metadata of a wizard page
    /// </summary>
    public class WizardPageMetadata :
        DependencyObject
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(WizardPageMetadata));

        public string Label
        {
            get
            {
                return (string)GetValue(LabelProperty);
            }
            set
            {
                SetValue(LabelProperty, value);
            }
        }

        /// <summary>
        /// Step starts at 1 when it is never set. No coerce or validate callback is registered, so
        /// 0 or negative numbers are stored as given.
        /// </summary>
        public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(int), typeof(WizardPageMetadata), new PropertyMetadata(1));

        public int Step
        {
            get
            {
                return (int)GetValue(StepProperty);
            }
            set
            {
                SetValue(StepProperty, value);
            }
        }

        public static readonly DependencyProperty FontIconProperty = DependencyProperty.Register("FontIcon", typeof(string), typeof(WizardPageMetadata));

        public string FontIcon
        {
            get
            {
                return (string)GetValue(FontIconProperty);
            }
            set
            {
                SetValue(FontIconProperty, value);
            }
        }
    }
}
