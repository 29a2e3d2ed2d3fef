namespace Melrotro.Core.Island;

/// Un evento del Calendario, lo mínimo para pintarlo y abrirlo.
public sealed record CalendarEvent(
    string Id,
    string Title,
    DateTimeOffset Start,
    DateTimeOffset End,
    bool AllDay,
    Uri? MeetingUrl,
    string? Color);
