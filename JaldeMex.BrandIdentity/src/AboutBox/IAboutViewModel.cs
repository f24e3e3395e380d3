namespace JaldeMex.BrandIdentity.AboutBox
{
    public interface IAboutViewModel
    {
        ISoftwareInfo SoftwareInfo { get; }

        LicenseInfo LicenseInfo { get; }
    }
}
