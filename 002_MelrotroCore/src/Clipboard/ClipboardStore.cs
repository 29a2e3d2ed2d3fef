namespace Melrotro.Core.Clipboard;

/// <summary>
/// In-memory merged clipboard archive — one list across every kind,
/// newest first, which is what makes cross-type search possible at all.
/// The retention policy lives here too: two bounded buckets, one per
/// kind, that age out independently, so a burst of copying text never
/// evicts the screenshots kept as bookmarks.
///
/// The store keeps image bytes in memory, loaded from the archive at
/// construction, so hover previews and clipboard restore never re-hit
/// disk. Disk receives its PNG bytes eagerly on Record (a copy is a
/// low-frequency event, and durability must not depend on eviction
/// noticing). On restart the archive yields a text-only index and the
/// store calls <c>LoadImage</c> once per image entry. Eviction deletes
/// the matching image file.
///
/// ⚠ UI-thread affinity: <see cref="Changed"/> raises on whichever
/// thread calls in — keep Attach, Record, and Remove on the UI thread.
/// </summary>
public sealed class ClipboardStore : IDisposable
{
    public const int DefaultMaxText = 200;
    public const int DefaultMaxImages = 50;

    private readonly IClipboardArchive archive;
    private readonly TimeProvider clock;
    private readonly int maxText;
    private readonly int maxImages;

    private readonly List<ClipboardEntry> entries;

    private IClipboardSource? source;
    // Guards `entries`. Raise is outside, so subscribers can
    // call back into the store without deadlocking on the gate.
    private readonly Lock gate = new();

    public event EventHandler? Changed;

    public ClipboardStore(
        IClipboardArchive archive,
        TimeProvider? clock = null,
        int maxText = DefaultMaxText,
        int maxImages = DefaultMaxImages)
    {
        ArgumentNullException.ThrowIfNull(archive);
        this.archive = archive;
        this.clock = clock ?? TimeProvider.System;
        // Caps are clamped to at least 1, so a zero or negative setting keeps the newest unpinned
        // entry instead of evicting every capture.
        this.maxText = Math.Max(1, maxText);
        this.maxImages = Math.Max(1, maxImages);

        // The index is loaded as stored, without Reorder, so the archive's saved order must
        // already be pinned first, newest first.
        entries = [.. archive.Load()];
        // Must run after entries is filled; it rewrites entries in place with the PNG bytes.
        RehydrateImages();
    }

    public void Attach(IClipboardSource source)
    {
        ArgumentNullException.ThrowIfNull(source);
        // Detach the previous source first, or its still-live subscription
        // keeps feeding this store with its own copies.
        if (this.source is not null) this.source.Captured -= OnCaptured;
        this.source = source;
        source.Captured += OnCaptured;
    }

    /// <summary>
    /// Copies an entry back onto the system clipboard. No-op when no
    /// source is attached.
    /// </summary>
    public Task RestoreAsync(ClipboardEntry entry) =>
        source is { } s ? s.RestoreAsync(entry) : Task.CompletedTask;

    public IReadOnlyList<ClipboardEntry> Entries
    {
        // Returns a copy taken under the lock, so callers may enumerate while Record mutates the
        // list on another call.
        get { lock (gate) return [.. entries]; }
    }

    public void Record(ClipboardEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        bool changed;
        lock (gate)
        {
            // Insert always returns true today, so every Record evicts, saves the index and raises
            // Changed.
            changed = Insert(entry);
            if (changed)
            {
                // Evict runs before Persist so the saved index never lists an entry whose image
                // file was just deleted.
                Evict();
                Persist();
            }
        }

        // Raised after the lock is released so handlers can call back into the store without
        // deadlocking.
        if (changed) Raise();
    }

    /// <summary>
    /// Pins or unpins an entry (bookmark). Returns false when the key is
    /// unknown or the state is already the requested one.
    /// </summary>
    public bool Pin(Guid id, bool pinned)
    {
        bool changed;
        lock (gate)
        {
            int index = entries.FindIndex(e => e.Id == id);
            // Returning false on an unchanged state keeps Pin from rewriting the index and raising
            // Changed.
            if (index < 0 || entries[index].Pinned == pinned) return false;

            // Re-sorted after the flip, so the list and the saved index stay pinned first.
            entries[index] = entries[index] with { Pinned = pinned };
            Reorder();
            Persist();
            changed = true;
        }

        if (changed) Raise();
        return changed;
    }

    public bool Remove(Guid id)
    {
        bool changed;
        lock (gate)
        {
            int index = entries.FindIndex(e => e.Id == id);
            if (index < 0) return false;

            var removed = entries[index];
            entries.RemoveAt(index);
            // Only image entries own a sidecar file; text and file entries have nothing on disk
            // beyond the index.
            if (removed.Kind == ClipboardKind.Image) archive.DeleteImage(removed.Id);
            Persist();
            changed = true;
        }

        if (changed) Raise();
        return changed;
    }

    /// <summary>
    /// Clears all unpinned entries, leaving bookmarks untouched.
    /// </summary>
    public void ClearUnpinned()
    {
        bool changed;
        lock (gate)
        {
            int before = entries.Count;
            // ToList snapshots the victims first, since removing from entries while enumerating it
            // would throw.
            foreach (var entry in entries.Where(e => !e.Pinned).ToList())
            {
                entries.Remove(entry);
                if (entry.Kind == ClipboardKind.Image) archive.DeleteImage(entry.Id);
            }
            changed = entries.Count != before;
            if (changed) Persist();
        }

        if (changed) Raise();
    }

    public IReadOnlyList<ClipboardEntry> Search(string query)
    {
        lock (gate)
        {
            // A null, empty or whitespace query returns every entry rather than matching nothing.
            if (string.IsNullOrWhiteSpace(query)) return [.. entries];

            return [.. entries.Where(e => Matches(e, query))];
        }
    }

    public void Dispose()
    {
        if (source is not null) source.Captured -= OnCaptured;
    }

    private void OnCaptured(object? sender, ClipboardEntry entry) => Record(entry);

    /// <summary>
    /// Coalesces a text capture with the most recent unpinned text entry
    /// when both hold the same text: the existing entry is moved to the
    /// new timestamp instead of adding a second one. Pinned records are
    /// bookmarks and never coalesce. Image captures are written to disk
    /// before they join the list.
    /// </summary>
    private bool Insert(ClipboardEntry entry)
    {
        if (entry.At == default) entry = entry with { At = clock.GetUtcNow() };

        // Deliberately not case-folded: "Hello" and "hello" are different
        // clipboard copies, not the same entry.
        if (entry.Kind == ClipboardKind.Text && !string.IsNullOrEmpty(entry.Text))
        {
            // Only the newest unpinned text entry is compared, so "a", "b", "a" stays three
            // entries; only an immediate repeat coalesces.
            var latest = entries.FirstOrDefault(e =>
                e.Kind == ClipboardKind.Text
                && !e.Pinned);

            if (latest is not null && string.Equals(latest.Text, entry.Text, StringComparison.Ordinal))
            {
                // The coalesced entry keeps its Id and SourceApp; the new capture's Id and
                // SourceApp are discarded.
                int index = entries.IndexOf(latest);
                // Lift the existing record to this new timestamp rather
                // than dropping the recapture on the floor, and re-sort
                // so the newest-first order still holds.
                entries[index] = latest with { At = entry.At };
                Reorder();
                return true;
            }
        }

        if (entry.Kind == ClipboardKind.Image)
        {
            // One PNG per entry, keyed by the entry id.
            byte[]? bytes = entry.Png;
            if (bytes is not null)
            {
                // The image file is written before the entry joins the list, so a persisted index
                // never names an image that has no file.
                archive.SaveImage(entry.Id, bytes);
            }
        }

        // Insert at 0 then a full sort; the sort is still needed because a pinned entry must
        // precede the new one.
        entries.Insert(0, entry);
        Reorder();
        return true;
    }

    /// <summary>Pinned first, then newest first within each group.</summary>
    private void Reorder() => entries.Sort((a, b) =>
        a.Pinned != b.Pinned ? (a.Pinned ? -1 : 1)
        : b.At.CompareTo(a.At));

    /// <summary>
    /// Each kind ages out unpinned entries against its own cap, with the
    /// oldest going first. Pinned entries count against the cap but are
    /// never evicted, so a kind full of bookmarks may stay above it.
    /// </summary>
    private void Evict()
    {
        EvictKind(ClipboardKind.Text, maxText);
        EvictKind(ClipboardKind.Image, maxImages);
    }

    private void EvictKind(ClipboardKind kind, int cap)
    {
        var bucket = entries.Where(e => e.Kind == kind).ToList();
        // Pinned entries count towards the cap: with cap 50, 45 pinned and 10 unpinned images, the
        // excess is 5, leaving 5 unpinned.
        int excess = bucket.Count - cap;
        if (excess <= 0) return;

        var victims = bucket
            .Where(e => !e.Pinned)
            .OrderBy(e => e.At)
            .Take(excess)
            .ToList();
        foreach (var victim in victims)
        {
            entries.Remove(victim);
            if (kind == ClipboardKind.Image) archive.DeleteImage(victim.Id);
        }
    }

    /// <summary>
    /// The whole index is rewritten on every change; Png is excluded by JsonIgnore, so it carries
    /// no image bytes.
    /// </summary>
    private void Persist() => archive.Save([.. entries]);

    private void Raise() => Changed?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Restart path: the archive yields a text-only index and the store
    /// pulls each image back from its PNG file.
    /// </summary>
    private void RehydrateImages()
    {
        for (int i = 0; i < entries.Count; i++)
        {
            // Entries that already carry bytes are skipped, so no image is read twice.
            if (entries[i].Kind != ClipboardKind.Image || entries[i].Png is not null) continue;

            var bytes = archive.LoadImage(entries[i].Id);
            // A missing file leaves Png null; the entry stays listed with no image.
            if (bytes is not null) entries[i] = entries[i] with { Png = bytes };
        }
    }

    /// <summary>
    /// Case-insensitive ordinal match: text entries on their content,
    /// file references on their path, everything else on the source app.
    /// </summary>
    private static bool Matches(ClipboardEntry entry, string query) => entry.Kind switch
    {
        ClipboardKind.Text => entry.Text?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false,
        ClipboardKind.FileRef => (entry.FilePath ?? "").Contains(query, StringComparison.OrdinalIgnoreCase),
        _ => (entry.SourceApp ?? "").Contains(query, StringComparison.OrdinalIgnoreCase),
    };
}
