using System;
using System.Collections.Generic;

namespace JaldeMex.BrandIdentity.Controls
{
  /// <summary>
  /// The node event parameter structure.
  /// </summary>
  public class NodeEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NodeEventArgs"/> class.
    /// </summary>
    /// <param name="level">The level.</param>
    /// <param name="associatedNode">The current node associated with event.</param>
    /// <param name="children">The current node children.</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "1#", Justification = "Reference of the object is passed to make sure that the same item is visualzed in a linear form.")]
    public NodeEventArgs(int level, ref ITreeListViewModel associatedNode, IEnumerable<ITreeListViewModel> children)
    {
      this.Level = level;
      this.AssociatedNode = associatedNode;
      this.Children = children;
    }

    /// <summary>
    /// Gets or sets the node level.
    /// </summary>
    /// <value>
    /// The level.
    /// </value>
    public int Level { get; set; }

    /// <summary>
    /// Gets or sets the current parent node associated with event.
    /// </summary>
    /// <value>
    /// The associated parent node.
    /// </value>
    public ITreeListViewModel AssociatedNode { get; set; }

    /// <summary>
    /// Gets or sets the current parent node children for reference.
    /// </summary>
    /// <value>
    /// The children of associated parent node.
    /// </value>
    public IEnumerable<ITreeListViewModel> Children { get; set; }
  }
}
