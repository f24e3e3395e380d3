using System;
using System.Globalization;
using System.ComponentModel;
using System.Threading;

namespace JaldeMex.SoftwareUpdate
{
    public interface ISesuMainWindow
    {
        IntPtr GetWindowHandle();
        /// <summary>
        /// Shows the window. Has to be dispatched.
        /// </summary>
        void ShowWindow(bool setAllUpdatesToAlreadySeen);

        /// <summary>
        /// Unhideds the test tab.
        /// </summary>
        void UnhideTestTab();

        /// <summary>
        /// Shows the about dialog.
        /// </summary>
        void ShowAbout();

        /// <summary>
        /// Shows the proxy settings.
        /// </summary>
        void ShowProxySettings();

        /// <summary>
        /// Starts the download.
        /// </summary>
        void StartDownload();

        /// <summary>
        /// Starts the install.
        /// </summary>
        /// <param name="updateId">The update id.</param>
        void StartInstall(string updateId);

        /// <summary>
        /// Checks for updates at each restart.
        /// </summary>
        void CheckAgainForUpdates();

        /// <summary>
        /// Determines whether [is background check for updates allowed] [the specified package].
        /// </summary>
        bool IsBackgroundCheckForUpdatesAllowed();
        CultureInfo GetPreferredGuiCulture();
        /// <summary>
        /// Starts the respective implicit allowed downloads
        /// </summary>
        bool StartAllImplicitAllowedDownloads();
    }

    public class MockupSesuMainWindow : ISesuMainWindow
    {
        private MockupLanguage currentLanguage;
        private bool startMethodWasCalled = false;
        /// <summary>
        /// Public field invoked when the simulated download ends; leave null to skip the callback.
        /// </summary>
        public Action FinalizeDownload = null;
        readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
        public MockupSesuMainWindow()
        {
            backgroundWorker.DoWork += DoFinalizeDownload;
        }

        #region ISesuMainWindow members

        /// <summary>
        /// This function returns the window handle. If the function is called from a thread different from 
        /// the GUI thread, it returns <see cref="IntPtr.Zero"/>. 
        /// </summary>
        public IntPtr GetWindowHandle()
        {
            // Always zero here, whatever thread calls it.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Shows the window. Has to be dispatched.
        /// </summary>
        public void ShowWindow(bool setAllUpdatesToAlreadySeen)
        {
        }

        /// <summary>
        /// Unhideds the test tab.
        /// </summary>
        public void UnhideTestTab()
        {
        }

        /// <summary>
        /// Shows the about dialog.
        /// </summary>
        public void ShowAbout()
        {
        }

        /// <summary>
        /// Shows the proxy settings.
        /// </summary>
        public void ShowProxySettings()
        {
        }

        /// <summary>
        /// Starts the download.
        /// </summary>
        public void StartDownload()
        {
        }

        /// <summary>
        /// Starts the install.
        /// </summary>
        /// <param name="updateId">The update id.</param>
        public void StartInstall(string updateId)
        {
        }

        /// <summary>
        /// Checks for updates at each restart.
        /// </summary>
        public void CheckAgainForUpdates()
        {
        }

        /// <summary>
        /// Determines whether [is background check for updates allowed] [the specified package].
        /// </summary>
        public bool IsBackgroundCheckForUpdatesAllowed()
        {
            return true;
        }

        public MockupLanguage CurrentLanguage
        {
            set { currentLanguage = value; }
            get { return currentLanguage; }
        }

        public System.Globalization.CultureInfo GetPreferredGuiCulture()
        {
            // Neutral culture identifiers; any language without a case, including English, falls
            // back to this default.
            var userLanguage = new System.Globalization.CultureInfo(0x09);
            switch (CurrentLanguage)
            {
                case MockupLanguage.German:
                    userLanguage = new System.Globalization.CultureInfo(0x07);
                    break;
                case MockupLanguage.French:
                    userLanguage = new System.Globalization.CultureInfo(0x0C);
                    break;
                case MockupLanguage.Chinese:
                    // This is a neutral Chinese culture rather than a specific region.
                    userLanguage = new System.Globalization.CultureInfo(0x7804);
                    break;
                case MockupLanguage.Italian:
                    userLanguage = new System.Globalization.CultureInfo(0x10);
                    break;
                case MockupLanguage.Spanish:
                    userLanguage = new System.Globalization.CultureInfo(0x0A);
                    break;
                case MockupLanguage.Portuguese:
                    userLanguage = new System.Globalization.CultureInfo(0x16);
                    break;
            }
            return userLanguage;
        }

        /// <summary>
        /// This method starts all implicit allowed downloads
        /// </summary>
        public bool StartAllImplicitAllowedDownloads()
        {
            // RunWorkerAsync throws InvalidOperationException if the worker is still busy, so a
            // call within the 300 ms of a running simulated download starts nothing and says so.
            if (backgroundWorker.IsBusy)
            {
                return false;
            }

            backgroundWorker.RunWorkerAsync();
            return true;
        }

        /// <summary>
        /// This method returns the wasStarted Flag and resets it.
        /// </summary>
        public bool GetAndResetDownloadWasStartedFlag()
        {
            // Read and reset are one step under the lock the worker thread sets the flag under, so
            // no set is lost.
            bool localWasStarted;
            lock (backgroundWorker)
            {
                localWasStarted = startMethodWasCalled;
                startMethodWasCalled = false;
            }

            return localWasStarted;
        }

        #endregion

        private void DoFinalizeDownload(object sender, DoWorkEventArgs e)
        {
            // The flag is set before the delay, so a test polling
            // GetAndResetDownloadWasStartedFlag can see true before FinalizeDownload has run.
            lock (backgroundWorker)
            {
                startMethodWasCalled = true;
            }
            Thread.Sleep(300);
            // Runs on the background worker's thread, not the caller's, so the callback must not
            // touch UI objects directly. Copying the delegate to a local first would avoid a race
            // if another thread clears the field between the check and the call.
            if (FinalizeDownload != null) FinalizeDownload();
        }
    }

    public enum MockupLanguage
    {
        English = 0,
        French,
        German,
        Italian,
        Spanish,
        Portuguese,
        Chinese,
    }
}
