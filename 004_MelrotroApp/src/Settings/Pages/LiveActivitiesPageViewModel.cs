/*
 * Settings page for which live activities the island shows and which enabled account is pinned to
 * the notch. Each toggle's change handler hands Activities a with-expression that copies just that
 * one flag onto the activity settings record. Picking a pinned choice hands Island an update of
 * PinnedProviderId instead. Load reads the current Snapshot back into the toggles and rebuilds the
 * pinned list from the accounts.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Melrotro.App.Controls;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

/// <summary>Atividades ao vivo: quais alertas o Melrotro dá, mais qual conta ativada
/// fica fixada no notch.</summary>
public sealed partial class LiveActivitiesPageViewModel : SettingsPageViewModel
{
    public LiveActivitiesPageViewModel(NotchServices services) : base(services)
    {
        // The collection is created before Reload is called, so it already exists when Load clears
        // and refills it. Keeping one get-only instance lets bound lists keep their reference.
        PinnedChoices = new ObservableCollection<PinnedChoice>();
        Reload();
    }

    public override VectorMark? HeaderMark => VectorMark.Sparkles;
    public override string HeaderTint => "#9E5CF2";
    /// <summary>
    /// Text is given a Portuguese string and an English string for each label on the page.
    /// </summary>
    public override string HeaderTitle => Text("Atividades ao vivo", "Live Activities");
    public override string HeaderSubtitle => Text("O que a ilha fechada mostra enquanto algo acontece.", "What the closed island shows while something happens.");

    public ObservableCollection<PinnedChoice> PinnedChoices { get; }

    public string NowPlayingTitle => Text("Música", "Now Playing");
    public string LockScreenTitle => Text("Música na tela bloqueada (beta)", "Show music on the lock screen (beta)");
    public string FullCoverTitle => Text("Capa em tela cheia ao tocar no player", "Full-screen cover when the player is clicked");
    public string ChargingTitle => Text("Carga e bateria baixa", "Charging and low battery");
    public string MicrophoneTitle => Text("Microfone em uso", "Microphone in use");
    public string FocusTitle => Text("Foco / Não perturbe", "Focus / Do Not Disturb");
    public string DownloadsTitle => Text("Downloads concluídos", "Finished downloads");
    public string ScreenshotsTitle => Text("Capturas na bandeja", "Screenshots go to the shelf");
    public string BluetoothTitle => Text("Bluetooth", "Bluetooth devices");
    public string PinnedTitle => Text("Uso de IA no notch", "AI usage in the notch");
    public string WeatherNote => Text("O clima na tela bloqueada usa sua localização aproximada. Dados: MET Norway (CC BY 4.0).",
        "Weather on the lock screen uses your approximate location. Data: MET Norway (CC BY 4.0).");

    [ObservableProperty] private bool nowPlaying;
    /// <summary>
    /// Each handler changes only its own flag through the record copy, so the other activity
    /// settings keep their values.
    /// </summary>
    partial void OnNowPlayingChanged(bool value) => Activities(a => a with { NowPlaying = value });

    [ObservableProperty] private bool lockScreenMusic;
    partial void OnLockScreenMusicChanged(bool value) => Activities(a => a with { LockScreenMusic = value });

    [ObservableProperty] private bool lockScreenFullCover;
    partial void OnLockScreenFullCoverChanged(bool value) => Activities(a => a with { LockScreenFullCover = value });

    [ObservableProperty] private bool charging;
    partial void OnChargingChanged(bool value) => Activities(a => a with { Charging = value });

    [ObservableProperty] private bool microphone;
    partial void OnMicrophoneChanged(bool value) => Activities(a => a with { Microphone = value });

    [ObservableProperty] private bool focus;
    partial void OnFocusChanged(bool value) => Activities(a => a with { Focus = value });

    [ObservableProperty] private bool downloads;
    partial void OnDownloadsChanged(bool value) => Activities(a => a with { Downloads = value });

    [ObservableProperty] private bool screenshots;
    partial void OnScreenshotsChanged(bool value) => Activities(a => a with { Screenshots = value });

    [ObservableProperty] private bool bluetooth;
    partial void OnBluetoothChanged(bool value) => Activities(a => a with { Bluetooth = value });

    [ObservableProperty] private PinnedChoice? pinned;
    partial void OnPinnedChanged(PinnedChoice? value)
    {
        // A null Pinned, as can happen while the list is being rebuilt, changes nothing. The
        // "None" entry is a real choice whose Id is null, so picking it sets PinnedProviderId to
        // null.
        if (value is not null) Island(island => island with { PinnedProviderId = value.Id });
    }

    /// <summary>
    /// Assigning each property raises its On...Changed handler; Load runs suppressed, so the
    /// loaded values are not written back into the activity settings.
    /// </summary>
    protected override void Load()
    {
        var settings = Snapshot;
        var activities = settings.Island.Activities;
        NowPlaying = activities.NowPlaying;
        LockScreenMusic = activities.LockScreenMusic;
        LockScreenFullCover = activities.LockScreenFullCover;
        Charging = activities.Charging;
        Microphone = activities.Microphone;
        Focus = activities.Focus;
        Downloads = activities.Downloads;
        Screenshots = activities.Screenshots;
        Bluetooth = activities.Bluetooth;

        PinnedChoices.Clear();
        // "None" is always at index 0 with a null Id, so it is both the way to unpin and the
        // fallback below.
        PinnedChoices.Add(new PinnedChoice(null, Text("Nenhum", "None")));
        // Disabled accounts are left out, so they cannot be picked as the pinned provider.
        foreach (var account in settings.Accounts.Where(a => a.Enabled))
        {
            // A null or empty nickname falls back to the catalog title looked up by the account
            // Id.
            var title = string.IsNullOrEmpty(account.Nickname)
                ? ConnectionCatalog.Title(account.Id)
                : account.Nickname;
            PinnedChoices.Add(new PinnedChoice(account.Id, title));
        }
        // A stored null id matches "None", because null == null. An id with no matching enabled
        // account also falls back to "None".
        Pinned = PinnedChoices.FirstOrDefault(choice => choice.Id == settings.Island.PinnedProviderId)
                 ?? PinnedChoices[0];
    }

    /// <summary>
    /// As a record, PinnedChoice compares by Id and Title, so entries built from the same account
    /// are equal.
    /// </summary>
    public sealed record PinnedChoice(string? Id, string Title);
}
