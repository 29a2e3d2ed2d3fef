/*
 * Compares the fraction of a quota already used against the fraction of its window that has
 * elapsed. For classifies the gap as a deficit, a reserve or even, and Label renders that result
 * through language.Pick in six languages. DailyPace compares weekly usage against a seven-day
 * split of the allowance.
 */
using System;
using Melrotro.Core.Settings;
using Melrotro.Core.Support;

namespace Melrotro.Core.Usage;

/// Where a window stands against an even draw-down over its span.
public static class PaceMath
{
    /// <summary>
    /// The window starts span before resetsAt, and elapsed is clamped to the 0–1 range. For
    /// example, used 0.73 halfway through gives Deficit(0.23), shown as "23% over pace".
    /// </summary>
    public static Relation For(double used, DateTimeOffset resetsAt, double span, DateTimeOffset now)
    {
        // Returns null when span is not positive, so callers must check for it.
        if (span <= 0) return null!;
        DateTimeOffset windowStart = Dates.Adding(resetsAt, -span);
        double elapsed = SwiftMath.Clamp01(Dates.Since(now, windowStart) / span);
        double delta = used - elapsed;
        // A gap under half a point counts as even, which keeps "0% over pace" from appearing.
        if (Math.Abs(delta) < 0.005) return new Relation.Even();
        return delta > 0 ? new Relation.Deficit(delta) : new Relation.Reserve(-delta);
    }

    public static string Label(Relation relation, AppLanguage language) => relation switch
    {
        Relation.Deficit d => language.Pick(
            $"em déficit {SwiftMath.RoundedInt(d.Amount * 100)}%",
            $"{SwiftMath.RoundedInt(d.Amount * 100)}% over pace",
            $"{SwiftMath.RoundedInt(d.Amount * 100)}% über dem Tempo",
            $"{SwiftMath.RoundedInt(d.Amount * 100)} % au-dessus du rythme",
            $"{SwiftMath.RoundedInt(d.Amount * 100)}% por encima del ritmo",
            $"{SwiftMath.RoundedInt(d.Amount * 100)}% boven tempo"),
        Relation.Reserve r => language.Pick(
            $"em reserva {SwiftMath.RoundedInt(r.Amount * 100)}%",
            $"{SwiftMath.RoundedInt(r.Amount * 100)}% in reserve",
            $"{SwiftMath.RoundedInt(r.Amount * 100)}% Reserve",
            $"{SwiftMath.RoundedInt(r.Amount * 100)} % de réserve",
            $"{SwiftMath.RoundedInt(r.Amount * 100)}% de reserva",
            $"{SwiftMath.RoundedInt(r.Amount * 100)}% reserve"),
        _ => language.Pick("no ritmo", "on pace", "im Plan", "dans les temps", "al ritmo", "op schema"),
    };

    /// <summary>
    /// Label matches Deficit and Reserve and treats every other case as on pace.
    /// </summary>
    public abstract record Relation
    {
        public sealed record Deficit(double Amount) : Relation;
        public sealed record Reserve(double Amount) : Relation;
        public sealed record Even : Relation;
    }
}

/// How much of today's share of the weekly allowance has been used. The weekly
/// quota is spread across seven days; today's fraction is how much of that daily
/// allowance has been consumed.
public static class DailyPace
{
    public static double TodayFraction(double weeklyUsed, DateTimeOffset resetsAt, DateTimeOffset now)
    {
        const double Week = 604_800;
        const double DayShare = 1.0 / 7.0;
        DateTimeOffset start = Dates.Adding(resetsAt, -Week);
        // Counts whole days since the week began. The cap of six means the last day still measures
        // against its own share.
        int daysIn = Math.Max(0, SwiftMath.Truncated(Dates.Since(now, start) / 86_400));
        double elapsedDays = Math.Min(6, daysIn) / 7.0;
        // For example, 0.40 used after two days gives (0.40 - 2/7) × 7 ≈ 0.80. Usage below the
        // earlier days' allowance gives 0.
        return SwiftMath.Clamp01(Math.Max(0, weeklyUsed - elapsedDays) / DayShare);
    }
}
