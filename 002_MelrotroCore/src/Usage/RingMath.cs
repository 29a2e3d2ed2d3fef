namespace Melrotro.Core.Usage;

using System.Globalization;
using Melrotro.Core.Settings;
using Melrotro.Core.Support;

/// <summary>User toggles that change what the rings and cards display.</summary>
public sealed record RingOptions(
    bool ShowSpark,
    WeeklyRingStyle WeeklyRing,
    bool ClaudeDaily,
    bool ShowPace,
    RenewalStyle Renewal,
    AppLanguage Language,
    double Watch,
    double Critical)
{
    public static RingOptions Standard { get; } = new(
        ShowSpark: true,
        WeeklyRing: WeeklyRingStyle.Off,
        ClaudeDaily: false,
        ShowPace: false,
        Renewal: RenewalStyle.Date,
        Language: AppLanguage.Portuguese,
        Watch: 0.5,
        Critical: 0.7);
}

/// <summary>Display rules shared by the rings, the glyphs, and the alert engine.</summary>
public static class RingMath
{
    /// <summary>The fraction the compact rings show for a service. On Claude, "Today" swaps the
    /// weekly ring for the daily reading; it falls back to the standard window when there is no
    /// weekly reset to walk from.</summary>
    public static double HeadlineFraction(UsageReading reading, RingOptions options, DateTimeOffset now)
    {
        // Only the reading whose Id is exactly "claude" gets the daily view; every other service
        // ignores ClaudeDaily.
        if (options.ClaudeDaily && reading.Id == "claude")
        {
            var weekly = reading.Windows.FirstOrDefault(w => w.Kind == WindowKind.Weekly);
            // A weekly window with no reset time cannot anchor a daily pace, so it drops through
            // to the headline window below.
            if (weekly is { ResetsAt: { } reset })
            {
                return DailyPace.TodayFraction(weekly.UsedFraction, reset, now);
            }
        }
        // No headline window reads as 0, so an empty reading shows an empty ring instead of
        // failing.
        return SwiftMath.Clamp01(HeadlineWindow(reading, options)?.UsedFraction ?? 0);
    }

    /// <summary>The standard session window, else the first non-extra window - the one both rings
    /// and the menu bar glyphs use.</summary>
    public static UsageWindow? HeadlineWindow(UsageReading reading, RingOptions options)
    {
        var standard = reading.Windows.FirstOrDefault(w => w.Kind == WindowKind.Standard);
        // Without a Standard window the first non-Extra one wins, so a Weekly window can head the
        // ring; Extra never does, even when ShowSpark is on.
        return standard ?? reading.Windows.FirstOrDefault(w => w.Kind != WindowKind.Extra);
    }

    /// <summary>The first weekly window's used share as a 0...1 fraction,
    /// or null when the service reports no weekly window.</summary>
    public static double? WeeklyFraction(UsageReading reading)
    {
        var weekly = reading.Windows.FirstOrDefault(w => w.Kind == WindowKind.Weekly);
        return weekly is null ? null : SwiftMath.Clamp01(weekly.UsedFraction);
    }

    /// <summary>
    /// Extra windows reach the cards only when ShowSpark is on; the rest keep their reported order.
    /// </summary>
    public static IReadOnlyList<UsageWindow> CardWindows(
        UsageReading reading,
        RingOptions options) =>
        reading.Windows.Where(w => w.Kind != WindowKind.Extra || options.ShowSpark).ToList();

    /// <summary>The headline fraction feeds the threshold alerts through the same lens as the
    /// big ring; the session fallback inside it keeps Codex alerting unchanged.</summary>
    public static double AlertFraction(UsageReading reading, RingOptions options, DateTimeOffset now) =>
        HeadlineFraction(reading, options, now);
}

/// <summary>Tiny display-only copy helpers.</summary>
public static class PercentCopy
{
    public static string Percent(double fraction, AppLanguage language)
    {
        var percentFromLimit = SwiftMath.Clamp01(fraction) * 100;
        return ShowsTenths(percentFromLimit)
            ? $"{Tenths(percentFromLimit, language)}%"
            : $"{SwiftMath.RoundedInt(percentFromLimit)}%";
    }

    /// <summary>Remaining is computed from the same displayed used value, keeping the complementary UI exact.</summary>
    public static string Remaining(double fraction, AppLanguage language)
    {
        var percentFromLimit = SwiftMath.Clamp01(fraction) * 100;
        if (!ShowsTenths(percentFromLimit))
        {
            return $"{100 - SwiftMath.RoundedInt(percentFromLimit)}%";
        }
        // Remaining is built from the used value rounded to tenths, so both figures add to exactly
        // 100. Example: 0.9963 shows 99.6% used and 0.4% remaining.
        var usedTenth = SwiftMath.Rounded(percentFromLimit * 10) / 10;
        // Math.Max keeps remaining from going below 0.0 when used rounds up.
        var remaining = Math.Max(0, SwiftMath.Rounded(1000 - usedTenth * 10) / 10);
        return $"{Tenths(remaining, language)}%";
    }

    public static string UsedLine(double fraction, AppLanguage language)
    {
        var used = Percent(fraction, language);
        var remaining = Remaining(fraction, language);
        return language.Pick(
            $"{used} usado · {remaining} restante",
            $"{used} used · {remaining} remaining",
            $"{used} verwendet · {remaining} übrig",
            $"{used} utilisé · {remaining} restant",
            $"{used} usado · {remaining} restante",
            $"{used} gebruikt · {remaining} resterend");
    }

    /// <summary>Large latest counters become compact (1.4M); small values keep their exact text.</summary>
    public static string Display(string text)
    {
        // Only space characters are trimmed; text that does not parse, or whose magnitude is under
        // 10,000, comes back unchanged.
        if (!double.TryParse(text.Trim(' '), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ||
            Math.Abs(value) < 10_000)
        {
            return text;
        }
        return CompactCount(value);
    }

    public static string CompactCount(double value)
    {
        var magnitude = Math.Abs(value);
        if (magnitude >= 1_000_000)
        {
            // The sign is dropped here, so -2,500,000 shows as 2.5M.
            return Suffix(magnitude / 1_000_000, "M");
        }
        if (magnitude >= 10_000)
        {
            return Suffix(magnitude / 1_000, "k");
        }
        // Reached only when the magnitude is under 10,000, and then the value keeps its sign,
        // unlike the k and M branches.
        return SwiftMath.RoundedInt(value).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Tenths show only near the ends, where whole-number rounding would show 0% or 100% while the
    /// window is neither empty nor full. Example: 0.004 shows 0.4%, not 0%.
    /// </summary>
    private static bool ShowsTenths(double value) => value > 0 && value < 1 || value > 99 && value < 100;
    private static string Tenths(double value, AppLanguage language) =>
        Math.Round(value, 1, MidpointRounding.AwayFromZero).ToString("N1", Dates.Culture(language.LocaleIdentifier()));
    private static string Suffix(double value, string unit)
    {
        // One decimal place is kept, and a trailing .0 is dropped. Example: 14,000 gives 14k,
        // 14,350 gives 14.4k.
        var rounded = SwiftMath.Rounded(value * 10) / 10;
        return rounded == SwiftMath.Rounded(rounded)
            ? $"{(int)rounded}{unit}"
            : rounded.ToString("F1", CultureInfo.InvariantCulture) + unit;
    }
}
