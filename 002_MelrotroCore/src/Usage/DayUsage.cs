namespace Melrotro.Core.Usage;

/// What one day adds up to, in tokens and cost.
public sealed record DayUsage(DateTimeOffset Day, long Tokens, double Cost);
