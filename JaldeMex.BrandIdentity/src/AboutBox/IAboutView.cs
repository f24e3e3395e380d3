/*
 * Declares what an about window exposes: three fixed views, a settable current view, and extra
 * views and commands that callers add or remove, each added command paired with view metadata.
 */
using System.Collections.Generic;
using JaldeMex.BrandIdentity.Common.Commands;

namespace JaldeMex.BrandIdentity.AboutBox
{
    public interface IAboutView
    {
        IView SelectedView { get; set; }

        IView SoftwareView { get; }

        IView EulaView { get; }

        IView ComponentView { get; }

        IEnumerable<RelayCommand> ExtendedCommands { get; }

        IEnumerable<IExtendedView> ExtendedViews { get; }

        void SetModel(IAboutViewModel viewModel);

        void AddCommand(ViewMetadata metadata, RelayCommand command);

        void RemoveCommand(RelayCommand command);

        void AddView(IExtendedView view);

        void RemoveView(IExtendedView view);
    }
}
