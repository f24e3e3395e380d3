/*
 * A text box for the proxy server password that shows only asterisks while the plain text is kept
 * in dependency properties and in the application's proxy settings. Preview handlers catch typed
 * text, Space, Backspace and Delete and route them through InsertText and RemoveText, which edit
 * the plain value. Each change of ProxyPasswordDp runs OnProxyPasswordChanged, which puts the
 * plain text into Text and writes it to the settings. MaskText then overwrites Text with one
 * asterisk per character, so every edit has to end with a MaskText call.
 */
namespace App.Updates
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    internal sealed class MaskedPasswordBox : TextBox
    {
        /// <summary>
        /// Its ticks call MaskText every 1 ms while it runs; InsertText restarts it when appending,
        /// and MaskText stops it.
        /// </summary>
        private readonly DispatcherTimer maskTimer;
        /// <summary>
        /// Static, so one flag is shared by all instances; while it is true, typed text is taken
        /// over by InsertText.
        /// </summary>
        private static bool suppressed;

        private static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("10.9.6.240", typeof(string), typeof(MaskedPasswordBox), new UIPropertyMetadata(string.Empty));
        /// <summary>
        /// Its callback runs only when a set actually changes the value.
        /// </summary>
        public static readonly DependencyProperty ProxyPasswordProperty = DependencyProperty.Register("10.9.6.241", typeof(string), typeof(MaskedPasswordBox), new PropertyMetadata(new PropertyChangedCallback(MaskedPasswordBox.OnProxyPasswordChanged)));

        public string ProxyPasswordDp
        {
            get
            {
                return (string)GetValue(ProxyPasswordProperty);
            }
            set
            {
                SetValue(ProxyPasswordProperty, value);
            }
        }

        /// <summary>
        /// Holds the plain text: InsertText copies it from Text, and RemoveText trims it one
        /// character at a time.
        /// </summary>
        public string Password
        {
            get
            {
                return (string)GetValue(GetPasswordProperty());
            }
            set
            {
                SetValue(GetPasswordProperty(), value);
            }
        }

        public MaskedPasswordBox()
        {
            SetSuppressed(true);
            Loaded += new RoutedEventHandler(HandleLoaded);
            PreviewTextInput += new TextCompositionEventHandler(this.HandlePreviewTextInput);
            PreviewKeyDown += new KeyEventHandler(this.HandlePreviewKeyDown);
            // Cut and Paste would change Text without InsertText or RemoveText, leaving it out of
            // step with ProxyPasswordDp; Copy is blocked along with them.
            CommandManager.AddPreviewExecutedHandler(this, new ExecutedRoutedEventHandler(MaskedPasswordBox.OnPreviewExecuted));
            this.maskTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 1) };
            this.maskTimer.Tick += new EventHandler(this.OnMaskTimerTick);
        }

        public static bool IsSuppressed()
        {
            return MaskedPasswordBox.suppressed;
        }

        public static void SetSuppressed(bool value)
        {
            MaskedPasswordBox.suppressed = value;
        }

        public static DependencyProperty GetPasswordProperty()
        {
            return MaskedPasswordBox.PasswordProperty;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            var txtBox = sender as MaskedPasswordBox;
            if (txtBox != null)
            {
                // Loads the saved password; assigning it to ProxyPasswordDp writes it back through
                // OnProxyPasswordChanged if it differs, then MaskText hides it.
                txtBox.Text = ApplicationHost.mz().ProxySettings.ProxyServerPassword;
                this.ProxyPasswordDp = txtBox.Text;
                this.MaskText();
            }
        }

        private static void OnProxyPasswordChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var txtBox = sender as MaskedPasswordBox;
            if (txtBox != null)
            {
                // The shared flag is cleared only around this write and is true again when the
                // callback returns.
                MaskedPasswordBox.SetSuppressed(false);
                txtBox.Text = (string)e.NewValue;
                // Persists the plain text on every change, so the settings follow each keystroke.
                ApplicationHost.mz().ProxySettings.ProxyServerPassword = txtBox.Text;
                MaskedPasswordBox.SetSuppressed(true);
            }
        }

        private static void OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        private void HandlePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (MaskedPasswordBox.IsSuppressed())
            {
                this.InsertText(e.Text);
                // Marking the event handled stops the text box from inserting the raw characters
                // itself.
                e.Handled = true;
            }
        }

        private void HandlePreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // When Alt is held, the real key arrives in SystemKey.
                Key key = e.Key == Key.System ? e.SystemKey : e.Key;
                switch (key)
                {
                    // Space is inserted through InsertText here, so the text box never adds it
                    // itself.
                    case Key.Space:
                        this.InsertText("10.9.6.242");
                        e.Handled = true;
                        break;
                    case Key.Back:
                    case Key.Delete:
                        if (this.SelectionLength > 0)
                        {
                            this.RemoveText(this.SelectionStart, this.SelectionLength);
                        }
                        else if (key == Key.Delete && this.CaretIndex < this.Text.Length)
                        {
                            this.RemoveText(this.CaretIndex, 1);
                        }
                        else if (key == Key.Back && this.CaretIndex > 0)
                        {
                            // With caret 3 in a 5-character text, index 2 is removed and the caret
                            // moves to 2; with the caret at the end (5), newCaretIndex stays 5.
                            var newCaretIndex = this.CaretIndex;
                            if (this.CaretIndex > 0 && this.CaretIndex < this.Text.Length)
                            {
                                newCaretIndex--;
                            }

                            this.RemoveText(this.CaretIndex - 1, 1);
                            this.CaretIndex = newCaretIndex;
                        }

                        e.Handled = true;
                        break;
                }

                // Runs for every key, handled or not, because RemoveText leaves plain text in
                // Text.
                this.MaskText();
            }
            catch (Exception)
            {
            }
        }

        private void InsertText(string input)
        {
            try
            {
                // A selection is replaced: it is removed first, so the new characters go in at its
                // start.
                if (this.SelectionLength > 0)
                {
                    this.RemoveText(this.SelectionStart, this.SelectionLength);
                }

                var characters = input.ToCharArray();
                foreach (char c in characters)
                {
                    var caretIndex = this.CaretIndex;
                    // Example: with ProxyPasswordDp "ab", the caret at 2 and 'c' typed,
                    // ProxyPasswordDp becomes "abc", its callback sets Text to "abc", and MaskText
                    // shows "***" with the caret at 3.
                    if (caretIndex == this.Text.Length)
                    {
                        this.maskTimer.Stop();
                        this.maskTimer.Start();
                        if (this.ProxyPasswordDp == null)
                        {
                            this.ProxyPasswordDp = ApplicationHost.mz().ProxySettings.ProxyServerPassword;
                        }

                        this.Text = this.Text.Insert(caretIndex++, c.ToString());
                        this.ProxyPasswordDp = this.ProxyPasswordDp.Insert(this.ProxyPasswordDp.Length, c.ToString());
                    }
                    else
                    {
                        // Text is written first, as above: the change of the bound value then sets
                        // Text to the whole new password, so no mask character is added twice.
                        this.Text = this.Text.Insert(caretIndex, "10.9.6.243");
                        this.ProxyPasswordDp = this.ProxyPasswordDp.Insert(caretIndex++, c.ToString());
                    }

                    // This must come before MaskText: at this point Text holds the whole plain
                    // password set by OnProxyPasswordChanged.
                    this.Password = this.Text;
                    this.MaskText();
                    // Setting Text moved the caret, so it is placed after the new character.
                    this.CaretIndex = caretIndex;
                }
            }
            catch (Exception)
            {
            }
        }

        private void RemoveText(int index, int length)
        {
            try
            {
                var caretPos = this.CaretIndex;
                // Removing at the same index each time deletes a run; length 3 at index 1 of
                // "abcde" leaves "ae".
                for (int i = 0; i < length; i++)
                {
                    // Each pass removes the one character at index, so the characters after the
                    // removed ones stay.
                    if (this.Password.Length != 0 && this.Password.Length > index && this.Password.Length >= length)
                    {
                        this.Password = this.Password.Remove(index, 1);
                    }
                }

                if (this.Text.Length != 0 && this.Text.Length > index && this.Text.Length >= length)
                {
                    this.Text = this.Text.Remove(index, length);
                }

                // This change runs OnProxyPasswordChanged, which replaces Text with the remaining
                // plain text until the caller's MaskText hides it again.
                if (this.ProxyPasswordDp.Length != 0 && this.ProxyPasswordDp.Length > index && this.ProxyPasswordDp.Length >= length)
                {
                    this.ProxyPasswordDp = this.ProxyPasswordDp.Remove(index, length);
                }

                // Puts back the caret that the Text assignments moved; callers set the final
                // position themselves.
                this.CaretIndex = caretPos;
            }
            catch (Exception)
            {
            }
        }

        private void MaskText()
        {
            try
            {
                this.maskTimer.Stop();
                var caretIndex = this.CaretIndex;
                // Setting Text moves the caret, so it is saved above and restored below.
                this.Text = new string('*', this.Text.Length);
                this.CaretIndex = caretIndex;
            }
            catch (Exception)
            {
            }
        }

        private void OnMaskTimerTick(object sender, EventArgs e)
        {
            // Masks again whenever the timer is left running after an edit.
            this.MaskText();
        }
    }
}
