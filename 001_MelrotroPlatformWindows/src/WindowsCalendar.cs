using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Melrotro.Core.Island;
using Melrotro.Core.Support;
using Windows.ApplicationModel.Appointments;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Events from every calendar the system's appointment store holds, read-only. Each access request
/// opens the store again, so a permission revoked in Settings reads as Denied on the next refresh.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsCalendar : ICalendarSource
{
    private static readonly string[] Fetched =
    [
        AppointmentProperties.Subject, AppointmentProperties.StartTime, AppointmentProperties.Duration,
        AppointmentProperties.AllDay, AppointmentProperties.OnlineMeetingLink,
    ];

    private volatile AppointmentStore? store;
    // Calendar id to its display colour as #RRGGBB, read with the store.
    private volatile IReadOnlyDictionary<string, string> colors = new Dictionary<string, string>();

    public Access Access { get; private set; }

    public async Task<Access> RequestAccessAsync()
    {
        try
        {
            var opened = await AppointmentManager.RequestStoreAsync(AppointmentStoreAccessType.AllCalendarsReadOnly);
            if (opened is not null)
            {
                colors = (await opened.FindAppointmentCalendarsAsync()).ToDictionary(
                    calendar => calendar.LocalId,
                    calendar => $"#{calendar.DisplayColor.R:X2}{calendar.DisplayColor.G:X2}{calendar.DisplayColor.B:X2}");
            }
            store = opened;
        }
        // The store is refused with UnauthorizedAccessException when calendar access is off.
        catch (Exception e) when (e is UnauthorizedAccessException or COMException)
        {
            store = null;
        }
        Access = store is null ? Access.Denied : Access.Granted;
        return Access;
    }

    /// <summary>
    /// The appointments overlapping that local day, recurring ones as their instances; empty until
    /// access is granted.
    /// </summary>
    public async Task<IReadOnlyList<CalendarEvent>> EventsAsync(DateOnly day, CancellationToken cancellationToken = default)
    {
        if (store is not { } current) return [];
        // Unspecified times take the local offset; measured to the next local midnight, a
        // daylight-saving day keeps its 23 or 25 hours.
        DateTimeOffset start = new(day.ToDateTime(TimeOnly.MinValue));
        TimeSpan length = new DateTimeOffset(day.AddDays(1).ToDateTime(TimeOnly.MinValue)) - start;
        var options = new FindAppointmentsOptions();
        foreach (string property in Fetched) options.FetchProperties.Add(property);
        var found = await current.FindAppointmentsAsync(start, length, options).AsTask(cancellationToken);
        return [.. found.Select(appointment => new CalendarEvent(
            // A recurring appointment's instances share the local id; the start tells them apart.
            $"{appointment.LocalId}@{appointment.StartTime.ToUnixTimeSeconds()}",
            appointment.Subject ?? "",
            appointment.StartTime,
            appointment.StartTime + appointment.Duration,
            appointment.AllDay,
            Uri.TryCreate(appointment.OnlineMeetingLink, UriKind.Absolute, out Uri? link) ? link : null,
            colors.GetValueOrDefault(appointment.CalendarId)))];
    }
}
