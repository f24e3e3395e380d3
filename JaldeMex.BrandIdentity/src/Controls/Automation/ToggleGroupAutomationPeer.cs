using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls.Automation
{
	/// <summary>
	/// Peer override to support automation id generation for the toggle group
	/// </summary>
	public class ToggleGroupAutomationPeer : ItemsControlAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToggleGroupAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner toggle group.</param>
        public ToggleGroupAutomationPeer(ToggleGroup owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the automation Id of ToggleGroup.
        /// </summary>
        /// <returns></returns>
        protected override string GetAutomationIdCore()
        {
            return "ToggleGroup";
        }

        /// <summary>
        /// Returns the automation peer for the item element.
        /// </summary>
        /// <param name="item">The new item.</param>
        /// <returns></returns>
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
			ToggleGroup toggleGroup = (ToggleGroup)Owner; 

			FrameworkElement element = toggleGroup.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;

            return new ToggleGroupItemAutomationPeer(item, this);
        }
    }
}
