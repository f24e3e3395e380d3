/*
 * Declares the attached properties that the controls read from the element they work on: the
 * floating action button's type and custom style, which FABFactory reads off the adorned items
 * control, and a wizard page's metadata, which ItemsToPlaceholderAndMetadataConverter reads off
 * each page. The getters are extension methods, so callers write element.GetXxx().
 */
using System.Windows;

namespace JaldeMex.BrandIdentity.Controls.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Represents the FloatingActionButtonType attached property; Add when it is never set.
        /// </summary>
        public static readonly DependencyProperty FloatingActionButtonTypeProperty = DependencyProperty.RegisterAttached("FloatingActionButtonType",
                                                                                                                          typeof(FABType),
                                                                                                                          typeof(ControlExtensions),
                                                                                                                          new PropertyMetadata(FABType.Add));

        /// <summary>
        /// Represents the FloatingActionButtonCustomStyle attached property, used when the type is Custom.
        /// </summary>
        public static readonly DependencyProperty FloatingActionButtonCustomStyleProperty = DependencyProperty.RegisterAttached("FloatingActionButtonCustomStyle",
                                                                                                                                typeof(Style),
                                                                                                                                typeof(ControlExtensions),
                                                                                                                                new PropertyMetadata(null));

        /// <summary>
        /// Represents the WizardPageMetadata attached property of a wizard page.
        /// </summary>
        public static readonly DependencyProperty WizardPageMetadataProperty = DependencyProperty.RegisterAttached("WizardPageMetadata",
                                                                                                                   typeof(WizardPageMetadata),
                                                                                                                   typeof(ControlExtensions),
                                                                                                                   new PropertyMetadata(null));

        public static FABType GetFloatingActionButtonType(this DependencyObject element)
        {
            return (FABType)element.GetValue(FloatingActionButtonTypeProperty);
        }

        public static void SetFloatingActionButtonType(this DependencyObject element, FABType value)
        {
            element.SetValue(FloatingActionButtonTypeProperty, value);
        }

        public static Style GetFloatingActionButtonCustomStyle(this DependencyObject element)
        {
            return (Style)element.GetValue(FloatingActionButtonCustomStyleProperty);
        }

        public static void SetFloatingActionButtonCustomStyle(this DependencyObject element, Style value)
        {
            element.SetValue(FloatingActionButtonCustomStyleProperty, value);
        }

        public static WizardPageMetadata GetWizardPageMetadata(this DependencyObject element)
        {
            return (WizardPageMetadata)element.GetValue(WizardPageMetadataProperty);
        }

        public static void SetWizardPageMetadata(this DependencyObject element, WizardPageMetadata value)
        {
            element.SetValue(WizardPageMetadataProperty, value);
        }
    }
}
