/*
 * The members under which this version's settings pages, App and MainWindow use the language
 * setting: its supported cultures, the static change event behind AddLanguageChanged and
 * RemoveLanguageChanged, and the predicate that matches a culture by LCID.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

public sealed partial class LanguageSetting
{
    /// <summary>
    /// The cultures the user can choose, which are the ones IsSupported accepts.
    /// </summary>
    public Collection<CultureInfo> SupportedLanguages
    {
        get { return Languages; }
    }

    /// <summary>
    /// Raised, with a null sender, whenever any instance gets a new language.
    /// </summary>
    public static event EventHandler LanguageChanged
    {
        add { AddLanguageChanged(value); }
        remove { RemoveLanguageChanged(value); }
    }

    private sealed partial class LanguageIdMatcher
    {
        /// <summary>
        /// True for the culture with the LCID this matcher looks for.
        /// </summary>
        public bool Matches(CultureInfo culture)
        {
            return culture.LCID == Lcid;
        }
    }
}
