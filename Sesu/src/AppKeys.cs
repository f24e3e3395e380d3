/// <summary>
/// Static class for string parameters
/// </summary>
public static class AppKeys
{
    #region Non-localizable Strings

    /// <summary>
    /// Each field is assigned once when the class is initialized; most take their text from
    /// StringLookup.qh calls, and only three hold literal strings.
    /// </summary>
    public static string LookupKey01 = StringLookup.qh(1046457192);
    public static string LanguageKey = StringLookup.qh(1046458974);
    /// <summary>
    /// DailyUpdateTask passes this key to the ScheduledTask base constructor together with a
    /// one-day TimeSpan.
    /// </summary>
    public static string DailyTaskKey = "DelayedUpdates";
    public static string LookupKey04 = StringLookup.qh(1046458918);
    /// <summary>
    /// WeeklyUpdateTask passes this key to ScheduledTask with a seven-day TimeSpan; the text
    /// differs from DailyTaskKey, so the two tasks get distinct keys.
    /// </summary>
    public static string WeeklyTaskKey = "WarningUpdatesSDelayedUpdates";
    public static string LookupKey06 = StringLookup.qh(1046459110);
    public static string LookupKey07 = StringLookup.qh(1046459085);
    public static string LookupKey08 = StringLookup.qh(1046459067);
    public static string LookupKey09 = StringLookup.qh(1046459043);
    public static string ProfileActivationKey = StringLookup.qh(1046459020);
    public static string LookupKey11 = StringLookup.qh(1046459246);
    public static string LookupKey12 = StringLookup.qh(1046459214);
    public static string ProxyEnabledKey = StringLookup.qh(1046459187);
    public static string LookupKey14 = StringLookup.qh(1046459168);
    public static string LookupKey15 = StringLookup.qh(1046459149);
    public static string LookupKey16 = StringLookup.qh(1046459389);
    /// <summary>
    /// StoredRegistrySetting passes this key to RegistrySetting, with an empty string as the second
    /// argument.
    /// </summary>
    public static string RegistrySettingKey = "EmailHeaderID";
    public static string LookupKey18 = StringLookup.qh(1046459338);

    #endregion
}
