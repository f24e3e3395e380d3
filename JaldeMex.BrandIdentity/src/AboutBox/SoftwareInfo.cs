using System;
using System.Collections.Generic;
using System.Globalization;

namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// The name, version, image and copyright of the software that the about box describes.
    /// </summary>
    public class SoftwareInfo : ISoftwareInfo
    {
        private readonly List<ISoftwareComponentInfo> components = new List<ISoftwareComponentInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftwareInfo"/> class.
        /// </summary>
        /// <param name="name">The name of the software.</param>
        /// <param name="version">The version of the software.</param>
        /// <param name="productImageUri">The image of the product.</param>
        /// <param name="copyrightInfo">The copyright of the software.</param>
        public SoftwareInfo(string name, string version, Uri productImageUri, ICopyrightInfo copyrightInfo)
        {
            this.Name = name;
            this.Version = version;
            this.ProductImageUri = productImageUri;
            this.CopyrightInfo = copyrightInfo;
        }

        public string Name { get; set; }

        public string Name2 { get; set; }

        /// <summary>
        /// Gets the name followed by the second name, if there is one.
        /// </summary>
        public string FullName
        {
            get
            {
                return string.IsNullOrEmpty(this.Name2) ? this.Name : this.Name + " " + this.Name2;
            }
        }

        public string Version { get; set; }

        public Uri LogoUri { get; set; }

        public string Description { get; set; }

        public Uri ProductImageUri { get; set; }

        public ICopyrightInfo CopyrightInfo { get; set; }

        public IEnumerable<ISoftwareComponentInfo> Components
        {
            get { return this.components; }
        }

        /// <summary>
        /// Returns the full name and the version.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", this.FullName, this.Version);
        }
    }
}
