/*
 * Mirrors a TextBox's Text into the attached Password string and back, so the text can be bound
 * when Attach is true. Setting Attach to true subscribes a TextChanged handler, which copies Text
 * into Password between raising and clearing the private IsUpdating flag. The Password change
 * callback copies a new value into Text only while that flag is clear, so typing does not feed the
 * value back into the box. It detaches the handler during that copy, so setting Text raises no
 * echo.
 */
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    public static class PasswordHelper
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password",
                typeof(string), typeof(PasswordHelper),
                new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach",
                typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false, Attach));

        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordHelper));

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject d)
        {
            return (bool)d.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject d, bool value)
        {
            d.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var box = sender as TextBox;
            if (box == null) return;

            // only handle this event when the property is attached to a TextBox
            // and when the updating is done within the visual UI
            box.TextChanged -= box_PasswordChanged;
            // Example: typing makes Password "ab" while IsUpdating is true, so Text is left alone;
            // a view model setting "x" finds the flag clear and Text becomes "x".
            if (!GetIsUpdating(box))
            {
                box.Text = (string)e.NewValue;
            }

            // The handler is added back after every Password change, and the removal above keeps
            // it from being subscribed twice.
            box.TextChanged += box_PasswordChanged;
        }

        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var textBox = sender as TextBox;

            // stop if its not a textBox
            if (textBox == null) return;

            // Old true removes and new true adds, so repeated toggles never leave more than one
            // subscription from this path.
            if ((bool)(e.OldValue))
            {
                // remove event handlers
                textBox.TextChanged -= box_PasswordChanged;
            }

            // assign new ones if the new value is true
            if ((bool)(e.NewValue))
            {
                textBox.TextChanged += box_PasswordChanged;
            }
        }

        private static void box_PasswordChanged(object sender, TextChangedEventArgs e)
        {
            // set guard
            var textBox = sender as TextBox;
            if (textBox == null) return;

            // The flag must be raised before SetPassword, because the Password change callback
            // runs synchronously inside that call.
            SetIsUpdating(textBox, true);
            SetPassword(textBox, textBox.Text);
            SetIsUpdating(textBox, false);
        }
    }
}
