// Stand-in for the app's own server (licence, trial, recover, update feed): refuses every licence
// request; answers api/updates from a file.
//   dotnet run -- [prefix] [updates.json]    (prefix defaults to http://127.0.0.1:5077/;
//   the updates file may also come from MELROTRO_STUB_UPDATES). Runs until killed.
using System.Net;
using System.Text;
using System.Text.Json;

namespace Melrotro.Stubs;

public static class LicenseServer
{
    public const string DefaultPrefix = "http://127.0.0.1:5077/";

    /// <summary>Starts listening on <paramref name="prefix"/> (ends in '/'); stop or close the
    /// returned listener to end it.</summary>
    public static HttpListener Start(string prefix, string? updatesFile)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        // Paths are read relative to the prefix's own path, as the client resolves them against
        // its base address.
        var schemeEnd = prefix.IndexOf("://", StringComparison.Ordinal) + 3;
        var root = prefix[prefix.IndexOf('/', schemeEnd)..];
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception e) when (e is HttpListenerException or ObjectDisposedException
                                              or InvalidOperationException) { return; }
                _ = Task.Run(() => Answer(context, root, updatesFile));
            }
        });
        return listener;
    }

    private static void Answer(HttpListenerContext context, string root, string? updatesFile)
    {
        var request = context.Request;
        var absolute = request.Url!.AbsolutePath;
        var path = absolute.StartsWith(root, StringComparison.Ordinal) ? absolute[root.Length..] : absolute;
        var (status, body) = (request.HttpMethod, path.TrimEnd('/')) switch
        {
            // 404 is what the client reads as Denied(NotFound); a request without a key is a 400,
            // Denied(Invalid). Never "valid": true.
            ("POST", "api/license/validate") => HasKey(request)
                ? (404, Json(new { valid = false, error = "license_not_found" }))
                : (400, Json(new { valid = false, error = "invalid_request" })),
            // 400 without dates is TrialStatus.Invalid: no trial is started, none is recorded.
            ("POST", "api/license/trial") => (400, Json(new { active = false, error = "trial_refused" })),
            // 400 is RecoverResult.InvalidEmail; "ok": true (Sent) is never given.
            ("POST", "api/license/recover") => (400, Json(new { ok = false, error = "recover_refused" })),
            ("GET", "api/updates") => Updates(updatesFile),
            _ => (404, Json(new { error = "not_found" })),
        };
        Console.WriteLine($"{request.HttpMethod} {absolute} -> {status}");
        var bytes = Encoding.UTF8.GetBytes(body);
        var response = context.Response;
        response.StatusCode = status;
        response.ContentType = "application/json; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
        response.Close();
    }

    private static bool HasKey(HttpListenerRequest request)
    {
        try
        {
            using var document = JsonDocument.Parse(request.InputStream);
            return document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("licenseKey", out var key)
                && key.ValueKind == JsonValueKind.String && key.GetString()!.Trim().Length > 0;
        }
        catch (JsonException) { return false; }
    }

    /// <summary>The file as it is now (read on every request), or 404 when there is none.</summary>
    private static (int, string) Updates(string? updatesFile) =>
        updatesFile is not null && File.Exists(updatesFile)
            ? (200, File.ReadAllText(updatesFile))
            : (404, Json(new { error = "no_update_feed" }));

    private static string Json(object value) => JsonSerializer.Serialize(value);

    public static void Main(string[] args)
    {
        var prefix = args.Length > 0 ? args[0] : DefaultPrefix;
        var updates = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("MELROTRO_STUB_UPDATES");
        using var listener = Start(prefix, string.IsNullOrWhiteSpace(updates) ? null : updates);
        Console.WriteLine($"Listening on {prefix} (updates: {updates ?? "none"})");
        Thread.Sleep(Timeout.Infinite);
    }
}
