/*
 * Parses one composer JSON blob into a typed record with a few text fields, four timestamps and
 * three flags. Parse returns null for anything malformed. The private helpers normalise each
 * field: Text trims and drops blanks, Flag reads numbers or true, and Millis turns positive Unix
 * milliseconds into instants. ActivityClock then picks the first timestamp present, in a fixed
 * priority order.
 */
using System.Text.Json;
using Melrotro.Core.Support;

namespace Melrotro.Core.Activity;

/// One composer exactly as recorded: the fields worth reading and the parsed raw
/// value for everything else.
public sealed record CursorComposer(
    string Id,
    string? Name,
    string? Subtitle,
    DateTimeOffset? UnfinishedRunAt,
    DateTimeOffset? Checkpoint,
    DateTimeOffset? LastUpdatedAt,
    DateTimeOffset? CreatedAt,
    bool HasBlockingPendingActions,
    bool HasPendingPlan,
    bool IsSubagent)
{
    /// Checkpoint, then LastUpdatedAt, then CreatedAt, then UnfinishedRunAt.
    public DateTimeOffset? ActivityClock => Checkpoint ?? LastUpdatedAt ?? CreatedAt ?? UnfinishedRunAt;

    /// A JSON blob that does not describe one composer is not evidence: nothing.
    public static CursorComposer? Parse(string json)
    {
        // Malformed JSON throws JsonException and ends as null below, the same as a valid blob
        // without an id.
        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;
            // The root must be an object with a non-blank composerId. Arrays, scalars and blank
            // ids give null.
            if (root.ValueKind != JsonValueKind.Object || Text(root, "composerId") is not { } id)
            {
                return null;
            }

            return new CursorComposer(
                id,
                Text(root, "name"),
                Text(root, "subtitle"),
                Millis(root, "unfinishedRunAt"),
                Millis(root, "conversationCheckpointLastUpdatedAt"),
                Millis(root, "lastUpdatedAt"),
                Millis(root, "createdAt"),
                Flag(root, "hasBlockingPendingActions"),
                Flag(root, "hasPendingPlan"),
                Flag(root, "isSubagent"));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Surrounding whitespace is trimmed, and a value that is absent or blank after trimming
    /// becomes null.
    /// </summary>
    private static string? Text(JsonElement root, string key) =>
        JsonPeek.String(root, key) is { } text && text.Trim() is { Length: > 0 } trimmed ? trimmed : null;

    private static bool Flag(JsonElement root, string key)
    {
        if (!root.TryGetProperty(key, out JsonElement element))
        {
            return false;
        }

        // Numbers are truncated first, so 0.5 reads as false and 2 as true. Strings such as
        // "true", and null, read as false.
        return element.ValueKind switch
        {
            JsonValueKind.Number => (long)element.GetDouble() != 0,
            JsonValueKind.True => true,
            _ => false
        };
    }

    /// A numeric instant in Unix milliseconds, rendered as the same instant.
    private static DateTimeOffset? Millis(JsonElement root, string key)
    {
        if (!root.TryGetProperty(key, out JsonElement element))
        {
            return null;
        }

        double? value = element.ValueKind switch
        {
            JsonValueKind.Number => element.GetDouble(),
            JsonValueKind.String when double.TryParse(
                    element.GetString(), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out double parsed) =>
                parsed,
            _ => null
        };

        // Zero, negative, NaN or infinite values give null. Otherwise milliseconds become seconds,
        // so 1500 maps to 1.5 seconds after the epoch.
        return value is { } millis && millis > 0 && double.IsFinite(millis)
            ? Dates.FromUnix(millis / 1000)
            : null;
    }
}
