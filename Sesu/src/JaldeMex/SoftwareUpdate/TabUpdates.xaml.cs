/*
 * WPF user control code-behind that adds no behaviour of its own beyond loading its XAML-defined
 * layout.
 */
using System.Resources;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using log4net;
using System.Windows.Threading;
using System.ComponentModel.Design;
using System.Windows.Interop;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Interaction logic for TabUpdates.xaml
    /// </summary>
    public partial class TabUpdates : UserControl
    {
        public TabUpdates()
        {
            // Builds the elements declared in the paired XAML, so named elements stay null until
            // this call returns.
            InitializeComponent();
        }
    }
}
