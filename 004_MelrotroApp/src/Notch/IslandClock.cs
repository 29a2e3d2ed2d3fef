using System.Globalization;

namespace Melrotro.App.Notch;

/// <summary>Countdown text for the island's timers.</summary>
internal static class IslandClock
{
    /// Seconds as m:ss (h:mm:ss past an hour); rounded up so a countdown reads 0:00 only at its
    /// end when <paramref name="roundUp"/>.
    public static string Mmss(double seconds, bool roundUp)
    {
        var whole = (long)Math.Max(0, roundUp ? Math.Ceiling(seconds) : Math.Floor(seconds));
        return whole >= 3600
            ? string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", whole / 3600, whole / 60 % 60, whole % 60)
            : string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", whole / 60, whole % 60);
    }
}
