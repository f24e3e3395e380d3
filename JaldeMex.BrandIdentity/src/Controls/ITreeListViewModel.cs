using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// This interface which any hiearchical data structure has to implement in order to use it with 
    /// ExpanderHeaderControl
    /// </summary>
    public interface ITreeListViewModel
    {
        // Collection of all the children of ITreeListModel. Usually could be a collection of ITreeListViewModel itself.
        IEnumerable<ITreeListViewModel> Children { get; }

        // Reference to the parent. Might be null for the root element of the tree.
        ITreeListViewModel Parent { get; }
    }
}
