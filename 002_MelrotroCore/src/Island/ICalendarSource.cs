/*
 * Supplies calendar access and one day's events; TodayAsync is a default method built on
 * EventsAsync.
 */
using Melrotro.Core.Support;

namespace Melrotro.Core.Island;

/// Where the Calendar's events come from.
public interface ICalendarSource
{
    Access Access { get; }

    Task<Access> RequestAccessAsync();

    Task<IReadOnlyList<CalendarEvent>> EventsAsync(DateOnly day, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes now's local date, which can differ from its UTC date.
    /// </summary>
    public Task<IReadOnlyList<CalendarEvent>> TodayAsync(DateTimeOffset now, CancellationToken cancellationToken = default)
        => EventsAsync(DateOnly.FromDateTime(now.LocalDateTime), cancellationToken);
}
