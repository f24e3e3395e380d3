using System;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Exception thrown by the broken server up detection when the server does not return the expected data.
    /// </summary>
    [Serializable]
    public class WrongServerUrlException : System.Exception
    {
        /// <summary>
        /// The server that was used for the broken server check.
        /// </summary>
        private string _server;

        /// <summary>
        /// Initializes a new instance of the WrongServerUrlException class.
        /// </summary>
        /// <param name="server">UUL of the server that returned a broken server check response.</param>
        public WrongServerUrlException(string server)
            : base(server + " used to have online options but is not responding any more")
        {
            // The server is kept in the field and added to the serialization data.
            this.SetServer(server);
        }

        /// <summary>
        /// Initializes a new instance of the WrongServerUrlException class.
        /// </summary>
        public WrongServerUrlException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the WrongServerUrlException class.
        /// </summary>
        /// <param name="message">The details of the exception.</param>
        /// <param name="exception">The inner exception.</param>
        public WrongServerUrlException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WrongServerUrlException class.
        /// </summary>
        /// <param name="serializationInfo">The serialization information.</param>
        /// <param name="streamingContext">The streaming context.</param>
        protected WrongServerUrlException(System.Runtime.Serialization.SerializationInfo serializationInfo,
                                          System.Runtime.Serialization.StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            this.SetServer(serializationInfo.GetString("Server"));
        }

        /// <summary>
        /// Gets the server.
        /// </summary>
        /// <value>The server.</value>
        public string Server
        {
            get
            {
                return _server;
            }
        }
        void SetServer(string server) { _server = server; }

        /// <summary>
        /// Sets the SerializationInfo object with the exception information.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context)
        {
            // _server is serialized beside the base data, so it crosses serialization boundaries
            // such as AppDomain or remoting transfers.
            base.GetObjectData(info, context);
            info.AddValue("Server", _server);
        }
    }
}
