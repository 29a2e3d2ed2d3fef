using System.Globalization;
using Melrotro.Core.Support;

namespace Melrotro.Core.Settings;

// The user's chosen language. System follows the system's language, falling back to English
public enum AppLanguage
{
    System,
    Portuguese,
    English,
    German,
    French,
    Spanish,
    Dutch
}

// The language of the copy itself: concrete, never System, falling back to English
public static class AppLanguageExtensions
{
    // Source of the system's language codes, replaceable
    public static Func<IReadOnlyList<string>> SystemLanguageCodes { get; set; }
        = static () => [CultureInfo.CurrentUICulture.Name];

    public static AppLanguage Resolved(this AppLanguage language)
    {
        if (language != AppLanguage.System)
        {
            return language;
        }

        return Match(SystemLanguageCodes());
    }

    // Only the first code counts: a supported one wins, everything else is English
    public static AppLanguage Match(IReadOnlyList<string> systemCodes)
    {
        // An empty list gives English. An unsupported first code also gives English, and later
        // codes are never tried.
        return systemCodes.Count > 0
            ? ForCode(systemCodes[0]) ?? AppLanguage.English
            : AppLanguage.English;
    }

    // Compares on the language subcode, so pt-PT falls into Portuguese too
    public static AppLanguage? ForCode(string code)
    {
        // Only the part before the first '-' or '_' is compared, so "pt_BR" and "pt-PT" both give
        // "pt". An empty code gives "", which matches nothing and returns null.
        string language = code.ToLowerInvariant().Split('-', '_')[0];

        return language switch
        {
            "pt" => AppLanguage.Portuguese,
            "en" => AppLanguage.English,
            "de" => AppLanguage.German,
            "fr" => AppLanguage.French,
            "es" => AppLanguage.Spanish,
            "nl" => AppLanguage.Dutch,
            _ => null
        };
    }

    public static string LocaleIdentifier(this AppLanguage language)
    {
        // System is resolved before matching, so English and any unmatched language share the
        // en_US arm.
        return language.Resolved() switch
        {
            AppLanguage.Portuguese => "pt_BR",
            AppLanguage.German => "de_DE",
            AppLanguage.French => "fr_FR",
            AppLanguage.Spanish => "es_ES",
            AppLanguage.Dutch => "nl_NL",
            _ => "en_US"
        };
    }

    // Pattern for the bar chart's day stamp: "17 mai", "17 de mai", "May 17"
    public static string DayStampFormat(this AppLanguage language)
    {
        return language.Resolved() switch
        {
            AppLanguage.Portuguese or AppLanguage.Spanish => "d 'de' MMM",
            AppLanguage.German => "d. MMM",
            AppLanguage.French or AppLanguage.Dutch => "d MMM",
            _ => "MMM d"
        };
    }

    public static bool IsPortuguese(this AppLanguage language)
    {
        return language.Resolved() == AppLanguage.Portuguese;
    }

    // Option names stay readable whatever is shown: only "System" is translated
    public static string MenuTitle(this AppLanguage language, AppLanguage shownIn)
    {
        // This switches on the raw value, not the resolved one, so System keeps its own entry.
        // Only that entry depends on shownIn. The default arm covers Dutch.
        return language switch
        {
            AppLanguage.System => Localization.Copy.Text("Seguir o sistema", "Follow system", shownIn),
            AppLanguage.Portuguese => "Português",
            AppLanguage.English => "English",
            AppLanguage.German => "Deutsch",
            AppLanguage.French => "Français",
            AppLanguage.Spanish => "Español",
            _ => "Nederlands"
        };
    }

    // Picks the text for the resolved language, English by default
    public static string Pick(this AppLanguage language, string portuguese, string english,
        string german, string french, string spanish, string dutch)
    {
        // Any value without its own arm, including an unknown enum value, falls back to the
        // English text.
        return language.Resolved() switch
        {
            AppLanguage.Portuguese => portuguese,
            AppLanguage.German => german,
            AppLanguage.French => french,
            AppLanguage.Spanish => spanish,
            AppLanguage.Dutch => dutch,
            _ => english
        };
    }
}

/// <summary>
/// Nickname defaults to empty, so records built without one still construct.
/// </summary>
public sealed record AccountPreference(string Id, bool Enabled, bool Muted, string Nickname = "");

// One cobrado-em-dobro window, minutes from midnight UTC
public sealed record PeakWindow(Guid Id, int StartMinutes, int EndMinutes);

// Rastreio de preco: padrao ligado, dias Seg-Sex, janelas
// 01:00-04:00 + 06:00-10:00 em UTC.
public sealed record DeepSeekSettings(bool ShowPricing, IReadOnlyList<int> PeakDays, IReadOnlyList<PeakWindow> Windows)
{
    /// <summary>
    /// Each access builds a new record. The window ids are fixed, so defaults from separate calls
    /// still carry the same ids. 60–240 is 01:00–04:00 and 360–600 is 06:00–10:00.
    /// </summary>
    public static DeepSeekSettings CurrentDefault => new(
        ShowPricing: true,
        PeakDays: [2, 3, 4, 5, 6],
        Windows:
        [
            new PeakWindow(Guid.Parse("00000000-0000-0000-0000-000000000001"), 60, 240),
            new PeakWindow(Guid.Parse("00000000-0000-0000-0000-000000000002"), 360, 600)
        ]);
}

// Leitura de uso local (padrao DESLIGADO): endereco de um daemon Ollama ja existente.
public sealed record OllamaSettings(bool Enabled, string Address, bool Measure)
{
    /// <summary>
    /// This port differs from 11434, the port in the default Address, so the two do not collide on
    /// one host.
    /// </summary>
    public const int ProxyPort = 11435;
    public static OllamaSettings Default { get; } = new(Enabled: false, Address: "http://127.0.0.1:11434",
        Measure: false);
}

// Leitura de uso local (padrao DESLIGADO), falando com a API local do LM Studio.
// Endereco e Token configuraveis; o token fica vazio por padrao.
public sealed record LMStudioSettings(bool Enabled, string Address, string Token)
{
    public static LMStudioSettings Default { get; } = new(Enabled: false,
        Address: "http://127.0.0.1:1234", Token: "");
}

// Endpoint generico definido pelo usuario.
public sealed record CustomEndpoint(Guid Id, string Name, string Address, string Token, bool Enabled)
{
    // Identidade estavel da conta: separada do nome justamente pois Name pode
    // ser renomeado sem tocar no identificador da conta salvo.
    [System.Text.Json.Serialization.JsonIgnore]
    public string AccountId => $"{ConnectionCatalog.EndpointPrefix}{Id.Swift()}";
}
