using System;

namespace JaldeMex.SesuBrick
{
    /// <summary>
    /// Information for any notification and update
    /// </summary>
    public interface ISesuNotification
    {
        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        string Title { get; }

        /// <summary>
        /// Gets the product code.
        /// </summary>
        /// <value>The product code.</value>
        string ProductCode { get; } // DB string was Guid but this did not convert nice in xml.db api interface for bcl.

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        string ProductName { get; }

        /// <summary>
        /// Gets the display name of the product.
        /// </summary>
        /// <value>The display name of the product.</value>
        string ProductDisplayName { get; }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        /// <value>The product version.</value>
        string ProductVersion { get; }

        /// <summary>
        /// Gets the id num.
        /// </summary>
        /// <value>The id num.</value>
        string Id { get; } //DB Int32

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        string Description { get; }

        /// <summary>
        /// Gets the type of the security.
        /// </summary>
        /// <value>The type of the security.</value>
        SecurityType SecurityType { get; }

        /// <summary>
        /// Gets the availability date.
        /// </summary>
        /// <value>The availability date.</value>
        DateTime AvailabilityDate { get; } //DB Date

        /// <summary>
        /// Gets the additional info address.
        /// </summary>
        /// <value>The additional info address.</value>
        string AdditionalInfoAddress { get; }

        /// <summary>
        /// Gets the additional info URI.
        /// </summary>
        /// <value>The additional info URI.</value>
        Uri AdditionalInfoUri { get; }


        /// <summary>
        /// Gets the Severity.
        /// </summary>
        /// <value>The Severity. 
        /// Normal = Normal severity. This notification is not related to an issue.
        /// Critical = Critical severity. This notification should be considered immediately if the concerned product version is used.
        /// </value>
        SeverityType Severity { get; }
    }
}
