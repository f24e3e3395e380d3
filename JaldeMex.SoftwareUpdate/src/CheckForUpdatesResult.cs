namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// The result of a check for updates. The readers in the application test some results under
    /// other names; those names stand for the same values.
    /// </summary>
    public enum CheckForUpdatesResult
    {
        /// <summary>
        /// No check for updates has ended yet.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Every product was checked.
        /// </summary>
        Succeeded,

        /// <summary>
        /// The update server could not be reached.
        /// </summary>
        NoConnection,

        /// <summary>
        /// The update server url is wrong.
        /// </summary>
        WrongServerUrl,

        /// <summary>
        /// The update server does not know the collection (service instance).
        /// </summary>
        NoSuchCollectionFncError,

        /// <summary>
        /// The check for updates failed in an unexpected way.
        /// </summary>
        UnexpectedError,

        /// <summary>
        /// The check for updates was aborted.
        /// </summary>
        Aborted,

        /// <summary>
        /// Updates are available (used to refresh the GUI).
        /// </summary>
        UpdatesAvailable,

        /// <summary>
        /// A new update is available (used to refresh the GUI).
        /// </summary>
        NewUpdateAvailable,

        /// <summary>
        /// No new data in the UpdateManager (used to refresh the GUI).
        /// </summary>
        NoResult,

        /// <summary>
        /// Same as <see cref="Succeeded"/>.
        /// </summary>
        Success = Succeeded,

        /// <summary>
        /// Same as <see cref="NoSuchCollectionFncError"/>.
        /// </summary>
        NoSuchCollection = NoSuchCollectionFncError,

        /// <summary>
        /// Same as <see cref="UnexpectedError"/>.
        /// </summary>
        Error = UnexpectedError
    }
}
