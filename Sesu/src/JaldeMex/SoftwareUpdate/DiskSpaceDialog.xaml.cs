/*
 * Sets up the disk space dialog window, wiring it to its view model and choosing its icon, message
 * and buttons from the dialog type.
 */
using JaldeMex.SoftwareUpdate.Dialog;
using System.Windows;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Interaction logic for DiskSpaceDialog.xaml
    /// </summary>
    public partial class DiskSpaceDialog : Window
    {
        public DiskSpaceDialog(DialogType dialogType)
        {
            InitializeComponent();
            //Creation of viewmodel member and connection to diskspacedialog window   
            DataContext = new DiskSpaceDialogViewModel(this);

            // Warning keeps both download options visible and shows the minimum disk space rule
            // text.
            if (dialogType.Equals(DialogType.Warning))
            {
                WarningSign.Visibility = Visibility.Visible;
                Reason_Text.Text = Properties.Resources.WarningMessage_MinimumDiskSpaceRuleViolatedDescription;
            }

            // Error hides the download-anyway and minimum-setting controls with Hidden, which
            // keeps their layout space; any other type leaves the XAML defaults.
            if (dialogType.Equals(DialogType.Error))
            {
                ErrorSign.Visibility = Visibility.Visible;
                StartDownloadAnyway.Visibility = Visibility.Hidden;
                ChangeMinimumDiskSpaceSetting.Visibility = Visibility.Hidden;
                Reason_Text.Text = Properties.Resources.ErrorMessage_NotEnoughDiskSpaceDescription;
            }
        }
    }
}
