using System.Windows.Automation.Peers;

namespace JaldeMex.BrandIdentity.Controls.Automation
{
    /// <summary>
    /// Peer override that reports the tree list view under its own class name
    /// </summary>
    public class TreeListViewAutomationPeer : ListViewAutomationPeer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeListViewAutomationPeer"/> class.
        /// </summary>
        /// <param name="owner">The owner tree list view.</param>
        public TreeListViewAutomationPeer(TreeListView owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Gets the class name of the tree list view.
        /// </summary>
        /// <returns></returns>
        protected override string GetClassNameCore()
        {
            return "TreeListView";
        }
    }
}
