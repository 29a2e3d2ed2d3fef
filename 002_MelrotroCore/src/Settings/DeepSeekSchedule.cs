using System;
using System.Collections.Generic;
using System.Linq;
using Melrotro.Core.Support;

namespace Melrotro.Core.Settings;

public static class DeepSeekSchedule
{
    public sealed record Phase(bool IsPeak, DateTimeOffset NextChange);

    /// <summary>
    /// Days are numbered 1 for Sunday through 7, and windows are read in UTC minutes of the day.
    /// </summary>
    public static Phase For(IReadOnlyList<int> days, IReadOnlyList<PeakWindow> windows, DateTimeOffset now)
    {
        var daySet = days.ToHashSet();
        // Windows with equal start and end are dropped; they never count as peak.
        var active = windows.Where(w => w.StartMinutes != w.EndMinutes).ToList();
        bool Peak(DateTimeOffset date)
        {
            var utc = date.UtcDateTime;
            if (!daySet.Contains((int)utc.DayOfWeek + 1)) return false;
            var minutes = utc.Hour * 60 + utc.Minute;
            return active.Any(w => Contains(w, minutes));
        }
        var current = Peak(now);
        // The scan starts at the minute's boundary, since windows flip on whole minutes. Stepping
        // a minute at a time, it takes at most 11,520 steps; if nothing flips, the scan's end is
        // reported as the next change.
        var cursor = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMinute));
        var end = Dates.Adding(now, 691_200); // 8 days
        while (cursor < end)
        {
            cursor = Dates.Adding(cursor, 60);
            if (Peak(cursor) != current) return new Phase(current, cursor);
        }
        return new Phase(current, end);
    }

    /// <summary>
    /// A start after the end wraps past midnight: 1320 to 360 covers 22:00 to 06:00.
    /// </summary>
    public static bool Contains(PeakWindow window, int minutes) =>
        window.StartMinutes == window.EndMinutes ? false
        : window.StartMinutes < window.EndMinutes ? minutes >= window.StartMinutes && minutes < window.EndMinutes
        : minutes >= window.StartMinutes || minutes < window.EndMinutes;
}
