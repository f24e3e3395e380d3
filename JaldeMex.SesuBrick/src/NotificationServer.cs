namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Specifies the notification server used to retrieve the Guid.
    /// </summary>
    public enum NotificationServer
    {
        /// <summary>
        /// Release server to fetch notifications from.  This server is intended for customer release.
        /// </summary>
        Production,

        /// <summary>
        /// Preproduction server to fetch notifications from.  This server is intended for product 
        /// developers in order to test their product integration within Sesu.
        /// </summary>
        Preproduction,

        /// <summary>
        /// url that contains file declaring that
        /// clients that connect to it can do with forced TLS1.0 connection, so that
        /// new toolsets will understand this until server do support TLS1.2 (to be deprecated)
        /// </summary>
        SupportingTls10,

        /// <summary>
        /// The Notification server FromRegistry
        /// </summary>
        FromRegistry
    }
}
