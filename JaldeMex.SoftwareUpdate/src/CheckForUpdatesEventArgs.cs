namespace JaldeMex.SoftwareUpdate
{
    using System;

    /// <summary>
    /// Event data of <see cref="UpdateManager.ProgressCheckForUpdates"/>: the product that is
    /// checked now.
    /// </summary>
    public class ProgressCheckForUpdatesEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressCheckForUpdatesEventArgs"/> class.
        /// </summary>
        /// <param name="currentProductNumber">The zero-based number of the product checked now.</param>
        /// <param name="totalNumberOfProducts">The number of products to check.</param>
        /// <param name="productDisplayName">The display name of the product.</param>
        /// <param name="productVersion">The version of the product.</param>
        public ProgressCheckForUpdatesEventArgs(int currentProductNumber, int totalNumberOfProducts, string productDisplayName, string productVersion)
        {
            CurrentProductNumber = currentProductNumber;
            TotalNumberOfProducts = totalNumberOfProducts;
            ProductDisplayName = productDisplayName;
            ProductVersion = productVersion;
        }

        /// <summary>
        /// Gets the zero-based number of the product checked now.
        /// </summary>
        public int CurrentProductNumber { get; private set; }

        /// <summary>
        /// Gets the number of products to check.
        /// </summary>
        public int TotalNumberOfProducts { get; private set; }

        /// <summary>
        /// Gets the display name of the product.
        /// </summary>
        public string ProductDisplayName { get; private set; }

        /// <summary>
        /// Gets the version of the product.
        /// </summary>
        public string ProductVersion { get; private set; }
    }

    /// <summary>
    /// Event data of <see cref="UpdateManager.StartOrStopCheckForUpdates"/>.
    /// </summary>
    public class StartOrStopCheckForUpdatesEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartOrStopCheckForUpdatesEventArgs"/> class.
        /// </summary>
        /// <param name="wasStarted">True if the check for updates was started.</param>
        /// <param name="wasStopped">True if the check for updates was stopped.</param>
        /// <param name="result">The result of the last check for updates.</param>
        public StartOrStopCheckForUpdatesEventArgs(bool wasStarted, bool wasStopped, CheckForUpdatesResult result)
        {
            WasStarted = wasStarted;
            WasStopped = wasStopped;
            Result = result;
        }

        /// <summary>
        /// Gets a value indicating whether the check for updates was started.
        /// </summary>
        public bool WasStarted { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the check for updates was stopped.
        /// </summary>
        public bool WasStopped { get; private set; }

        /// <summary>
        /// Gets the result of the last check for updates.
        /// </summary>
        public CheckForUpdatesResult Result { get; private set; }
    }

    /// <summary>
    /// Event data of <see cref="UpdateManager.EndUpdateValidityCheck"/>.
    /// </summary>
    public class EndUpdateValidityCheckEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EndUpdateValidityCheckEventArgs"/> class.
        /// </summary>
        /// <param name="isUpdateStillValid">True if the update is still offered.</param>
        public EndUpdateValidityCheckEventArgs(bool isUpdateStillValid)
        {
            IsUpdateStillValid = isUpdateStillValid;
        }

        /// <summary>
        /// Gets a value indicating whether the update is still offered for a configured product.
        /// </summary>
        public bool IsUpdateStillValid { get; private set; }
    }
}
