/*
 * Keeps a read-only attached flag on every TextBlock that tells whether its text is currently
 * shown trimmed. The static constructor registers one class-wide SizeChanged handler, so each
 * resize recomputes the flag. With TextTrimming set to None the flag is cleared at once. Otherwise
 * a check runs synchronously on the block's dispatcher at DataBind priority. It reads the block's
 * private _cachedDisplayChars field by reflection and reports trimming when that field holds the
 * ellipsis character. An inheritable AutomaticToolTipEnabled attached property, true by default,
 * sits alongside.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace JaldeMex.SoftwareUpdate
{
    public static class TextBlockService
    {
        static TextBlockService()
        {
            // The final true makes the handler run even for SizeChanged events another handler has
            // already marked handled, so no resize of any TextBlock is skipped.
            EventManager.RegisterClassHandler(typeof (TextBlock), FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(OnTextBlockSizeChanged), true);
        }

        // Key needed to set read-only property.
        private static readonly DependencyPropertyKey IsTextTrimmedPropertyKey = DependencyProperty.RegisterAttachedReadOnly("IsTextTrimmed", typeof (bool), typeof (TextBlockService), new PropertyMetadata(false));

        /// <summary>
        /// Public read-only view of the flag; only this class can set it, through
        /// IsTextTrimmedPropertyKey.
        /// </summary>
        public static readonly DependencyProperty IsTextTrimmedProperty = IsTextTrimmedPropertyKey.DependencyProperty;

        /// <summary>
        /// Only this class writes the flag, through its key; bindings and triggers read it through
        /// this getter.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof (TextBlock))]
        public static bool GetIsTextTrimmed(TextBlock target)
        {
            return (bool)target.GetValue(IsTextTrimmedProperty);
        }

        /// <summary>
        /// Inherits lets a value set on a container reach every descendant TextBlock without
        /// setting it on each one.
        /// </summary>
        public static readonly DependencyProperty AutomaticToolTipEnabledProperty =
            DependencyProperty.RegisterAttached("AutomaticToolTipEnabled",
                typeof(bool), typeof(TextBlockService),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

        [AttachedPropertyBrowsableForType(typeof(DependencyObject))]
        public static bool GetAutomaticToolTipEnabled(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return (bool)element.GetValue(AutomaticToolTipEnabledProperty);
        }

        public static void SetAutomaticToolTipEnabled(DependencyObject element, bool value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            element.SetValue(AutomaticToolTipEnabledProperty, value);
        }

        /// <summary>
        /// Adapter from the routed-event signature to the single-argument overload below.
        /// </summary>
        private static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnTextBlockSizeChanged(sender);
        }

        private static void OnTextBlockSizeChanged(object sender)
        {
            var textBlock = sender as TextBlock;
            if (textBlock == null)
                return;

            // Without trimming the text cannot end in an inserted ellipsis, so the flag is cleared
            // and the costlier check is skipped.
            if (textBlock.TextTrimming == TextTrimming.None)
            {
                textBlock.SetValue(IsTextTrimmedPropertyKey, false);
                return;
            }

            // Invoke blocks until the predicate has run on the dispatcher thread and returns its
            // bool boxed as object, which SetValue accepts as is.
            var isTextTrimmed = textBlock.Dispatcher.Invoke(
                new TextTrimmedPredicate(IsTextTrimmed), DispatcherPriority.DataBind, textBlock);

            textBlock.SetValue(IsTextTrimmedPropertyKey, isTextTrimmed);
        }

        private static bool IsTextTrimmed(TextBlock textBlock)
        {
            // Before arrange the display characters may not match the new size, so the previous
            // flag is kept rather than recomputed.
            if (!textBlock.IsArrangeValid)
                return GetIsTextTrimmed(textBlock);

            var typeface = new Typeface(
                textBlock.FontFamily,
                textBlock.FontStyle,
                textBlock.FontWeight,
                textBlock.FontStretch);

            var formattedText = new FormattedText(
                textBlock.Text,
                System.Threading.Thread.CurrentThread.CurrentCulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground);

            formattedText.MaxTextWidth = textBlock.ActualWidth;
            var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            // If the field is not found the block counts as not trimmed; otherwise the field's
            // text is searched for the ellipsis character.
            FieldInfo cachedDisplayChars = textBlock.GetType().GetField("_cachedDisplayChars", flags);
            return cachedDisplayChars != null && cachedDisplayChars.GetValue(textBlock).ToString().Contains("…");
        }

        /// <summary>
        /// Typed delegate so the check can be passed to Dispatcher.Invoke together with its
        /// TextBlock argument.
        /// </summary>
        public delegate bool TextTrimmedPredicate(TextBlock textBlock);
    }
}
