namespace Melrotro.Core.Island;

/// A Calendar event, the least needed to draw it and open it.
public sealed record CalendarEvent(
    string Id,
    string Title,
    DateTimeOffset Start,
    DateTimeOffset End,
    bool AllDay,
    Uri? MeetingUrl,
    string? Color);
