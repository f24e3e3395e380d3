using System;

namespace JaldeMex.SutBrick
{
    /// <summary>
    /// Sends one counter increment; the worker or flush decides what to do on failure, so this item
    /// never retries itself.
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
            var Ok = false;

            // Any failure is logged and returned as false, including the NullReferenceException
            // raised when Proxy could not be created.
            try
            {
                SutConnect.Proxy.IncreaseProductCounter(GroupSelector, ValueName, Increment);
                Ok = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Service call IncreaseProductCounter failed >> " + ex.Message);
            }
            return Ok;
        }
    }

    public class productMinMaxAvgValueQueueItem : QueueItems
    {
        public double Value;
        public string ValueName;

        public productMinMaxAvgValueQueueItem()
        {
        }

        /// <summary>
        /// Sends one sample; per its name, the service folds it into min, max and average.
        /// </summary>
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
}
