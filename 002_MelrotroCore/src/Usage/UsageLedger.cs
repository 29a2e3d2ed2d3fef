using System.Linq;

namespace Melrotro.Core.Usage;

/// <summary>Local spend per provider, in every window the pill can show.</summary>
public sealed record UsageLedger(
    IReadOnlyDictionary<string, ProviderTrend> Trends,
    DateTimeOffset? ScannedAt)
{
    /// <summary>Nothing scanned yet.</summary>
    public static UsageLedger Empty { get; } =
        new(new Dictionary<string, ProviderTrend>(), null);

    /// <summary>
    /// A provider with no days adds nothing to today's cost.
    /// </summary>
    public double TodayCost => Trends.Values.Sum(t => t.Today?.Cost ?? 0);
    /// <summary>
    /// This covers every day each trend holds, not a calendar month.
    /// </summary>
    public double MonthCost => Trends.Values.Sum(t => t.TotalCost);

    /// <summary>
    /// Days present with zero tokens do not count as data.
    /// </summary>
    public bool HasData => Trends.Values.Any(t => !t.IsEmpty);

    /// <summary>
    /// Gives null for a provider that the ledger does not hold.
    /// </summary>
    public ProviderTrend? Trend(string providerId) => Trends.GetValueOrDefault(providerId);

    /// <summary>Whether a scan produced the same figures as the one before.</summary>
    public bool SameTrends(UsageLedger other) =>
        Trends.Count == other.Trends.Count &&
        Trends.All(pair => pair.Value.SameAs(other.Trends.GetValueOrDefault(pair.Key)));
}
