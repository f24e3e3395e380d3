using System;
using System.Collections.Generic;
using System.Windows.Controls;
using JaldeMex.BrandIdentity.Common.Commands;

namespace JaldeMex.BrandIdentity.AboutBox
{
    /// <summary>
    /// The about box: shows one view at a time (software, EULA, components or an extended view)
    /// and a row of buttons for the extended commands and views. The views ask for the next view
    /// through their NavigateTo event.
    /// </summary>
    public partial class AboutView : UserControl, IAboutView
    {
        private readonly Dictionary<RelayCommand, Button> commandButtons = new Dictionary<RelayCommand, Button>();
        private readonly Dictionary<IExtendedView, Button> viewButtons = new Dictionary<IExtendedView, Button>();
        private IView selectedView;

        public AboutView()
        {
            InitializeComponent();

            this.SoftwareView = new SoftwareView();
            this.EulaView = new EulaView();
            this.ComponentView = new ComponentView();

            foreach (IView view in new[] { this.SoftwareView, this.EulaView, this.ComponentView })
            {
                view.SetAboutView(this);
                view.NavigateTo += this.OnNavigateTo;
            }

            this.SelectedView = this.SoftwareView;
        }

        public IView SelectedView
        {
            get
            {
                return this.selectedView;
            }

            set
            {
                this.selectedView = value;
                this.ViewHost.Content = value;
            }
        }

        public IView SoftwareView { get; }

        public IView EulaView { get; }

        public IView ComponentView { get; }

        public IEnumerable<RelayCommand> ExtendedCommands
        {
            get { return this.commandButtons.Keys; }
        }

        public IEnumerable<IExtendedView> ExtendedViews
        {
            get { return this.viewButtons.Keys; }
        }

        /// <summary>
        /// Sets the data context that the views bind to.
        /// </summary>
        /// <param name="viewModel">The software and license to show.</param>
        public void SetModel(IAboutViewModel viewModel)
        {
            this.DataContext = viewModel;
        }

        public void AddCommand(ViewMetadata metadata, RelayCommand command)
        {
            var button = new Button() { Content = metadata.Title, Command = command };
            this.commandButtons.Add(command, button);
            this.CommandPanel.Children.Add(button);
        }

        public void RemoveCommand(RelayCommand command)
        {
            Button button;
            if (this.commandButtons.TryGetValue(command, out button))
            {
                this.commandButtons.Remove(command);
                this.CommandPanel.Children.Remove(button);
            }
        }

        public void AddView(IExtendedView view)
        {
            view.SetAboutView(this);
            view.NavigateTo += this.OnNavigateTo;

            var button = new Button() { Content = view.Metadata.Title };
            button.Click += (sender, args) => this.SelectedView = view;
            this.viewButtons.Add(view, button);
            this.CommandPanel.Children.Add(button);
        }

        public void RemoveView(IExtendedView view)
        {
            Button button;
            if (this.viewButtons.TryGetValue(view, out button))
            {
                view.NavigateTo -= this.OnNavigateTo;
                this.viewButtons.Remove(view);
                this.CommandPanel.Children.Remove(button);
            }
        }

        private void OnNavigateTo(object sender, NavigationEventArgs e)
        {
            this.SelectedView = e.View;
        }
    }
}
