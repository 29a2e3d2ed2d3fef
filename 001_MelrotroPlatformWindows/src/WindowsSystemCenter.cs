using Melrotro.Core.Island;
using Melrotro.Core.Settings;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Samples system state (power, volume) and publishes intents to the LiveKindCenter.
/// Explicit settings-gate checks — never inside the abstraction.
/// Edge detection: charging only fires on transition while not already charging.
/// </summary>
public sealed class WindowsSystemCenter : IDisposable
{
    private static readonly TimeSpan ChargingFlash = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan HudHold = TimeSpan.FromSeconds(1.6);

    private readonly LiveKindCenter lives;
    private readonly SettingsStore settingsStore;
    private readonly IPowerSource power;
    private readonly IAudioEndpoint audio;
    private readonly Timer timer;
    private bool? wasCharging;
    private double lastVolume = -1;
    private readonly Lock gate = new();

    public WindowsSystemCenter(LiveKindCenter lives, SettingsStore settingsStore,
        IPlatform platform)
    {
        this.lives = lives;
        this.settingsStore = settingsStore;
        this.power = platform.Power;
        this.audio = platform.Audio;

        // Polls every 500 ms starting at once, alongside the change events; the gate keeps the timer
        // thread and event threads from running Publish concurrently.
        timer = new Timer(_ => Sample(), null, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
        power.Changed += (_, state) => PublishPower(state);
        audio.VolumeChanged += (_, _) => PublishVolume(audio.Volume);
    }

    public void Dispose() => timer.Dispose();

    private void Sample()
    {
        PublishPower(power.Current);
        PublishVolume(audio.Volume);
    }

    private void PublishPower(PowerState state)
    {
        using var scope = gate.EnterScope();
        // With charging activity off, wasCharging is never updated, so re-enabling it cannot flash
        // for a transition it did not see.
        if (!settingsStore.Snapshot.Island.Activities.Charging) return;

        // Charging flash — edge only, while not already charging.
        if (state.Charging && wasCharging == false)
        {
            lives.Flash("charging", new LiveKind.Charging(), ChargingFlash);
        }

        wasCharging = state.Charging;

        // Unknown percent (null) never counts as low; 15 or below while unplugged does.
        if (!state.Charging && state.Percent is <= 15)
        {
            lives.Publish("power", new LiveKind.BatteryLow());
        }
        else
        {
            // Publishing null clears any battery-low indicator under the "power" key.
            lives.Publish("power", null);
        }
    }

    private void PublishVolume(double level)
    {
        using var scope = gate.EnterScope();
        // Changes under 0.01 are ignored, which also drops the repeated polls of an unchanged
        // level.
        if (Math.Abs(level - lastVolume) < 0.01) return;
        // lastVolume starts at -1, so the first reading only seeds the baseline and shows no HUD.
        var first = lastVolume < 0;
        lastVolume = level;
        // lastVolume is updated even when ReplaceHUD is off, so enabling it later does not flash a
        // stale change.
        if (first || !settingsStore.Snapshot.Island.ReplaceHUD) return;

        lives.Flash("volume", new LiveKind.Volume(), HudHold);
    }
}
