/*
 * A modal yes/no style warning dialog, built through static Show methods. The constructor hides
 * the title, description and both buttons. Each Show method sets an owner and only the texts it
 * needs in an object initializer, which runs after the constructor, so only those parts become
 * visible. ShowDialog then blocks until a button sets the result: the left button means true and
 * the right button means false. If the window is closed any other way, the Show methods return
 * false.
 */
using System.Windows;
using JaldeMex.SoftwareUpdate.Properties;
using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Interaction logic for WarningDialog.xaml
    /// </summary>
    public partial class WarningDialog
    {
        public WarningDialog()
        {
            // The named controls exist only after InitializeComponent, so it must run before they
            // are hidden here or set by the property setters.
            InitializeComponent();
            WarningDialogTitle.Visibility = Visibility.Collapsed;
            WarningDialogDescription.Visibility = Visibility.Collapsed;
            WarningDialogLeftButton.Visibility = Visibility.Collapsed;
            WarningDialogRightButton.Visibility = Visibility.Collapsed;
        }


        #region Properties and Variants

        private bool _warningDialogResult;

        /// <summary>
        /// Setting WPF's DialogResult on a window opened with ShowDialog closes it and ends the
        /// ShowDialog call.
        /// </summary>
        private bool WarningDialogResult
        {
            get { return _warningDialogResult; }
            set
            {
                _warningDialogResult = value;
                DialogResult = WarningDialogResult;
            }
        }

        private string _warningDescription;

        /// <summary>
        /// A null or empty value leaves the description hidden. Otherwise the text is shown, and
        /// the other three setters follow the same pattern.
        /// </summary>
        private string WarningDescription
        {
            get { return _warningDescription; }
            set
            {
                _warningDescription = value;
                if (!string.IsNullOrEmpty(_warningDescription))
                {
                    WarningDialogDescription.Visibility = System.Windows.Visibility.Visible;
                    WarningDialogDescription.Text = WarningDescription;
                }
            }
        }

        private string _warningTitle;

        private string WarningTitle
        {
            get
            { return _warningTitle; }
            set
            {
                _warningTitle = value;
                if (!string.IsNullOrEmpty(_warningTitle))
                {
                    WarningDialogTitle.Visibility = System.Windows.Visibility.Visible;
                    WarningDialogTitle.Text = WarningTitle;
                }
            }
        }

        private string _leftButtonContent;

        /// <summary>
        /// The left button is the confirming choice; its click returns true.
        /// </summary>
        private string LeftButtonContent
        {
            get
            { return _leftButtonContent; }
            set
            {
                _leftButtonContent = value;
                if (!string.IsNullOrEmpty(_leftButtonContent))
                {
                    WarningDialogLeftButton.Visibility = System.Windows.Visibility.Visible;
                    WarningDialogLeftButton.Content = LeftButtonContent;
                }
            }
        }

        private string _rightButtonContent;

        /// <summary>
        /// The right button is the declining choice; its click returns false.
        /// </summary>
        private string RightButtonContent
        {
            get { return _rightButtonContent; }
            set
            {
                _rightButtonContent = value;
                if (!string.IsNullOrEmpty(_rightButtonContent))
                {
                    WarningDialogRightButton.Visibility = System.Windows.Visibility.Visible;
                    WarningDialogRightButton.Content = RightButtonContent;
                }
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Shows invalid application settings warning dialog. When user click OK, reset settings.
        /// </summary>
        public static bool ShowInvalidSettingWarningDialog()
        {
            // Returns true only when the user picks OK; Cancel or closing the window returns
            // false.
            var warningDialog =
                new WarningDialog
                    {
                        Owner = MainWindow.Instance, 
                        WarningTitle = Properties.Resources.WarningMessage_InvalidSetting,
                        WarningDescription = string.Format(Properties.Resources.WarningMessage_InvalidSettingDialog, Properties.Resources.General_SesuProductName), 
                        LeftButtonContent = Properties.Resources.General_Ok, 
                        RightButtonContent = Properties.Resources.General_Cancel
                    };
            warningDialog.ShowDialog();
            return warningDialog.WarningDialogResult;

        }

        /// <summary>
        /// Shows update file doest exist warning dialog. When user click OK, download again the specified update.
        /// </summary>
        public static bool ShowFileDoesNotExistWarningDialog()
        {
            // A true result tells the caller to download the update again, as OnOpenInFolder does.
            var warningDialog =
                new WarningDialog
                    {
                        Owner = MainWindow.Instance, 
                        WarningTitle = Properties.Resources.WarningMessage_FileNotExist,
                        WarningDescription = Properties.Resources.WarningMessage_DownloadAgain, 
                        LeftButtonContent = Properties.Resources.General_Yes, 
                        RightButtonContent = Properties.Resources.General_No
                    };
            warningDialog.ShowDialog();
            return warningDialog.WarningDialogResult;
        }

        /// <summary>
        /// Shows reset all settings warning dialog. When user click OK, reset all settings to their default.
        /// </summary>
        public static bool ShowResetAllSettingsWarningDialog()
        {
            var warningDialog =
                new WarningDialog
                    {
                        Owner = MainWindow.Instance, 
                        WarningTitle = Properties.Resources.SettingsTab_ResetAllSettings,
                        WarningDescription = Properties.Resources.SettingsTab_ResetAllSettingsDescription, 
                        LeftButtonContent = Properties.Resources.General_Ok, 
                        RightButtonContent = Properties.Resources.General_Cancel
                    };
            warningDialog.ShowDialog();
            return warningDialog.WarningDialogResult;
        }

        /// <summary>
        /// Shows stop all downloads warning dialog.When user clicked YES, stop all current updates.
        /// </summary>
        public static bool ShowStopAllDownloadsWarningDialog()
        {
            var warningDialog =
                new WarningDialog
                    {
                        Owner = MainWindow.Instance, 
                        WarningTitle = Properties.Resources.UpdatesTab_CancelAllDownloads,
                        WarningDescription = Properties.Resources.UpdatesTab_CancelAllDownloadsQuestions, 
                        LeftButtonContent = Properties.Resources.General_Yes, 
                        RightButtonContent = Properties.Resources.General_No
                    };
            warningDialog.ShowDialog();
            return warningDialog.WarningDialogResult;
        }

        /// <summary>
        /// Shows language is changed but RAC is not installed dialog.
        /// </summary>
        public static bool ShowLanguageChangedWarningDialog()
        {
            // Only the right button is shown, so this returns false however the dialog is closed.
            var warningDialog =
                new WarningDialog
                    {
                        Owner = MainWindow.Instance, 
                        WarningTitle = Properties.Resources.WarningMessage_LanguageChanged,
                        WarningDescription = Properties.Resources.WarningMessage_LanguageChangedDescription, 
                        RightButtonContent = Properties.Resources.General_Ok
                    };
            warningDialog.ShowDialog();
            return warningDialog.WarningDialogResult;
        }
    
        #endregion

        /// <summary>
        /// Sets the stored result before closing, so the Show methods read false.
        /// </summary>
        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            WarningDialogResult = false;
            Close();
        }

        /// <summary>
        /// Sets the stored result before closing, so the Show methods read true.
        /// </summary>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            WarningDialogResult = true;
            Close();
        }
    }
}
