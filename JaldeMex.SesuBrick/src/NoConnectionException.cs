using System;
using System.Runtime.Serialization;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Exception class for connection timeouts
    /// </summary>
    [Serializable]
    public class NoConnectionException : Exception
    {
        /// <summary>
        /// This stays null for the parameterless constructor; serialization keeps it.
        /// </summary>
        private string _server;

        /// <summary>
        /// Constructor 1
        /// </summary>
        public NoConnectionException() : base()
        { }

        /// <summary>
        /// Constructor 2
        /// </summary>
        /// <param name="server">FNC Server that was attempted to connect to</param>
        /// <param name="exception">Inner exception</param>
        public NoConnectionException(string server, Exception exception)
            : base(server + " did not respond", exception)
        {
            SetServer(server);
        }

        /// <summary>
        /// Constructor 3
        /// </summary>
        /// <param name="server">FNC Server that was attempted to connect to</param>
        public NoConnectionException(string server)
            : base(server + " did not respond")
        {
            SetServer(server);
        }

        /// <summary>
        /// Constructor 4
        /// </summary>
        /// <param name="serializationInfo"></param>
        /// <param name="streamingContext"></param>
        protected NoConnectionException( System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext )
          : base( serializationInfo, streamingContext )
        {
            SetServer(serializationInfo.GetString("Server"));
        }


        /// <summary>
        /// Gets the server
        /// </summary>
        public string Server
        {
            get { return this._server; }
        }

        private void SetServer(string server)
        {
            this._server = server;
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
            // Server is written beside the base state, so it is restored after deserialization.
            base.GetObjectData(info, context);
            info.AddValue("Server", this._server);
        }
    }
}
