namespace Melrotro.Core.Usage;

/// <summary>Dollars per one million tokens, by token kind.</summary>
public sealed record TokenPrice(
    double Input,
    double Output,
    double CacheRead,
    double CacheWrite5m,
    double CacheWrite1h)
{
    /// <summary>
    /// A price set built on the same shape Anthropic publishes: cache reads
    /// at a tenth of input, 5-minute cache writes at 1.25x and 1-hour at 2x.
    /// </summary>
    public static TokenPrice Of(double input, double output, double? cacheRead = null) => new(input,
        output,
        cacheRead ?? input * 0.1,
        input * 1.25,
        input * 2);

    /// <summary>What Anthropic charges for a Claude model id.</summary>
    public static TokenPrice Claude(string model)
    {
        // Matching runs on the lowercased id, so "Claude-Sonnet" prices like "claude-sonnet".
        var name = model.ToLowerInvariant();

        // Haiku is checked before the other names, and 3.5 before 3. An id with "3-5" gets 0.8/4,
        // "3-haiku" gets 0.25/1.25, and any other haiku gets 1/5.
        if (name.Contains("haiku", StringComparison.Ordinal))
            return name.Contains("3-5", StringComparison.Ordinal) ||
                   name.Contains("3.5", StringComparison.Ordinal)
                ? Of(0.8, 4)
                : name.Contains("3-haiku", StringComparison.Ordinal) ? Of(0.25, 1.25) : Of(1, 5);

        if (name.Contains("sonnet", StringComparison.Ordinal))
            return Of(3, 15);

        // Only these older Opus ids cost 15/75. Any other id falls through to 5/25.
        if (name.Contains("3-opus", StringComparison.Ordinal) ||
            name.Contains("opus-4-1", StringComparison.Ordinal) ||
            name.Contains("opus-4-2", StringComparison.Ordinal))
            return Of(15, 75);

        // Opus 4.5 onwards, and any model not named.
        return Of(5, 25);
    }

    /// <summary>What OpenAI charges for a Codex model id.</summary>
    public static TokenPrice Codex(string model)
    {
        // Matching runs on the lowercased id, so it ignores case.
        var name = model.ToLowerInvariant();

        // Nano must be checked before mini. Any id with neither gets 1.25/10, and its cache write
        // then costs 1.5625 per million.
        if (name.Contains("nano", StringComparison.Ordinal)) return Of(0.05, 0.4);
        if (name.Contains("mini", StringComparison.Ordinal)) return Of(0.25, 2);

        return Of(1.25, 10);
    }
}
