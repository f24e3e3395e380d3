using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Exception class for invalid product versions
    /// </summary>
    [Serializable]
    public class InvalidProductVersionException : Exception
    {
        /// <summary>
        /// _product and _productVersion are only set by the constructor that takes a product code
        /// and version. The other constructors leave them at Guid.Empty and null.
        /// </summary>
        private Guid _product;
        private string _productVersion;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="productCode">Product code</param>
        /// <param name="version">Product version that was invalid</param>
        /// <param name="exception">Inner exception</param>
        public InvalidProductVersionException(Guid productCode, string version, Exception exception)
            : base("Invalid product version " + version + " specified during initialization for product code " + productCode.ToString("B").ToUpper(CultureInfo.InvariantCulture) + ". Revise your installation and check if product version is declared inside the Registry (Computer\\HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\AMS Version)", exception)
        {
            // The version is stored as given, even when null or empty. The message above shows an
            // empty string for a null version, since string concatenation treats null as empty.
            SetProductCode(productCode);
            SetProductVersion(version);
        }

        /// <summary>
        /// Constructor 2
        /// </summary>
        /// <param name="message"></param>
        public InvalidProductVersionException(String message) : base(message)
        {
        }

        /// <summary>
        /// Constructor 3
        /// </summary>
        public InvalidProductVersionException() : base()
        {
        }

        /// <summary>
        /// Constructor 4
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public InvalidProductVersionException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Constructor 5
        /// </summary>
        /// <param name="serializationInfo"></param>
        /// <param name="streamingContext"></param>
        protected InvalidProductVersionException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
          : base( serializationInfo, streamingContext )
        {
        }


        /// <summary>
        /// Gets the product code
        /// </summary>
        public Guid ProductCode
        {
            get { return _product; }
        }

        private void SetProductCode(Guid code)
        {
            _product = code;
        }

        /// <summary>
        /// Gets the product version
        /// </summary>
        public string ProductVersion
        {
            get { return _productVersion; }
        }

        private void SetProductVersion(string version)
        {
            _productVersion = version;
        }

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo" /> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext" />) for this serialization.</param>
        /// <exception cref="T:System.Security.Permissions.SecurityPermission">For <see cref="F:System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter" /> to serialize the state needed to reproduce the exception on deserialization. </exception>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Only base state is serialized here. ProductCode and ProductVersion are not written
            // to info, so they are lost in a round trip.
            base.GetObjectData(info, context);
        }
    }
}
