using System;
using Melrotro.Core.Support;

namespace Melrotro.Core.Usage;

/// How long until a window resets, in the copy the panel speaks.
public static class ResetCopy
{
    public static string Label(DateTimeOffset date, DateTimeOffset now)
    {
        double since = Dates.Since(date, now);
        if (since <= 0) return "Renova agora";
        if (since < 3600)
        {
            // Rounded and floored at 1, so 20 seconds reads "1 min", and 3590 seconds can read "60
            // min".
            int minutes = Math.Max(1, SwiftMath.RoundedInt(since / 60));
            return $"Renova em {minutes} min";
        }
        if (since < 86400)
        {
            // Both parts are truncated: 5400 seconds gives "1h 30m", and exactly 7200 seconds
            // gives "2h".
            int hours = SwiftMath.Truncated(since / 3600);
            int minutes = SwiftMath.Truncated(SwiftMath.TruncatingRemainder(since, 3600) / 60);
            return minutes == 0 ? $"Renova em {hours}h" : $"Renova em {hours}h {minutes}m";
        }
        // pt-BR day and abbreviated month ("24 de jul.") minus the period the month abbreviation carries.
        string day = Dates.Format(date, "d 'de' MMM", "pt_BR").Replace(".", "");
        return "Renova " + day;
    }
}
