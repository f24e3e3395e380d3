/*
 * Binds a RegistrySetting to AppKeys.RegistrySettingKey, passing an empty string as its second
 * argument.
 */
using System;
using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;

public sealed class StoredRegistrySetting : RegistrySetting
{
    public StoredRegistrySetting() : base(AppKeys.RegistrySettingKey, String.Empty)
    {
    }
}
