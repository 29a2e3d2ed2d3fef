using System;
using System.Linq;
using Melrotro.Core.Support;

namespace Melrotro.Core.License;

public static class LicenseInput
{
    public const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    /// <summary>
    /// Trial length in seconds: 72 × 3600 = 259,200, compared against the seconds returned by
    /// Since.
    /// </summary>
    public const double TrialLength = 72 * 3600;

    /// <summary>
    /// Returns the grouped key only when exactly 16 significant characters remain after dropping
    /// separators and other characters; shorter or longer input gives null.
    /// </summary>
    public static string? NormalizeKey(string raw)
    {
        var compact = Significant(raw);
        return compact.Length == 16 ? Group(compact) : null;
    }

    // While typing, a full 16-character input reads complete, not over-filled.
    public static string FormatPartial(string raw)
    {
        var compact = Significant(raw);
        return Group(compact.Length > 16 ? compact[..16] : compact);
    }

    // Significant characters found before a caret position, for keeping the
    // caret stable while the field reformats.
    public static int SignificantCount(int before, string raw)
    {
        // Clamps the caret into 0..raw.Length so a stale or negative position cannot throw.
        var head = raw[..Math.Min(Math.Max(before, 0), raw.Length)];
        return Significant(head).Length;
    }

    // Caret position in a formatted string once `afterSignificant`
    // significant characters precede it; falls back to the end, never past it.
    public static int Caret(int afterSignificant, string formatted)
    {
        if (afterSignificant <= 0)
        {
            return 0;
        }
        var seen = 0;
        for (var index = 0; index < formatted.Length; index++)
        {
            // Only alphabet characters count, so dashes inserted by Group are skipped when mapping
            // the caret back.
            if (Alphabet.Contains(formatted[index], StringComparison.Ordinal))
            {
                seen++;
                if (seen == afterSignificant)
                {
                    return index + 1;
                }
            }
        }
        return formatted.Length;
    }

    // Lowercased, trimmed address: a non-empty local part, a dot in the domain,
    // no whitespace. Null when anything else could reach the confirmation path.
    public static string? NormalizeEmail(string raw)
    {
        var trimmed = raw.Trim().ToLowerInvariant();
        if (trimmed.Length > 320 || !trimmed.Contains('@', StringComparison.Ordinal))
        {
            return null;
        }
        var parts = trimmed.Split('@');
        if (parts.Length != 2 || parts[0].Length == 0
            || !parts[1].Contains('.', StringComparison.Ordinal)
            || parts[1].StartsWith('.') || parts[1].EndsWith('.'))
        {
            return null;
        }
        // Checked after the structure tests, since Trim only strips the ends and inner whitespace
        // would still pass them.
        return trimmed.Any(char.IsWhiteSpace) ? null : trimmed;
    }

    public static string Mask(string key)
    {
        var parts = key.Split('-', StringSplitOptions.RemoveEmptyEntries);
        // Anything not in four dash-separated groups is returned unmasked.
        return parts.Length == 4 ? $"{parts[0]}-••••-••••-{parts[3]}" : key;
    }

    public static bool IsTrialActive(DateTimeOffset? startedAt, DateTimeOffset now)
    {
        return startedAt is { } started && now.Since(started) < TrialLength;
    }

    public static double Remaining(DateTimeOffset startedAt, DateTimeOffset now)
    {
        return Math.Max(0, TrialLength - now.Since(startedAt));
    }

    public static string Countdown(double remaining)
    {
        // Fractions are floored and negatives clamp to zero; 90,061.7 seconds shows "1d 1h 1m 1s",
        // and days are dropped when zero.
        var total = Math.Max(0, (int)Math.Floor(remaining));
        var days = total / 86_400;
        var hours = total % 86_400 / 3600;
        var minutes = total % 3600 / 60;
        var seconds = total % 60;
        return days > 0 ? $"{days}d {hours}h {minutes}m {seconds}s" : $"{hours}h {minutes}m {seconds}s";
    }

    private static string Significant(string raw)
    {
        // Uppercasing first lets lowercase typing count, while I, O, 0 and 1 are outside the
        // alphabet and dropped.
        return new string(raw.ToUpperInvariant().Where(character => Alphabet.Contains(character, StringComparison.Ordinal)).ToArray());
    }

    private static string Group(string compact)
    {
        // Groups of four with a shorter tail; 6 characters give (6 + 3) / 4 = 2 groups, "ABCD-EF".
        return string.Join('-', Enumerable.Range(0, (compact.Length + 3) / 4)
            .Select(index => compact.Substring(index * 4, Math.Min(4, compact.Length - index * 4))));
    }
}
