/*
 * Weak event manager that relays the localization singleton's CultureChanged event to listeners
 * without the singleton holding strong references to them, so bound text objects can still be
 * collected. When the first listener arrives, the base class calls StartListening, which hooks the
 * singleton's event once. Each raise is then passed to every live listener through DeliverEvent.
 */
using System.Windows;

namespace JaldeMex.BrandIdentity.Common.Localization
{
    internal class CultureChangeEventManager : WeakEventManager
    {
        internal static CultureChangeEventManager CurrentManager
        {
            get
            {
                // WPF keeps one manager instance per type for the current thread. The first access
                // creates and stores it, and later accesses reuse it.
                CultureChangeEventManager manager = (CultureChangeEventManager)GetCurrentManager(typeof(CultureChangeEventManager));
                if (null == manager)
                {
                    manager = new CultureChangeEventManager();
                    SetCurrentManager(typeof(CultureChangeEventManager), manager);
                }
                return manager;
            }
        }

        public static void AddListener(IWeakEventListener listener)
        {
            // The source is always the singleton, so callers pass only themselves.
            CurrentManager.ProtectedAddListener(LocalizationManager.Instance, listener);
        }

        public static void RemoveListener(IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(LocalizationManager.Instance, listener);
        }

        protected override void StartListening(object source)
        {
            LocalizationManager typedSource = source as LocalizationManager;
            if (null != typedSource)
            {
                typedSource.CultureChanged += OnLocalizationManagerCultureChanged;
            }
        }

        protected override void StopListening(object source)
        {
            LocalizationManager typedSource = source as LocalizationManager;
            if (null != typedSource)
            {
                typedSource.CultureChanged -= OnLocalizationManagerCultureChanged;
            }
        }

        private void OnLocalizationManagerCultureChanged(object sender, System.EventArgs e)
        {
            // The original event arguments are dropped, and listeners always receive
            // EventArgs.Empty.
            DeliverEvent(sender, System.EventArgs.Empty);
        }
    }
}
