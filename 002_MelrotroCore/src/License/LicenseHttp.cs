/*
 * Talks to the license server. Each public call posts a small JSON body through PostAsync, which
 * reduces the exchange to a status code, an optional decoded payload and a failure flag. A static
 * Interpret method then turns that triple into a typed outcome, so the status mapping can run
 * without a network. Endpoint addresses come from MelrotroLinks, read once when the type
 * initializes. DeviceIdentity supplies the device id and name sent with requests, and Resolve
 * writes a generated id back to storage so later calls reuse it.
 */
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Melrotro.Core.Support;

namespace Melrotro.Core.License;

/// <summary>Canonical public endpoints. All consumers must use these.</summary>
public static class MelrotroLinks
{
    /// <summary>Production API origin; MELROTRO_API points it at another server.</summary>
    public static Uri ApiBase { get; } = new(Environment.GetEnvironmentVariable("MELROTRO_API") is { Length: > 0 } api
        ? api : "https://melrotro.example/");
    /// <summary>Public unauthenticated update feed.</summary>
    public static Uri Updates { get; } = new(ApiBase, "api/updates");
    /// <summary>Windows release downloads.</summary>
    public static Uri WindowsReleases { get; } = new(ApiBase, "windows/");
    /// <summary>External Stripe checkout.</summary>
    public static Uri Purchase { get; } = new("https://buy.stripe.com/PAYMENT_LINK_ID");
    public static Uri TikTok { get; } = new("https://www.tiktok.com/@sampledev");
    public static Uri Threads { get; } = new("https://www.threads.com/@sampledev");
    public static Uri Instagram { get; } = new("https://www.instagram.com/sampledev");
}

/// <summary>Real HTTP transport folding transport errors, non-OK statuses and invalid answers
/// into one value.</summary>
public sealed class LicenseHttpClient : ILicenseTransport
{
    private readonly HttpClient http;
    private readonly Uri baseUrl;

    public LicenseHttpClient(HttpClient http, Uri? baseUrl = null)
    {
        this.http = http;
        // Paths are resolved relative to this Uri, so a base without a trailing slash would have
        // its last segment replaced; the default origin ends in a slash.
        this.baseUrl = baseUrl ?? MelrotroLinks.ApiBase;
    }

    public async Task<LicenseValidation> ValidateAsync(string licenseKey, string deviceId, string deviceName,
        CancellationToken cancellationToken = default)
    {
        var (status, payload, failed) = await PostAsync("api/license/validate", new Dictionary<string, string>
        {
            ["licenseKey"] = licenseKey, ["deviceId"] = deviceId, ["deviceName"] = deviceName,
        }, cancellationToken).ConfigureAwait(false);
        return InterpretValidate(status, payload, failed);
    }

    public async Task<RecoverResult> RecoverAsync(string email, CancellationToken cancellationToken = default)
    {
        var (status, payload, failed) = await PostAsync("api/license/recover",
            new Dictionary<string, string> { ["email"] = email }, cancellationToken).ConfigureAwait(false);
        return InterpretRecover(status, payload, failed);
    }

    public async Task<TrialStatus> StartTrialAsync(string deviceId, string deviceName,
        CancellationToken cancellationToken = default)
    {
        var (status, payload, failed) = await PostAsync("api/license/trial", new Dictionary<string, string>
        {
            ["deviceId"] = deviceId, ["deviceName"] = deviceName,
        }, cancellationToken).ConfigureAwait(false);
        return InterpretTrial(status, payload, failed);
    }

    /// <summary>404 is deliberately Denied(NotFound), never Unreachable.</summary>
    public static LicenseValidation InterpretValidate(int status, LicensePayload? payload, bool failed)
    {
        if (failed) return new LicenseValidation.Unreachable();
        // A 200 with Valid true is checked before the status ranges; a 200 whose payload is
        // missing or has Valid false falls through to Denied(Invalid), not Unreachable.
        if (status == 200 && payload is { Valid: true }) return new LicenseValidation.Valid(payload.Plan ?? "notch");
        // Status 0 only gets here through a direct call with failed false, since PostAsync always
        // pairs 0 with failed true.
        if (status is >= 500 or 0) return new LicenseValidation.Unreachable();
        // A 403 with reason "device_limit_reached" becomes DeviceLimit and any other 403 becomes
        // Canceled; 404 is NotFound, and every other remaining status, such as 401, is Invalid.
        return status switch
        {
            403 => new LicenseValidation.Denied(payload?.Reason == "device_limit_reached"
                ? LicenseDenial.DeviceLimit : LicenseDenial.Canceled),
            404 => new LicenseValidation.Denied(LicenseDenial.NotFound),
            _ => new LicenseValidation.Denied(LicenseDenial.Invalid),
        };
    }

    public static TrialStatus InterpretTrial(int status, LicensePayload? payload, bool failed)
    {
        // Unlike validation, a 404 here counts as Unreachable.
        if (failed || status == 0 || status >= 500 || status == 404) return new TrialStatus.Unreachable();
        if (status == 429) return new TrialStatus.RateLimited();
        // Both dates must parse before an outcome carrying them can be built; without them a 400
        // is Invalid and any other status, even 200, is Unreachable.
        if (ParseServerDate(payload?.StartedAt) is not { } start || ParseServerDate(payload?.ExpiresAt) is not { } end)
            return status == 400 ? new TrialStatus.Invalid() : new TrialStatus.Unreachable();
        if (status == 200 && payload is { Active: true }) return new TrialStatus.Active(start, end);
        // With both dates present, only an active 200 or a 403 with reason "trial_expired" yields
        // a trial state; for example, a 400 with both dates or a 200 with Active false ends as
        // Unreachable.
        return status == 403 && payload?.Reason == "trial_expired"
            ? new TrialStatus.Expired(start, end) : new TrialStatus.Unreachable();
    }

    public static RecoverResult InterpretRecover(int status, LicensePayload? payload, bool failed)
    {
        if (failed) return RecoverResult.Unreachable;
        if (status == 200 && payload is { Ok: true }) return RecoverResult.Sent;
        // A 200 without Ok true, or any status besides 400, is reported as Unreachable.
        return status == 400 ? RecoverResult.InvalidEmail : RecoverResult.Unreachable;
    }

    /// <summary>Parses ISO-8601 with optional fractional seconds and a Z or ±hh:mm offset.</summary>
    public static DateTimeOffset? ParseServerDate(string? value) =>
        value is not null && DateTimeOffset.TryParseExact(value,
            ["yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy-MM-dd'T'HH:mm:ssK"],
            CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed) ? parsed : null;

    /// <summary>POST JSON and decode the answer body whatever the status. A 404 still
    /// yields a payload here (interpretation maps it to Denied); only thrown transport errors
    /// count as Unreachable.</summary>
    private async Task<(int Status, LicensePayload? Payload, bool Failed)> PostAsync(
        string path, Dictionary<string, string> body, CancellationToken cancellationToken)
    {
        try
        {
            // The body is read whatever the status code, because the interpreters rely on the
            // reason field of error answers such as 403.
            using var response = await http.PostAsJsonAsync(new Uri(baseUrl, path), body, cancellationToken)
                .ConfigureAwait(false);
            LicensePayload? payload = null;
            try
            {
                // A body that is not valid JSON for LicensePayload is swallowed, leaving a null
                // payload so the status code alone decides the outcome.
                payload = await response.Content.ReadFromJsonAsync<LicensePayload>(
                    NotchJson.Options, cancellationToken).ConfigureAwait(false);
            }
            catch (JsonException) { }
            return ((int)response.StatusCode, payload, false);
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
        {
            // Status 0 with failed true marks a thrown HttpRequestException or
            // TaskCanceledException. HttpClient raises the latter both on timeout and when the
            // token is cancelled, so a cancelled call also reads as Unreachable.
            return (0, null, true);
        }
    }
}

/// <summary>Resolves the device id and display name sent with license requests.</summary>
public static class DeviceIdentity
{
    /// <summary>platformId trimmed; else the stored fallback; else a fresh UUID persisted to that
    /// fallback boundary.</summary>
    public static string Resolve(string? platformId, ILicenseStorage storage)
    {
        var trimmed = platformId?.Trim();
        // A whitespace-only platform id trims to empty and falls through to the stored fallback.
        if (!string.IsNullOrEmpty(trimmed)) return trimmed;
        if (storage.FallbackDeviceId is { Length: > 0 } stored) return stored;
        var generated = Guid.NewGuid().Swift();
        // Storing the id before returning makes the next call get the same id instead of a new
        // one.
        storage.FallbackDeviceId = generated;
        return generated;
    }

    /// <summary>Machine name with fallback, trimmed to 120 chars.</summary>
    public static string DeviceName(string? localizedName, string fallback = "PC")
    {
        var trimmed = localizedName?.Trim() ?? "";
        // For example, a 150-character name keeps its first 120 characters, while a null or blank
        // name yields the fallback, "PC" by default.
        return trimmed.Length == 0 ? fallback : trimmed[..Math.Min(120, trimmed.Length)];
    }
}
