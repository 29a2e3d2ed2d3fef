/*
 * Shows and edits the notification group of the app settings: session-end peeks and sounds, limit
 * alerts, reset notices and notification access. The constructor builds the peek-length selector,
 * then calls Reload, which runs Load with writes suppressed so stored values are copied into the
 * bound properties without being saved again. After that, each change to a property or to the peek
 * selector passes through its OnXChanged hook or OnPeekChosen into Notifications, which replaces
 * one field of the NotificationSettings record through the base Update. Preview and play commands
 * only show toasts or play sounds and never touch settings.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.Services.Sound;
using Melrotro.Core.Settings;
using Melrotro.Core.Support;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

/// <summary>What Melrotro says about a session that finishes, what alerts it gives about
/// a usage limit, and what it plays while doing it.</summary>
public sealed partial class NotificationsPageViewModel : SettingsPageViewModel
{
    /// <summary>
    /// Text picks the Portuguese or English string from the language in the current snapshot each
    /// time the property is read.
    /// </summary>
    public override string HeaderTitle => Text("Notificações", "Notifications");
    public override string HeaderSubtitle => Text("O que o Melrotro avisa, e quando.", "What Melrotro tells you, and when.");

    /// <summary>
    /// The list is static and shared by every instance, and it feeds the sound pickers that bind to
    /// the DoneSound, WaitingSound and ResetSound strings.
    /// </summary>
    public static IReadOnlyList<string> Sounds => SystemSounds.Names;

    /// <summary>
    /// The base constructor has already subscribed to the store's Changed event before this body
    /// runs, so later store pushes reload this page on the UI thread.
    /// </summary>
    public NotificationsPageViewModel(NotchServices services) : base(services)
    {
        // Peeks must exist before Reload, because Load shows the stored length on it.
        Peeks = new SegmentOptions<SessionPeek>([SessionPeek.Three, SessionPeek.Five, SessionPeek.Ten],
            Snapshot.Notifications.PeekSeconds, PeekTitle, OnPeekChosen);
        // This call is direct rather than posted, so the page is filled before it is bound, and
        // the suppress flag stops the initial assignments from writing back to the store.
        Reload();
    }

    /// <summary>
    /// The peek length has no generated property; its choice is reported through OnPeekChosen
    /// instead.
    /// </summary>
    public SegmentOptions<SessionPeek> Peeks { get; }

    /// <summary>
    /// Each ObservableProperty field gets a generated property whose setter calls the matching
    /// OnXChanged hook below.
    /// </summary>
    [ObservableProperty] private bool peekOnSessionEnd;
    [ObservableProperty] private bool playSessionSound;
    /// <summary>
    /// The empty string holds only until Load copies the stored sound name in, which happens during
    /// construction.
    /// </summary>
    [ObservableProperty] private string doneSound = "";
    [ObservableProperty] private string waitingSound = "";

    /// <summary>
    /// These two control whether the limit cards are shown, and they are saved through
    /// OnSessionLimitChanged and OnWeeklyLimitChanged.
    /// </summary>
    [ObservableProperty] private bool sessionLimit;
    [ObservableProperty] private bool weeklyLimit;

    [ObservableProperty] private bool resetFromNotch;
    [ObservableProperty] private bool playResetSound;
    [ObservableProperty] private string resetSound = "";

    public string EndSection => Text("Quando uma sessão termina", "When a session ends");
    public string LimitSection => Text("Quando um limite é atingido", "When a limit is reached");
    public string ResetSection => Text("Quando um limite renova", "When a limit resets");
    public string AlertsSection => Text("Alertas de limite", "Limit alerts");

    // ── Finished sessions ───────────────────────────────────────────────────
    public string PeekTitleText => Text("Abrir o notch por um instante", "Open the notch for a moment");
    public string ForTitle => Text("Por", "For");
    public string PeekNote => Text("Tempo suficiente para ler o nome da sessão e alcançá-la.", "Long enough to read the session name and reach it.");
    public string PlaySoundTitle => Text("Tocar um som", "Play a sound");
    public string DoneTitle => Text("Concluído", "Done");
    public string WaitingTitle => Text("Aguardando você", "Waiting for you");
    public string EndNote => Text("O Melrotro percebe quando o processo do Claude ou do Codex encerra, e quando ele fica parado esperando você. O clique no notch traz o app da sessão para a frente.", "Melrotro notices when the Claude or Codex process exits, and when it sits idle waiting for you. Clicking the notch brings that session's app forward.");

    // ── Limit alerts ────────────────────────────────────────────────────────
    public string SessionLimitTitle => Text("Mostrar aviso do limite da sessão", "Show notification for session limit");
    public string WeeklyLimitTitle => Text("Mostrar aviso do limite semanal", "Show notification for weekly limit");
    public string PreviewSessionTitle => Text("Prévia do alerta de sessão", "Preview session limit alert");
    public string PreviewWeeklyTitle => Text("Prévia do alerta semanal", "Preview weekly limit alert");
    public string LimitNote => Text("Mostra um cartão saindo da lateral do notch quando a sessão ou a cota semanal de um provedor chega ao limite.", "Displays a notification card from the side of the notch when a provider's session or weekly usage limit is reached.");

    // ── Resets ──────────────────────────────────────────────────────────────
    public string ResetFromNotchTitle => Text("Mostrar aviso a partir do notch", "Show notification from notch");
    public string ResetSoundTitle => Text("Som de renovação", "Reset sound");
    public string PreviewResetTitle => Text("Prévia do aviso", "Preview notification");
    public string ResetNote => Text("Mostra um cartão saindo da lateral do notch quando a cota de um provedor renova.", "Displays a notification card from the side of the notch when a provider's usage limit resets.");

    // ── Per-provider alerts ─────────────────────────────────────────────────
    public string AlertsNote => Text("Uma notificação do sistema no momento em que o limite principal cruza 80%, e de novo em 100% — uma vez por cruzamento, e de novo só depois que a janela vira. Cale um pelo sino ao lado da linha em Contas.", "A system notification the moment a provider's headline limit crosses 80%, and again at 100% — once per crossing, and again only after the window rolls over. Mute one from the bell beside its row in Accounts.");

    // ── Notification access ─────────────────────────────────────────────────
    public string AccessTitle => Text("Permitir acesso às notificações", "Allow notification access");
    /// <summary>
    /// This holds the status line about notification access. Load fills it from the platform's
    /// current state, and GrantAccessAsync replaces it with the answer to a new request.
    /// </summary>
    [ObservableProperty] private string accessLine = "";

    /// <summary>Asks the platform for access to the system's notifications and says what it answered.</summary>
    [RelayCommand]
    private async Task GrantAccessAsync() => AccessLine = AccessText(await Services.Platform.Notifications.RequestAccessAsync());

    /// <summary>
    /// Only Granted and Unsupported get their own message; every other Access value falls to the
    /// generic no-access line.
    /// </summary>
    private string AccessText(Access access) => access switch
    {
        Access.Granted => Text("Acesso às notificações concedido.", "Notification access granted."),
        Access.Unsupported => Text("Este sistema não deixa o Melrotro ler as notificações.", "This system does not let Melrotro read notifications."),
        _ => Text("Sem acesso às notificações.", "No access to notifications."),
    };

    // ── Sound previews ──────────────────────────────────────────────────────
    [RelayCommand] private void PlayDone() => SoundPreview.Play(DoneSound);
    /// <summary>
    /// These commands play the currently selected sound name, which may not have been saved yet if
    /// a reload is pending.
    /// </summary>
    [RelayCommand] private void PlayWaiting() => SoundPreview.Play(WaitingSound);
    [RelayCommand] private void PlayReset() => SoundPreview.Play(ResetSound);

    // ── Notification previews ───────────────────────────────────────────────
    [RelayCommand] private void PreviewSession() => Preview(Text("Limite da sessão atingido", "Session limit reached"), Text("A cota da sessão de um provedor chegou ao limite.", "A provider's session quota has reached its limit."), DoneSound);
    [RelayCommand] private void PreviewWeekly() => Preview(Text("Limite semanal atingido", "Weekly limit reached"), Text("A cota semanal de um provedor chegou ao limite.", "A provider's weekly quota has reached its limit."), DoneSound);
    [RelayCommand] private void PreviewReset() => Preview(Text("Limite renovado", "Limit reset"), Text("A cota de um provedor renovou.", "A provider's quota has reset."), ResetSound);

    protected override void Load()
    {
        // Reading the snapshot once means every field comes from the same settings record, even if
        // the store changes partway through.
        var notifications = Snapshot.Notifications;
        PeekOnSessionEnd = notifications.PeekOnSessionEnd; PlaySessionSound = notifications.PlaySessionSound; DoneSound = notifications.DoneSound; WaitingSound = notifications.WaitingSound;
        SessionLimit = notifications.SessionLimit; WeeklyLimit = notifications.WeeklyLimit;
        ResetFromNotch = notifications.ResetFromNotch; PlayResetSound = notifications.PlayResetSound; ResetSound = notifications.ResetSound;
        // The selector is told the stored length directly, because its selection is not tied to a
        // generated property.
        Peeks.Show(notifications.PeekSeconds);
        // This reads the access state without asking for it, so opening the page never triggers a
        // permission request.
        AccessLine = AccessText(Services.Platform.Notifications.Access);
    }

    /// <summary>
    /// Each hook rewrites only its own field with a record `with` copy, so other notification
    /// fields keep their stored values. While a reload is running, Update ignores the change.
    /// </summary>
    partial void OnPeekOnSessionEndChanged(bool value) => Notifications(n => n with { PeekOnSessionEnd = value });
    partial void OnPlaySessionSoundChanged(bool value) => Notifications(n => n with { PlaySessionSound = value });
    partial void OnDoneSoundChanged(string value) => Notifications(n => n with { DoneSound = value });
    partial void OnWaitingSoundChanged(string value) => Notifications(n => n with { WaitingSound = value });
    partial void OnSessionLimitChanged(bool value) => Notifications(n => n with { SessionLimit = value });
    partial void OnWeeklyLimitChanged(bool value) => Notifications(n => n with { WeeklyLimit = value });
    partial void OnResetFromNotchChanged(bool value) => Notifications(n => n with { ResetFromNotch = value });
    partial void OnPlayResetSoundChanged(bool value) => Notifications(n => n with { PlayResetSound = value });
    partial void OnResetSoundChanged(string value) => Notifications(n => n with { ResetSound = value });

    /// <summary>
    /// This works the same way as the property hooks, so a peek chosen during a reload is not saved
    /// either.
    /// </summary>
    private void OnPeekChosen(SessionPeek value) => Notifications(n => n with { PeekSeconds = value });

    /// <summary>
    /// The sound is passed to the toast and is also played through SoundPreview.
    /// </summary>
    private void Preview(string title, string body, string sound)
    {
        Services.Platform.Toast.Show(title, body, sound);
        SoundPreview.Play(sound);
    }

    /// <summary>
    /// The peek enum's integer value is formatted in the current culture and passed as filling for
    /// the %@ mark in the localized string.
    /// </summary>
    private string PeekTitle(SessionPeek peek) => Text("%@ segundos", "%@ seconds", ((int)peek).ToString(System.Globalization.CultureInfo.CurrentCulture));
}
