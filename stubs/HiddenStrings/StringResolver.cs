/*
 * STAND-IN for hidden strings: the shipped build looked these strings up by number from an
 * obfuscated store. This stand-in decodes nothing and returns an empty string for every id.
 */
internal static class StringResolver
{
    /// <summary>
    /// Stands in for the lookup of a hidden string; returns an empty string for every id.
    /// </summary>
    internal static string GetString(int id)
    {
        return string.Empty;
    }
}
