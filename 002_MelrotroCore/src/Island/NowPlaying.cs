/*
 * Holds one sampled player state and derives a ticking playback position from it, plus clock-style
 * text for times.
 */
using System.Globalization;
using Melrotro.Core.Geometry;

namespace Melrotro.Core.Island;

/// <summary>A sampled player state, anchored so position can keep ticking.</summary>
public sealed record NowPlaying(
    string Source,
    string Title,
    string Artist,
    double Position,
    double Duration,
    bool Playing,
    byte[] Artwork,
    DateTimeOffset AnchoredAt,
    string? BundleId = null,
    string? SourceName = null,
    bool Shuffling = false,
    bool Repeating = false)
{
    public double Elapsed(DateTimeOffset? at = null)
    {
        // Only a playing track advances: Position 30 anchored 5 s ago gives 35.
        double delta = Playing ? ((at ?? DateTimeOffset.Now) - AnchoredAt).TotalSeconds : 0;
        double advanced = Position + delta;
        // With Duration 1 or less only the floor at 0 applies; otherwise 250 against a Duration of
        // 200 reads 200.
        return Duration > 1 ? Math.Min(Math.Max(0, advanced), Duration) : Math.Max(0, advanced);
    }

    public string DisplaySource => string.IsNullOrEmpty(SourceName) ? Source : SourceName!;

    /// <summary>True once a second press should restart the track rather than step back.</summary>
    public bool RestartsOnBack => Elapsed() > 10;

    public static string Clock(double seconds)
    {
        // Fractions are truncated and negatives become 0: 3725 gives 1:02:05, 65 gives 1:05.
        int total = (int)Math.Max(seconds, 0);
        int hours = total / 3600, minutes = (total % 3600) / 60, secs = total % 60;
        return hours > 0
            ? string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", hours, minutes, secs)
            : string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", minutes, secs);
    }
}
