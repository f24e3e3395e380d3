/*
 * ProfileActivation: whether the usage data (profile) is uploaded.
 * Reads and writes a registry-backed on/off switch stored as one of two strings; the value passed
 * to the base constructor as the default is the one the getter treats as true.
 */
using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;

public sealed class ProfileActivation : RegistrySetting
{
    public ProfileActivation() : base(AppKeys.ProfileActivationKey, StringLookup.qh(1046456921))
    {
    }

    public bool IsActivated
    {
        get
        {
            var value = SettingsValue;
            if (value == StringLookup.qh(1046456933))
            {
                return false;
            }
            if (value == StringLookup.qh(1046456921))
            {
                return true;
            }
            // Any other stored value is reset and read again; the recursion ends once the value is
            // one of the two known strings.
            ResetSetting();
            return IsActivated;
        }
        set { SettingsValue = value ? StringLookup.qh(1046456921) : StringLookup.qh(1046456933); }
    }
}
