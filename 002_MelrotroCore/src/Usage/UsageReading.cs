using System.Text.Json.Serialization;

namespace Melrotro.Core.Usage;

/// <summary>
/// A reading for one provider. The optional fields are left out of the JSON when null, and
/// FetchedAt is stored as Unix seconds.
/// </summary>
public sealed record UsageReading(
    string Id,
    string Name,
    ProviderSymbol Symbol,
    IReadOnlyList<UsageWindow> Windows,
    ReadingStatus Status,
    [property: JsonConverter(typeof(Melrotro.Core.Support.UnixSecondsConverter))]
    DateTimeOffset FetchedAt,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] double? RetryAfter = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Plan = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Account = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Detail = null,
    ReadingKind Kind = ReadingKind.Quota)
{
    /// A connected or stale reading shows a ring; a quota reading also needs at
    /// least one window to draw.
    [JsonIgnore]
    public bool ShowsRing => Status is ReadingStatus.Live or ReadingStatus.Stale
        && (Kind != ReadingKind.Quota || Windows.Count > 0);

    /// A reading with no windows, for a provider that could not be read.
    public static UsageReading Failed(string id, string name, ProviderSymbol symbol,
        ReadingStatus status, double? retryAfter = null, DateTimeOffset? now = null) =>
        new(id, name, symbol, Array.Empty<UsageWindow>(), status, now ?? DateTimeOffset.Now, retryAfter);

    /// Windows compare by their contents rather than by the list instance.
    public bool Equals(UsageReading? other) =>
        other is not null
        && Id == other.Id
        && Name == other.Name
        && Symbol == other.Symbol
        && Windows.SequenceEqual(other.Windows)
        && Status == other.Status
        && FetchedAt == other.FetchedAt
        && RetryAfter == other.RetryAfter
        && Plan == other.Plan
        && Account == other.Account
        && Detail == other.Detail
        && Kind == other.Kind;

    /// <summary>
    /// Windows add only their count, so readings with equal windows in different list instances
    /// still hash alike, as the Equals override requires.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(Id, Name, Symbol, Windows.Count, Status, FetchedAt, Kind);
}
