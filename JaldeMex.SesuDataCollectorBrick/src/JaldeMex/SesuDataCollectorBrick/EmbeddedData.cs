namespace JaldeMex.SesuDataCollectorBrick
{
    /// <summary>
    /// Data embedded in the brick for the Internal Notification API
    /// </summary>
    internal static class EmbeddedData
    {
        /// <summary>
        /// Identity of the brick handed to ConnectFactory and LicensingFactory. The generated identity
        /// of the shipped build can't be recreated; this is the plainest blob the client accepts.
        /// </summary>
        internal static readonly byte[] EmbeddedBlob = new byte[0];
    }
}
