using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Melrotro.Core.Island;
using Windows.Media.Control;
using Windows.Storage.Streams;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Now-playing state from the system's SMTC sessions: track, position, play state, artwork, and
/// transport controls. Progress is elapsed since the observed <see cref="NowPlaying.AnchoredAt"/> timeline
/// anchor, so playback stays smooth between metadata refreshes.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsMedia : IMediaSource, IDisposable
{
    private readonly System.Threading.Lock gate = new();
    // Serializes fire-and-forget refreshes so concurrent SMTC events cannot race.
    private readonly System.Threading.SemaphoreSlim refresh = new(1, 1);
    private volatile bool pending;
    private GlobalSystemMediaTransportControlsSessionManager? manager;
    private GlobalSystemMediaTransportControlsSession? session;
    private (string App, string Title, string Artist) artworkTrack;
    private byte[]? artwork;
    // Set by session and media changes; forces a fresh thumbnail read even when the
    // app/title/artist tuple is unchanged.
    private volatile bool artworkStale = true;

    public event EventHandler<NowPlaying?>? Changed;
    public NowPlaying? Current { get; private set; }

    /// <summary>
    /// Attaches to the current session and reads its state once.
    /// </summary>
    public async Task InitializeAsync()
    {
        manager = await GlobalSystemMediaTransportControlsSessionManager.RequestAsync();
        manager.CurrentSessionChanged += OnCurrentSessionChanged;
        Attach(manager.GetCurrentSession());
        await RefreshAsync();
    }

    /// <summary>
    /// Play versus pause follows the last published reading, so a state change not yet refreshed
    /// can make this send the opposite command.
    /// </summary>
    public Task TogglePlayAsync() => Exec(s => Current?.Playing == true ? s.TryPauseAsync().AsTask() : s.TryPlayAsync().AsTask());
    public Task NextAsync() => Exec(s => s.TrySkipNextAsync().AsTask());
    public Task PreviousAsync() => Exec(s => s.TrySkipPreviousAsync().AsTask());
    public Task SeekAsync(double seconds)
    {
        // TimeSpan ticks from seconds.
        var ticks = (long)(seconds * TimeSpan.TicksPerSecond);
        // The tick count is captured before the call, so the lambda only forwards it; 2.5 s
        // becomes 25,000,000 ticks.
        return Exec(s => s.TryChangePlaybackPositionAsync(ticks).AsTask());
    }

    public void Dispose()
    {
        // Runs before unhooking the manager; a session change arriving in between can reattach, so
        // the order matters only for that window.
        Detach();
        if (manager is not null) manager.CurrentSessionChanged -= OnCurrentSessionChanged;
        refresh.Dispose();
    }

    private void OnCurrentSessionChanged(GlobalSystemMediaTransportControlsSessionManager sender, CurrentSessionChangedEventArgs args)
    {
        Attach(sender.GetCurrentSession());
        artworkStale = true;
        _ = RefreshAsync();
    }

    // Events fire on arbitrary threads: just kick a refresh.
    private void OnTimeline(GlobalSystemMediaTransportControlsSession sender, TimelinePropertiesChangedEventArgs args) => _ = RefreshAsync();
    private void OnMedia(GlobalSystemMediaTransportControlsSession sender, MediaPropertiesChangedEventArgs args)
    {
        artworkStale = true;
        _ = RefreshAsync();
    }
    private void OnPlayback(GlobalSystemMediaTransportControlsSession sender, PlaybackInfoChangedEventArgs args) => _ = RefreshAsync();

    private void Attach(GlobalSystemMediaTransportControlsSession? next)
    {
        lock (gate)
        {
            // Unhooks the previous session first so its events cannot keep triggering refreshes
            // for a session no longer current.
            Detach();
            session = next;
            if (session is null) return;
            session.TimelinePropertiesChanged += OnTimeline;
            session.MediaPropertiesChanged += OnMedia;
            session.PlaybackInfoChanged += OnPlayback;
        }
    }

    private void Detach()
    {
        if (session is null) return;
        session.TimelinePropertiesChanged -= OnTimeline;
        session.MediaPropertiesChanged -= OnMedia;
        session.PlaybackInfoChanged -= OnPlayback;
        session = null;
    }

    /// <summary>
    /// Coalesces bursts of SMTC events into one read. A refresh request while one is in flight queues a
    /// single follow-up instead of stacking.
    /// </summary>
    private async Task RefreshAsync()
    {
        // A zero timeout never waits: a caller that finds a refresh running only flags it and
        // returns.
        if (!await refresh.WaitAsync(0).ConfigureAwait(false))
        {
            pending = true;
            return;
        }
        try
        {
            do
            {
                // Cleared before the read, so a request arriving during RefreshOnceAsync sets it
                // again and earns exactly one more pass.
                pending = false;
                await RefreshOnceAsync().ConfigureAwait(false);
            } while (pending);
        }
        finally
        {
            refresh.Release();
        }
        // A request that set pending between the last check and the release earns one more pass.
        if (pending) await RefreshAsync().ConfigureAwait(false);
    }

    private async Task RefreshOnceAsync()
    {
        try
        {
            // Snapshot the field once: Detach can clear it mid-refresh from another thread.
            // A null here should clear the island, not throw.
            var current = session;
            if (current is null)
            {
                Update(null);
                return;
            }

            GlobalSystemMediaTransportControlsSessionMediaProperties? properties;
            try { properties = await current.TryGetMediaPropertiesAsync(); }
            // A dying session can answer with COMException.
            catch (Exception e) when (e is COMException or InvalidOperationException) { properties = null; }
            // A session that answers without properties is treated as no media and clears the
            // island.
            if (properties is null) { Update(null); return; }

            var timeline = current.GetTimelineProperties();
            var info = current.GetPlaybackInfo();
            var art = await ArtworkAsync(current, properties);

            Update(new NowPlaying(
                current.SourceAppUserModelId ?? "Media",
                properties.Title ?? "Nothing playing",
                properties.Artist ?? "",
                timeline.Position.TotalSeconds,
                timeline.EndTime.TotalSeconds - timeline.StartTime.TotalSeconds,
                info.PlaybackStatus == GlobalSystemMediaTransportControlsSessionPlaybackStatus.Playing,
                art,
                DateTimeOffset.Now,
                current.SourceAppUserModelId,
                FriendlyName(current.SourceAppUserModelId),
                info.IsShuffleActive == true,
                info.AutoRepeatMode is not (null or global::Windows.Media.MediaPlaybackAutoRepeatMode.None)));
        }
        catch (Exception e) when (e is COMException or InvalidOperationException or ArgumentException)
        {
            // Transient: the session changed under us. Leave state to the next SMTC event.
        }
    }

    private async Task<byte[]?> ArtworkAsync(GlobalSystemMediaTransportControlsSession current, GlobalSystemMediaTransportControlsSessionMediaProperties properties)
    {
        var track = (current.SourceAppUserModelId ?? "", properties.Title ?? "", properties.Artist ?? "");
        // The tuple match alone would keep old art when an app changes thumbnails for the same
        // title; the stale flag covers that.
        if (artworkStale || track != artworkTrack)
        {
            artworkStale = false;
            artworkTrack = track;
            var fresh = await ReadThumbnailAsync(properties.Thumbnail);
            // Keeps the existing array when the bytes match, so the record compares equal by
            // reference and SameReading sees no change.
            if (fresh is null || artwork is null || !fresh.AsSpan().SequenceEqual(artwork))
            {
                artwork = fresh;
            }
        }
        return artwork;
    }

    private void Update(NowPlaying? next)
    {
        // Only real changes propagate.
        if (next is null && Current is null) return;
        // A null reading is always published when something was showing; only two non-null
        // readings go through SameReading.
        if (next is not null && Current is { } previous && SameReading(previous, next)) return;
        Current = next;
        Changed?.Invoke(this, next);
    }

    // Same track and play state, position within 1.5 s of the extrapolation: a repeated read of the
    // same timeline, not an event.
    private static bool SameReading(NowPlaying previous, NowPlaying next)
    {
        // Any differing field is a real event (track, artwork, app, shuffle, repeat) — propagate at once.
        if (next with { Position = previous.Position, AnchoredAt = previous.AnchoredAt } != previous) return false;
        // Example: 10 s position anchored, read again 2 s later reporting 12.4 s gives a 0.4 s gap
        // and is swallowed; a jump to 30 s is a seek and propagates.
        return Math.Abs(previous.Elapsed(next.AnchoredAt) - next.Position) < 1.5;
    }

    private async Task Exec(Func<GlobalSystemMediaTransportControlsSession, Task> action)
    {
        var current = session; // Detach can run concurrently; must not NRE here.
        if (current is null) return;
        try { await action(current).ConfigureAwait(false); }
        catch (Exception e) when (e is COMException or InvalidOperationException) { /* session vanished between await points */ }
    }

    private static async Task<byte[]?> ReadThumbnailAsync(IRandomAccessStreamReference? reference)
    {
        if (reference is null) return null;
        try
        {
            using IRandomAccessStreamWithContentType stream = await reference.OpenReadAsync();
            // An empty stream yields null art rather than a zero-length array.
            if (stream.Size == 0) return null;
            var buffer = new global::Windows.Storage.Streams.Buffer((uint)stream.Size);
            await stream.ReadAsync(buffer, (uint)stream.Size, InputStreamOptions.None);
            var bytes = new byte[(int)buffer.Length];
            using DataReader reader = DataReader.FromBuffer(buffer);
            reader.ReadBytes(bytes);
            return bytes;
        }
        catch (Exception e) when (e is COMException or InvalidOperationException)
        {
            return null; // thumbnail can fail while a track is loading
        }
    }

    /// <summary>
    /// Maps a source app id to a known player name. Unrecognized ids give null.
    /// </summary>
    private static string? FriendlyName(string? aumid)
    {
        if (string.IsNullOrWhiteSpace(aumid)) return null;
        // Checks run in order and the first substring match wins.
        if (aumid.Contains("Spotify", StringComparison.OrdinalIgnoreCase)) return "Spotify";
        if (aumid.Contains("Zune", StringComparison.OrdinalIgnoreCase) || aumid.Contains("Groove", StringComparison.OrdinalIgnoreCase)) return "Groove";
        if (aumid.Contains("Chrome", StringComparison.OrdinalIgnoreCase)) return "Chrome";
        if (aumid.Contains("Edge", StringComparison.OrdinalIgnoreCase)) return "Edge";
        if (aumid.Contains("Firefox", StringComparison.OrdinalIgnoreCase)) return "Firefox";
        return null;
    }
}
