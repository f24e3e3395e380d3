using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Exception class for invalid product codes
    /// </summary>
    [Serializable]
    public class InvalidProductCodeException : Exception
    {
        /// <summary>
        /// This stays Guid.Empty for every constructor except the productCode one.
        /// </summary>
        private Guid _product;

        /// <summary>
        /// Construct
        /// </summary>
        /// <param name="productCode">Product code</param>
        /// <param name="exception">Inner exception</param>
        public InvalidProductCodeException(Guid productCode, Exception exception)
            : base("Invalid product code specified. Revise your installation and check if " + productCode.ToString("B").ToUpper(CultureInfo.InvariantCulture) + " is declared inside the Registry (Computer\\HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\AMS Version)", exception)
        {
            SetProductCode(productCode);
        }

        /// <summary>
        /// Constructor 2
        /// </summary>
        /// <param name="message"></param>
        public InvalidProductCodeException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor 3
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public InvalidProductCodeException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Constructor 4
        /// </summary>
        public InvalidProductCodeException()
            : base()
        {
        }

        /// <summary>
        /// Construtor 5
        /// </summary>
        /// <param name="serializationInfo"></param>
        /// <param name="streamingContext"></param>
        protected InvalidProductCodeException( System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext )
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

        /// <summary>
        /// This is only called from the productCode constructor.
        /// </summary>
        private void SetProductCode(Guid productCode)
        {
            _product = productCode;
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
            // Only base state is written here. _product is not added to info, so after a round
            // trip through serialization ProductCode reads Guid.Empty.
            base.GetObjectData(info, context);
        }
    }
}
