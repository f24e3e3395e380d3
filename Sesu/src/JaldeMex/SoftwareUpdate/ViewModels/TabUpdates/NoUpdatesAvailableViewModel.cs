/*
 * Defines an empty view model with no members beyond a parameterless constructor.
 */
using System.Windows.Controls;
using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;
using JaldeMex.SesuBrick;
namespace JaldeMex.SoftwareUpdate.ViewModels.TabUpdates
{
    public class NoUpdatesAvailableViewModel
    {
        public NoUpdatesAvailableViewModel()
        {

        }
    }
}
