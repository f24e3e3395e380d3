using System;
using System.Windows;
using System.Windows.Controls;

namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// Lists the components of the software.
    /// </summary>
    public partial class ComponentView : UserControl, IView
    {
        private IAboutView aboutView;

        public ComponentView()
        {
            InitializeComponent();
        }

        public event EventHandler<NavigationEventArgs> NavigateTo;

        public void SetAboutView(IAboutView aboutView)
        {
            this.aboutView = aboutView;
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            this.NavigateTo?.Invoke(this, new NavigationEventArgs(this.aboutView.SoftwareView));
        }
    }
}
