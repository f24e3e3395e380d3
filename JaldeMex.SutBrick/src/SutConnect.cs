/*
 * Connects to the SUT service over a named pipe and buffers statistics writes in a bounded
 * in-memory queue. Public setters wrap each write in a QueueItems object and enqueue it under
 * queueLock. A background worker dequeues items one at a time and sends them only while
 * ImprovementProgramWatcher allows upload. Failed sends are retried on a growing delay with a
 * fresh channel each time. Reads skip the queue and call the service directly, returning false and
 * default out values on failure. Dispose flushes whatever is still queued, closes the channel and
 * stops the worker loop.
 */
using JaldeMex.SutContracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;

namespace JaldeMex.SutBrick
{
    public class SutConnect : IDisposable
    {
        private bool alreadyDisposed;
        /// <summary>
        /// Set in the constructor and cleared only by Dispose; both the worker loop and the retry
        /// loop in queueItemTry stop once it turns false.
        /// </summary>
        private bool keepRunning;
        /// <summary>
        /// When the queue holds this many items, new ones are dropped with a warning rather than
        /// blocking the caller.
        /// </summary>
        private int maxQueueCount = 10000; // max size of queue in items
        /// <summary>
        /// Static, so one channel is shared by every SutConnect instance and by the queue items,
        /// which reach it through Proxy.
        /// </summary>
        private static ISutService proxy;

        /// <summary>
        /// 500 is only the starting capacity; the real limit is maxQueueCount.
        /// </summary>
        private Queue<QueueItems> queue = new Queue<QueueItems>(500);
        /// <summary>
        /// Guards every access to queue, because enqueueing happens on caller threads while the
        /// worker and FlushQueue dequeue on others.
        /// </summary>
        private readonly object queueLock = new object();
        private BackgroundWorker worker;

        public SutConnect()
        {
            keepRunning = true;
            worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            // The worker starts polling right away, so items queued just after construction are
            // picked up within about half a second.
            worker.RunWorkerAsync();
        }

        /// <summary>
        ///     This method is thread safe to test whether queue is emptyg
        /// </summary>
        /// <returns> bool indicating whether the queue is empty</returns>
        public bool QueueIsEmpty()
        {
            var queueIsEmpty = false;

            lock (queueLock)
            {
                queueIsEmpty = queue.Count == 0;
            }
            return queueIsEmpty;
        }

        /// <summary>
        ///     #Connect to the Sut service by having established the named pipe
        ///     on which the service is listening.
        /// </summary>
        public static ISutService Proxy
        {
            // Builds the channel lazily on first use and after ResetServiceProxy; if creation
            // throws, the error is logged and null is returned, which is why callers test Proxy
            // for null.
            get
            {
                if (proxy == null)
                {
                    try
                    {
                        NetNamedPipeBinding binding =
                            new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
                        EndpointAddress endpointAddress = new EndpointAddress(SutGlobals.ServiceAddress);
                        proxy = ChannelFactory<ISutService>.CreateChannel(binding, endpointAddress);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Proxy creation failed >> " + ex.Message);
                    }
                }
                return proxy;
            }
        }

        #region Client usable access

        /// <summary>
        /// Forces the next Proxy access to build a fresh channel, since a faulted WCF channel
        /// cannot be reused; the dropped channel is aborted to release it.
        /// </summary>
        public void ResetServiceProxy()
        {
            // Only a real channel is aborted; when proxy is already null this just clears it
            // again.
            var channel = proxy as ICommunicationObject;
            if (channel != null)
            {
                channel.Abort();
            }
            proxy = null;
        }

        public bool GetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName,
            out double value)
        {
            var returnValue = false;
            // Out values are set before the call so a caller gets 0 and false when the proxy is
            // missing or the call throws.
            value = 0;
            if (Proxy != null)
            {
                try
                {
                    returnValue = Proxy.GetApplicationValue(groupSelector, applicationId, valueName, out value);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Service call GetApplicationValue failed >> " + ex.Message);
                    // Resetting here makes the next call build a new channel instead of reusing
                    // one left faulted by this failure.
                    ResetServiceProxy();
                }
            }
            return returnValue;
        }

        public bool GetApplicationCharacteristic(GroupSelector groupSelector, string applicationId,
            string charactersisticName,
            out string value)
        {
            var returnValue = false;
            value = null;
            if (Proxy != null)
            {
                try
                {
                    returnValue = Proxy.GetApplicationCharacteristic(groupSelector, applicationId, charactersisticName,
                        out value);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Service call GetApplicationCharacteristic failed >> " + ex.Message);
                    ResetServiceProxy();
                }
            }
            return returnValue;
        }

        public bool GetProductCounter(GroupSelector groupSelector, string valueName, out double value)
        {
            var returnValue = false;
            value = 0;
            if (Proxy != null)
            {
                try
                {
                    returnValue = Proxy.GetProductCounter(groupSelector, valueName, out value);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Service call GetProductCounter failed >> " + ex.Message);
                    ResetServiceProxy();
                }
            }
            return returnValue;
        }

        public bool GetProductMinMaxAvgValue(GroupSelector groupSelector, string valueName,
            out MinMaxAvgNou MinMaxAvg)
        {
            var returnValue = false;
            MinMaxAvg = null;
            if (Proxy != null)
            {
                try
                {
                    returnValue = Proxy.GetProductMinMaxAvgValue(groupSelector, valueName, out MinMaxAvg);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Service call GetProductMinMaxAvgValue failed >> " + ex.Message);
                    ResetServiceProxy();
                }
            }
            return returnValue;
        }

        public bool GetProductValue(GroupSelector groupSelector, string valueName, out double value)
        {
            var returnValue = false;
            value = 0;
            if (Proxy != null)
            {
                try
                {
                    returnValue = Proxy.GetNumericProductValue(groupSelector, valueName, out value);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Service call GetProductValue (numeric) failed >> " + ex.Message);
                    ResetServiceProxy();
                }
            }
            return returnValue;
        }

        public bool GetProductValue(GroupSelector groupSelector, string valueName, out string value)
        {
            var returnValue = false;
            // Unlike the other reads, which leave null or 0, the string result defaults to an
            // empty string.
            value = string.Empty;
            if (Proxy != null)
            {
                try
                {
                    returnValue = Proxy.GetStringProductValue(groupSelector, valueName, out value);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Service call GetProductValue (string result) failed >> " + ex.Message);
                    ResetServiceProxy();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the service's answer to Ping; errorMessage is empty after any completed call,
        /// the exception text after a failed one, and the default text when no proxy could be
        /// created.
        /// </summary>
        public bool PingService(out string errorMessage)
        {
            var returnValue = false;
            errorMessage = "SUT Service not available";
            if (Proxy != null)
            {
                try
                {
                    // The current process id is what the service receives as the ping argument.
                    int pid = Process.GetCurrentProcess().Id;
                    returnValue = Proxy.Ping(pid);
                    errorMessage = string.Empty;
                }
                catch (Exception ex)
                {
                    Logger.LogError("Ping failed >> " + ex.Message);
                    errorMessage = ex.Message;
                    ResetServiceProxy();
                }
            }
            return returnValue;
        }

        // Add queue elements to queue
        private void queueAdd(QueueItems item)
        {
            try
            {
                lock (queueLock)
                {
                    // Checked under the same lock as the enqueue, so the count cannot pass
                    // maxQueueCount; with 9998 items queued, a five-pair list adds two items and
                    // logs three overruns.
                    if (queue.Count < maxQueueCount)
                    {
                        queue.Enqueue(item);
                    }
                    else
                    {
                        Logger.LogWarning("Queue Overrun");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Service queueAdd failed >> " + ex.Message);
            }
        }

        // While Queue has an element - pop it off and Write it!
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // MinValue makes the first pass of the loop notify at once, then at most once every 20
            // seconds.
            var lastNotify = DateTime.MinValue;
            while (keepRunning)
            {
                QueueItems queueItem = null;
                lock (queueLock)
                {
                    if (queue.Count > 0)
                    {
                        // The item leaves the queue before consent is checked, so an item taken
                        // while upload is not allowed is discarded, not kept for later.
                        queueItem = queue.Dequeue();
                    }
                }

                if (queueItem != null)
                {
                    if (ImprovementProgramWatcher.IsSutUploadAllowed)
                    {
                        // Retries block the worker, so while the service is down the queue keeps
                        // growing toward maxQueueCount.
                        queueItemTry(queueItem, true);
                    }
                    else
                    {
                        Logger.LogInfo(queueItem.ToString() + " discarded due to SUT not allowed");
                    }
                }
                else
                {
                    // Sleeps only when the queue is empty; while items are waiting they are sent
                    // back to back.
                    Thread.Sleep(500);
                }
                // Checked after every item or idle sleep, so during a long retry inside
                // queueItemTry no notification is made until it returns.
                if ((DateTime.Now - lastNotify).TotalSeconds >= 20)
                {
                    lastNotify = DateTime.Now;
                    ImprovementProgramWatcher.NotifyUploadAllowedChanged(true);
                }
            }
        }

        // Write Queue element to service
        private void queueItemTry(QueueItems itemEntry, bool repeatOnFailure)
        {
            // Checked again because FlushQueue calls this without going through the worker's own
            // check.
            if (ImprovementProgramWatcher.IsSutUploadAllowed)
            {
                var itemAccepted = false;
                var loop = 0;
                // The first attempt is always made; retries end when the instance is disposed or
                // consent is withdrawn.
                while (!itemAccepted && (loop == 0 || (keepRunning && ImprovementProgramWatcher.IsSutUploadAllowed)))
                {
                    itemAccepted = itemEntry.SetQueueItemOnService();
                    if (!itemAccepted)
                    {
                        if (repeatOnFailure)
                        {
                            loop++;
                            // Each failed attempt drops the channel so the next attempt opens a
                            // new one.
                            ResetServiceProxy();
                            // Warnings are logged for retries 1 to 10 and then for 60, 120 and so
                            // on; the ten short sleeps take 50 seconds, so warning 60 appears
                            // about fifty minutes after the first failure.
                            if (loop <= 10 || loop % 60 == 0)
                            {
                                Logger.LogWarning("Failed to write queue element to service ... repeat # " + loop);
                            }
                            // frequently during first 10 attempts, then every whole minute
                            Thread.Sleep(loop <= 10 ? 5000 : 60000);
                        }
                        else
                        {
                            // With repeatOnFailure false, as from FlushQueue, a failed item gets
                            // exactly one attempt and is then dropped.
                            Logger.LogWarning("Abort Queue element to service ...");
                            break;
                        }
                    }
                }
            }
            else
            {
                Logger.LogInfo(itemEntry.ToString() + " discarded due to SUT not allowed");
            }
        }

        /// <summary>
        /// Runs on the caller's thread alongside the worker; both dequeue under queueLock, so each
        /// item is sent by only one of them, and the method returns once the queue is seen empty.
        /// </summary>
        public void FlushQueue()
        {
            Logger.LogInfo("Flushing Queue - awaiting queue being empty ...");
            while (true)
            {
                QueueItems queueItem = null;
                lock (queueLock)
                {
                    if (queue.Count > 0)
                    {
                        queueItem = queue.Dequeue();
                    }
                }

                if (queueItem != null)
                {
                    // A single try per item keeps a flush from hanging on an unreachable service.
                    queueItemTry(queueItem, false); // try silently (not repeat on failure)
                }
                else
                {
                    break;  // leave while (true) loop
                }
            }
        }

        /// <summary>
        /// Every setter below only queues and returns at once; a write reaches the service later,
        /// or never if it is dropped on overrun, denied consent or a failed flush.
        /// </summary>
        public void IncreaseProductCounter(GroupSelector groupSelector, string valueName, double increment = 1)
        {
            var queueItem = new productCounterQueueItem();
            queueItem.GroupSelector = groupSelector;
            queueItem.ValueName = valueName;
            queueItem.Increment = increment;
            queueAdd(queueItem);
        }

        public void SetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName,
            double value)
        {
            var queueItem = new ApplicationValueQueueItem();
            queueItem.GroupSelector = groupSelector;
            queueItem.ApplicationId = applicationId;
            queueItem.ValueName = valueName;
            queueItem.Value = value;
            queueAdd(queueItem);
        }

        public void SetApplicationValues(GroupSelector groupSelector, string applicationId, string valueName,
            List<NameValuePair> values)
        {
            // Each pair is checked against the queue limit separately, so a long list can be cut
            // off part way.
            foreach (var pair in values)
            {
                var queueItem = new ApplicationValueQueueItem();
                queueItem.GroupSelector = groupSelector;
                queueItem.ApplicationId = applicationId;
                queueItem.ValueName = pair.Name;
                queueItem.Value = pair.Value;
                queueAdd(queueItem);
            }
        }

        public void SetApplicationCharacteristic(GroupSelector groupSelector, string applicationId,
            string characteristicName, string value)
        {
            var queueItem = new ApplicationCharacteristicQueueItem();
            queueItem.GroupSelector = groupSelector;
            queueItem.ApplicationId = applicationId;
            queueItem.CharacteristicName = characteristicName;
            queueItem.Value = value;
            queueAdd(queueItem);
        }

        public void UpdateProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, double value)
        {
            var queueItem = new productMinMaxAvgValueQueueItem();
            queueItem.GroupSelector = groupSelector;
            queueItem.ValueName = valueName;
            queueItem.Value = value;
            queueAdd(queueItem);
        }

        public void UpdateProductMinMaxAvgValues(GroupSelector groupSelector, List<NameValuePair> values)
        {
            foreach (var pair in values)
            {
                var queueItem = new productMinMaxAvgValueQueueItem();
                queueItem.GroupSelector = groupSelector;
                queueItem.ValueName = pair.Name;
                queueItem.Value = pair.Value;
                queueAdd(queueItem);
            }
        }

        /// <summary>
        /// The parameter type picks the overload, and with it the service call used when the item
        /// is sent.
        /// </summary>
        public void SetProductValue(GroupSelector groupSelector, string valueName, string value)
        {
            var queueItem = new StringProductValueQueueItem();
            queueItem.GroupSelector = groupSelector;
            queueItem.ValueName = valueName;
            queueItem.Value = value;
            queueAdd(queueItem);
        }

        public void SetProductValue(GroupSelector groupSelector, string valueName, double value)
        {
            var queueItem = new NumericProductValueQueueItem();
            queueItem.GroupSelector = groupSelector;
            queueItem.ValueName = valueName;
            queueItem.Value = value;
            queueAdd(queueItem);
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        ///     Dispose
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization is safe because Dispose(true) has already done the cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing.
            if (alreadyDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Free managed objects here
                if (proxy != null)
                {
                    // Flushing happens only when a channel exists; otherwise the queued items are
                    // not sent here.
                    FlushQueue();
                    // Only a channel that implements IClientChannel is closed gracefully.
                    var clientChannel = proxy as IClientChannel;
                    if (clientChannel != null)
                    {
                        try
                        {
                            clientChannel.Close();
                        }
                        catch (FaultException)
                        {
                            Logger.LogError("Failed to close proxy");
                            // Close failed, so the channel is aborted so that it is released
                            // anyway.
                            clientChannel.Abort();
                        }
                        catch (CommunicationException)
                        {
                            Logger.LogError("Failed to close proxy");
                            clientChannel.Abort();
                        }
                        catch (TimeoutException)
                        {
                            Logger.LogError("Failed to close proxy");
                            clientChannel.Abort();
                        }
                    }
                }

                // Clearing this ends the worker loop after its current pass and stops any retry in
                // progress.
                if (keepRunning)
                {
                    keepRunning = false;
                }
            }

            // Runs whether or not disposing is true, so the next Proxy access by any instance
            // builds a new channel.
            proxy = null;
            alreadyDisposed = true;
        }

        #endregion
    }
}
