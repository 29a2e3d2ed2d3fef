using Melrotro.Core.Activity;
using Melrotro.Core.Island;
using Melrotro.Core.Providers;
using Melrotro.Platform;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Melrotro.Tests;

/// NotchServices as the start builds it, with the Claude CLI stand-in and a Cursor state file in a temporary home.
public sealed class AgentsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own temporary home, deleted in
    /// Dispose.
    /// </summary>
    readonly string home = Directory.CreateTempSubdirectory("melrotro-agents-").FullName;
    readonly NotchServices services;
    readonly ToastPlatform platform;

    public AgentsTests()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Melrotro.slnx"))) root = Path.GetDirectoryName(root)!;
        // Environment variables are process-wide, so each test that reads usage points
        // CLAUDE_STUB_USAGE at its own file.
        Environment.SetEnvironmentVariable("CLAUDE_BINARY", Path.Combine(root, "stubs", "claude", "claude"));
        platform = new ToastPlatform(new DesktopFolders(home, Path.Combine(home, "data")));
        services = NotchServices.Create(platform, false, [new ClaudeProvider(home)]);
    }

    public void Dispose()
    {
        services.Dispose();
        Directory.Delete(home, true);
    }

    [Fact]
    public async Task A_reading_from_the_stand_in_reaches_the_visible_readings()
    {
        var usage = Path.Combine(home, "usage.txt");
        // session=42 reads as 0.42, the reset text fills ResetsAt, and weekly becomes
        // "weekly_all".
        File.WriteAllText(usage, "session=42\nsession_reset=2pm (Pacific/Honolulu)\nweekly=17\n");
        Environment.SetEnvironmentVariable("CLAUDE_STUB_USAGE", usage);

        await services.Usage.RefreshAsync();

        var claude = services.VisibleReadings().Single(r => r.Id == "claude");
        Assert.Equal([("session", 0.42), ("weekly_all", 0.17)], claude.Windows.Select(w => (w.Id, w.UsedFraction)));
        Assert.NotNull(claude.Windows[0].ResetsAt);
    }

    [Fact]
    public async Task A_cursor_session_going_from_busy_to_done_lands_in_the_inbox_once()
    {
        var folder = Path.Combine(home, "Cursor", "User", "globalStorage");
        Directory.CreateDirectory(folder);
        using var connection = new SqliteConnection($"Data Source={Path.Combine(folder, "state.vscdb")};Pooling=False");
        connection.Open();
        void Run(string sql, string? json = null)
        {
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            if (json is not null) command.Parameters.AddWithValue("$value", json);
            command.ExecuteNonQuery();
        }
        // The table exists before Start. The row is only inserted afterwards, so the monitor sees
        // it appear busy and then turn done.
        Run("CREATE TABLE composerHeaders(value TEXT, isSubagent INTEGER, isArchived INTEGER, recency INTEGER)");
        // Cursor is switched on in settings before Start.
        services.Settings.Update(s => s with
        {
            Accounts = s.Accounts.Select(a => a.Id == "cursor" ? a with { Enabled = true } : a).ToList()
        });
        services.Start();
        long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        // With unfinishedRunAt set, the session is busy and shows as Working("cursor").
        Run("INSERT INTO composerHeaders VALUES ($value, 0, 0, 1)",
            $$"""{"composerId":"c1","name":"Fix the build","unfinishedRunAt":{{Now()}},"lastUpdatedAt":{{Now()}}}""");
        Assert.True(await Within(() => services.LiveKinds.Current is LiveKind.Working("cursor")));
        // Dropping unfinishedRunAt turns the same session done.
        Run("UPDATE composerHeaders SET value = $value", $$"""{"composerId":"c1","name":"Fix the build","lastUpdatedAt":{{Now()}}}""");
        Assert.True(await Within(() => services.Inbox.Items.Count > 0));
        // Waiting two more polls gives a repeated notice the chance to appear, so Single proves it
        // arrives once.
        await Task.Delay(CursorActivityMonitor.Interval * 2);

        var item = Assert.Single(services.Inbox.Items);
        Assert.Equal(("Cursor", "Fix the build"), (item.App, item.Title));
        Assert.Null(services.Activity.BusyProviderId);
    }

    [Fact]
    public async Task A_limit_flashes_once_per_crossing_its_reset_flashes_renewed_and_alerts_follow_the_settings()
    {
        var usage = Path.Combine(home, "usage.txt");
        Environment.SetEnvironmentVariable("CLAUDE_STUB_USAGE", usage);
        var flashes = new List<LiveKind?>();
        services.LiveKinds.Changed += (_, _) => flashes.Add(services.LiveKinds.Current);
        services.Activity.Start(false);
        async Task Read(int session)
        {
            File.WriteAllText(usage, $"session={session}\nweekly=17\n");
            await services.Usage.RefreshAsync();
        }

        await Read(85);
        // 85 only toasts. The first 100 flashes Critical and toasts. The second 100 is the same
        // crossing and does nothing. 30 flashes Renewed.
        await Read(100);
        await Read(100);
        await Read(30);
        Assert.Equal([new LiveKind.Limit("Claude", "100%", LimitTone.Critical), new LiveKind.Limit("Claude", "30%", LimitTone.Renewed)], flashes);
        Assert.Equal(["85%", "100%"], platform.Toasts.Select(body => body.Split(' ')[0]));

        // With these settings off and Claude muted, the same crossing and reset leave both counts
        // at 2.
        services.Settings.Update(s => s with
        {
            Notifications = s.Notifications with { SessionLimit = false, ResetFromNotch = false },
            Accounts = s.Accounts.Select(a => a.Id == "claude" ? a with { Muted = true } : a).ToList(),
        });
        await Read(100);
        await Read(30);
        Assert.Equal(2, flashes.Count);
        Assert.Equal(2, platform.Toasts.Count);
    }

    sealed class ToastPlatform(IKnownFolders folders) : DesktopPlatform(folders), IToast
    {
        public readonly List<string> Toasts = [];
        public override IToast Toast => this;
        /// <summary>
        /// Only the body is kept; the title and sound are ignored.
        /// </summary>
        public void Show(string title, string body, string? sound = null) => Toasts.Add(body);
    }

    static async Task<bool> Within(Func<bool> done)
    {
        // This polls every 100 ms for up to 10 s and returns false on timeout, so the assert fails
        // instead of hanging.
        for (var until = DateTime.UtcNow.AddSeconds(10); !done(); await Task.Delay(100))
            if (DateTime.UtcNow > until) return false;
        return true;
    }
}
