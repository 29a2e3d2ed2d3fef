/*
 * Shows the current track during setup and lets the user turn the now-playing activity on or off.
 * The constructor seeds the toggle through the backing field, so no settings write happens at
 * startup. It then reads the current media and reads it again on each media Changed event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Melrotro.App.ViewModels;
using Melrotro.Core.Island;
using Melrotro.Platform;

namespace Melrotro.App.Setup.Steps;

public sealed partial class MusicStepViewModel : ObservableBase
{
    private readonly NotchServices services;

    [ObservableProperty]
    private bool integrationEnabled;

    [ObservableProperty]
    private string? trackTitle;

    [ObservableProperty]
    private string? trackArtist;

    public MusicStepViewModel(NotchServices services)
    {
        this.services = services;
        integrationEnabled = services.Settings.Snapshot.Island.Activities.NowPlaying;
        Refresh();
        services.Platform.Media.Changed +=
            (_, _) => Refresh();
    }

    public bool HasTrack => !string.IsNullOrWhiteSpace(TrackTitle);

    private void Refresh()
    {
        NowPlaying? track = services.Platform.Media.Current;
        TrackTitle = track?.Title;
        TrackArtist = track?.Artist;
        // HasTrack is computed, so its change is raised by hand after TrackTitle is set.
        OnPropertyChanged(nameof(HasTrack));
    }

    partial void OnIntegrationEnabledChanged(bool value)
    {
        // Only the NowPlaying flag is replaced; every other setting is carried over by the nested
        // with copies.
        services.Settings.Update(
            settings => settings with
            {
                Island = settings.Island with
                {
                    Activities = settings.Island.Activities with { NowPlaying = value },
                },
            });
    }
}
