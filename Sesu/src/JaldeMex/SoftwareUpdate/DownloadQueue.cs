using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Queue of updates shared by the UI and the download worker, guarded by one process-local
    /// mutex. Each update Id is held at most once.
    /// </summary>
    public class DownloadQueue : Collection<UpdateViewModel>
    {
        /// <summary>
        /// Static, so every DownloadQueue instance shares this one lock.
        /// </summary>
        private static readonly Mutex Mutex = new Mutex();

        public bool UpdatesInQueue
        {
            get { return Items.Count > 0; }
        }

        public void EnqueueAll(IEnumerable<UpdateViewModel> updates)
        {
            // Add reads the insert position before InsertItem takes the mutex, so the whole batch
            // is added under it: a Dequeue in between would leave that position past the end.
            Mutex.WaitOne();    // recursive entry allowed
            foreach(var update in updates)
            {
                Add(update);
            }
            Mutex.ReleaseMutex();
        }

        public UpdateViewModel Dequeue()
        {
            // Enqueue and Dequeue have a synchronization problem because the
            // DownloadQueue is accessed from several threads. Apparently,
            // sometimes we do .Dequeue which returns null. Therefore, a mutex
            // was included.
            UpdateViewModel ret = null;
            Mutex.WaitOne();    // recursive entry allowed, in nonblocking variant we could use WaitOne(0)
                                // but we block here as Dequeue of an empty queue returns null and overall
                                // functionality would break
            try
            {
                // On an empty queue First() throws. That is caught and logged, and the method
                // returns null, which callers check for.
                ret = Items.First();
                Items.Remove(ret);
            }
            catch (System.Exception ex)
            {
                Global.Log.Info("Exception during Dequeue of the DownloadQueue happened: ", ex);
            }
            Mutex.ReleaseMutex();

            return ret;
        }

        public void RemoveFromQueue(UpdateViewModel update)
        {
            Mutex.WaitOne();    // recursive entry allowed
            Items.Remove(update);
            Mutex.ReleaseMutex();

        }

        protected override void InsertItem(int index, UpdateViewModel item)
        {
            Mutex.WaitOne();    // recursive entry allowed
            // A second update with an Id already queued is silently ignored, so re-queuing is
            // harmless.
            if(!Items.Any(x => x.UpdateInfo[0].Id == item.UpdateInfo[0].Id))
            {
                base.InsertItem(index, item);
            }
            Mutex.ReleaseMutex();
        }
    }
}
