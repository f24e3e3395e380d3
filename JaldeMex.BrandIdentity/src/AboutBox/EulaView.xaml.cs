using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// Shows the license agreement chosen in the language list, read from its RTF file.
    /// </summary>
    public partial class EulaView : UserControl, IView
    {
        private IAboutView aboutView;

        public EulaView()
        {
            InitializeComponent();
        }

        public event EventHandler<NavigationEventArgs> NavigateTo;

        public void SetAboutView(IAboutView aboutView)
        {
            this.aboutView = aboutView;
        }

        private void OnEulaSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Item2 of the selected agreement is the path of its RTF file; no selection shows an
            // empty document.
            var eula = this.EulaSelector.SelectedItem as Tuple<string, string>;
            var document = new FlowDocument();
            if (eula != null)
            {
                using (var stream = File.OpenRead(eula.Item2))
                {
                    new TextRange(document.ContentStart, document.ContentEnd).Load(stream, DataFormats.Rtf);
                }
            }

            this.EulaText.Document = document;
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            this.NavigateTo?.Invoke(this, new NavigationEventArgs(this.aboutView.SoftwareView));
        }
    }
}
