/*
 * Defines KeepUpdatesValue with three members, Keep, Confirm and Delete, in the settings
 * view-model namespace.
 */
namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings {
	using System.Windows;
	using JaldeMex.SoftwareUpdate.ViewModels;
	using JaldeMex.SoftwareUpdate.ViewModels.TabUpdates;

	public enum KeepUpdatesValue { Keep, Confirm, Delete };


}
