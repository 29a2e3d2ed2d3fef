using System.Net.Http;
using System.Text.Json;
using Melrotro.Core.License;
using Melrotro.Core.Localization;
using Melrotro.Core.Settings;

namespace Melrotro.App.Settings;

/// <summary>
/// The update check against <see cref="MelrotroLinks.Updates"/>, which answers
/// <c>{"version":"1.2.3"}</c> with the newest release.
/// </summary>
public static class UpdateCheck
{
    private static readonly HttpClient Http = new();

    /// <summary>What the check found: the line to show, and the newer release's version when
    /// there is one to download (else null).</summary>
    public sealed record Result(string Message, string? NewerVersion);

    public static async Task<Result> RunAsync(string current, AppLanguage language)
    {
        try
        {
            var json = await Http.GetStringAsync(MelrotroLinks.Updates).ConfigureAwait(false);
            using var document = JsonDocument.Parse(json);
            var latest = document.RootElement.GetProperty("version").GetString() ?? "";
            return Version.TryParse(latest, out var offered) && Version.TryParse(current, out var running) && offered > running
                ? new Result(Copy.Text("A versão %@ está disponível.", "Version %@ is available.", language, latest), latest)
                : new Result(Copy.Text("O Melrotro está atualizado.", "Melrotro is up to date.", language), null);
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or JsonException
                                              or KeyNotFoundException or InvalidOperationException)
        {
            return new Result(Copy.Text("Não foi possível verificar atualizações.", "Couldn't check for updates.", language), null);
        }
    }
}
