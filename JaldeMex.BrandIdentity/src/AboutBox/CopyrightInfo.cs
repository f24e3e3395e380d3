using System.Globalization;

namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// The copyright holder and year shown in the about box.
    /// </summary>
    public class CopyrightInfo : ICopyrightInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CopyrightInfo"/> class.
        /// </summary>
        /// <param name="company">The company that holds the copyright.</param>
        /// <param name="year">The year of the copyright.</param>
        public CopyrightInfo(string company, string year)
        {
            this.Company = company;
            this.Year = year;
        }

        public string Company { get; set; }

        public string Year { get; set; }

        /// <summary>
        /// Returns the copyright line, e.g. "Copyright © 2024 Company".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Copyright © {0} {1}", this.Year, this.Company);
        }
    }
}
