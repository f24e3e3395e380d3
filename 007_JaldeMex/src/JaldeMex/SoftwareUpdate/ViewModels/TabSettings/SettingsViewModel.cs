/*
 * Declares the settings contracts: a bindable collection of named settings, each with a value and
 * a default, plus a way to reset them.
 */
namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings {
	using System.Collections.ObjectModel;
	using Brick;

	public interface ISettingsViewModel {
		ObservableCollection<ISettingsProperty> Settings { get; set; }

		void ResetSettings();
	}

	public interface ISettingsProperty {
		string SettingsName { get; set; }
		object SettingsValue { get; set; }
		object DefaultValue { get; set; }
	}
}
