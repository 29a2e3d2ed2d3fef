using Melrotro.Core.Island;
using Melrotro.Platform;
using Xunit;

namespace Melrotro.Tests;

/// NotchServices over the any-OS platform, in a temporary home with its own data folder.
public sealed class ServicesTests : IDisposable
{
    /// <summary>
    /// Created at once, so the constructor can add Downloads inside it.
    /// </summary>
    readonly string home = Directory.CreateTempSubdirectory("melrotro-").FullName;
    readonly List<NotchServices> created = [];

    /// <summary>
    /// Downloads exists before any services start, so the download test has a folder to watch.
    /// </summary>
    public ServicesTests() => Directory.CreateDirectory(Path.Combine(home, "Downloads"));

    string Data => Path.Combine(home, "data");

    NotchServices Create(bool demo = false)
    {
        var services = NotchServices.Create(new DesktopPlatform(new DesktopFolders(home, Data)), demo);
        created.Add(services);
        return services;
    }

    public void Dispose()
    {
        // Every instance is disposed before the folder is deleted, so none still writes into it.
        foreach (var services in created) services.Dispose();
        Directory.Delete(home, recursive: true);
    }

    /// <summary>
    /// Polls every 100 ms and returns false rather than throwing when the limit passes, so the
    /// caller asserts.
    /// </summary>
    static async Task<bool> Within(TimeSpan limit, Func<bool> done)
    {
        var until = DateTime.UtcNow + limit;
        while (!done())
        {
            if (DateTime.UtcNow > until) return false;
            await Task.Delay(100);
        }
        return true;
    }

    [Fact]
    public void Stores_survive_a_second_create_over_the_same_folder()
    {
        var file = Path.Combine(home, "report.pdf");
        File.WriteAllText(file, "pdf");
        var first = Create();
        first.Todos.Add("Buy milk");
        var note = first.Notes.Add();
        first.Notes.Update(note.Id, "Call Ana");
        first.Timers.Begin();
        first.Shelf.ImportPath(file);
        // The first instance is disposed before the second opens the same folder, so the second
        // must read what was written.
        first.Dispose();

        var second = Create();
        Assert.Equal("Buy milk", Assert.Single(second.Todos.Visible(showDone: true, limit: 10)).Title);
        Assert.Equal("Call Ana", second.Notes.Find(note.Id)?.Body);
        Assert.True(Assert.Single(second.Timers.Sessions).Running);
        Assert.Equal(file, Assert.Single(second.Shelf.Files).FullPath);
    }

    [Fact]
    public async Task A_file_arriving_in_Downloads_lands_on_the_shelf_and_flashes()
    {
        var services = Create();
        services.Start();
        var file = Path.Combine(home, "Downloads", "photo.zip");
        await File.WriteAllTextAsync(file, "zip");

        Assert.True(await Within(TimeSpan.FromSeconds(10), () => services.Shelf.Files.Any(f => f.FullPath == file)));
        Assert.Equal(new LiveKind.Download("photo.zip"), services.LiveKinds.Current);
    }

    [Fact]
    public void The_top_ranked_kind_shows_and_an_expired_flash_is_dropped()
    {
        var clock = new FakeClock();
        var lives = new LiveKindCenter(clock);
        lives.Publish("music", new LiveKind.Music());
        // The flash outranks the published music while it lasts. Five seconds into a four-second
        // flash, Tick drops it, music shows, and Changed fires once.
        lives.Flash("timer", new LiveKind.Timer(), TimeSpan.FromSeconds(4));
        Assert.Equal(new LiveKind.Timer(), lives.Current);

        var changed = 0;
        lives.Changed += (_, _) => changed++;
        clock.Now += TimeSpan.FromSeconds(5);
        lives.Tick();
        Assert.Equal(new LiveKind.Music(), lives.Current);
        Assert.Equal(1, changed);
    }

    [Fact]
    public void A_demo_writes_nothing_to_disk()
    {
        var services = Create(demo: true);
        services.Start();
        services.Todos.Add("Buy milk");
        services.Notes.Add();
        services.Timers.Begin();
        services.Settings.Update(s => s with { Appearance = s.Appearance with { ShowPace = !s.Appearance.ShowPace } });

        // Passes whether the data folder was never made or is empty.
        Assert.True(!Directory.Exists(Data) || !Directory.EnumerateFileSystemEntries(Data, "*", SearchOption.AllDirectories).Any());
    }

    sealed class FakeClock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = DateTimeOffset.UnixEpoch;
        public override DateTimeOffset GetUtcNow() => Now;
    }
}
