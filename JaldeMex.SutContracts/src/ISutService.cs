/*
 * Defines the WCF service contract through which clients store and read per-product values
 * (numbers, strings, counters and min/max/average statistics) and per-application values and
 * characteristics, each scoped by a GroupSelector. Info methods list the selectors, versions and
 * names already stored, and report the save and archive times.
 */
using System;

namespace JaldeMex.SutContracts {
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// Required sessions mean the host fails to open unless the binding supports sessions, as the
    /// named-pipe binding does, and each client proxy keeps one session for its calls.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ISutService {
        #region Set methods
        [OperationContract]
        bool Ping(int pid);

        [OperationContract]
        bool SetNumericProductValue(GroupSelector groupSelector, string valueName, double value);

        [OperationContract]
        bool SetStringProductValue(GroupSelector groupSelector, string valueName, string value);

        /// <summary>
        /// The default increment of 1 is applied only by C# callers compiled against this
        /// interface; it is not part of the message, so a caller through the wire contract must
        /// send the increment itself.
        /// </summary>
        [OperationContract]
        bool IncreaseProductCounter(GroupSelector groupSelector, string valueName, double increment = 1);

        [OperationContract]
        bool UpdateProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, double value);

        /// <summary>
        /// No value is passed here, only a base name, so the operation works from data the service
        /// already holds.
        /// </summary>
        [OperationContract]
        void UpdateManyProductMinMaxAvgValues(GroupSelector groupSelector, string baseValueName);

        [OperationContract]
        bool SetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, double value);

        [OperationContract]
        bool SetApplicationCharacteristic(GroupSelector groupSelector, string applicationId, string characteristicName, string value);
        #endregion

        #region Get methods
        /// <summary>
        /// The bool result and the out value come back together in one reply message, because WCF
        /// returns out parameters as part of the response.
        /// </summary>
        [OperationContract]
        bool GetNumericProductValue(GroupSelector groupSelector, string valueName, out double value);

        [OperationContract]
        bool GetStringProductValue(GroupSelector groupSelector, string valueName, out string value);

        [OperationContract]
        bool GetProductCounter(GroupSelector groupSelector, string valueName, out double value);

        /// <summary>
        /// Only the DataMember properties of MinMaxAvgNou cross the pipe, so the client gets Min,
        /// Max, Avg and NumberOfUpdates as stored.
        /// </summary>
        [OperationContract]
        bool GetProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, out MinMaxAvgNou minMaxAvg);

        [OperationContract]
        bool GetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, out double value);

        [OperationContract]
        bool GetApplicationCharacteristic(GroupSelector groupSelector, string applicationId, string characteristicName, out string value);
        #endregion

        #region Info methods
        /// <summary>
        /// Has no selector argument and returns selectors, so a client can call it first to find
        /// which groups exist before calling the other methods.
        /// </summary>
        [OperationContract]
        void GetGroupSelectors(out List<GroupSelector> groupSelectors);

        [OperationContract]
        bool GetRegisteredProductVersions(GroupSelector groupSelector, out List<string> versions);

        [OperationContract]
        void GetProductCounterNames(GroupSelector groupSelector, out List<string> names);

        [OperationContract]
        void GetNumericProductValueNames(GroupSelector groupSelector, out List<string> names);

        [OperationContract]
        void GetStringProductValueNames(GroupSelector groupSelector, out List<string> names);

        [OperationContract]
        void GetProductMinMaxAvgValueNames(GroupSelector groupSelector, out List<string> names);
                        
        [OperationContract]
        void GetApplications(GroupSelector groupSelector, out List<string> applications);

        [OperationContract]
        void GetApplicationValueNames(GroupSelector groupSelector, string application, out List<string> names);            

        [OperationContract]
        void GetApplicationCharacteristicNames(GroupSelector groupSelector, string application, out List<string> names);

        [OperationContract]
        DateTime GetLastSaveTime();

        [OperationContract]
        DateTime GetLastArchiveTime();

        #endregion

        [OperationContract]
        void DumpDataToXml();

        [OperationContract]
        void SetSaveAndArchiveTime40DaysBack();
    }
}
