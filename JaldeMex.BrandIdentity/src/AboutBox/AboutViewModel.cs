using JaldeMex.BrandIdentity.Common;

namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// The data context of the <see cref="AboutView"/>: the software and license it shows.
    /// </summary>
    public class AboutViewModel : ViewModelBase, IAboutViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutViewModel"/> class.
        /// </summary>
        /// <param name="softwareInfo">The software shown.</param>
        /// <param name="licenseInfo">The license shown.</param>
        public AboutViewModel(ISoftwareInfo softwareInfo, LicenseInfo licenseInfo)
        {
            this.SoftwareInfo = softwareInfo;
            this.LicenseInfo = licenseInfo;
        }

        public ISoftwareInfo SoftwareInfo { get; }

        public LicenseInfo LicenseInfo { get; }
    }
}
