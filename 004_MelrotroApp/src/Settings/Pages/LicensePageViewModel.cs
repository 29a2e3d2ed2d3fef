/*
 * Shows the license state and runs the license actions: activating a key, starting a trial,
 * recovering a key by email and opening the purchase page. Reflect copies the license store's
 * state into the bound properties, and it runs on three triggers: the store's Changed event, a
 * one-second timer that keeps the trial countdown current, and the end of each activate or trial
 * call. The async commands share the Busy flag, so a second action is ignored while one is still
 * running. Say sets the one status line shown under the controls and marks whether it is an error.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.Controls;
using Melrotro.Core.License;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

/// <summary>
/// <b>Licença</b> — trial, compra e a chave deste PC.
/// </summary>
public sealed partial class LicensePageViewModel : SettingsPageViewModel
{
    /// <summary>
    /// Ticks once a second so the trial countdown and status stay current without any user action.
    /// </summary>
    private readonly DispatcherTimer clock;
    [ObservableProperty]
    private bool _busy;

    [ObservableProperty]
    private string _licenseKey = "";
    [ObservableProperty]
    private string _recoverEmail = "";
    [ObservableProperty]
    private string _statusMessage = "";
    [ObservableProperty]
    private bool _messageIsError = true;

    [ObservableProperty]
    private string _statusTitle = "";
    [ObservableProperty]
    private bool _statusIsGood;
    [ObservableProperty]
    private string _countdown = "";
    [ObservableProperty]
    private bool _hasLicense;
    [ObservableProperty]
    private string _maskedKey = "";
    [ObservableProperty]
    private bool _canActivate;

    public LicensePageViewModel(NotchServices services) : base(services)
    {
        // Changed may be raised off the UI thread, so Reflect is posted to the UI dispatcher
        // before it touches bound properties.
        services.License.Changed += (_, _) => Dispatcher.UIThread.Post(Reflect);
        clock = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (_, _) => Reflect());
        clock.Start();
        Reload();
        Reflect();
    }

    public override string? HeaderTitle => Text("Licença", "License");
    public override string? HeaderSubtitle => Text(
        "Trial, compra e a chave deste PC.", "Trial, purchase, and the key on this PC.");

    public string ActivateLabel => Text("Ativar", "Activate");
    public string PurchaseTitle => Text("Comprar", "Purchase");
    public string KeyPrompt => Text("Chave de licença", "License Key");
    public string ActivateTitle => Text("Ativar licença", "Activate License");
    public string TrialTitle => Text("Iniciar teste", "Start trial");

    public string RecoverSection => Text("Perdeu a licença?", "Lost your license?");
    public string RecoverPrompt => Text("seu@email.com", "you@email.com");
    public string RecoverTitle => Text("Recuperar por email", "Recover by email");

    public string DeviceLine => Text("Dispositivo: %@", "Device: %@", Services.Platform.Device.Name);

    // ---------------------------------------------------------------- Comandos

    [RelayCommand]
    private async Task ActivateAsync()
    {
        // A key that NormalizeKey rejects is dropped without a message; the same test drives
        // CanActivate, so the button is normally disabled then.
        if (Busy || LicenseInput.NormalizeKey(LicenseKey) is null) return;
        Busy = true;
        try
        {
            // ConfigureAwait(true) resumes on the UI context, so the property writes after the
            // await stay on the UI thread.
            var result = await Services.License.ActivateAsync(LicenseKey.Trim()).ConfigureAwait(true);
            if (result is LicenseValidation.Valid)
            {
                // Clearing the input also runs OnLicenseKeyChanged, which turns CanActivate off.
                LicenseKey = "";
                Say("");
                return;
            }
            // Validation returns null for results it has no text for, and the generic
            // invalid-license text is shown instead.
            Say(LicenseCopy.Validation(result, Language) ??
                Text("Licença inválida.", "Invalid license."), isError: true);
        }
        finally
        {
            Busy = false;
            Reflect();
        }
    }

    [RelayCommand]
    private async Task StartTrialAsync()
    {
        if (Busy) return;
        Busy = true;
        try
        {
            var result = await Services.License.StartTrialAsync().ConfigureAwait(true);
            // Any result other than an active trial is shown as an error, and a result with no
            // copy leaves the status line empty.
            Say(LicenseCopy.Trial(result, Language) ?? "", isError: result is not TrialStatus.Active);
        }
        finally
        {
            Busy = false;
            Reflect();
        }
    }

    [RelayCommand]
    private async Task RecoverAsync()
    {
        // A blank or whitespace-only email does nothing, and surrounding spaces are trimmed before
        // sending.
        if (Busy || string.IsNullOrWhiteSpace(RecoverEmail)) return;
        Busy = true;
        try
        {
            var result = await Services.License.RecoverAsync(RecoverEmail.Trim()).ConfigureAwait(true);
            // The recovery result is always shown as a non-error message, and the license state is
            // not refreshed afterwards.
            Say(LicenseCopy.Recovery(result, Language));
        }
        finally
        {
            Busy = false;
        }
    }

    [RelayCommand]
    private void OpenPurchase() => Services.Platform.Apps.OpenUrl(MelrotroLinks.Purchase);

    // ---------------------------------------------------------------- Estado

    protected override void Load() => Reflect();

    private void Reflect()
    {
        var store = Services.License;
        // One captured instant is used for both the trial-running check and the remaining time, so
        // the title and countdown agree.
        var now = DateTimeOffset.Now;
        HasLicense = store.HasActiveLicense;
        MaskedKey = store.LicenseKey is { } key ? LicenseInput.Mask(key) : "";

        // The checks run in priority order: an active license wins over a running trial, a trial
        // that was started but is no longer running shows as ended, and a trial never started
        // shows as inactive.
        if (HasLicense)
        {
            StatusTitle = Text("Ativa", "Active");
            StatusIsGood = true;
        }
        else if (store.IsTrialRunning(now))
        {
            StatusTitle = "Trial";
            StatusIsGood = true;
        }
        else if (store.TrialStartedAt is not null)
        {
            StatusTitle = Text("Trial encerrado", "Trial ended");
            StatusIsGood = false;
        }
        else
        {
            StatusTitle = Text("Inativa", "Inactive");
            StatusIsGood = false;
        }

        // The countdown shows only when there is no license and the store reports time remaining;
        // otherwise it is empty.
        Countdown = !HasLicense && store.TrialRemaining(now) is { } remaining
            ? LicenseInput.Countdown(remaining) : "";
    }

    partial void OnLicenseKeyChanged(string value) =>
        CanActivate = LicenseInput.NormalizeKey(value) is not null;

    private void Say(string message, bool isError = false)
    {
        StatusMessage = message;
        MessageIsError = isError;
    }
}
