/*
 * Sets the startup thread's culture from the saved language settings before the main window loads,
 * and installs a process-wide handler that logs any unhandled exception as fatal, shows an error
 * dialog and exits.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;


namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private App()
        {
            // The log configuration comes from Sesu.exe.config, so that Global.Log writes the log
            // file that the technical support page opens.
            log4net.Config.XmlConfigurator.Configure();

            // Subscribed before reading language settings, so a failure there is also logged and
            // ends the process.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

            var languageSettings = new LanguageSettingsViewModel();

            //Check if the language settings is Chinese, and set the Culture Name to "zh-CHS" instead of the default "zh"
            if (Equals(languageSettings.SelectedCulture, new CultureInfo("zh")))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CHS");
                Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CHS");
            }
            else
            {
                // Every other choice is used exactly as read; UI and formatting cultures are set
                // together so text and number or date formats agree.
                Thread.CurrentThread.CurrentUICulture = languageSettings.CultureFromRegistry;
                Thread.CurrentThread.CurrentCulture = languageSettings.CultureFromRegistry;
            }
        }

        /// <summary>
        /// Executes when an unhandled exception is caught. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // The thrown object need not derive from Exception, so the cast can yield null.
            var exceptionObj = e.ExceptionObject as Exception;

            if (exceptionObj != null)
            {
                Global.Log.Fatal("Unhandled Exception caught", exceptionObj);
            }
            else
            {
                Global.Log.Fatal("Unhandled Exception caught but could not be cast to Exception object");
                Global.Log.Fatal(e.ExceptionObject);
            }

            ErrorDialog.ShowUnhandledExceptionDialog();
            Global.Log.Fatal("Exit the application...");
            // Ends with exit code -1 to signal failure.
            Environment.Exit(-1);
        }

    }
}
