namespace Melrotro.Core.Usage;

/// How a fetch result combines with what the notch is already showing.
public static class UsageMerge
{
    /// A connected or needs-auth answer replaces what stood. Anything else keeps a
    /// previous ring, marked stale, and only has its timing advanced.
    public static UsageReading Apply(UsageReading fresh, UsageReading? previous) =>
        fresh.Status is ReadingStatus.Live or ReadingStatus.NeedsAuth ? fresh
        : previous is null || !previous.ShowsRing ? fresh
        : previous with
        {
            Status = ReadingStatus.Stale,
            FetchedAt = fresh.FetchedAt,
            RetryAfter = fresh.RetryAfter,
        };
}
