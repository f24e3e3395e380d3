/*
 * Maps a resource key to a localized value of any type.
 */
namespace JaldeMex.BrandIdentity.Common.Localization
{
    public interface ILocalizationProvider
    {
        object Localize(string key);
    }
}
