/*
 * Declares the four routed commands that a wizard's buttons raise for going forward, going back,
 * finishing and restarting. They hold no logic: an element's CommandBindings supply the Executed
 * and CanExecute handlers, and CanExecute decides when each bound button is enabled.
 */
using System.Windows.Input;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Defines routed commands that relate to the Wizard.
    /// </summary>
    public static class WizardCommands
    {
        /// <summary>
        /// A routed command associated with going to the next step.
        /// </summary>
        public static RoutedUICommand NextCommand;

        /// <summary>
        /// A routed command associated with going back to the previous step.
        /// </summary>
        public static RoutedUICommand BackCommand;

        /// <summary>
        /// A routed command associated with finishing the wizard.
        /// </summary>
        public static RoutedUICommand FinishCommand;

        /// <summary>
        /// A routed command associated with restarting the wizard.
        /// </summary>
        public static RoutedUICommand RestartCommand;

        /// <summary>
        /// Initializes static members of the <see cref="T:WizardCommands"/> class.
        /// </summary>
        static WizardCommands()
        {
            // Uses the same text and names as FlipViewCommands, but these are separate command
            // objects owned by WizardCommands. A binding for one set never handles the other.
            NextCommand = new RoutedUICommand(
                    "Next", "NextCommand", typeof(WizardCommands));

            BackCommand = new RoutedUICommand(
                    "Back", "BackCommand", typeof(WizardCommands));

            // The first argument is the Text that controls displaying a RoutedUICommand can show
            // as the default label.
            FinishCommand = new RoutedUICommand(
                    "Finish", "FinishCommand", typeof(WizardCommands));

            // Every command is created once, when the class is first used, so all wizards share
            // the same instances.
            RestartCommand = new RoutedUICommand(
                    "Restart", "RestartCommand", typeof(WizardCommands));
        }
    }
}
