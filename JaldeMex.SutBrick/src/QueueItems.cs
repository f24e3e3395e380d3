/*
 * Holds each kind of pending statistics write as a small data object that makes its own single
 * service call through the shared SutConnect.Proxy. SutConnect's public setters fill the fields
 * and enqueue an item, and its background worker later dequeues it and calls
 * SetQueueItemOnService. Every implementation here turns any exception into a logged error and a
 * false result. SutConnect reacts to false by resetting the proxy and, on the worker path,
 * retrying the same item.
 */
using JaldeMex.SutContracts;
using System;

namespace JaldeMex.SutBrick
{
    /// <summary>
    /// One statistics item waiting in SutConnect's queue; each kind of item knows the service call
    /// that writes it.
    /// </summary>
    public abstract class QueueItems
    {
        /// <summary>
        /// Set by each SutConnect enqueue method before queuing, and passed unchanged as the first
        /// argument of every service call.
        /// </summary>
        public GroupSelector GroupSelector;

        /// <summary>
        /// Writes the item through SutConnect.Proxy.
        /// </summary>
        /// <returns>false if the service call failed</returns>
        public abstract bool SetQueueItemOnService();
    }

    /// <summary>
    /// Queued by SutConnect.IncreaseProductCounter, whose increment defaults to 1, so a plain call
    /// adds one to the named counter.
    /// </summary>
    public class productCounterQueueItem : QueueItems
    {
        public string ValueName;
        public double Increment;

        public productCounterQueueItem()
        {
        }

        public override bool SetQueueItemOnService()
        {
            // Becomes true only if the service call returns without throwing, so every exception
            // yields false.
            var Ok = false;

            try
            {
                // If the proxy could not be created, Proxy returns null and the call throws a
                // NullReferenceException, which the catch below turns into false like any service
                // error.
                SutConnect.Proxy.IncreaseProductCounter(GroupSelector, ValueName, Increment);
                Ok = true;
            }
            catch (Exception ex)
            {
                // Only the message is logged; the caller decides whether to retry.
                Logger.LogError("Service call IncreaseProductCounter failed >> " + ex.Message);
            }
            return Ok;
        }
    }

    /// <summary>
    /// One item per sample; UpdateProductMinMaxAvgValues turns a list of N pairs into N of these,
    /// each sent as its own call.
    /// </summary>
    public class productMinMaxAvgValueQueueItem : QueueItems
    {
        public double Value;
        public string ValueName;

        public productMinMaxAvgValueQueueItem()
        {
        }

        public override bool SetQueueItemOnService()
        {
            var Ok = false;

            try
            {
                SutConnect.Proxy.UpdateProductMinMaxAvgValue(GroupSelector, ValueName, Value);
                Ok = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Service call UpdateProductMinMaxAvgValue failed >> " + ex.Message);
            }
            return Ok;
        }
    }

    /// <summary>
    /// The value list overload of SetApplicationValue also produces one of these per name/value
    /// pair, all with the same ApplicationId.
    /// </summary>
    public class ApplicationValueQueueItem : QueueItems
    {
        public string ApplicationId;
        public string ValueName;
        public double Value;

        public ApplicationValueQueueItem()
        {
        }

        public override bool SetQueueItemOnService()
        {
            var Ok = false;

            try
            {
                SutConnect.Proxy.SetApplicationValue(GroupSelector, ApplicationId, ValueName, Value);
                Ok = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Service call SetApplicationValue failed >> " + ex.Message);
            }
            return Ok;
        }
    }

    /// <summary>
    /// Same pattern as the numeric application value, but the value sent is a string.
    /// </summary>
    public class ApplicationCharacteristicQueueItem : QueueItems
    {
        public string ApplicationId;
        public string CharacteristicName;
        public string Value;

        public ApplicationCharacteristicQueueItem()
        {
        }

        public override bool SetQueueItemOnService()
        {
            var Ok = false;

            try
            {
                SutConnect.Proxy.SetApplicationCharacteristic(GroupSelector, ApplicationId, CharacteristicName, Value);
                Ok = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Service call SetApplicationCharacteristic failed >> " + ex.Message);
            }
            return Ok;
        }
    }

    /// <summary>
    /// Queued by the string overload of SutConnect.SetProductValue; the numeric overload queues
    /// NumericProductValueQueueItem instead.
    /// </summary>
    public class StringProductValueQueueItem : QueueItems
    {
        public string ValueName;
        public string Value;

        public StringProductValueQueueItem()
        {
        }

        public override bool SetQueueItemOnService()
        {
            var Ok = false;

            try
            {
                SutConnect.Proxy.SetStringProductValue(GroupSelector, ValueName, Value);
                Ok = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Service call SetStringProductValue failed >> " + ex.Message);
            }
            return Ok;
        }
    }

    /// <summary>
    /// Sent through SetNumericProductValue, matching GetNumericProductValue on the read side.
    /// </summary>
    public class NumericProductValueQueueItem : QueueItems
    {
        public string ValueName;
        public double Value;

        public NumericProductValueQueueItem()
        {
        }

        public override bool SetQueueItemOnService()
        {
            var Ok = false;

            try
            {
                SutConnect.Proxy.SetNumericProductValue(GroupSelector, ValueName, Value);
                Ok = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Service call SetNumericProductValue failed >> " + ex.Message);
            }
            return Ok;
        }
    }
}
