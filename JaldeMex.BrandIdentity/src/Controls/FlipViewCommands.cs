/*
 * Declares the two routed commands that move a flip view forward or back. They carry no logic:
 * whichever element handles them through CommandBindings decides what moving means.
 */
using System.Windows.Input;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Defines routed commands that relate to FlipView.
    /// </summary>
    public static class FlipViewCommands
    {
        /// <summary>
        /// A routed command associated with going to the next item.
        /// </summary>
        public static RoutedUICommand NextCommand;

        /// <summary>
        /// A routed command associated with going back to the previous item.
        /// </summary>
        public static RoutedUICommand BackCommand;

        /// <summary>
        /// Initializes static members of the <see cref="T:FlipViewCommands"/> class.
        /// </summary>
        static FlipViewCommands()
        {
            // The name and owner type identify the command; the first string is its display text.
            NextCommand = new RoutedUICommand(
                    "Next", "NextCommand", typeof(FlipViewCommands));

            BackCommand = new RoutedUICommand(
                    "Back", "BackCommand", typeof(FlipViewCommands));
        }
    }
}
