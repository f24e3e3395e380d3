/*
 * Shows modal error dialogs over the main window, one static method per kind of failure. Each
 * method fills in the dialog through an object initializer, and the private property setters write
 * the text and make the matching control visible. The constructor hides all optional parts first,
 * so a dialog shows only the title, details, solution heading and footnotes that a method sets to
 * a non-empty or true value. ShowDialog blocks until the close button shuts the window.
 */
using System.Collections.Generic;
using System.Windows;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Interaction logic for ErrorDialog.xaml
    /// </summary>
    public partial class ErrorDialog
    {
        /// <summary>
        /// Backing fields for the private properties below; writing them directly would skip the
        /// control updates the setters make.
        /// </summary>
        string _errorTitle;
        string _errorDescription;
        string _footnoteText1;
        string _footnoteText2;
        string _footnoteText3;
        bool _possibleSolution;
        bool _possibleSolutions;

        /// <summary>
        /// Every optional control starts hidden here, after InitializeComponent has created them,
        /// so each later setter only has to reveal its own part.
        /// </summary>
        public ErrorDialog()
        {
            InitializeComponent();

            DialogErrorTitle.Visibility = Visibility.Hidden;
            DialogFootnote1.Visibility = Visibility.Hidden;
            DialogFootnote2.Visibility = Visibility.Hidden;
            DialogFootnote3.Visibility = Visibility.Hidden;
            ShowDetailsToggleButton.Visibility = Visibility.Hidden;
            DialogPossibleSolution.Visibility = Visibility.Hidden;
            DialogPossibleSolutions.Visibility = Visibility.Hidden;

            CloseButton.Content = Properties.Resources.General_Close;

        }

        /// <summary>
        /// Non-empty text reveals the toggle button for the details and copies the text into the
        /// hidden text box; null or empty stores the value but never hides a control that an
        /// earlier value revealed.
        /// </summary>
        private string ErrorDescription
        {
            get { return _errorDescription; }
            set
            {
                _errorDescription = value;
                if (!string.IsNullOrEmpty(_errorDescription))
                {
                    ShowDetailsToggleButton.Visibility = Visibility.Visible;
                    HiddenTextBox.Text = ErrorDescription;
                }
            }
        }

        /// <summary>
        /// Same reveal-only rule as ErrorDescription: an empty or null title leaves the title
        /// control hidden.
        /// </summary>
        private string ErrorTitle
        {
            get { return _errorTitle; }
            set
            {
                _errorTitle = value;
                if (!string.IsNullOrEmpty(_errorTitle))
                {
                    DialogErrorTitle.Visibility = Visibility.Visible;
                    DialogErrorTitle.Text = ErrorTitle;
                }
            }
        }

        /// <summary>
        /// The three footnotes are independent; a method can set the first without the others, as
        /// the install dialog does with only FootnoteText1.
        /// </summary>
        private string FootnoteText1
        {
            get { return _footnoteText1; }
            set
            {
                _footnoteText1 = value;
                if (!string.IsNullOrEmpty(_footnoteText1))
                {
                    DialogFootnote1.Visibility = Visibility.Visible;
                    DialogFootnote1.Text = FootnoteText1;
                }
            }
        }

        private string FootnoteText2
        {
            get { return _footnoteText2; }
            set
            {
                _footnoteText2 = value;
                if (!string.IsNullOrEmpty(_footnoteText2))
                {
                    DialogFootnote2.Visibility = Visibility.Visible;
                    DialogFootnote2.Text = FootnoteText2;
                }
            }
        }

        private string FootnoteText3
        {
            get { return _footnoteText3; }
            set
            {
                _footnoteText3 = value;
                if (!string.IsNullOrEmpty(_footnoteText3))
                {
                    DialogFootnote3.Visibility = Visibility.Visible;
                    DialogFootnote3.Text = FootnoteText3;
                }
            }
        }

        /// <summary>
        /// Shows the singular heading; the methods here pair it with a single footnote and
        /// PossibleSolutions with two or three. Setting false leaves the heading as it was.
        /// </summary>
        private bool PossibleSolution
        {
            get { return _possibleSolution; }
            set
            {
                _possibleSolution = value;
                if (_possibleSolution)
                {
                    DialogPossibleSolution.Visibility = Visibility.Visible;
                    DialogPossibleSolution.Text = Properties.Resources.General_PossibleSolutionWithColon;
                }
            }
        }

        private bool PossibleSolutions
        {
            get { return _possibleSolutions; }
            set
            {
                _possibleSolutions = value;
                if (_possibleSolutions)
                {
                    DialogPossibleSolutions.Visibility = Visibility.Visible;
                    DialogPossibleSolutions.Text = Properties.Resources.General_PossibleSolutionsWithColon;
                }
            }
        }

        /// <summary>
        /// Builds the description in steps, each reassignment rewriting the hidden text box. For
        /// the list a.dll, b.dll the text is the description, a blank line, a.dll and b.dll on
        /// their own lines, a blank line, then the root-cause label with the second description on
        /// the next line. An empty list gives two blank lines between the description and the
        /// root-cause label.
        /// </summary>
        public static void ShowDllIntegrityErrorDialog(List<string> listOfMaliciousDlls)
        {
            var dialog = new ErrorDialog
            {
                Owner = MainWindow.Instance,
                ErrorTitle = Properties.Resources.ErrorMessage_ProblemDuringIntegrityCheckTitle,
                ErrorDescription = Properties.Resources.ErrorMessage_ProblemDuringIntegrityCheckDescription + "\r\n",
                PossibleSolutions = true,
                FootnoteText1 = Properties.Resources.ErrorMessage_ProblemDuringIntegrityCheckSolution1,
                FootnoteText2 = Properties.Resources.ErrorMessage_ProblemDuringIntegrityCheckSolution2
            };


            foreach (var virusFile in listOfMaliciousDlls)
            {
                dialog.ErrorDescription = dialog.ErrorDescription + "\r\n" + virusFile;
            }

            dialog.ErrorDescription = dialog.ErrorDescription + "\r\n\r\n" + Properties.Resources.General_PossibleRootCause + "\r\n" + Properties.Resources.ErrorMessage_ProblemDuringIntegrityCheckDescription2;
            dialog.ShowDialog();

        }

        public static void ShowDownloadErrorDialog(string errorDescription)
        {
            var dialog = new ErrorDialog
                             {
                                 Owner = MainWindow.Instance,
                                 ErrorTitle = Properties.Resources.WarningMessage_ProblemDuringDownload,
                                 ErrorDescription = errorDescription,
                                 PossibleSolutions = true,
                                 FootnoteText1 = Properties.Resources.General_CheckAgainLater,
                                 FootnoteText2 = Properties.Resources.General_RestartSession
                             };
            // Blocks until the user closes the dialog; the caller continues only after that.
            dialog.ShowDialog();
        }

        /// <summary>
        /// Uses the singular heading with one footnote; a null or empty errorDescription leaves the
        /// details toggle hidden.
        /// </summary>
        public static void ShowInstallErrorDialog(string errorDescription)
        {
            var dialog = new ErrorDialog
                             {
                                 Owner = MainWindow.Instance,
                                 ErrorTitle = Properties.Resources.ErrorMessage_InstallErrorDialogDescription,
                                 ErrorDescription = errorDescription,
                                 PossibleSolution = true,
                                 FootnoteText1 = Properties.Resources.ErrorMessage_OpenInFolderSolution
                             };

            dialog.ShowDialog();
        }

        public static void ShowUnhandledExceptionDialog()
        {
            var dialog = new ErrorDialog
                             {
                                 Owner = MainWindow.Instance,
                                 ErrorTitle = Properties.Resources.ErrorMessage_ApplicationStoppedWorkingTitle
                             };
            // no error description or possible solution because if something 
            // unexpected happen the user needs to call the developers.
            dialog.ShowDialog();
        }

        /// <summary>
        /// The only method that sets all three footnotes, so all three footnote lines become
        /// visible.
        /// </summary>
        public static void ShowValidateDownloadErrorDialog(string errorDescription)
        {
            var dialog = new ErrorDialog
                             {
                                 Owner = MainWindow.Instance,
                                 ErrorTitle = Properties.Resources.ErrorMessage_ValidateDownloadErrorDescription,
                                 ErrorDescription = errorDescription,
                                 PossibleSolutions = true,
                                 FootnoteText1 = Properties.Resources.ErrorMessage_OpenInFolderSolution,
                                 FootnoteText2 = Properties.Resources.General_CheckAgainLater,
                                 FootnoteText3 = Properties.Resources.General_RestartSession,
                             };
            dialog.ShowDialog();
        }


        public static void ShowUrlCantBeDisplayedErrorDialog(string errorDescription, string url)
        {
            // The resource string takes the URL as placeholder {0} and errorDescription as {1}.
            // Neither a solution heading nor footnotes are set, so they stay hidden.
            var errDescription = string.Format(Properties.Resources.ErrorMessage_UrlCantBeDisplayedErrorDescription, url, errorDescription);
            var dialog = new ErrorDialog
            {
                Owner = MainWindow.Instance,
                ErrorTitle = Properties.Resources.ErrorMessage_UrlCantBeDisplayedErrorTitle,
                ErrorDescription = errDescription,
            };
            dialog.ShowDialog();
        }


        /// <summary>
        /// Closing here makes the blocking ShowDialog call in the static method return.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
