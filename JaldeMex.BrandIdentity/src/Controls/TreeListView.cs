/*
 * Turns a hierarchy of ITreeListViewModel items into a flat, observable list of ListNode rows.
 * Each row's depth is encoded only by its Indent, 20 per level. Setting HierarchicalItemsSource
 * fills the list with top-level rows and subscribes to every observable Children collection. Each
 * generated row container is registered with two weak event managers. Their expand and collapse
 * requests come back through ReceiveWeakEvent, which inserts or removes the descendant rows
 * directly below the requesting row. Additions to the model arrive through
 * OnObservableCollectionCollectionChanged. FlattenedCollection is kept next to the rows as a list
 * of model items that is not shown.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System;
using System.Collections;
using JaldeMex.BrandIdentity.Controls.Automation;
using JaldeMex.BrandIdentity.Common.Helpers;
using System.Windows.Controls;
using System.Windows.Data;

namespace JaldeMex.BrandIdentity.Controls
{
    /// <summary>
    /// Tree List View control the preview tree list of a module.
    /// </summary>
    public class TreeListView : ListView, IWeakEventListener
    {
        /// <summary>
        /// The hierarchical items source property
        /// </summary>
        public static readonly DependencyProperty HierarchicalItemsSourceProperty = DependencyProperty.Register(
            "HierarchicalItemsSource",
            typeof(IEnumerable<ITreeListViewModel>),
            typeof(TreeListView),
            new PropertyMetadata(null, OnHierarchicalItemsSourceChanged));

        /// <summary>
        /// Stores the flattened clone copy of the tree
        /// </summary>
        private ObservableCollection<ListNode> cloneCollection;

        /// <summary>
        /// The expand children property
        /// </summary>
        public static readonly DependencyProperty ExpandChildrenProperty = DependencyProperty.Register(
            "ExpandChildren",
            typeof(bool),
            typeof(TreeListView),
            new PropertyMetadata(false));

        /// <summary>
        /// Initializes static members of the <see cref="TreeListView"/> class.
        /// </summary>
        static TreeListView()
        {
            // Makes WPF look for the default style keyed by this type, which supplies the
            // template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeListView"/> class.
        /// </summary>
        public TreeListView()
        {
            // ItemsSource is pointed at the row collection, so the base list view only ever
            // displays ListNode wrappers. The hierarchy is fed in through HierarchicalItemsSource,
            // never through ItemsSource.
            this.cloneCollection = new ObservableCollection<ListNode>();
            // Starts empty rather than null, so the Clear and Add calls in the change handlers
            // always have a list.
            this.FlattenedCollection = new List<ITreeListViewModel>();
            ItemsSource = this.cloneCollection;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [expand children].
        /// </summary>
        /// <value><c>true</c> if [expand children]; otherwise, <c>false</c>.</value>
        public bool ExpandChildren
        {
            get
            {
                // Defaults to false. ResetExpansion binds the realized containers' IsExpanded to
                // this value, and CollapseAll clears it.
                return (bool)GetValue(ExpandChildrenProperty);
            }

            set
            {
                this.SetValue(ExpandChildrenProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the hierarchical items source.
        /// </summary>
        /// <value>The hierarchical items source.</value>
        public IEnumerable<ITreeListViewModel> HierarchicalItemsSource
        {
            get
            {
                return (IEnumerable<ITreeListViewModel>)GetValue(HierarchicalItemsSourceProperty);
            }

            set
            {
                this.SetValue(HierarchicalItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the flattened collection.
        /// </summary>
        /// <value>The flattened collection.</value>
        internal IList<ITreeListViewModel> FlattenedCollection { get; set; }

        /// <summary>
        /// When overridden in a derived class, receives events of the specified type.
        /// </summary>
        /// <param name="managerType">The type representing the manager class that expects the event.</param>
        /// <param name="sender">Object that originated the event.</param>
        /// <param name="e">Event arguments.</param>
        /// <returns>true if the listener handled the event. false if the listener does not need to handle the event.</returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only the two expand and collapse managers are handled. Any other manager type leaves
            // handled false, although every row still gets its HasChildren refresh below.
            bool handled = false;
            var args = e as NodeEventArgs;
            var item = sender as TreeListViewItem;
            // This is the position of the sender's row in the displayed list, and new or removed
            // rows start right after it.
            var index = this.ItemContainerGenerator.IndexFromContainer(item);
            // Matches the row by reference. If the same model object appears in several rows, the
            // first of them is taken.
            var parent = this.cloneCollection.FirstOrDefault(x => x.AssociatedNode == args.AssociatedNode);

            if (managerType == typeof(RequestExpandStateEventManager))
            {
                // Children are inserted directly below the parent, one level deeper. Example:
                // parent at index 3 with indent 20 and two children gives new rows at 4 and 5,
                // each with indent 40.
                var position = index + 1;
                parent.IsExpanded = true;
                foreach (var child in args.Children)
                {
                    // Only direct children are inserted. Grandchildren appear only when their own
                    // rows are expanded.
                    this.cloneCollection.Insert(position, new ListNode() { AssociatedNode = child, Indent = parent.Indent + 20 });
                    position++;
                }

                // Subscribes the whole expanded subtree, so later additions anywhere below it
                // reach HandleNewlyAddedItems.
                this.RecursiveListenToCollectionChangedEvent(args.AssociatedNode);
                handled = true;
            }
            else if (managerType == typeof(RequestCollapseStateEventManager))
            {
                var position = index + 1;
                // Unsubscribes the subtree before its rows go. From then on, additions inside it
                // no longer reach HandleNewlyAddedItems until it is expanded again.
                this.RecursiveStopListeningToCollectionChangedEvent(args.AssociatedNode);
                // A parent's descendants form the unbroken run of deeper-indented rows right after
                // it. Example: parent at index 3 with indent 20, then rows of indent 40, 60 and
                // 20. The first two are removed, and the loop stops at the former third row.
                // Position never advances, because each RemoveAt shifts the next row into it.
                while (position < this.cloneCollection.Count && this.cloneCollection[position].Indent > parent.Indent)
                {
                    // Removed rows are discarded. Expanding the parent again creates fresh
                    // ListNode objects, which start collapsed.
                    this.cloneCollection[position].IsExpanded = false;
                    this.cloneCollection.RemoveAt(position);
                }

                handled = true;
            }

            // Every row re-raises HasChildren, so expander glyphs reflect the current children.
            // The cost grows with the number of rows.
            foreach (ListNode clone in this.ItemsSource)
            {
                clone.RaiseChildrenUpdated();
            }

            return handled;
        }

        /// <summary>
        /// Collapses all.
        /// </summary>
        public void CollapseAll()
        {
            // ExpandChildren is cleared first, so containers that are still bound through
            // ResetExpansion get false from the binding as well.
            this.ExpandChildren = false;

            for (int index = 0; index < this.Items.Count; index++)
            {
                // ContainerFromItem returns null for rows that have no generated container, for
                // example virtualized ones. Those rows are skipped.
                var container = this.ItemContainerGenerator.ContainerFromItem(this.Items[index]) as TreeListViewItem;
                if (container != null)
                {
                    container.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Resets the expansion.
        /// </summary>
        public void ResetExpansion()
        {
            // Only containers that exist now receive the binding. Containers generated later keep
            // whatever their style gives them.
            for (int index = 0; index < this.Items.Count; index++)
            {
                var container = this.ItemContainerGenerator.ContainerFromItem(this.Items[index]) as TreeListViewItem;
                if (container != null)
                {
                    var binding = new Binding();
                    // FindAncestor walks up from the container to this list view, so each row
                    // follows the control's ExpandChildren value.
                    binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TreeListView) };
                    binding.Path = new PropertyPath("ExpandChildren");
                    binding.Mode = BindingMode.Default;

                    // Any local IsExpanded value set earlier, for example by CollapseAll, is
                    // replaced by this binding.
                    container.SetBinding(TreeListViewItem.IsExpandedProperty, binding);
                }
            }
        }

        /// <summary>
        /// Determines whether [is item item own container override] [the specified item].
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if [is item item own container override] [the specified item]; otherwise, <c>false</c>.</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already TreeListViewItem are shown as they are. ListNode rows get a
            // container from GetContainerForItemOverride.
            return item is TreeListViewItem;
        }

        /// <summary>
        /// Gets the container for item override.
        /// </summary>
        /// <returns>DependencyObject.</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var container = new TreeListViewItem();
            // Registers this control as a weak listener on every new container. The container's
            // expand and collapse requests then come back through ReceiveWeakEvent with the
            // container as sender.
            RequestExpandStateEventManager.AddListener(container, this);
            RequestCollapseStateEventManager.AddListener(container, this);
            return container;
        }

        /// <summary>
        /// Called when [create automation peer].
        /// </summary>
        /// <returns>AutomationPeer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new TreeListViewAutomationPeer(this);
        }

        /// <summary>
        /// Called whenever the items source is changed, clones the itemssource used in the control.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnHierarchicalItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered on TreeListView, so d is always this control or a type
            // derived from it.
            var control = d as TreeListView;
            // Only a collection whose runtime type is a closed ObservableCollection<T> is hooked
            // at the root. A non-generic class derived from ObservableCollection<X> has
            // IsGenericType false and is not subscribed.
            if (e.OldValue != null && e.OldValue.GetType().IsGenericType && typeof(ObservableCollection<>) == e.OldValue.GetType().GetGenericTypeDefinition())
            {
                ((INotifyCollectionChanged)e.OldValue).CollectionChanged -= control.OnObservableCollectionCollectionChanged;
            }

            if (e.NewValue != null && e.NewValue.GetType().IsGenericType && typeof(ObservableCollection<>) == e.NewValue.GetType().GetGenericTypeDefinition())
            {
                ((INotifyCollectionChanged)e.NewValue).CollectionChanged += control.OnObservableCollectionCollectionChanged;
            }

            // The old tree is unsubscribed level by level, and then every row and flattened entry
            // is dropped before the new source is read.
            if (e.OldValue != null)
            {
                foreach (var item in (IEnumerable<ITreeListViewModel>)e.OldValue)
                {
                    control.RecursiveStopListeningToCollectionChangedEvent(item);
                }

                control.cloneCollection.Clear();
                control.FlattenedCollection.Clear();
            }

            if (e.NewValue != null)
            {
                foreach (var item in (IEnumerable<ITreeListViewModel>)e.NewValue)
                {
                    control.RecursiveListenToCollectionChangedEvent(item);
                    // Only top-level items get rows, all at indent 0. Deeper levels wait for an
                    // expand request.
                    control.cloneCollection.Add(new ListNode() { Indent = 0, AssociatedNode = item });
                }

                // The flattened list is built from the Flatten helper, with Children as the
                // selector, and copied with ToList. The property then refers to a new list, so any
                // reference kept from before no longer tracks it.
                control.FlattenedCollection = ((IEnumerable<ITreeListViewModel>)e.NewValue).Flatten(x => x.Children).ToList();
            }
        }

        /// <summary>
        /// Called whenever a hierarchical itemssource collection is changed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnObservableCollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The same handler serves the root collection and every subscribed Children
                    // collection, so NewItems may belong to any level.
                    this.HandleNewlyAddedItems(e.NewItems);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Replace:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        }

        /// <summary>
        /// Determines how to add children notes to the list
        /// </summary>
        /// <param name="items">The items.</param>
        private void HandleNewlyAddedItems(IList items)
        {
            // Each added item has its subtree subscribed before its row is placed, so additions
            // inside it are caught too.
            foreach (ITreeListViewModel item in items)
            {
                this.RecursiveListenToCollectionChangedEvent(item);

                ListNode addNode = null;
                // Looks for a displayed row holding the item's Parent, by reference. If that
                // parent sits under a collapsed ancestor, it has no row and nothing is inserted.
                var parentNode = this.cloneCollection.FirstOrDefault(x => x.AssociatedNode == item.Parent);
                // A parentless item with no matching row is treated as a new top-level item and
                // appended at the end with indent 0.
                if (item.Parent == null && parentNode == null)
                {
                    addNode = new ListNode() { Indent = 0, AssociatedNode = item };
                    this.cloneCollection.Add(addNode);
                }
                else if (item.Parent == null || parentNode != null)
                {
                    // The child row is created one level deeper than its parent. When the parent
                    // is collapsed, the row is simply not inserted, and the later expand adds it
                    // from the parent's Children.
                    addNode = new ListNode() { Indent = parentNode.Indent + 20, AssociatedNode = item };
                    if (parentNode.IsExpanded)
                    {
                        // The new row goes below the rows of the siblings before it, their expanded
                        // descendants included, and above the next sibling's row.
                        int position = this.cloneCollection.IndexOf(parentNode) + 1;
                        int siblingsBefore = parentNode.AssociatedNode.Children.TakeWhile(x => x != item).Count();
                        while (position < this.cloneCollection.Count && this.cloneCollection[position].Indent > parentNode.Indent)
                        {
                            if (this.cloneCollection[position].Indent == addNode.Indent)
                            {
                                if (siblingsBefore == 0)
                                {
                                    break;
                                }

                                siblingsBefore--;
                            }

                            position++;
                        }

                        this.cloneCollection.Insert(position, addNode);
                    }
                }

                // Only the added item is appended to the end of the flattened list, whatever its
                // position in the tree. Its descendants are not added here.
                this.FlattenedCollection.Add(item);
            }
        }

        /// <summary>
        /// Listens to the collection changed event.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        private void RecursiveListenToCollectionChangedEvent(ITreeListViewModel parentNode)
        {
            // Children that do not raise collection changes are not subscribed, but the recursion
            // still descends through them.
            var observableChildren = parentNode.Children as INotifyCollectionChanged;
            if (observableChildren != null)
            {
                // Removing before adding keeps exactly one handler attached. A subtree can be
                // subscribed both at load and again on expand, and without this each addition
                // would be handled twice.
                observableChildren.CollectionChanged -= this.OnObservableCollectionCollectionChanged;
                observableChildren.CollectionChanged += this.OnObservableCollectionCollectionChanged;
            }

            // Visits every descendant, so the recursion depth equals the tree depth and the cost
            // grows with the subtree size.
            foreach (var child in parentNode.Children)
            {
                this.RecursiveListenToCollectionChangedEvent(child);
            }
        }

        /// <summary>
        /// Stops the listening to collection changed event.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        private void RecursiveStopListeningToCollectionChangedEvent(ITreeListViewModel parentNode)
        {
            var observableChildren = parentNode.Children as INotifyCollectionChanged;
            if (observableChildren != null)
            {
                // Mirrors the listen step, detaching the same handler at every level of the
                // subtree.
                observableChildren.CollectionChanged -= this.OnObservableCollectionCollectionChanged;
            }

            foreach (var child in parentNode.Children)
            {
                this.RecursiveStopListeningToCollectionChangedEvent(child);
            }
        }
    }
}
