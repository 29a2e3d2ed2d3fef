using System.Linq;

namespace Melrotro.Core.Usage;

/// <summary>One provider's last days of spend, oldest first.</summary>
public sealed record ProviderTrend(IReadOnlyList<DayUsage> Days)
{
    /// <summary>Today's usage, when there is one.</summary>
    public DayUsage? Today => Days.Count > 0 ? Days[^1] : null;

    /// <summary>
    /// Each day's cost adds in, so a trend of 1.20 and 0.30 totals 1.50.
    /// </summary>
    public double TotalCost => Days.Sum(d => d.Cost);
    /// <summary>
    /// A trend counts as empty only when this sum of tokens is zero, so a day with cost but no
    /// tokens still counts as empty.
    /// </summary>
    public long TotalTokens => Days.Sum(d => d.Tokens);

    /// <summary>True when the provider was not used at all in the window.</summary>
    public bool IsEmpty => TotalTokens == 0;

    /// <summary>Whether two trends carry the same information to draw.</summary>
    public bool SameAs(ProviderTrend? other) => other is not null && Days.SequenceEqual(other.Days);
}
