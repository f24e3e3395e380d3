/*
 * An expandable list row that turns each change of its IsExpanded value into an expand or collapse
 * event for its data. The change callback goes from the row's DataContext node to the owning
 * TreeListView, then to the matching item in that view's FlattenedCollection. Nothing is raised if
 * any link in that chain is missing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.Controls
{
  public class TreeListViewItem : ListViewItem
  {
    /// <summary>Gets / Sets the indication indicating whether the tree view item is expanded and the children are displayed.</summary>
    public static readonly DependencyProperty IsExpandedProperty;

    /// <summary>Raises when the node has expanded and the child nodes should be shown.</summary>
    public event EventHandler<NodeEventArgs> RequestExpand;

    /// <summary>Raises when the node has collapsed and the child nodes should be hidden or removed.</summary>
    public event EventHandler<NodeEventArgs> RequestCollapse;

    /// <summary>Gets / Sets the indication indicating whether the tree view item is expanded and the children are displayed.</summary>
    public bool IsExpanded
    {
      get { return (bool)GetValue(IsExpandedProperty); }
      set { SetValue(IsExpandedProperty, value); }
    }

    /// <summary>
    /// Static registration runs once, before any row exists, so the property and its callback are
    /// in place for every instance.
    /// </summary>
    static TreeListViewItem()
    {
      // The default is false, and WPF calls the callback only on a real value change, so no event
      // fires until a row is first set to true.
      IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TreeListViewItem), new PropertyMetadata(false, OnIsExpandedChanged));
      // Makes WPF look up a style keyed by this type rather than reuse the ListViewItem style.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItem), new FrameworkPropertyMetadata(typeof(TreeListViewItem)));
    }

    /// <summary>Handle the property changed event of the <see cref="IsExpandedProperty"/>.</summary>
    /// <param name="d">The <see cref="DependencyObject"/> that has changed property values.</param>
    /// <param name="e">Event arguments that are associated with this callback raising.</param>
    private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var treeListViewItem = d as TreeListViewItem;
      if (treeListViewItem != null)
      {
        var affectedNode = treeListViewItem.DataContext as ListNode;
        if (affectedNode != null)
        {
          var treeListView = ItemsControl.ItemsControlFromItemContainer(treeListViewItem) as TreeListView;
          if (treeListView != null)
          {
            // == on the interface compares references, so only the same AssociatedNode instance
            // matches, not an equal copy.
            var model = treeListView.FlattenedCollection.FirstOrDefault(x => x == affectedNode.AssociatedNode);
            if (model != null)
            {
              var children = model.Children;
              // True raises RequestExpand and false raises RequestCollapse; both carry the same
              // indent, model and children.
              if ((bool)e.NewValue == true)
              {
                treeListViewItem.RequestExpand?.Invoke(treeListViewItem, new NodeEventArgs(affectedNode.Indent, ref model, children));
              }
              else
              {
                treeListViewItem.RequestCollapse?.Invoke(treeListViewItem, new NodeEventArgs(affectedNode.Indent, ref model, children));
              }
            }
          }
        }
      }
    }
  }
}
