using CommunityToolkit.Mvvm.Input;
using Melrotro.Core.Settings;
using System;
using System.Collections.Generic;

namespace Melrotro.App.Settings.Pages;

/// <summary>
/// "Notifications" body — the session end-summary notch pill (#115) and for which
/// outcomes it shows, the end sounds with their preview buttons, and the session-limit
/// notch pills (#41, 5h window / weekly) with their previews and reset options.
/// </summary>
public sealed class NotificationsPageViewModel
{
    private readonly SettingsStore _store;

    /// <summary>
    /// The list is shared by both sound pickers, so a value that is not in it cannot be chosen from
    /// the view.
    /// </summary>
    public static IReadOnlyList<string> Sounds => SettingsSoundStore.SupportedSounds;

    public NotificationsPageViewModel(SettingsStore store, PreviewCoordinator preview)
    {
        _store = store;
        // The previews show the final session-limit and weekly-limit pills through
        // App.ShowPreview. The argument the callback receives is ignored.
        PreviewSessionCommand = new RelayCommand(
            () => App.ShowPreview(_ => Surface.PreviewSessionLimitFinal()));
        PreviewWeeklyCommand = new RelayCommand(
            () => App.ShowPreview(_ => Surface.PreviewWeeklyLimitFinal()));
        // Both players use the same probe text and differ only in which stored sound they read.
        // They are read lazily, so changing the picker updates the preview.
        PlayDoneCommand = NotificationsLoopers.StandardPlayer(
            () => Melrotro.Core.SoundCues.SoundProbeText,
            () => _store.DoneSound);
        PlayWaitingCommand = NotificationsLoopers.StandardPlayer(
            () => Melrotro.Core.SoundCues.SoundProbeText,
            () => _store.WaitingSound);
    }

    public string HeaderTitle => SettingsLoc.Get(SettingsKeys.NotificationsHeaderTitle);
    public string HeaderSubtitle => SettingsLoc.Get(SettingsKeys.NotificationsHeaderSubtitle);
    public string EndSection => SettingsLoc.Get(SettingsKeys.NotificationsEndSection);

    // #145: the pill label, shared with the Notch Peek surface.
    public string PeekTitleText => SettingsLoc.Get(SettingsKeys.NotchPeekTitle);

    public bool PeekOnSessionEnd { get => _store.PeekOnSessionEnd; set => _store.PeekOnSessionEnd = value; }
    public string ForTitle => SettingsLoc.Get(SettingsKeys.NotchPeekForTitle);
    /// <summary>
    /// Peeks starts at SessionPeek.Success, and its options come from
    /// DeveloperSegmentValues.Configure.
    /// </summary>
    public SegmentOptions<SessionPeek> Peeks { get; } = new(SessionPeek.Success, DeveloperSegmentValues.Configure);
    /// <summary>
    /// A period is appended to the localised pill text to form the note.
    /// </summary>
    public string PeekNote => $"{SettingsLoc.Get("NotchPeekPill")}.";

    public bool PlaySessionSound { get => _store.PlaySessionEndSound; set => _store.PlaySessionEndSound = value; }
    public string PlaySoundTitle => SettingsLoc.Get(SettingsKeys.NotificationsPlaySoundTitle);

    // #143: one sound per event type — session done and waiting, each previewed
    // with the shared probe text.
    public string DoneTitle => SettingsLoc.Get(DeveloperSoundCues.DonePreviewKey);
    public string DoneSound
    {
        get => _store.DoneSound;
        set => _store.DoneSound = value;
    }
    public IRelayCommand PlayDoneCommand { get; }

    public string WaitingTitle => SettingsLoc.Get(DeveloperSoundCues.WaitingPreviewKey);
    public string WaitingSound
    {
        get => _store.WaitingSound;
        set => _store.WaitingSound = value;
    }
    public IRelayCommand PlayWaitingCommand { get; }

    public string EndNote => SettingsLoc.Get(SettingsKeys.NotificationsSoundNote);

    // #41: session-limit notch pills.
    public string LimitSection => SettingsLoc.Get(SettingsKeys.NotificationsLimitSection);
    public string SessionLimitTitle => SettingsLoc.Get(SettingsKeys.CodexLimitSessionNotchTitle);
    public bool SessionLimit { get => _store.CodexLimitNotchSession; set => _store.CodexLimitNotchSession = value; }
    public string WeeklyLimitTitle => SettingsLoc.Get(SettingsKeys.CodexLimitWeeklyNotchTitle);
    public bool WeeklyLimit { get => _store.CodexLimitNotchWeekly; set => _store.CodexLimitNotchWeekly = value; }

    public string PreviewSessionTitle => SettingsLoc.Get(SettingsKeys.CodexLimitPreview5h);
    public IRelayCommand PreviewSessionCommand { get; }
    public string PreviewWeeklyTitle => SettingsLoc.Get(SettingsKeys.CodexLimitPreviewWeekly);
    public IRelayCommand PreviewWeeklyCommand { get; }
    public string LimitNote => SettingsLoc.Get(SettingsKeys.NotificationsLimitNote);
    public string ResetSection => SettingsLoc.Get(SettingsKeys.NotificationsResetSection);
    public string ResetFromNotchTitle => SettingsLoc.Get(SettingsKeys.CodexLimitResetFromNotch);
    public bool ResetFromNotch { get => _store.CodexLimitResetFromNotch; set => _store.CodexLimitResetFromNotch = value; }
    /// <summary>
    /// This switch has no title property on this page.
    /// </summary>
    public bool PlayResetSound { get => _store.CodexLimitPlayResetSound; set => _store.CodexLimitPlayResetSound = value; }
}

static file class NotificationsLoopers
{
    // The per-sound preview player: toggles playback of the configured sound with the cue text.
    public static IRelayCommand StandardPlayer(Func<string> cueText, Func<string> sound) =>
        new RelayCommand(() => SettingsLoops.TogglePreview(sound, name => SettingsLoops.CuePreview(Melrotro.Core.SoundCues.To(name), cueText, sound), name => SettingsLoops.CuePreview(null, cueText, sound)));
}
