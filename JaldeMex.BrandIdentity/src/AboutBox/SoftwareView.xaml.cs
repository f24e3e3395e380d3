using System;
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// The first view of the about box: product image, name, version, copyright and license, with
    /// buttons to the EULA and component views.
    /// </summary>
    public partial class SoftwareView : UserControl, IView
    {
        private IAboutView aboutView;

        public SoftwareView()
        {
            InitializeComponent();
        }

        public event EventHandler<NavigationEventArgs> NavigateTo;

        public void SetAboutView(IAboutView aboutView)
        {
            this.aboutView = aboutView;
        }

        private void OnEulaClick(object sender, RoutedEventArgs e)
        {
            this.NavigateTo?.Invoke(this, new NavigationEventArgs(this.aboutView.EulaView));
        }

        private void OnComponentsClick(object sender, RoutedEventArgs e)
        {
            this.NavigateTo?.Invoke(this, new NavigationEventArgs(this.aboutView.ComponentView));
        }
    }
}
