namespace Melrotro.Core.Usage;

using System.Text.Json.Serialization;
using Melrotro.Core.Support;

/// <summary>Which of the three buckets a window belongs to. A window cannot be in two at once.</summary>
public enum WindowKind
{
    /// <summary>The rolling session meter the compact rings show.</summary>
    Standard,
    /// <summary>A week-scoped window (the 7-day limit, "all models" or one model). Claude can show repeated weekly buckets.</summary>
    Weekly,
    /// <summary>Niche side quests, hidden unless the user opts in.</summary>
    Extra,
}

/// <summary>One usage window for a service, e.g. "Session" at 12% or "Weekly (7d)" at 41%.</summary>
public sealed record UsageWindow
{
    /// <summary>
    /// Values are stored as given. Nothing clamps UsedFraction, which is why readers run it through
    /// Clamp01.
    /// </summary>
    public UsageWindow(
        string id,
        string label,
        double usedFraction,
        DateTimeOffset? resetsAt,
        WindowKind kind = WindowKind.Standard,
        double? span = null)
    {
        Id = id;
        Label = label;
        UsedFraction = usedFraction;
        ResetsAt = resetsAt;
        Kind = kind;
        Span = span;
    }

    public string Id { get; init; }
    public string Label { get; init; }
    /// <summary>0 to 1 fraction of the window consumed.</summary>
    public double UsedFraction { get; init; }
    /// <summary>
    /// ResetsAt travels as Unix seconds, and a null value is left out of the JSON.
    /// </summary>
    [JsonConverter(typeof(UnixSecondsConverter))]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTimeOffset? ResetsAt { get; init; }
    /// <summary>
    /// Kind defaults to Standard, so a window built without a kind counts as a session window.
    /// </summary>
    public WindowKind Kind { get; init; }
    /// <summary>Nominal window length in seconds, for building the weekly pace line.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? Span { get; init; }

    /// <summary>Integer percent used, 0 to 100, for the big ring label, rounded half away
    /// from zero.</summary>
    [JsonIgnore]
    public int PercentUsed => SwiftMath.RoundedInt(UsedFraction * 100);
}
