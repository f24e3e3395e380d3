/*
 * Localization provider that reads a key from a compiled resx resource of an assembly, in the
 * calling thread's UI culture, which LocalizationManager.CurrentCulture sets. A key the resource
 * does not hold gives null, so LocalizationManager goes on to the next provider.
 */
using System.Reflection;
using System.Resources;

namespace JaldeMex.BrandIdentity.Common.Localization
{
    public class ResxLocalizationProvider : ILocalizationProvider
    {
        private ResourceManager resourceManager;

        public ResxLocalizationProvider(string baseName, Assembly assembly)
        {
            this.resourceManager = new ResourceManager(baseName, assembly);
        }

        public object Localize(string key)
        {
            return this.resourceManager.GetObject(key);
        }
    }
}
