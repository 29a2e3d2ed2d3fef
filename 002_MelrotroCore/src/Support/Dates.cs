using System.Globalization;

namespace Melrotro.Core.Support;

/// Date arithmetic in seconds and local-calendar helpers; a null zone means the machine's own.
public static class Dates
{
    public static DateTimeOffset Adding(this DateTimeOffset date, double seconds) => date.AddSeconds(seconds);

    /// Seconds from <paramref name="earlier"/> to <paramref name="date"/>; negative when it lies ahead.
    public static double Since(this DateTimeOffset date, DateTimeOffset earlier) => (date - earlier).TotalSeconds;

    public static double ToUnix(this DateTimeOffset date) => date.ToUnixTimeMilliseconds() / 1000.0;

    public static DateTimeOffset FromUnix(double seconds) =>
        DateTimeOffset.FromUnixTimeMilliseconds((long)Math.Round(seconds * 1000));

    public static DateTimeOffset Local(DateTimeOffset date, TimeZoneInfo? zone = null) =>
        TimeZoneInfo.ConvertTime(date, zone ?? TimeZoneInfo.Local);

    public static DateTimeOffset LocalMoment(int year, int month, int day, int hour = 0, int minute = 0,
        TimeZoneInfo? zone = null)
    {
        var wall = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Unspecified);
        return new DateTimeOffset(wall, (zone ?? TimeZoneInfo.Local).GetUtcOffset(wall));
    }

    public static bool SameLocalDay(DateTimeOffset date, DateTimeOffset other) =>
        Local(date).Date == Local(other).Date;

    /// Locale identifiers come as "pt_BR" or "en-US".
    public static CultureInfo Culture(string localeIdentifier)
    {
        try { return CultureInfo.GetCultureInfo(localeIdentifier.Replace('_', '-')); }
        catch (CultureNotFoundException) { return CultureInfo.InvariantCulture; }
    }

    public static string Format(DateTimeOffset date, string format, string localeIdentifier) =>
        Local(date).ToString(format, Culture(localeIdentifier));
}
