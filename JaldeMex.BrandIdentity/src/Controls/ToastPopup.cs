/*
 * A popup that shows a toast with a slide animation and closes itself once the toast inside it
 * reports that it was dismissed. Each time the popup opens, it subscribes to the child toast's
 * Dismissed event, and the handler sets IsOpen to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Class that builds the popup which displays a toast message.
    /// </summary>
    /// <para><img src="../images/controls/ToastMessage/ToastMessageSample.gif"/></para>
    /// <para><img src="../images/controls/ToastMessage/ToastPopup.png"/></para>
    public class ToastPopup : Popup
    {
        /// <summary>
        /// Initializes static members of the <see cref="T:ToastPopup"/> class.
        /// </summary>
        static ToastPopup()
        {
            // Points default style lookup at the style keyed by typeof(ToastPopup) instead of
            // Popup's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToastPopup), new FrameworkPropertyMetadata(typeof(ToastPopup)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ToastPopup"/> class.
        /// </summary>
        public ToastPopup()
        {
            // A Popup only plays its PopupAnimation when AllowsTransparency is true, so the slide
            // set below depends on this line.
            AllowsTransparency = true;

            PopupAnimation = PopupAnimation.Slide;
        }

        /// <summary>
        /// Raises the Opened event and closes the popup when the contained toast is dismissed.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            // Only a Toast child is hooked; a popup holding any other child stays open until
            // IsOpen is cleared elsewhere. The subscription runs on every opening, so the handler
            // of an earlier opening is removed first.
            if (Child is Toast)
            {
                ((Toast)Child).Dismissed -= this.OnToastDismissed;
                ((Toast)Child).Dismissed += this.OnToastDismissed;
            }
        }

        private void OnToastDismissed(object sender, EventArgs e)
        {
            // Clearing IsOpen closes the popup through its normal closing path, which also plays
            // the close animation.
            this.IsOpen = false;
        }
    }
}
