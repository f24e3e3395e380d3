/*
 * Restricts which types a formatter may rebuild. BindToType checks each requested type name
 * against a fixed allow-list and throws for any other type, and Instance hands out one shared
 * binder object.
 */
using System;
using System.Runtime.Serialization;
using JaldeMex.SoftwareUpdate;

namespace JaldeMex.SutService
{
    public class SecureSerializationBinder : SerializationBinder
    {
        private static SecureSerializationBinder _instance;

        /// <summary>
        /// For an accepted type it returns null, which lets the formatter resolve the type by its
        /// usual rules. A rejected type is logged twice and then raises ArgumentException. Matching
        /// uses the type name alone, so assemblyName is only logged.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Global.Log.Debug("BindToType: typename=" + typeName + ", assemblyName=" + assemblyName);

            // This service's and the contracts' namespaces and the generic collections are prefix
            // matches, because a closed generic name carries its type arguments after the base
            // name. DateTime and Guid must match exactly.
            if (!typeName.StartsWith("JaldeMex.SutService.", StringComparison.Ordinal)
                && !typeName.StartsWith("JaldeMex.SutContracts.", StringComparison.Ordinal)
                && !typeName.Equals("System.DateTime", StringComparison.Ordinal)
                && !typeName.Equals("System.Guid", StringComparison.Ordinal)

                && !typeName.StartsWith("System.Collections.Generic.List", StringComparison.Ordinal)
                && !typeName.StartsWith("System.Collections.Generic.GenericEqualityComparer", StringComparison.Ordinal)
                && !typeName.StartsWith("System.Collections.Generic.KeyValuePair", StringComparison.Ordinal))
            {
                Global.Log.Error("exception during BindToType, unexpected Type: " + typeName.ToString());
                Global.Log.Error("exception during BindToType, assembly name was " + assemblyName.ToString());
                throw new ArgumentException("BindToType: unexpected type was " + typeName.ToString());
            }

            return null;
        }

        public static SecureSerializationBinder Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SecureSerializationBinder();
                }

                return _instance;
            }
        }
    }
}
