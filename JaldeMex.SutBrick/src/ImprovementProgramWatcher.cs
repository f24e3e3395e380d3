using Microsoft.Win32;
using System;

namespace JaldeMex.SutBrick
{
    /// <summary>
    /// Answers whether the user takes part in the Improvement Program of Software Update, which
    /// decides whether SUT items may be uploaded, and tells listeners about it.
    /// </summary>
    public static class ImprovementProgramWatcher
    {
        /// <summary>
        /// The key under HKEY_CURRENT_USER that holds the settings of Software Update, and the
        /// name of its Improvement Program setting (RegistryKeys.RegistryKeyImprovementProgram).
        /// </summary>
        private const string SettingsKeyName = @"Software\JaldeMex\Software Update";
        private const string ImprovementProgramValueName = "ImprovementProgram";

        /// <summary>
        /// Raised by NotifyUploadAllowedChanged.
        /// </summary>
        public static event EventHandler<SutUploadAllowedChangedEventArgs> UploadAllowedChanged;

        /// <summary>
        /// True when the Improvement Program setting is "True". It is read at every call, so a
        /// changed setting applies to the next item sent; a missing or unreadable setting means
        /// the user has not agreed, and nothing is uploaded.
        /// </summary>
        public static bool IsSutUploadAllowed
        {
            get
            {
                var uploadAllowed = false;
                try
                {
                    using (RegistryKey settingsKey = Registry.CurrentUser.OpenSubKey(SettingsKeyName, false))
                    {
                        if (settingsKey != null)
                        {
                            bool.TryParse(Convert.ToString(settingsKey.GetValue(ImprovementProgramValueName)), out uploadAllowed);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Reading Improvement Program setting failed >> " + ex.Message);
                }
                return uploadAllowed;
            }
        }

        /// <summary>
        /// Raises UploadAllowedChanged with the given state.
        /// </summary>
        public static void NotifyUploadAllowedChanged(bool uploadAllowed)
        {
            var handler = UploadAllowedChanged;
            if (handler != null)
            {
                handler(null, new SutUploadAllowedChangedEventArgs(uploadAllowed));
            }
        }
    }
}
