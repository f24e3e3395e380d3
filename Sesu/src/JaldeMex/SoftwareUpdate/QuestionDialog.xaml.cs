using System.Windows;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Represents a YesNo dialog
    /// </summary>
    public partial class QuestionDialog
    {
        /// <summary>
        /// Stored on the view side so the static Show methods can read the answer after ShowDialog
        /// returns, whichever way the window was closed.
        /// </summary>
        string _questionDescription;
        string _questionTitle;
        string _leftButtonContent;
        string _rightButtonContent;
        bool _questionDialogResult; //True when LeftButton is pressed.

        /// <summary>
        /// All four elements start collapsed; each property setter reveals its element only when
        /// given non-empty text, so a dialog built with only some values shows only those parts.
        /// </summary>
        public QuestionDialog()
        {
            InitializeComponent();
            QuestionDialogTitle.Visibility = Visibility.Collapsed;
            QuestionDialogDescription.Visibility = Visibility.Collapsed;
            QuestionDialogLeftButton.Visibility = Visibility.Collapsed;
            QuestionDialogRightButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Setting this also sets Window.DialogResult, which closes a modal window in WPF; it must
        /// only be set while the window is shown modally.
        /// </summary>
        bool QuestionDialogResult
        {
            get
            {
                return _questionDialogResult;
            }
            set
            {
                _questionDialogResult = value;
                // Assigning DialogResult ends ShowDialog, so the Close call that follows in the
                // click handlers acts on a window that is already closing.
                DialogResult = QuestionDialogResult;
            }
        }

        string QuestionDescription
        {
            get
            {
                return _questionDescription;
            }
            set
            {
                _questionDescription = value;

                // A null or empty value leaves the element collapsed and keeps any earlier text;
                // it never hides an element that is already visible.
                if (!string.IsNullOrEmpty(_questionDescription))
                {
                    QuestionDialogDescription.Visibility = Visibility.Visible;
                    QuestionDialogDescription.Text = QuestionDescription;
                }
            }
        }

        string QuestionTitle
        {
            get
            {
                return _questionTitle;
            }
            set
            {
                _questionTitle = value;

                if (!string.IsNullOrEmpty(_questionTitle))
                {
                    QuestionDialogTitle.Visibility = Visibility.Visible;
                    QuestionDialogTitle.Text = QuestionTitle;
                }
            }
        }

        string LeftButtonContent
        {
            get
            {
                return _leftButtonContent;
            }
            set
            {
                _leftButtonContent = value;

                if (!string.IsNullOrEmpty(_leftButtonContent))
                {
                    QuestionDialogLeftButton.Visibility = Visibility.Visible;
                    QuestionDialogLeftButton.Content = LeftButtonContent;
                }
            }
        }

        string RightButtonContent
        {
            get
            {
                return _rightButtonContent;
            }
            set
            {
                _rightButtonContent = value;

                if (!string.IsNullOrEmpty(_rightButtonContent))
                {
                    QuestionDialogRightButton.Visibility = Visibility.Visible;
                    QuestionDialogRightButton.Content = RightButtonContent;
                }
            }
        }

        /// <summary>
        /// Displays the dialog to stop all downloads
        /// </summary>
        /// <returns>True: user wants to stop all downloads, False: user wants to stop only current update download</returns>
        public static bool ShowStopAllDownloadsQuestionDialog()
        {
            // Owner must be set before ShowDialog so the dialog centres on the main window and
            // stays above it.
            var questionDialog = new QuestionDialog
            {
                Owner = MainWindow.Instance,
                QuestionTitle = Properties.Resources.UpdatesTab_StopDownload,
                QuestionDescription = Properties.Resources.QuestionMessage_StopAllQuestion,
                LeftButtonContent = Properties.Resources.QuestionMessage_All,
                RightButtonContent = Properties.Resources.QuestionMessage_ThisOne,
            };
            questionDialog.ShowDialog();

            // If the user closes the window with the title bar instead of a button, the field
            // keeps its default of false, which is the same as choosing the right button.
            return questionDialog.QuestionDialogResult;
        }

        /// <summary>
        /// Displays the dialog to confirm cancel current download
        /// </summary>
        /// <returns>True: user confirms the cancellation of the current update download, False: stop this action.</returns>
        public static bool ShowCancelCurrentDownloadQuestionDialog()
        {
            var questionDialog = new QuestionDialog
            {
                Owner = MainWindow.Instance,
                QuestionTitle = Properties.Resources.QuestionMessage_CancelDownload,
                QuestionDescription = Properties.Resources.QuestionMessage_CancelDownloadQuestion,
                LeftButtonContent = Properties.Resources.General_Yes,
                RightButtonContent = Properties.Resources.General_No,
            };
            questionDialog.ShowDialog();

            // Closing without a button reports false, so the download is not cancelled.
            return questionDialog.QuestionDialogResult;
        }

        /// <summary>
        /// Displays the dialog if the user wants to keep already downloaded files of the canceled download.
        /// </summary>
        /// <returns>True: keep downloaded files., False: DELETE downloaded files from the hard-drive!</returns>
        public static bool ShowKeepFilesQuestionDialog()
        {
            var questionDialog = new QuestionDialog
            {
                Owner = MainWindow.Instance,
                QuestionTitle = Properties.Resources.QuestionMessage_KeepFiles,
                QuestionDescription = Properties.Resources.QuestionMessage_KeepFilesQuestion,
                LeftButtonContent = Properties.Resources.General_Yes,
                RightButtonContent = Properties.Resources.General_No,
            };
            // The answer starts as "keep" (the field, since the property may only be set while the
            // dialog is shown), so closing without a button does not delete the downloaded files.
            questionDialog._questionDialogResult = true;
            questionDialog.ShowDialog();

            return questionDialog.QuestionDialogResult;
        }

        void RightButton_Click(object sender, RoutedEventArgs e)
        {
            QuestionDialogResult = false;
            Close();
        }

        void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            QuestionDialogResult = true;
            Close();
        }
    }
}
