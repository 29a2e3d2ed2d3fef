/*
 * Backs the keys-and-displays settings page: two switches that write straight into the island
 * settings, plus a list of monitors found by the platform brightness service and a slider that
 * sets the selected monitor's level. The constructor fills the monitor list and picks a selection
 * before loading saved state, so that loading can read the chosen monitor's level. Choosing a
 * monitor moves the slider to that monitor's level, and each slider change is sent to the monitor
 * unless the base class's Suppressed flag is set.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.Controls;
using Melrotro.Core.Island;
using Melrotro.Platform;

namespace Melrotro.App.Settings.Pages;

/// <summary>
/// <b>Teclas e telas</b> — as teclas de volume e brilho, e os monitores externos.
/// </summary>
public sealed partial class KeysDisplaysPageViewModel : SettingsPageViewModel
{
    [ObservableProperty]
    private bool _replaceHud;
    [ObservableProperty]
    private bool _controlMonitors;

    [ObservableProperty]
    private DisplayBrightness? _monitor;
    [ObservableProperty]
    private double _brightness = 0.5;

    public KeysDisplaysPageViewModel(NotchServices services) : base(services)
    {
        // The list must exist before Rescan, which clears it and refills it in place.
        Monitors = [];
        // Rescan runs before Reload so that Load can read the selected monitor's level.
        Rescan();
        Reload();
    }

    public override VectorMark? HeaderMark => VectorMark.Display;
    public override string HeaderTint => "#2FBF52";
    public override string? HeaderTitle => Text("Teclas e telas", "Keys & Displays");
    public override string? HeaderSubtitle => Text(
        "Teclas de volume e brilho, e monitores externos.",
        "Volume and brightness keys, and external monitors.");

    // ---------------------------------------------------------------- Listas

    public ObservableCollection<DisplayBrightness> Monitors { get; }

    // ---------------------------------------------------------------- Textos

    public string HudTitle => Text(
        "Substituir o HUD de volume e brilho", "Replace the volume and brightness HUD");

    public string HudNote => Text(
        "As teclas mostram o valor no notch. O HUD do Windows pode continuar aparecendo " +
        "quando o sistema fica com a tecla.",
        "The keys show the value in the notch. The Windows HUD can remain when the system keeps the key.");

    public string MonitorsTitle => Text(
        "Controlar monitores externos (DDC/CI)", "Control external monitors (DDC/CI)");

    public string MonitorsNote => Text(
        "Brilho e entrada no monitor sob o cursor. Precisa de um monitor que aceite DDC.",
        "Brightness and input on the monitor under the cursor. Needs a monitor that accepts DDC.");

    public string FoundTitle => Text("Monitores encontrados", "Monitors found");
    public string RescanTitle => Text("Procurar de novo", "Rescan");
    public string MonitorTitle => Text("Monitor", "Monitor");
    public string BrightnessTitle => Text("Brilho", "Brightness");
    public int FoundCount => Monitors.Count;

    // ---------------------------------------------------------------- Comandos

    [RelayCommand]
    private void Rescan()
    {
        // The old id keeps the selection across a rescan: if it was B and the scan finds A and B,
        // B stays selected; if B is gone, A is chosen; if nothing is found, Monitor becomes null.
        var previous = Monitor?.DisplayId;
        Monitors.Clear();
        foreach (var display in Services.Platform.Brightness.Displays()) Monitors.Add(display);
        // Setting Monitor runs OnMonitorChanged, which can move the slider and so apply that level
        // to the monitor.
        Monitor = Monitors.FirstOrDefault(display => display.DisplayId == previous) ?? Monitors.FirstOrDefault();
        // FoundCount is computed from the list, so its change has to be raised by hand.
        OnPropertyChanged(nameof(FoundCount));
    }

    // ---------------------------------------------------------------- Estado

    protected override void Load()
    {
        var island = Snapshot.Island;
        ReplaceHud = island.ReplaceHUD;
        ControlMonitors = island.ControlMonitors;
        // If no monitor is selected or it has no level, the slider keeps its current value.
        if (Monitor?.Level is { } level) Brightness = level;
    }

    /// <summary>
    /// The with expression builds a copy of the island settings with only this field changed, then
    /// hands it to the base helper.
    /// </summary>
    partial void OnReplaceHudChanged(bool value) =>
        Island(island => island with { ReplaceHUD = value });

    partial void OnControlMonitorsChanged(bool value) =>
        Island(island => island with { ControlMonitors = value });

    partial void OnMonitorChanged(DisplayBrightness? value)
    {
        // Selecting a monitor moves the slider to that monitor's level, which in turn fires
        // OnBrightnessChanged and applies the same level to the monitor unless suppressed.
        if (value?.Level is { } level) Brightness = level;
    }

    partial void OnBrightnessChanged(double value)
    {
        // Without a selected monitor, a slider move changes nothing on any display.
        if (Suppressed || Monitor is not { } monitor) return;
        Services.Platform.Brightness.Apply(monitor.DisplayId, value);
    }
}
