using System.Windows;

namespace JaldeMex.BrandIdentity.Controls
{
  /// <summary>
  /// Request Collapse state EventManager
  /// </summary>
  public class RequestCollapseStateEventManager : WeakEventManager
  {
    /// <summary>
    /// Gets the Request Collapse state event manager.
    /// </summary>
    /// <value>
    /// The state event manager.
    /// </value>
    internal static RequestCollapseStateEventManager StateEventManager
    {
      get
      {
        var manager = GetCurrentManager(typeof(RequestCollapseStateEventManager)) as RequestCollapseStateEventManager;

        if (manager == null)
        {
          manager = new RequestCollapseStateEventManager();
          SetCurrentManager(typeof(RequestCollapseStateEventManager), manager);
        }

        return manager;
      }
    }

    /// <summary>
    /// Adds a listener for RequestCollapseEvent
    /// </summary>
    /// <param name="source">The source TreeListviewItem.</param>
    /// <param name="listener">The listener for current event.</param>
    public static void AddListener(TreeListViewItem source, IWeakEventListener listener)
    {
      StateEventManager.ProtectedAddListener(source, listener);
    }

    /// <summary>
    /// Removes the listener for RequestCollapseEvent.
    /// </summary>
    /// <param name="source">The source TreeListviewItem.</param>
    /// <param name="listener">The listener for current event.</param>
    public static void RemoveListener(TreeListViewItem source, IWeakEventListener listener)
    {
      StateEventManager.ProtectedRemoveListener(source, listener);
    }

    /// <summary>
    /// Handles subscribing to the event being listened to, and starts listening.
    /// </summary>
    /// <param name="source">The source TreeListviewItem.</param>
    protected override void StartListening(object source)
    {
      (source as TreeListViewItem).RequestCollapse += new System.EventHandler<NodeEventArgs>(ListItem_RequestCollapse);
    }

    /// <summary>
    /// Handles stopping listening, and unsubscribing from the event.
    /// </summary>
    /// <param name="source">The source TreeListviewItem.</param>
    protected override void StopListening(object source)
    {
      (source as TreeListViewItem).RequestCollapse -= new System.EventHandler<NodeEventArgs>(ListItem_RequestCollapse);
    }

    /// <summary>
    /// Listen to Collapse ListItem request.
    /// </summary>
    /// <param name="sender">The TreeListviewItem that raised the event.</param>
    /// <param name="e">The <see cref="NodeEventArgs"/> instance containing the event data.</param>
    private void ListItem_RequestCollapse(object sender, NodeEventArgs e)
    {
      DeliverEvent(sender, e);
    }
  }
}
