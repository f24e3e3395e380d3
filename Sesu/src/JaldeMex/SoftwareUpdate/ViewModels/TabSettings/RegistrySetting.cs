/*
 * Binds one named registry setting, with a string default, to the settings view. The public string
 * properties forward to the explicit ISettingsItem members, whose dynamic values are converted to
 * string at run time. SettingsValue reads the registry on every get, passing DefaultValue along,
 * and writes through RegistryUtilities, logging a warning when the write fails.
 * SettingsValueInFile returns what CreateDecryptionFile yields, and setting it creates the
 * encryption file before the decryption file.
 */
using System.ComponentModel;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Windows;
using System.Runtime.CompilerServices;

namespace JaldeMex.SoftwareUpdate.ViewModels.TabSettings
{
    public class RegistrySetting : ObservableBase, ISettingsProperty
    {
        private string _defaultValue;
        private string _settingsName;

        public RegistrySetting(string registryName, string defaultValue)
        {
            SettingsName = registryName;
            DefaultValue = defaultValue;
        }

        public string SettingsName
        {
            get { return ((ISettingsItem)this).ReadSettingsName(); }
            set { ((ISettingsItem)this).WriteSettingsName(value); }
        }

        public string SettingsValue
        {
            get { return ((ISettingsItem)this).SettingsValue; }
            set { ((ISettingsItem)this).SettingsValue = value; }
        }

        public string SettingsValueInFile
        {
            get { return ((ISettingsItem)this).SettingsValueInFile; }
            set { ((ISettingsItem)this).SettingsValueInFile = value; }
        }

        public string DefaultValue
        {
            get { return ((ISettingsItem)this).DefaultValue; }
            set { ((ISettingsItem)this).DefaultValue = value; }
        }

        string ISettingsItem.ReadSettingsName()
        {
            return _settingsName;
        }

        void ISettingsItem.WriteSettingsName(string name)
        {
            _settingsName = name;
        }

        object ISettingsItem.SettingsValue
        {
            get { return RegistryUtilities.ReadSettingFromRegistry(SettingsName, DefaultValue); }
            set
            {
                // Null is stored as an empty string, so clearing a value never passes null to the
                // registry write.
                if (value == null)
                {
                    value = string.Empty;
                }
                if (!RegistryUtilities.WriteSettingToRegistry(SettingsName, value.ToString()))
                {
                    Global.Log.Warn("Registry settings update of " + (value != null ? value.ToString() : null) + " value failed for " + SettingsName);
                }
                // The change is raised even when the write failed; bindings then re-read the
                // registry and show what is actually stored.
                OnPropertyChanged("SettingsValue");
            }
        }

        object ISettingsItem.SettingsValueInFile
        {
            get
            {
                return RegistryUtilities.CreateDecryptionFile();
            }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                // A non-string value reaches CreateEncryptionFile as null through the as cast.
                RegistryUtilities.CreateEncryptionFile(value as string);
                RegistryUtilities.CreateDecryptionFile();
                OnPropertyChanged("SettingsValueInFile");
            }
        }

        dynamic ISettingsItem.DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        public void ResetSetting()
        {
            // Goes through the registry-writing setter, so a null default is written as an empty
            // string.
            SettingsValue = DefaultValue;
        }

        public void DeleteSettingInRegistry()
        {
            try
            {
                RegistryUtilities.DeleteSettingsValueInRegistry(SettingsName);
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so callers never see an exception from
                // deletion.
                Global.Log.Error("Erreur when deleting SettingsValue from registry:" + SettingsName + ".Exception errors:" + exception.ToString());
            }
        }
    }
}
