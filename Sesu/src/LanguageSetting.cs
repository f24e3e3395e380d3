/*
 * Stores the interface language in the registry as a decimal LCID string, defaulting to the LCID
 * of DefaultCultureName. Reading re-validates every time: a value that does not parse, or that
 * IsSupported rejects, is reset and read again. Setting raises a static languageChanged event
 * shared by all instances, then stores the new LCID.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using JaldeMex.SoftwareUpdate.ViewModels.TabSettings;

public sealed partial class LanguageSetting : RegistrySetting
{
    private static EventHandler languageChanged;

    public static readonly string DefaultCultureName = StringLookup.qh(1046456715);

    /// <summary>
    /// The cultures IsSupported checks against; the first is built from the same name as
    /// DefaultCultureName.
    /// </summary>
    public Collection<CultureInfo> Languages =
        new Collection<CultureInfo>
        {
            new CultureInfo(StringLookup.qh(1046456715)),
            new CultureInfo(StringLookup.qh(1046456706)),
            new CultureInfo(StringLookup.qh(1046460025)),
            new CultureInfo(StringLookup.qh(1046460016)),
            new CultureInfo(StringLookup.qh(1046460007)),
            new CultureInfo(StringLookup.qh(1046459998)),
            new CultureInfo(StringLookup.qh(1046472268)),
            new CultureInfo(StringLookup.qh(1046459989)),
            new CultureInfo(StringLookup.qh(1046459980)),
            new CultureInfo(StringLookup.qh(1046459971))
        };


    public LanguageSetting() : base(AppKeys.LanguageKey, new CultureInfo(DefaultCultureName).LCID.ToString(CultureInfo.InvariantCulture))
    {
    }

    public CultureInfo Language
    {
        get { return new CultureInfo(GetLcid()); }
        set
        {
            // The new value is stored before the handlers run, so reading Language inside a
            // handler gives the new culture.
            SettingsValue = value.LCID.ToString(CultureInfo.InvariantCulture);
            OnLanguageChanged();
        }
    }

    /// <summary>
    /// Same CompareExchange retry loop as an instance event, but on a static field, so one
    /// subscription covers every instance; handlers receive a null sender.
    /// </summary>
    public static void AddLanguageChanged(EventHandler handler)
    {
        var current = languageChanged;
        System.EventHandler original;
        do
        {
            original = current;
            var combined = (System.EventHandler) Delegate.Combine(original, handler);
            current = System.Threading.Interlocked.CompareExchange(ref languageChanged, combined, original);
        } while (current != original);
    }

    public static void RemoveLanguageChanged(EventHandler handler)
    {
        var current = languageChanged;
        System.EventHandler original;
        do
        {
            original = current;
            var reduced = (System.EventHandler) Delegate.Remove(original, handler);
            current = System.Threading.Interlocked.CompareExchange(ref languageChanged, reduced, original);
        } while (current != original);
    }

    private static void OnLanguageChanged()
    {
        var handler = languageChanged;
        handler?.Invoke(null, EventArgs.Empty);
    }

    private int GetLcid()
    {
        int lcid;
        try
        {
            // Non-numeric or out-of-range text throws here and is reset; a null value parses as 0
            // and is left to IsSupported.
            lcid = Convert.ToInt32(SettingsValue);
        }
        catch
        {
            ResetSetting();
            lcid = GetLcid();
        }
        // Both retries recurse until the stored value parses and passes IsSupported.
        if (!IsSupported(lcid))
        {
            ResetSetting();
            lcid = GetLcid();
        }
        return lcid;
    }

    private bool IsSupported(int lcid)
    {
        var matcher = new LanguageIdMatcher();
        matcher.Lcid = lcid;
        return Languages.Any(matcher.Matches);
    }

    private sealed partial class LanguageIdMatcher
    {
        public int Lcid;
    }
}
