/*
 * Resource-dictionary code-behind whose selection handler scrolls the selected tab's container
 * into view.
 */
namespace BrandIdentity
{
	using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class TabControlBase : ResourceDictionary
	{
        public TabControlBase()
        {
            InitializeComponent();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            TabControl tabControl = sender as TabControl;
            FrameworkElement selectedContainer = tabControl.ItemContainerGenerator.ContainerFromItem(tabControl.SelectedItem) as FrameworkElement;
            // ContainerFromItem yields null when no container exists, and the null-conditional
            // call then does nothing.
            selectedContainer?.BringIntoView();
        }
    }
}
