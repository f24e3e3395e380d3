using System.Windows;


namespace JaldeMex.BrandIdentity.Controls
{
    // Provides enumerated time identifiers.
    public enum ClockIdentifier
    {
        TwentyFourHourClock,
        TwelveHourClock
    }

    // Provides enumerated period identifiers.
    public enum Period
    {
        AM,
        PM
    }
}
