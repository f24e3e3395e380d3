/*
 * Keeps pending updates in order and hands them out from the front, with one static mutex, shared
 * by every instance, serializing inserts, dequeues and removals. AddRange adds through
 * InsertItem, so it takes the lock and skips duplicates too.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using JaldeMex.SoftwareUpdate;

public sealed partial class PendingUpdateQueue : Collection<PendingUpdate>
{
    private static readonly Mutex queueMutex = new Mutex();

    public bool HasItems()
    {
        return Items.Count > 0;
    }

    public void AddRange(System.Collections.Generic.IEnumerable<PendingUpdate> updates)
    {
        foreach (var update in updates)
        {
            Add(update);
        }
    }

    public PendingUpdate Dequeue()
    {
        PendingUpdate update = null;
        queueMutex.WaitOne();
        try
        {
            // On an empty queue First throws; the catch logs it and null is returned, and the
            // mutex is still released below.
            update = Items.First();
            Items.Remove(update);
        }
        catch (System.Exception exception)
        {
            Global.Log.Info(StringLookup.qh(1046475553), exception);
        }
        queueMutex.ReleaseMutex();
        return update;
    }

    public void RemoveItem(PendingUpdate update)
    {
        queueMutex.WaitOne();
        Items.Remove(update);
        queueMutex.ReleaseMutex();
    }

    protected override void InsertItem(int index, PendingUpdate item)
    {
        // The item is inserted only when the duplicate filter's predicate matches no existing
        // entry; a duplicate is ignored.
        var filter = new DuplicateUpdateFilter();
        filter.Update = item;
        queueMutex.WaitOne();
        if (!Items.Any(filter.pe))
        {
            base.InsertItem(index, filter.Update);
        }
        queueMutex.ReleaseMutex();
    }

    private sealed partial class DuplicateUpdateFilter
    {
        public PendingUpdate Update;
    }
}
