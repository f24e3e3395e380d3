using System;

namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// Carries the view that a view of the about box asks to be shown next.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationEventArgs"/> class.
        /// </summary>
        /// <param name="view">The view to show.</param>
        public NavigationEventArgs(IView view)
        {
            this.View = view;
        }

        /// <summary>
        /// Gets the view to show.
        /// </summary>
        public IView View { get; }
    }
}
