namespace Melrotro.Core.Island;

using System.Globalization;
using System.Text.Json;
using Melrotro.Core.Support;

/// <summary>
/// The current forecast instant: temperature in Celsius and the coded symbol. Parsing never throws past this boundary;
/// a body the app did not expect reads as null.
/// </summary>
public sealed record WeatherNow(double Celsius, string Condition)
{
    /// <summary>
    /// The point reading under the current locale — rounded, and converted to Fahrenheit when the region uses it.
    /// </summary>
    public string Temperature(CultureInfo? culture = null)
    {
        // A culture with no region, such as the invariant or a neutral culture, yields null here
        // and the reading stays in Celsius.
        RegionInfo? region = RegionFor(culture ?? CultureInfo.CurrentCulture);
        // Example: 20 °C outside a metric region shows as 20 * 9 / 5 + 32 = 68.
        double displayed = region is not null && !region.IsMetric ? Celsius * 9 / 5 + 32 : Celsius;
        return $"{SwiftMath.RoundedInt(displayed)}°";
    }

    /// <summary>
    /// SF Symbol for the code. The match is deliberately shallow and falls through to cloud.fill.
    /// </summary>
    public string Symbol
    {
        get
        {
            // Ordinal, case-sensitive matching, so codes must arrive in lower case to match
            // anything but the fallback.
            bool Has(string text) => Condition.Contains(text, StringComparison.Ordinal);
            bool Starts(string text) => Condition.StartsWith(text, StringComparison.Ordinal);
            bool night = Condition.EndsWith("_night", StringComparison.Ordinal);
            // Order matters: "heavyrain" must be tested before "rain", and the precipitation
            // checks come before the sky checks so a mixed code takes the stronger symbol.
            if (Has("thunder"))
            {
                return "cloud.bolt.rain.fill";
            }
            if (Has("snow"))
            {
                return "cloud.snow.fill";
            }
            if (Has("sleet"))
            {
                return "cloud.sleet.fill";
            }
            if (Has("heavyrain"))
            {
                return "cloud.heavyrain.fill";
            }
            if (Has("rain"))
            {
                return "cloud.rain.fill";
            }
            if (Has("fog"))
            {
                return "cloud.fog.fill";
            }
            // Only the clear and fair families have night variants; every other code shows the
            // same symbol day and night.
            if (Starts("clearsky"))
            {
                return night ? "moon.stars.fill" : "sun.max.fill";
            }
            if (Starts("fair") || Starts("partlycloudy"))
            {
                return night ? "cloud.moon.fill" : "cloud.sun.fill";
            }
            return "cloud.fill";
        }
    }

    /// <summary>The first hourly sample's temperature and condition; null for any body that is not the expected shape.</summary>
    public static WeatherNow? Parse(ReadOnlySpan<byte> json)
    {
        try
        {
            // The span is copied to an array so the parsed document does not depend on the
            // caller's buffer.
            using var document = JsonDocument.Parse(json.ToArray());
            // An empty timeseries array throws IndexOutOfRangeException, which the filter below
            // turns into null.
            JsonElement data = document.RootElement.GetProperty("properties").GetProperty("timeseries")[0].GetProperty("data");
            double celsius = data.GetProperty("instant").GetProperty("details").GetProperty("air_temperature").GetDouble();
            // The one-hour summary wins; the six-hour one covers samples without it, and "cloudy"
            // is used when neither is present.
            string condition = Summary(data, "next_1_hours") ?? Summary(data, "next_6_hours") ?? "cloudy";
            return new WeatherNow(celsius, condition);
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException or IndexOutOfRangeException)
        {
            return null;
        }
    }

    private static string? Summary(JsonElement slot, string key)
    {
        // A symbol_code that is JSON null makes GetString return null, so the next window is
        // tried.
        return slot.TryGetProperty(key, out JsonElement window)
            && window.TryGetProperty("summary", out JsonElement summary)
            && summary.TryGetProperty("symbol_code", out JsonElement code)
            ? code.GetString()
            : null;
    }

    private static RegionInfo? RegionFor(CultureInfo culture)
    {
        try
        {
            // RegionInfo rejects neutral and invariant culture names with ArgumentException.
            return new RegionInfo(culture.Name);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}
