using System;
using JaldeMex.SesuBrick;
using JaldeMex.SutBrick;
using JaldeMex.SutContracts;
using Logger = JaldeMex.SutBrick.Logger;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// This static class is used as a facade for the usage of
    /// the DataCollector Software Update Tracking (SUT).
    /// </summary>
    public static class DataCollectorSut
    {
        /// <summary>
        /// All counters of this facade are grouped under this name together with the product code
        /// and version.
        /// </summary>
        private const string GroupName = "SesuUsageTracking";
        private static readonly Guid ProductCode;
        private static readonly string ProductVersion;

        /// <summary>
        /// This counter is used for counting how often the Users press the Filter Button.
        /// </summary>
        public static readonly string FilterButtonPressedCounter;

        /// <summary>
        /// The group selector is used for logically grouping the counters and from further 
        /// attributes describing the monitoring session
        /// </summary>
        private static GroupSelector _groupSelector;

        /// <summary>
        /// The central class for calling the methods provided by the assembly SutBrick.
        /// </summary>
        private static SutConnect _sutConnect;

        /// <summary>
        /// Runs once before the first use of any static member, so the group selector and
        /// connection exist before InitializeProductCounters or any counter call.
        /// </summary>
        static DataCollectorSut()
        {
            ProductCode = Constants.ProductCodeSesu;
            // The version reported with the counters is the one used for the profile upload, so
            // both show the same value.
            ProductVersion = Global.GetSesuVersionForProfileUpload();
            FilterButtonPressedCounter = "FilterButtonPressedCounter";


            // Create the logical group of counters (usage tracking sessions)
            _groupSelector = new GroupSelector(ProductCode, ProductVersion, GroupName);
            
            // Initialize the DataCollector SUT.
            _sutConnect = new SutConnect();

            // Register the log methods in order to log messages from the SutBrick assembly with the log4net logger being used by SesuBrick.   
            Logger.FatalLogger = FatalLogMessage;
            Logger.ErrorLogger = ErrorLogMessage;
            Logger.WarnLogger = WarnLogMessage;
            Logger.InfoLogger = InfoLogMessage;
            SesuBrick.Logger.FatalLogger = FatalLogMessage;
            SesuBrick.Logger.ErrorLogger = ErrorLogMessage;
            SesuBrick.Logger.WarnLogger = WarnLogMessage;
            SesuBrick.Logger.InfoLogger = InfoLogMessage;
        }

        /// <summary>
        /// Call once at startup, after which later increments add to a counter that already exists.
        /// </summary>
        public static void InitializeProductCounters()
        {
            // Initialize DataCollection with values of 0. this makes sure that the panel is empty in case that products are
            // never used, but that the upload still happens. Future changes to the counters will then be recorded properly. 
            SutConnect.IncreaseProductCounter(GroupSelector, FilterButtonPressedCounter, 0d);
        }

        private static void FatalLogMessage(string message)
        {
            // The prefix marks lines that came from SutBrick rather than from this application.
            Global.Log.Fatal("from SutBrick: " + message);
        }

        private static void ErrorLogMessage(string message)
        {
            Global.Log.Error("from SutBrick: " + message);
        }

        private static void WarnLogMessage(string message)
        {
            Global.Log.Warn("from SutBrick: " + message);
        }

        private static void InfoLogMessage(string message)
        {
            Global.Log.Info("from SutBrick: " + message);
        }

        /// <summary>
        /// Set only by the static constructor; callers pass it to every SutConnect counter call.
        /// </summary>
        public static GroupSelector GroupSelector
        {
            get { return _groupSelector; }
            private set { _groupSelector = value; }
        }

        public static SutConnect SutConnect
        {
            get { return _sutConnect; }
            private set { _sutConnect = value; }
        }
    }
}
