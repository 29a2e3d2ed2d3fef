/*
 * Keeps a capped, newest-first list of notifications and the apps they came from, and suppresses
 * repeats that arrive within a short window. Receive checks for duplicates under the lock, records
 * the key, consults Allows, and then swaps in a new list. Remove and Clear also replace the list
 * instead of editing it, so a list handed out by Items never changes afterwards. Events fire
 * outside the lock: Changed after each real change, and Arrived only for announced new items.
 */
using System.Linq;

namespace Melrotro.Core.Island;

/// The items the Inbox tab shows.
public sealed class InboxCenter
{
    public const int Capacity = 40;
    /// Window in which an identical notification isn't repeated.
    const double RepeatWindow = 20;
    readonly TimeProvider clock = TimeProvider.System;
    readonly Lock gate = new();
    readonly Dictionary<string, DateTimeOffset> seen = new();
    List<InboxItem> items = [];
    List<string> apps = [];

    /// Whether an app is allowed to arrive at all (permission lives outside).
    public Func<string, bool> Allows { get; set; } = _ => true;

    public IReadOnlyList<InboxItem> Items
    { get { lock (gate) return items; } }

    public IReadOnlyList<string> Apps
    { get { lock (gate) return apps; } }

    /// Whether it was shown. `announce` is false for the initial backfill.
    public bool Receive(string app, string title, string body,
        DateTimeOffset? date = null, bool announce = true)
    {
        var now = clock.GetUtcNow();
        var added = date ?? now;
        InboxItem item;

        lock (gate)
        {
            // The tab separators keep the three fields distinct within the key.
            var key = app + "\t" + title + "\t" + body;
            // A repeat inside the window is treated as already shown, so it returns true without
            // adding anything.
            if (seen.TryGetValue(key, out var lastSeen) &&
                Support.Dates.Since(now, lastSeen) < RepeatWindow)
                return true;
            // Also skips text seen recently in another form: a matching body (or a matching title
            // when both bodies are empty), or a body that repeats an earlier title.
            if (items.Any(recent => Support.Dates.Since(now, recent.Date) < RepeatWindow &&
                ((recent.Body == body && (body.Length > 0 || recent.Title == title)) ||
                 recent.Title == body)))
                return true;
            // The time is recorded before the permission check, so a blocked notification still
            // restarts the window for its key.
            seen[key] = now;
            if (!Allows(app)) return false;

            item = new InboxItem(Guid.NewGuid(), app, title, body, added);
            // Newest first: with 40 items held, Take keeps 39 of them plus the new one, so the
            // count stays at 40.
            var fresh = new List<InboxItem>(items.Count + 1) { item };
            fresh.AddRange(items.Take(Capacity - 1));
            items = fresh;
            if (!apps.Contains(app))
                apps = apps.Concat([app]).ToList();
        }
        Changed?.Invoke(this, EventArgs.Empty);
        if (announce) Arrived?.Invoke(this, item);
        return true;
    }

    public void Remove(Guid id)
    {
        lock (gate)
        {
            // No event fires when the id is absent.
            if (items.All(item => item.Id != id)) return;
            items = items.Where(item => item.Id != id).ToList();
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Clear()
    {
        lock (gate)
        {
            if (items.Count == 0) return;
            items = [];
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? Changed;
    public event EventHandler<InboxItem>? Arrived;
}
