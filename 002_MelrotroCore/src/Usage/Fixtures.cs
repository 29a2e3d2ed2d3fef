/*
 * Builds fixed demo data without contacting any provider. Demo returns three live readings whose
 * reset times all derive from one moment, and the weekly resets come from
 * UpcomingThursdayMidnight. DemoLedger builds thirty days of token spend by cycling short seed
 * arrays. Passing at makes every result repeatable.
 */
using System;
using System.Collections.Generic;
using Melrotro.Core.Support;
namespace Melrotro.Core.Usage;

/// Demo data shaped like real providers.
public static class Fixtures
{
    public static IReadOnlyList<UsageReading> Demo(DateTimeOffset? at = null)
    {
        DateTimeOffset now = at ?? DateTimeOffset.Now;
        var fiveHourResets = Dates.Adding(now, 3060);
        var weeklyResets = UpcomingThursdayMidnight(now);
        var codexResets = Dates.Adding(now, 4 * 3600);

        // Closes over now, so every reading is Live and stamped with the same time. Only Cursor
        // passes a plan.
        UsageReading Provider(string id, string name, ProviderSymbol symbol,
            IReadOnlyList<UsageWindow> windows, string plan = null)
            => new(id, name, symbol, windows, ReadingStatus.Live, now, null, plan);

        return new[]
        {
            Provider("claude", "Claude", ProviderSymbol.Claude, new[]
            {
                new UsageWindow("session", "Current session", 0.73, fiveHourResets, WindowKind.Standard),
                new UsageWindow("weekly_all", "All models", 0.07, weeklyResets, WindowKind.Weekly),
            }),
            Provider("codex", "Codex", ProviderSymbol.Codex, new[]
            {
                new UsageWindow("primary", "Current session", 0.21, codexResets, WindowKind.Standard),
                new UsageWindow("secondary", "Weekly limit", 0.12, weeklyResets, WindowKind.Weekly),
            }),
            Provider("cursor", "Cursor", ProviderSymbol.Cursor, new[]
            {
                new UsageWindow("auto", "Auto usage", 0.52, weeklyResets, WindowKind.Standard),
                new UsageWindow("api", "API usage", 0.18, weeklyResets, WindowKind.Standard),
            }, plan: "pro"),
        };
    }

    /// Thirty days of token spend per provider. Deterministic (no randomness).
    public static UsageLedger DemoLedger(DateTimeOffset? at = null)
    {
        DateTimeOffset now = at ?? DateTimeOffset.Now;
        // Rebuilds the local calendar date at midnight, so the day entries fall on whole days.
        DateTimeOffset today = Dates.LocalMoment(Dates.Local(now).Year,
            Dates.Local(now).Month, Dates.Local(now).Day);

        // Spend with a few idle days.
        ProviderTrend Series(int[] seed, double rate)
        {
            // Entry i lands on today minus (29 - i) days, so index 29 is today. The seed repeats
            // through i % seed.Length, and its zeros become idle days.
            var days = new DayUsage[30];
            for (int i = 0; i < 30; i++)
            {
                int raw = seed[i % seed.Length];
                long tokens = raw * 100_000L;
                // Cost is millions of tokens times rate. For example, Claude's seed 12 gives
                // 1,200,000 tokens and 1.2 × 1.6 = 1.92.
                days[i] = new DayUsage(today.AddDays(i - 29), tokens, tokens / 1e6 * rate);
            }
            return new ProviderTrend(days);
        }

        var providers = new Dictionary<string, ProviderTrend>
        {
            ["claude"] = Series(new[] { 0, 12, 34, 8, 0, 51, 22, 17, 40, 3 }, 1.6),
            ["codex"] = Series(new[] { 0, 0, 25, 0, 6, 0, 3, 0, 0, 14 }, 0.9),
        };
        return new UsageLedger(providers, now);
    }

    /// The next Thursday at local midnight.
    public static DateTimeOffset UpcomingThursdayMidnight(DateTimeOffset now, System.TimeZoneInfo? zone = null)
    {
        DateTimeOffset local = Dates.Local(now, zone);
        int dayOfWeek = (int)local.DayOfWeek;
        // Shifts DayOfWeek so that Sunday is 1 and Thursday is 5.
        int weekday = dayOfWeek + 1;
        const int thursday = 5;
        // This is the number of days forward to Thursday. For example, Monday (2) gives (5 - 2 +
        // 7) % 7 = 3.
        int days = (thursday - weekday + 7) % 7;
        // On a Thursday the result becomes next week's Thursday, because today's midnight has
        // already passed.
        if (days == 0) days = 7;
        var target = local.Date.AddDays(days);
        return Dates.LocalMoment(target.Year, target.Month, target.Day, 0, 0, zone);
    }
}
