/*
 * Registry setting under AppKeys.LookupKey18 with no behavior beyond the base class.
 */
using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;

public sealed class DefaultRegistrySetting : RegistrySetting
{
    public DefaultRegistrySetting()
        : base(AppKeys.LookupKey18, string.Empty)
    {
    }
}
