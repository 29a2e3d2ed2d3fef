using Melrotro.Core.Support;

namespace Melrotro.Core.Island;

/// The Calendar's events grouped by day, to go from one day to the next without
/// asking for the same one twice. Days are asked of the source as they are
/// looked at and kept so they are not asked again; a refresh asks for all of them
/// again in case something moved.
public sealed class DayCenter
{
    private readonly ICalendarSource source;
    private readonly Dictionary<DateOnly, IReadOnlyList<CalendarEvent>> cache = [];
    private readonly HashSet<DateOnly> loading = [];
    private readonly object sync = new();
    private readonly TimeProvider clock;

    public DayCenter(ICalendarSource source, TimeProvider? clock = null)
    {
        this.source = source;
        this.clock = clock ?? TimeProvider.System;
        // Selected is set with no load, because access is not known until RefreshAsync runs.
        Selected = Today;
    }

    public event EventHandler? Changed;

    public const int DaysBack = 7;
    public const int DaysAhead = 14;

    public Access Access { get; private set; }
    public bool Granted => Access == Access.Granted;
    public bool Denied => Access == Access.Denied;
    public DateOnly Selected { get; private set; }

    /// <summary>
    /// Local date from the clock, so the day strip follows the user's time zone.
    /// </summary>
    public DateOnly Today => DateOnly.FromDateTime(clock.GetLocalNow().DateTime);

    /// The strip of days shown, without the far past or future.
    public IReadOnlyList<DateOnly> Days
    {
        get
        {
            DateOnly today = Today;
            // 7 days back, today, and 14 ahead give 22 days, from today-7 to today+14.
            return [.. Enumerable.Range(-DaysBack, DaysBack + DaysAhead + 1).Select(today.AddDays)];
        }
    }

    public void Select(DateOnly day)
    {
        if (Selected == day)
        {
            return;
        }
        Selected = day;
        // Only the selected day is loaded, so browsing outside the strip still fills the cache one
        // day at a time.
        Ensure(day, day);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public void Next() => Select(Selected.AddDays(1));
    public void Previous() => Select(Selected.AddDays(-1));

    public IReadOnlyList<CalendarEvent> EventsOn(DateOnly day)
    {
        lock (sync)
        {
            return cache.TryGetValue(day, out IReadOnlyList<CalendarEvent>? events) ? events : [];
        }
    }

    public bool HasEvents(DateOnly day) => EventsOn(day).Count > 0;
    public IReadOnlyList<CalendarEvent> SelectedEvents => EventsOn(Selected);

    /// Loads in the background the days from `from` to `to` that are not yet
    /// stored or loading.
    public void Ensure(DateOnly from, DateOnly to)
    {
        if (!Granted)
        {
            return;
        }
        for (DateOnly day = from; day <= to; day = day.AddDays(1))
        {
            bool start;
            lock (sync)
            {
                // A day is marked loading inside the lock, so two calls in a row start only one
                // load for it.
                start = !cache.ContainsKey(day) && loading.Add(day);
            }
            if (start)
            {
                // The task is not awaited; an error thrown by the source is lost here, but finally
                // still clears the loading mark.
                _ = LoadAsync(day);
            }
        }
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        // Access is asked for on each refresh, so a revoked permission clears the cache.
        Access = await source.RequestAccessAsync();
        if (!Granted)
        {
            bool had;
            lock (sync)
            {
                had = cache.Count > 0;
                cache.Clear();
            }
            // Changed is raised when something was removed or access is denied, so the view can
            // show the notice.
            if (had || Denied)
            {
                Changed?.Invoke(this, EventArgs.Empty);
            }
            return;
        }
        IReadOnlyList<DateOnly> days;
        lock (sync)
        {
            // The cached days, the strip and the selected day are all loaded again, each only
            // once, in parallel.
            days = [.. cache.Keys.Concat(Days).Append(Selected).Distinct()];
        }
        await Task.WhenAll(days.Select(day => LoadAsync(day, cancellationToken)));
    }

    private async Task LoadAsync(DateOnly day, CancellationToken cancellationToken = default)
    {
        try
        {
            List<CalendarEvent> events = [.. (await source.EventsAsync(day, cancellationToken)).OrderBy(e => e.Start)];
            lock (sync)
            {
                // Events are stored sorted by start time, so readers can show them in order
                // without sorting again.
                cache[day] = events;
            }
        }
        finally
        {
            lock (sync)
            {
                loading.Remove(day);
            }
        }
        // Changed is only raised after a load that worked; a failed load removes only the loading
        // mark.
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
