using System.Windows.Controls;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Interaction logic for TabSettings.xaml
    /// </summary>
    public partial class TabSettings : UserControl
    {
        public TabSettings()
        {
            InitializeComponent();
        }
    }
}
