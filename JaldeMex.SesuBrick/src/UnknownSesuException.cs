using System;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Exception thrown in case of unknown download fail reason
    /// </summary>
    [Serializable]
    public class UnknownSesuException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the UnknownSesuException class.
        /// </summary>
        public UnknownSesuException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the UnknownSesuException class.
        /// </summary>
        public UnknownSesuException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the UnknownSesuException class.
        /// </summary>
        /// <param name="exception">The inner exception.</param>
        public UnknownSesuException(Exception exception)
            : base("UnknownSesuException", exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the UnknownSesuException class.
        /// </summary>
        /// <param name="message">The details of the exception.</param>
        /// <param name="exception">The inner exception.</param>
        public UnknownSesuException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the UnknownSesuException class.
        /// </summary>
        /// <param name="serializationInfo">The serialization information.</param>
        /// <param name="streamingContext">The streaming context.</param>
        protected UnknownSesuException(System.Runtime.Serialization.SerializationInfo serializationInfo,
                                       System.Runtime.Serialization.StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
