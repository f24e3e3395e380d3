using System.Windows.Controls;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Interaction logic for TabTests.xaml
    /// </summary>
    public partial class TabTests : UserControl
    {
        public TabTests()
        {
            InitializeComponent();
        }
    }
}
