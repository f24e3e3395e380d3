/*
 * Implements the named-pipe contract by forwarding each call to the DataManager singleton. The
 * Set, Increase and Update methods log their arguments at debug level and reject a group selector
 * that fails IsValidForSetMethods. They also swallow every exception, so a client learns the
 * outcome only through the Boolean result. The Get and list methods pass straight through without
 * validation or exception handling, so any failure there reaches the client as a WCF fault.
 */
using System;
using System.Collections.Generic;

using System.ServiceModel;

using JaldeMex.SoftwareUpdate;
using JaldeMex.SutContracts;

namespace JaldeMex.SutService
{
    /// <summary>
    /// This class implements our service interface.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SutServiceImpl : ISutService
    {
        /// <summary>
        /// An explicit implementation, so it is reachable only through ISutService. The pid is only
        /// logged, and the result is always true, which lets a client confirm the pipe answers.
        /// </summary>
        bool ISutService.Ping(int pid)
        {
            Global.Log.Info("Ping was called pid=" + pid);

            return true;
        }

        /// <summary>
        /// Returns true only when the selector is valid and DataManager.SetProductValue returns
        /// without throwing. A null selector throws in the first log call and is caught, which
        /// gives false.
        /// </summary>
        public Boolean SetNumericProductValue(GroupSelector groupSelector, string valueName, double value)
        {
            Boolean successfullySet = false;
            try
            {
                Global.Log.DebugFormat("SetNumericProductValue was called, productcode={0}, productVersion={1}, groupName={2}",
                    groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName);
                Global.Log.DebugFormat("    valueName={0}, value={1}", valueName, value);

                // IsValidForSetMethods decides acceptance. An invalid selector is logged with its
                // three fields, and the call returns false without touching any data.
                if (groupSelector.IsValidForSetMethods())
                {
                    // The double argument selects DataManager's numeric SetProductValue overload;
                    // the string setter below uses the same method name.
                    DataManager.Instance.SetProductValue(groupSelector, valueName, value);
                    successfullySet = true;
                }
                else
                {
                    Global.Log.ErrorFormat("SetNumericProductValue: invalid groupSelector: productcode={0}, productVersion={1}, groupName={2}",
                        groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("Exception calling SetNumericProductValue: ", ex);
            }

            return successfullySet;
        }

        /// <summary>
        /// Same flow as SetNumericProductValue but for text values; a null value is passed on
        /// unchecked.
        /// </summary>
        public Boolean SetStringProductValue(GroupSelector groupSelector, string valueName, string value)
        {
            Boolean successfullySet = false;
            try
            {
                Global.Log.DebugFormat("SetStringProductValue was called, productcode={0}, productVersion={1}, groupName={2}",
                    groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName);
                Global.Log.DebugFormat("    valueName={0}, value={1}", valueName, value);

                if (groupSelector.IsValidForSetMethods())
                {
                    DataManager.Instance.SetProductValue(groupSelector, valueName, value);
                    successfullySet = true;
                }
                else
                {
                    Global.Log.ErrorFormat("SetStringProductValue: invalid groupSelector: productcode={0}, productVersion={1}, groupName={2}",
                        groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("Exception calling SetStringProductValue: ", ex);
            }

            return successfullySet;
        }

        /// <summary>
        /// The 1.0 default applies to direct calls on this class. A negative increment is passed on
        /// as it is.
        /// </summary>
        public Boolean IncreaseProductCounter(GroupSelector groupSelector, string valueName, double increment = 1.0)
        {
            Boolean successfullySet = false;
            try
            {
                Global.Log.DebugFormat("IncreaseProductCounter was called, productcode={0}, productVersion={1}, groupName={2}",
                    groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName);
                Global.Log.DebugFormat("    valueName={0}, increment={1}", valueName, increment);

                if (groupSelector.IsValidForSetMethods())
                {
                    DataManager.Instance.IncreaseProductCounter(groupSelector, valueName, increment);
                    successfullySet = true;
                }
                else
                {
                    Global.Log.ErrorFormat("IncreaseProductCounter: invalid groupSelector: productcode={0}, productVersion={1}, groupName={2}",
                        groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("Exception calling IncreaseProductCounter: ", ex);
            }

            return successfullySet;
        }

        /// <summary>
        /// Feeds one sample into the named minimum, maximum and average figures. Validation and
        /// error handling match the other setters.
        /// </summary>
        public Boolean UpdateProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, double value)
        {
            Boolean successfullySet = false;
            try
            {
                Global.Log.DebugFormat("UpdateProductMinMaxAvgValue was called, productcode={0}, productVersion={1}, groupName={2}",
                    groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName);
                Global.Log.DebugFormat("    valueName={0}, value={1}", valueName, value);

                if (groupSelector.IsValidForSetMethods())
                {
                    DataManager.Instance.UpdateProductMinMaxAvgValue(groupSelector, valueName, value);
                    successfullySet = true;
                }
                else
                {
                    Global.Log.ErrorFormat("UpdateProductMinMaxAvgValue: invalid groupSelector: productcode={0}, productVersion={1}, groupName={2}",
                        groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("Exception calling UpdateProductMinMaxAvgValue: ", ex);
            }

            return successfullySet;
        }

        /// <summary>
        /// Writes 3000 values named baseValueName followed by 0 to 2999, each taking its index as
        /// the sample; for example, base "x" gives x0 = 0 up to x2999 = 2999. Unlike the setters,
        /// it skips selector validation. An exception stops the loop midway with only its message
        /// logged, and values already written stay stored.
        /// </summary>
        public void UpdateManyProductMinMaxAvgValues(GroupSelector groupSelector, string baseValueName)
        {
            try
            {
                for (int i = 0; i < 3000; i++)
                {
                    DataManager.Instance.UpdateProductMinMaxAvgValue(groupSelector, baseValueName + i, i);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("Exception in UpdateManyProductMinMaxAvgValues: " + ex.Message);
            }
        }

        /// <summary>
        /// applicationId narrows the value to one application inside the group. Only the selector
        /// is validated, not the id.
        /// </summary>
        public Boolean SetApplicationValue(GroupSelector groupSelector, String applicationId, string valueName, double value)
        {
            Boolean successfullySet = false;
            try
            {
                Global.Log.DebugFormat("SetApplicationValue was called, productcode={0}, productVersion={1}, groupName={2}, appId={3}",
                    groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName, applicationId);
                Global.Log.DebugFormat("    valueName={0}, value={1}", valueName, value);

                if (groupSelector.IsValidForSetMethods())
                {
                    DataManager.Instance.SetApplicationValue(groupSelector, applicationId, valueName, value);
                    successfullySet = true;
                }
                else
                {
                    Global.Log.ErrorFormat("SetApplicationValue: invalid groupSelector: productcode={0}, productVersion={1}, groupName={2}",
                        groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("Exception calling SetApplicationValue: ", ex);
            }

            return successfullySet;
        }

        /// <summary>
        /// Same flow as SetApplicationValue, but for a text characteristic instead of a number.
        /// </summary>
        public Boolean SetApplicationCharacteristic(GroupSelector groupSelector, String applicationId, string characteristicName, string value)
        {
            Boolean successfullySet = false;
            try
            {
                Global.Log.DebugFormat("SetApplicationCharacteristic was called, productcode={0}, productVersion={1}, groupName={2}, appId={3}",
                    groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName, applicationId);
                Global.Log.DebugFormat("    characteristicName={0}, value={1}", characteristicName, value);

                if (groupSelector.IsValidForSetMethods())
                {
                    DataManager.Instance.SetApplicationCharacteristic(groupSelector, applicationId, characteristicName, value);
                    successfullySet = true;
                }
                else
                {
                    Global.Log.ErrorFormat("SetApplicationCharacteristic: invalid groupSelector: productcode={0}, productVersion={1}, groupName={2}",
                        groupSelector.ProductCode, groupSelector.ProductVersion, groupSelector.GroupName);
                }
            }
            catch (Exception ex)
            {
                Global.Log.Error("Exception calling SetApplicationCharacteristic: ", ex);
            }

            return successfullySet;
        }

        /// <summary>
        /// Passes straight to DataManager.DumpToXml, with no logging and no catch.
        /// </summary>
        public void DumpDataToXml()
        {
            DataManager.Instance.DumpToXml();
        }

        /// <summary>
        /// The Boolean and the out value come straight from DataManager, and no selector check is
        /// made here, unlike in the setters.
        /// </summary>
        public Boolean GetNumericProductValue(GroupSelector groupSelector, string valueName, out double value)
        {
            return DataManager.Instance.GetProductValue(groupSelector, valueName, out value);
        }
       
        /// <summary>
        /// Same DataManager method name as the numeric getter; the out parameter's type picks the
        /// string overload.
        /// </summary>
        public Boolean GetStringProductValue(GroupSelector groupSelector, string valueName, out string value)
        {
            return DataManager.Instance.GetProductValue(groupSelector, valueName, out value);
        }

        public Boolean GetProductCounter(GroupSelector groupSelector, string valueName, out double value)
        {
            return DataManager.Instance.GetProductCounter(groupSelector, valueName, out value);
        }

        /// <summary>
        /// Reads the figures built up by UpdateProductMinMaxAvgValue for this selector and name.
        /// </summary>
        public Boolean GetProductMinMaxAvgValue(GroupSelector groupSelector, string valueName, out MinMaxAvgNou minMaxAvg)
        {
            return DataManager.Instance.GetProductMinMaxAvgValue(groupSelector, valueName, out minMaxAvg);
        }

        /// <summary>
        /// Reads a number stored by SetApplicationValue for the same selector, id and name.
        /// </summary>
        public Boolean GetApplicationValue(GroupSelector groupSelector, string applicationId, string valueName, out double value)
        {
            return DataManager.Instance.GetApplicationValue(groupSelector, applicationId, valueName, out value);
        }

        /// <summary>
        /// Text counterpart of GetApplicationValue, for values set by SetApplicationCharacteristic.
        /// </summary>
        public Boolean GetApplicationCharacteristic(GroupSelector groupSelector, string applicationId, string characteristicName, out string value)
        {
            return DataManager.Instance.GetApplicationCharacteristic(groupSelector, applicationId, characteristicName, out value);
        }

        /// <summary>
        /// The list is filled entirely by DataManager; this layer adds nothing.
        /// </summary>
        public void GetGroupSelectors(out List<GroupSelector> groupSelectors)
        {
            DataManager.Instance.GetGroupSelectors(out groupSelectors);
        }

        /// <summary>
        /// Both the Boolean result and the version list come from DataManager for the given
        /// selector.
        /// </summary>
        public Boolean GetRegisteredProductVersions(GroupSelector groupSelector, out List<string> versions)
        {
            return DataManager.Instance.GetRegisteredProductVersions(groupSelector, out versions);
        }

        /// <summary>
        /// The listing methods below return void and deliver their lists only through the out
        /// parameter, which WCF sends back as part of the reply.
        /// </summary>
        public void GetProductCounterNames(GroupSelector groupSelector, out List<string> names)
        {
            DataManager.Instance.GetProductCounterNames(groupSelector, out names);
        }

        public void GetProductMinMaxAvgValueNames(GroupSelector groupSelector, out List<string> names)
        {
            DataManager.Instance.GetProductMinMaxAvgValueNames(groupSelector, out names);
        }

        public void GetNumericProductValueNames(GroupSelector groupSelector, out List<string> names)
        {
            DataManager.Instance.GetNumericProductValueNames(groupSelector, out names);
        }

        public void GetStringProductValueNames(GroupSelector groupSelector, out List<string> names)
        {
            DataManager.Instance.GetStringProductValueNames(groupSelector, out names);
        }

        /// <summary>
        /// The returned ids are the applicationId values the application getters and setters take.
        /// </summary>
        public void GetApplications(GroupSelector groupSelector, out List<string> applications)
        {
            DataManager.Instance.GetApplications(groupSelector, out applications);
        }

        /// <summary>
        /// application selects which application's value names are listed within the group.
        /// </summary>
        public void GetApplicationValueNames(GroupSelector groupSelector, string application, out List<string> names)
        {
            DataManager.Instance.GetApplicationValueNames(groupSelector, application, out names);
        }

        public void GetApplicationCharacteristicNames(GroupSelector groupSelector, string application, out List<string> names)
        {
            DataManager.Instance.GetApplicationCharacteristicNames(groupSelector, application, out names);
        }

        /// <summary>
        /// Reads DataManager's property at call time, so each call returns the current value.
        /// </summary>
        public DateTime GetLastSaveTime()
        {
            return DataManager.Instance.LastSaveTime;
        }

        public DateTime GetLastArchiveTime()
        {
            return DataManager.Instance.LastArchiveTime;
        }

        /// <summary>
        /// DataManager moves both recorded times back. The shifted values can be read back through
        /// GetLastSaveTime and GetLastArchiveTime.
        /// </summary>
        public void SetSaveAndArchiveTime40DaysBack()
        {
            DataManager.Instance.SetSaveAndArchiveTime40DaysBack();
        }
    }
}
