/*
 * Wraps one model item as a row of the flattened tree list and keeps its indent depth and expanded
 * flag next to the item. Indent and HasChildren raise change notifications so bound row templates
 * update. IsExpanded is a plain flag that the list control reads and writes while it expands and
 * collapses branches.
 */
using System.ComponentModel;
using System.Linq;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Node to wrap around a single element in the tree list.
    /// </summary>
    public class ListNode : INotifyPropertyChanged
    {
        /// <summary>
        /// Stores the number of indents.
        /// </summary>
        private int indent;

        /// <summary>
        /// Occurs when [property changed].
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the associated node.
        /// </summary>
        /// <value>The associated node.</value>
        public ITreeListViewModel AssociatedNode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Gets or sets the number of indents.
        /// </summary>
        /// <value>The indent.</value>
        public int Indent
        {
            get
            {
                return this.indent;
            }

            set
            {
                this.indent = value;
                // Raised on every set, even when the value has not changed. The name string must
                // match the property or bindings will not refresh.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Indent"));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the associated node has children.
        /// </summary>
        /// <value><c>true</c> if this instance has child; otherwise, <c>false</c>.</value>
        public bool HasChildren
        {
            get
            {
                // Computed on every read by enumerating Children, so AssociatedNode must be set
                // first. Bindings only see a new value when RaiseChildrenUpdated is called.
                return AssociatedNode.Children.Count() != 0;
            }
        }

        /// <summary>
        /// Insures that the UI is aware that the associated node has been updated.
        /// </summary>
        public void RaiseChildrenUpdated()
        {
            // HasChildren has no setter and stores nothing, so this notification is what makes
            // bindings read it again after children change.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasChildren"));
        }
    }
}
