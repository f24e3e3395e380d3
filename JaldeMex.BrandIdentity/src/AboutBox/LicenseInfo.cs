using System;
using System.Collections.Generic;

namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// The license of the software and its end user license agreements, one per language, that
    /// the about box shows.
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseInfo"/> class.
        /// </summary>
        /// <param name="licenseType">The kind of license.</param>
        /// <param name="licensee">The one the software is licensed to.</param>
        /// <param name="serialNumber">The serial number of the license.</param>
        /// <param name="registrationInfo">The registration offer shown beside the license, or null.</param>
        public LicenseInfo(string licenseType, string licensee, string serialNumber, IRegistrationInfo registrationInfo)
        {
            this.LicenseType = licenseType;
            this.Licensee = licensee;
            this.SerialNumber = serialNumber;
            this.RegistrationInfo = registrationInfo;
            this.Eulas = new List<Tuple<string, string>>();
        }

        public string LicenseType { get; set; }

        public string Licensee { get; set; }

        public string SerialNumber { get; set; }

        public IRegistrationInfo RegistrationInfo { get; set; }

        /// <summary>
        /// Gets the license agreements: Item1 is the name shown for it (its language), Item2 the
        /// path of its RTF file.
        /// </summary>
        public IList<Tuple<string, string>> Eulas { get; }

        /// <summary>
        /// Gets or sets the license agreement that the EULA view shows.
        /// </summary>
        public Tuple<string, string> SelectedEula { get; set; }

        /// <summary>
        /// Adds a license agreement.
        /// </summary>
        /// <param name="name">The name shown for it.</param>
        /// <param name="fileName">The path of its RTF file.</param>
        public void AddEula(string name, string fileName)
        {
            this.Eulas.Add(new Tuple<string, string>(name, fileName));
        }
    }
}
