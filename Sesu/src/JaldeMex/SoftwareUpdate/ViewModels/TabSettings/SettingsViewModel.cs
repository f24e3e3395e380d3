/*
 * Declares the settings contracts: a bindable collection of named settings, each with a value and
 * a default, plus a way to reset them.
 */
namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings {
	using System.Collections.ObjectModel;

	public interface ISettingsViewModel {
		ObservableCollection<ISettingsProperty> Settings { get; set; }

		void ResetSettings();
	}

	/// <summary>
	/// A setting on a settings page: the settings item of the registry settings, under the name the
	/// pages use.
	/// </summary>
	public interface ISettingsProperty : ISettingsItem {
	}
}
