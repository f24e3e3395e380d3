/*
 * Localization entry point that looks up a key across an ordered list of providers and announces
 * culture changes. Setting CurrentCulture switches the calling thread's UI culture and raises
 * CultureChanged, which the weak event manager forwards so that bound texts re-read their values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace JaldeMex.BrandIdentity.Common.Localization
{
    public class LocalizationManager
    {
        private static LocalizationManager instance;
        private IList<ILocalizationProvider> providers;

        private LocalizationManager()
        {
            this.providers = new List<ILocalizationProvider>();
            // The built-in resource provider is added first, so for any key it knows, it wins over
            // providers added later through AddProvider.
            AddProvider(new ResxLocalizationProvider("JaldeMex.BrandIdentity.Properties.Resources", Assembly.GetExecutingAssembly()));
        }

        public event EventHandler CultureChanged;

        public static LocalizationManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LocalizationManager();
                }
                return instance;
            }
        }

        public CultureInfo CurrentCulture
        {
            get
            {
                return Thread.CurrentThread.CurrentUICulture;
            }
            set
            {
                // The assignment is skipped when the same instance is passed, but the notification
                // below always runs, so setting the current culture again still refreshes every
                // bound text.
                if (!object.ReferenceEquals(Thread.CurrentThread.CurrentUICulture, value))
                {
                    Thread.CurrentThread.CurrentUICulture = value;
                }

                NotifyCultureChange();
            }
        }

        public IEnumerable<ILocalizationProvider> Providers
        {
            get { return this.providers; }
        }

        public void AddProvider(ILocalizationProvider provider)
        {
            providers.Add(provider);
        }

        public object Localize(string key)
        {
            object localizedObject = null;
            foreach (ILocalizationProvider provider in Providers)
            {
                // Providers are asked in insertion order, and the first non-null result is
                // returned. For example, a custom provider added after the resource provider is
                // asked only when the resource provider returns null. If every provider returns
                // null, the result is null.
                localizedObject = provider.Localize(key);
                if (localizedObject != null)
                {
                    break;
                }
            }

            return localizedObject;
        }

        public void NotifyCultureChange()
        {
            CultureChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
