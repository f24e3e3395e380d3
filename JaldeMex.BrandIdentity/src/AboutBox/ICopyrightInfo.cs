namespace JaldeMex.BrandIdentity.AboutBox
{
    public interface ICopyrightInfo
    {
        string Company { get; set; }

        string Year { get; set; }

        string ToString();
    }
}
