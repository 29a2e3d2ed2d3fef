using System.Text.Json;
using System.Text.Json.Serialization;

namespace Melrotro.Core.Support;

/// The one JSON shape of every file the app writes and every answer it reads.
public static class NotchJson
{
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };
}

/// Dates as Unix seconds (fractions allowed).
public sealed class UnixSecondsConverter : JsonConverter<DateTimeOffset>
{
    public override DateTimeOffset Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        Dates.FromUnix(reader.GetDouble());

    public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options) =>
        writer.WriteNumberValue(value.ToUnix());
}

public static class JsonPeek
{
    /// The string under <paramref name="key"/>, or null when the root is no object or the value no string.
    public static string? String(JsonElement root, string key) =>
        root.ValueKind == JsonValueKind.Object && root.TryGetProperty(key, out var value)
            && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
}
