namespace JaldeMex.SoftwareUpdate
{
    using System;

    /// <summary>
    /// A product to check for updates, as its product configuration file describes it. Stored by
    /// XmlSerializer in the persisted state (unmanaged product versions).
    /// </summary>
    public class ProductDescription
    {
        /// <summary>
        /// Gets or sets the product code.
        /// </summary>
        public Guid Code { get; set; }

        /// <summary>
        /// Gets or sets the installed version; empty when it was not found in the registry.
        /// </summary>
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether the product configuration file could not be read.
        /// </summary>
        public bool IsInvalid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the installed version was not found in the registry.
        /// </summary>
        public bool VersionNotFoundInRegistry { get; set; }
    }
}
