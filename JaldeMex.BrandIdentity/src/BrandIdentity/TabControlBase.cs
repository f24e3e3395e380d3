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
            TabControl ItemsControl = sender as TabControl;
            FrameworkElement SelectedItem = ItemsControl.ItemContainerGenerator.ContainerFromItem(ItemsControl.SelectedItem) as FrameworkElement;
            SelectedItem?.BringIntoView();
        }
    }
}
