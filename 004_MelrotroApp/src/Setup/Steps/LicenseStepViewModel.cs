/*
 * Runs the license step of setup: activating a key, starting a trial, recovering by email and
 * opening the purchase page. Each command reads the UI language from the settings snapshot, awaits
 * the license service, then writes one message to StatusMessage. The text comes from LicenseCopy
 * when it returns non-null, and from a fixed Portuguese string otherwise.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.ViewModels;
using Melrotro.Core.License;
using Melrotro.Platform;

namespace Melrotro.App.Setup.Steps;

public sealed partial class LicenseStepViewModel : ObservableBase
{
    private readonly NotchServices services;

    [ObservableProperty]
    private string licenseKey = "";

    [ObservableProperty]
    private string statusMessage;

    [ObservableProperty]
    private bool isRecovering;

    [ObservableProperty]
    private string recoverEmail = "";

    public LicenseStepViewModel(NotchServices services)
    {
        this.services = services;
    }

    [RelayCommand]
    private async Task ActivateAsync()
    {
        // A blank key does nothing: the service is not called and the status is left unchanged.
        if (string.IsNullOrWhiteSpace(LicenseKey))
        {
            return;
        }

        // The language is read before the await, so the message follows the setting in effect at
        // the moment of the press.
        var language = services.Settings.Snapshot.Appearance.Language;
        // Stays on the UI thread after the await, because the bound status is set afterwards.
        LicenseValidation result =
            await services.License.ActivateAsync(LicenseKey.Trim()).ConfigureAwait(true);
        // Only Denied reaches LicenseCopy; any other result that is not Valid is reported as
        // server unavailable.
        StatusMessage = result is LicenseValidation.Valid
            ? "Licença ativada."
            : result is LicenseValidation.Denied d
                ? LicenseCopy.Validation(d, language) ?? "Licença inválida."
                : "Servidor indisponível.";
    }

    [RelayCommand]
    private async Task StartTrialAsync()
    {
        var language = services.Settings.Snapshot.Appearance.Language;
        TrialStatus result = await services.License.StartTrialAsync().ConfigureAwait(true);
        // Active and Expired get fixed messages; every other status goes to LicenseCopy, with
        // server unavailable as the fallback.
        StatusMessage = result is TrialStatus.Active
            ? "Teste iniciado por 72 h."
            : result is TrialStatus.Expired
                ? "Esse teste já expirou."
                : LicenseCopy.Trial(result, language) ?? "Servidor indisponível.";
    }

    [RelayCommand]
    private async Task RecoverAsync()
    {
        // The first press only reveals the email field and sends nothing; later presses submit the
        // email.
        if (!IsRecovering)
        {
            IsRecovering = true;
            return;
        }

        if (string.IsNullOrWhiteSpace(RecoverEmail))
        {
            return;
        }

        var language = services.Settings.Snapshot.Appearance.Language;
        RecoverResult result =
            await services.License.RecoverAsync(RecoverEmail.Trim()).ConfigureAwait(true);
        StatusMessage = LicenseCopy.Recovery(result, language) ?? "Verifique sua caixa de entrada.";
    }

    [RelayCommand]
    private void OpenPurchase() => services.Platform.Apps.OpenUrl(MelrotroLinks.Purchase);
}
