using System.Windows.Controls;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Interaction logic for TabHiddenUpdates.xaml
    /// </summary>
    public partial class TabHiddenUpdates : UserControl
    {
        public TabHiddenUpdates()
        {
            InitializeComponent();
        }
    }
}
