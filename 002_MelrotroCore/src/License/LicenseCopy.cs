/*
 * Turns license validation, key recovery and trial outcomes into the text the license screens
 * show, passing a Portuguese and an English wording with the caller's language to Copy.Text. A
 * null result means there is nothing to show. Cases no switch arm names fall back to the shared
 * could-not-reach-server message.
 */
using Melrotro.Core.Localization;
using Melrotro.Core.Settings;

namespace Melrotro.Core.License;

// Every line the license screens print, so wording lives in one pure place.
public static class LicenseCopy
{
    /// <summary>
    /// Denied results get wording chosen by their reason, Valid gets null, and any other
    /// LicenseValidation case reads as a connection failure.
    /// </summary>
    public static string? Validation(LicenseValidation result, AppLanguage language)
    {
        return result switch
        {
            LicenseValidation.Denied { Reason: var reason } => Message(reason, language),
            LicenseValidation.Valid => null,
            _ => Unreachable(language),
        };
    }

    /// <summary>
    /// Never returns null, and the Sent wording does not confirm that the address actually holds a
    /// license.
    /// </summary>
    public static string Recovery(RecoverResult result, AppLanguage language)
    {
        return result switch
        {
            RecoverResult.Sent => Copy.Text(
                "Se houver uma licença nesse e-mail, a chave já foi enviada.",
                "If a license exists for that email, the key is on its way.",
                language
            ),
            RecoverResult.InvalidEmail => Copy.Text(
                "Digite um e-mail válido.",
                "Enter a valid email address.",
                language
            ),
            _ => Unreachable(language),
        };
    }

    /// <summary>
    /// Active yields null, while Unreachable has no arm of its own and reaches the
    /// connection-failure text through the default arm.
    /// </summary>
    public static string? Trial(TrialStatus result, AppLanguage language)
    {
        return result switch
        {
            TrialStatus.Active => null,
            TrialStatus.Expired => Copy.Text("O trial de 72 horas terminou.", "The 72-hour trial has ended.", language),
            TrialStatus.RateLimited => Copy.Text(
                "Muitas tentativas. Tente de novo em uma hora.",
                "Too many attempts. Try again in an hour.",
                language
            ),
            TrialStatus.Invalid => Copy.Text("Não foi possível iniciar o trial.", "Could not start the trial.", language),
            _ => Unreachable(language),
        };
    }

    /// <summary>
    /// Shared default arm of every switch here.
    /// </summary>
    private static string Unreachable(AppLanguage language)
    {
        return Copy.Text("Não foi possível falar com o servidor. Tente de novo.",
            "Could not reach the server. Try again.",
            language
        );
    }

    /// <summary>
    /// NotFound, Canceled and DeviceLimit get their own wording; any other denial shows the
    /// key-format hint, so a new reason needs its own arm to avoid that.
    /// </summary>
    private static string Message(LicenseDenial denial, AppLanguage language)
    {
        return denial switch
        {
            LicenseDenial.NotFound => Copy.Text("Chave não encontrada.", "License key not found.", language),
            LicenseDenial.Canceled => Copy.Text("Essa licença foi cancelada.", "This license was canceled.", language),
            LicenseDenial.DeviceLimit => Copy.Text("Essa licença já está em 3 dispositivos.",
                "This license is already on 3 devices.",
                language
            ),
            _ => Copy.Text("Digite uma chave no formato XXXX-XXXX-XXXX-XXXX.",
                "Enter a key in the form XXXX-XXXX-XXXX-XXXX.",
                language
            ),
        };
    }
}
