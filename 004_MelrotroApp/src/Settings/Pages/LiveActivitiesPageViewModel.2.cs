using Melrotro.Core;
using System.Linq;

namespace Melrotro.App.Settings.Pages;

/// <summary>
/// "Live activities" body — Focus / Downloads / Screenshots / Bluetooth rows
/// (each on/off) plus the pinned-result choice (Active session / Weather / Battery).
/// </summary>
public sealed class LiveActivitiesPageViewModel
{
    private readonly SettingsStore _store;
    public LiveActivitiesPageViewModel(SettingsStore store, PreviewCoordinator preview)
    {
        _store = store;
        // The order here is the display order, and the first entry is also the fallback for Pinned
        // when the stored value matches no row.
        PinnedChoices = new System.Collections.ObjectModel.ObservableCollection<PinnedChoice>
        {
            new() { Title = SettingsLoc.Get(SettingsKeys.LiveActivitiesPinnedActive), PinnedLiveActivity = PinnedLiveActivity.ActiveSession },
            new() { Title = SettingsLoc.Get(SettingsKeys.LiveActivitiesPinnedWeather), PinnedLiveActivity = PinnedLiveActivity.Weather },
            new() { Title = SettingsLoc.Get(SettingsKeys.LiveActivitiesPinnedBattery), PinnedLiveActivity = PinnedLiveActivity.Battery },
        };
    }

    public string FocusTitle => SettingsLoc.Get(SettingsKeys.LiveActivitiesFocusTitle);
    /// <summary>
    /// Each toggle writes through SetPresence instead of a plain setter, so every presence flag
    /// goes through the store's single update path.
    /// </summary>
    public bool Focus { get => _store.Focus; set => _store.SetPresence(presence => presence.Focus = value); }
    public string DownloadsTitle => SettingsLoc.Get(SettingsKeys.LiveActivitiesDownloadsTitle);
    /// <summary>
    /// The "Downloads" row is backed by the store's TransferStarted flag, not a downloads-named
    /// setting.
    /// </summary>
    public bool Downloads { get => _store.TransferStarted; set => _store.SetPresence(presence => presence.TransferStarted = value); }
    public string ScreenshotsTitle => SettingsLoc.Get(SettingsKeys.LiveActivitiesScreenshotsTitle);
    public bool Screenshots { get => _store.ScreenshotTaken; set => _store.SetPresence(presence => presence.ScreenshotTaken = value); }
    public string BluetoothTitle => SettingsLoc.Get(SettingsKeys.LiveActivitiesBluetoothTitle);
    public bool Bluetooth { get => _store.BluetoothConnected; set => _store.SetPresence(presence => presence.BluetoothConnected = value); }

    public string PinnedTitle => SettingsLoc.Get(SettingsKeys.LiveActivitiesPinnedTitle);
    public System.Collections.ObjectModel.ObservableCollection<PinnedChoice> PinnedChoices { get; }
    public PinnedChoice Pinned
    {
        // Maps the stored pinned value back to its choice row. If the stored value matches no row,
        // the first row (Active session) is shown, so the selector never binds to null.
        get => PinnedChoices.FirstOrDefault(choice => choice.PinnedLiveActivity == _store.PinnedLiveActivity) ?? PinnedChoices[0];
        set
        {
            // A null value is ignored, which happens when the list control clears its selection,
            // so clearing the selection leaves the stored pin unchanged.
            if (value != null)
                _store.SetPresence(presence => presence.PinnedLiveActivity = value.PinnedLiveActivity);
        }
    }

    public string WeatherNote => SettingsLoc.Get(SettingsKeys.LiveActivitiesWeatherNote);

    /// <summary>
    /// A display row for the pinned selector. Title is localised once, when the view model is
    /// built.
    /// </summary>
    public sealed class PinnedChoice
    {
        public string Title { get; set; } = "";
        public PinnedLiveActivity PinnedLiveActivity { get; set; }
    }
}
