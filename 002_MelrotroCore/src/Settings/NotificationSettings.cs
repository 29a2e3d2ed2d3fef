/*
 * Immutable notification preferences with defaults that fill in any value missing from saved JSON.
 */
using System.Text.Json.Serialization;

namespace Melrotro.Core.Settings;

public sealed record NotificationSettings
{
    public bool PeekOnSessionEnd { get; init; } = true;

    /// <summary>
    /// Serializes the peek duration as the enum's numeric value rather than its name, and reads
    /// that number back.
    /// </summary>
    [JsonConverter(typeof(JsonNumberEnumConverter<SessionPeek>))]
    public SessionPeek PeekSeconds { get; init; } = SessionPeek.Five;

    public bool PlaySessionSound { get; init; } = true;
    public string DoneSound { get; init; } = "Glass";
    public string WaitingSound { get; init; } = "Funk";
    public bool SessionLimit { get; init; } = true;
    public bool WeeklyLimit { get; init; } = true;
    public bool ResetFromNotch { get; init; } = true;
    public bool PlayResetSound { get; init; } = true;
    public string ResetSound { get; init; } = "Glass";
}
