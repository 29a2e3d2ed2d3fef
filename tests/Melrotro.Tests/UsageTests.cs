using Melrotro.Core.Providers;
using Melrotro.Core.Settings;
using Melrotro.Core.Support;
using Melrotro.Core.Usage;
using Xunit;

namespace Melrotro.Tests;

public sealed class UsageTests
{
    // 13:00 in Honolulu (UTC-10).
    private static readonly DateTimeOffset Now = new(2026, 3, 10, 23, 0, 0, TimeSpan.Zero);
    private static readonly TimeSpan Honolulu = TimeSpan.FromHours(-10);

    [Theory]
    [InlineData("2pm", 10, 14, 0)]
    [InlineData("7:36am", 11, 7, 36)]
    public void TimeOnlySessionResetIsTheNextSuchTimeInTheScreensZone(string clock, int day, int hour, int minute)
    {
        // At 13:00 local, "2pm" is later the same day (10th), while "7:36am" has passed and rolls
        // to the 11th.
        var windows = ClaudeProvider.Parse($"Current session: 42% used · resets {clock} (Pacific/Honolulu)\n", Now);

        Assert.Equal(new DateTimeOffset(2026, 3, day, hour, minute, 0, Honolulu), windows.Single().ResetsAt);
    }

    [Fact]
    public void WeeklyRowsParseAfterTheSession()
    {
        // Escape codes around the Opus row must be stripped. The output puts the session first
        // whatever the screen order.
        const string screen = "\n\u001b[1mCurrent week (Opus): 5% used\u001b[0m\n\n"
            + "Current week (all models): 17.5% used · resets Jul 9 at 9am (Pacific/Honolulu)\n\n"
            + "Current session: 42% used\n";

        var windows = ClaudeProvider.Parse(screen, Now);

        Assert.Equal(["session", "weekly_all", "weekly_opus"], windows.Select(w => w.Id));
        // "17.5% used" reads as 0.175.
        Assert.Equal(0.175, windows[1].UsedFraction, 6);
        Assert.Equal(WindowKind.Weekly, windows[1].Kind);
        Assert.Equal(new DateTimeOffset(2026, 7, 9, 9, 0, 0, Honolulu), windows[1].ResetsAt);
        Assert.Equal(0.05, windows[2].UsedFraction, 6);
        // A weekly row with no session line yields no windows at all.
        Assert.Empty(ClaudeProvider.Parse("Current week (all models): 17% used\n", Now));
    }

    private sealed class Provider(params UsageReading[] answers) : IUsageProvider
    {
        /// <summary>
        /// Answers are returned in order, and a third fetch would throw.
        /// </summary>
        private int next;
        public string Id => "claude";
        public Task<UsageReading> FetchAsync(DateTimeOffset now, CancellationToken cancellationToken) =>
            Task.FromResult(answers[next++]);
    }

    [Fact]
    public async Task FailedFetchKeepsTheLastGoodReadingAsStale()
    {
        var good = new UsageReading("claude", "Claude", ProviderSymbol.Claude,
            [new UsageWindow("session", "Current session", 0.42, null)], ReadingStatus.Live, Now);
        var failed = UsageReading.Failed("claude", "Claude", ProviderSymbol.Claude, ReadingStatus.Error, now: Now);
        var archive = new MemoryReadingArchive();
        // The second refresh fails. The store must show the first reading's windows marked Stale
        // and archive that shown reading.
        using var store = new UsageStore([new Provider(good, failed)], archive, () => new HashSet<string> { "claude" });

        await store.RefreshAsync();
        await store.RefreshAsync();

        var shown = store.Readings.Single();
        Assert.Equal(ReadingStatus.Stale, shown.Status);
        Assert.Equal(good.Windows, shown.Windows);
        Assert.Equal(shown, archive.Saved!.Single());
    }

    [Fact]
    public void UsedAndRemainingTenthsAddToAHundred()
    {
        // 0.25% rounds to 0.3 used, and remaining is 100 minus that, so 99.7. Rounding 99.75
        // separately would give 99.8 and a total of 100.1.
        Assert.Equal(("0.3%", "99.7%"),
            (PercentCopy.Percent(0.0025, AppLanguage.English), PercentCopy.Remaining(0.0025, AppLanguage.English)));
    }

    [Fact]
    public void TranscriptTokensAndCostLandOnTheirLocalDay()
    {
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var folder = Path.Combine(root, "projects", "demo");
        Directory.CreateDirectory(folder);
        // A full request, a truncated line that must be skipped, and a second request.
        File.WriteAllLines(Path.Combine(folder, "session.jsonl"),
        [
            """{"type":"assistant","timestamp":"2024-06-10T23:30:00-03:00","requestId":"r1","message":{"id":"m1","model":"claude-sonnet-4","usage":{"input_tokens":2000,"output_tokens":500}}}""",
            """{"type":"assistant","timestamp":"2024-06-11T10:00:00Z","message":{"usage":{"input_tokens":""",
            """{"type":"assistant","timestamp":"2024-06-12T10:00:00Z","requestId":"r2","message":{"id":"m2","model":"claude-sonnet-4","usage":{"input_tokens":1000,"output_tokens":0}}}""",
        ]);
        // Points the scanner at the temp root. It is cleared in finally so other tests read the
        // real setting.
        Environment.SetEnvironmentVariable("CLAUDE_CONFIG_DIR", root);
        try
        {
            var days = new TrendScanner().Scan(new DateTimeOffset(2024, 6, 20, 12, 0, 0, TimeSpan.Zero)).Trend("claude")!.Days;

            DayUsage On(DateTimeOffset stamp)
            {
                var local = Dates.Local(stamp);
                return days.Single(d => d.Day == Dates.LocalMoment(local.Year, local.Month, local.Day));
            }
            // 23:30 at UTC-3 is 02:30 UTC the next day. The lookup goes through local time, so the
            // test holds in any machine zone.
            var first = On(new DateTimeOffset(2024, 6, 11, 2, 30, 0, TimeSpan.Zero));
            Assert.Equal(2500, first.Tokens);
            Assert.Equal(0.0135, first.Cost, 9);
            Assert.Equal(1000, On(new DateTimeOffset(2024, 6, 12, 10, 0, 0, TimeSpan.Zero)).Tokens);
            // The truncated line adds nothing: 2500 + 1000 = 3500.
            Assert.Equal(3500, days.Sum(d => d.Tokens));
        }
        finally
        {
            Environment.SetEnvironmentVariable("CLAUDE_CONFIG_DIR", null);
            Directory.Delete(root, true);
        }
    }
}
