/*
 * Reports whether Windows apps use the light or dark theme by reading the current user's
 * personalization registry value.
 */
using Microsoft.Win32;

namespace JaldeMex.BrandIdentity.Common.Helpers
{
    public static class ThemeHelper
    {
        public const string ThemeRegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        public const string ThemeRegistryValueName = @"AppsUseLightTheme";

        public enum WindowsTheme
                    {
                        Light = 0,   // (0): Applications and system use the light theme.
                        Dark = 1,    // (1): Applications and system use the dark theme.
                    }

        public static WindowsTheme GetWindowsTheme()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ThemeRegistryKeyPath))
            {
                // A missing key or a missing value both leave null and fall back to Light.
                var value = key?.GetValue(ThemeRegistryValueName);

                if (value == null)
                {
                    return WindowsTheme.Light;
                }
                else
                {
                    // Positive means Light, zero or less Dark; mapped by comparison, not cast,
                    // since Light's enum value is 0.
                    return (int)value > 0 ? WindowsTheme.Light : WindowsTheme.Dark;
                }
            }
        }
    }
}
