// Stand-in for the outside update-notification client library (FlxDotNetClient): the exceptions
// that the callers catch.
using System;
using System.Collections.Generic;

namespace FlxDotNetClient
{
    /// <summary>
    /// The server could not be reached or gave no usable answer.
    /// </summary>
    [Serializable]
    public class ServerResponseException : Exception
    {
        public ServerResponseException(string message) : base(message) { }
        public ServerResponseException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The server answered with error statuses.
    /// </summary>
    [Serializable]
    public class ServerErrorResponseException : ServerResponseException
    {
        public ServerErrorResponseException(string message, IList<IStatusInformation> statusInformation) : base(message)
        {
            StatusInformation = statusInformation;
        }

        /// <summary>The statuses of the answer.</summary>
        public IList<IStatusInformation> StatusInformation { get; private set; }
    }

    /// <summary>
    /// A transfer from the server failed.
    /// </summary>
    [Serializable]
    public class ExternalCommException : Exception
    {
        public ExternalCommException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// The language given for a product is no language.
    /// </summary>
    [Serializable]
    public class InvalidProductLanguageException : Exception
    {
        public InvalidProductLanguageException(string message, uint errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public uint ErrorCode { get; private set; }
    }

    /// <summary>
    /// The downloaded file does not carry the signature that the notification announces.
    /// </summary>
    [Serializable]
    public class InvalidSignatureException : Exception
    {
        public InvalidSignatureException(string message) : base(message) { }
    }

    /// <summary>
    /// The client's storage could not be used.
    /// </summary>
    [Serializable]
    public class PublicConnectException : Exception
    {
        public PublicConnectException(string message, string code, uint errorCode, Exception inner) : base(message, inner)
        {
            Code = code;
            ErrorCode = errorCode;
        }

        /// <summary>Name of the error.</summary>
        public string Code { get; private set; }
        /// <summary>Number of the error.</summary>
        public uint ErrorCode { get; private set; }
    }
}
