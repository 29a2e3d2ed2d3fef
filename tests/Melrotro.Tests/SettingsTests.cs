using Melrotro.Core.Island;
using Melrotro.Core.Settings;
using Xunit;

namespace Melrotro.Tests;

public sealed class SettingsTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public void Dispose()
    {
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }

    [Fact]
    public void NestedValuesSurviveSaveAndLoad()
    {
        var saved = AppSettings.Default with
        {
            Appearance = new AppearanceSettings
            {
                Edge = NotchEdge.Left, Surface = NotchSurface.Liquid, Language = AppLanguage.Portuguese,
                NotchWidth = 320, Offsets = new EdgeOffsets { Left = 0.4 },
            },
            Island = new IslandSettings
            {
                EnabledTabs = [IslandTab.Timer, IslandTab.Home], IntroSeen = true, PinnedProviderId = "claude",
                CustomShortcuts = [new LaunchShortcut("Docs", "https://example.org")],
            },
            Accounts = [new AccountPreference("cursor", true, true, "Work"), new AccountPreference("claude", false, false)],
        };
        // Separate storage instances save and load, so the values must come back from disk.
        new JsonSettingsStorage(folder).Save(saved);

        var loaded = new JsonSettingsStorage(folder).Load()!;

        Assert.Equal(saved.Appearance, loaded.Appearance);
        Assert.Equal(saved.Accounts, loaded.Accounts);
        Assert.Equal(saved.Island.EnabledTabs, loaded.Island.EnabledTabs);
        Assert.Equal(saved.Island.CustomShortcuts, loaded.Island.CustomShortcuts);
        Assert.True(loaded.Island.IntroSeen);
        Assert.Equal("claude", loaded.Island.PinnedProviderId);
    }

    [Fact]
    public void CorruptFileLoadsAsNull()
    {
        var storage = new JsonSettingsStorage(folder);
        Directory.CreateDirectory(folder);
        // Truncated JSON must load as null rather than throw.
        File.WriteAllText(storage.SettingsPath, "{ \"appearance\": ");

        Assert.Null(storage.Load());
    }

    [Fact]
    public void StoreWritesReachTheNextStart()
    {
        Func<IReadOnlyList<string>, IReadOnlyList<string>> listed = _ => ["claude", "cursor", "codex"];
        var first = new SettingsStore(new JsonSettingsStorage(folder), listed);
        // True on a start with nothing saved, and false on the next start once writes happened.
        Assert.True(first.PresentAccountsOnLaunch);
        first.SetEnabled("cursor", true);
        // Moves the enabled account at position 2 to the front. cursor, enabled just before, must
        // end up first.
        first.MoveEnabledAccount(2, 0);
        // Surrounding spaces are trimmed before the nickname is stored.
        first.SetNickname("claude", "  Home ");

        var next = new SettingsStore(new JsonSettingsStorage(folder), listed);

        Assert.False(next.PresentAccountsOnLaunch);
        Assert.Equal(new AccountPreference("cursor", true, false), next.Accounts[0]);
        Assert.Equal("Home", next.Accounts.Single(a => a.Id == "claude").Nickname);
    }

    [Fact]
    public void DeepSeekPeakFlipsOnTheMinuteBoundary()
    {
        // Peak runs from minute 600 to 660 of the day. At 30 s before minute 600 the phase is
        // off-peak, with the change 30 s away on the minute boundary.
        var window = new PeakWindow(Guid.NewGuid(), 600, 660);
        var now = new DateTimeOffset(2026, 3, 1, 9, 59, 30, TimeSpan.Zero);

        Assert.Equal(new DeepSeekSchedule.Phase(false, now.AddSeconds(30)), DeepSeekSchedule.For([1], [window], now));
    }
}
