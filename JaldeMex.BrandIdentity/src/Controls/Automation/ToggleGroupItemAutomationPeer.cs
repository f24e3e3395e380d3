using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls.Automation
{
	/// <summary>
	/// Peer override to support automation for the items of the toggle group
	/// </summary>
	public class ToggleGroupItemAutomationPeer : ItemAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToggleGroupItemAutomationPeer"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="parent">The parent peer.</param>
        public ToggleGroupItemAutomationPeer(object item, ItemsControlAutomationPeer parent)
            : base(item, parent)
        {
        }

        /// <summary>
        /// Gets the control type of the item
        /// </summary>
        /// <returns></returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        /// <summary>
        /// Gets class name of the item
        /// </summary>
        /// <returns></returns>
        protected override string GetClassNameCore()
        {
            if (null == Item)
            {
                return string.Empty;
            }

            return "ToggleGroupItem";
        }
    }
}
