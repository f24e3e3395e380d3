namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Constants shared by the update manager and the application.
    /// </summary>
    public static class CommonConstants
    {
        /// <summary>
        /// The additional install instructions of an update that is a forced setup.
        /// </summary>
        public const string FORCED_SETUP_PROPERTY = "FORCED_SETUP";
    }
}
