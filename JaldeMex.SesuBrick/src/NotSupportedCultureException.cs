using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Exception class for cultures not supported by SES.
    /// </summary>
    [Serializable]
    public class NotSupportedCultureException : Exception
    {
        /// <summary>
        /// Constructor 1
        /// </summary>
        /// <param name="message"></param>
        public NotSupportedCultureException(string message) : base(message)
        { }

        /// <summary>
        /// Constructor 2
        /// </summary>
        /// <param name="cultureInfo">Culture info to construct the message</param>
        /// <param name="exception">Inner exception</param>
        public NotSupportedCultureException(CultureInfo cultureInfo, Exception exception)
          : base("Culture LCID : " + GetLcid(cultureInfo) + " Name : " + GetName(cultureInfo) + "(Name : - Native Name : ) not supported", exception)
        {
        }

        /// <summary>
        /// Constructor 3
        /// </summary>
        public NotSupportedCultureException() : base("Culture provided is not recognized by SES")
        {
        }

        /// <summary>
        /// Constructor 4
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public NotSupportedCultureException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Construtor 5
        /// </summary>
        /// <param name="serializationInfo"></param>
        /// <param name="streamingContext"></param>
        protected NotSupportedCultureException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
          : base(serializationInfo, streamingContext)
        {
        }

        private static string GetLcid(CultureInfo cultureInfo)
        {
            var returnVal = string.Empty;
            if (cultureInfo != null)
            {
                // The invariant culture keeps the LCID digits independent of the current culture.
                returnVal = cultureInfo.LCID.ToString(CultureInfo.InvariantCulture);
            }
            return returnVal;
        }

        private static string GetName(CultureInfo cultureInfo)
        {
            var returnVal = string.Empty;
            if (cultureInfo != null)
            {
                returnVal = cultureInfo.Name;
            }
            return returnVal;
        }
    }
}
