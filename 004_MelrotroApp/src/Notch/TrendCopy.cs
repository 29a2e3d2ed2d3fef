using System.Globalization;
using Melrotro.Core.Localization;
using Melrotro.Core.Settings;
using Melrotro.Core.Support;
using Melrotro.Core.Usage;

namespace Melrotro.App.Notch;

/// <summary>The words of the 30-day trend: the day, the tokens and the cost.</summary>
internal static class TrendCopy
{
    /// "Today", "Yesterday", else the day and month in the app's language.
    public static string Day(DateTimeOffset day, DateTimeOffset now, AppLanguage language)
    {
        var days = (Dates.Local(now).Date - Dates.Local(day).Date).Days;
        return days switch
        {
            0 => Copy.Text("Hoje", "Today", language),
            1 => Copy.Text("Ontem", "Yesterday", language),
            _ => Dates.Format(day, "d MMM", language.LocaleIdentifier()).Replace(".", ""),
        };
    }

    public static string Tokens(long tokens) => PercentCopy.CompactCount(tokens);

    /// Dollars with cents; a cost under a cent but above nothing reads "<$0.01".
    public static string Cost(double cost) =>
        cost is > 0 and < 0.01 ? "<$0.01" : "$" + cost.ToString("0.00", CultureInfo.InvariantCulture);
}
