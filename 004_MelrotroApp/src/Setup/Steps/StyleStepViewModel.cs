using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.Shell;
using Melrotro.App.ViewModels;
using Melrotro.Core.Settings;
using Melrotro.Platform;

namespace Melrotro.App.Setup.Steps;

/// <summary>
/// Two axes the user picks in one beat. Surface and preset are independent in the
/// engine, so the page owns both; the choice is saved the moment it changes.
/// </summary>
public sealed partial class StyleStepViewModel : ObservableBase
{
    /// <summary>
    /// Slider positions map to this order, so index 0 is the lightest glass and index 2 is solid.
    /// </summary>
    private static readonly NotchSurface[] SurfaceOrder = [NotchSurface.Liquid, NotchSurface.DarkGlass, NotchSurface.Solid];

    private static readonly NotchPreset[] PresetOrder = [NotchPreset.Small, NotchPreset.Medium, NotchPreset.Large];

    private readonly NotchServices services;

    [ObservableProperty]
    private double surfaceIndex;

    [ObservableProperty]
    private int presetIndex;

    /// <summary>Labels for the three presets, in width order.</summary>
    public IReadOnlyList<string> PresetNames { get; } = ["Pequeno", "Médio", "Grande"];

    public StyleStepViewModel(NotchServices services)
    {
        this.services = services;
        var appearance = services.Settings.Snapshot.Appearance;
        // IndexOf gives -1 for a surface missing from the order, which falls back to the first
        // slot instead of throwing.
        surfaceIndex = Math.Max(0, Array.IndexOf(SurfaceOrder, appearance.Surface));
        presetIndex = Math.Max(0, Array.IndexOf(PresetOrder, appearance.Preset));
    }

    /// <summary>
    /// Rounding then clamping keeps any slider value in range, so 1.6 picks DarkGlass and -3 picks
    /// Liquid.
    /// </summary>
    public NotchSurface Surface => SurfaceOrder[Clamp(SurfaceIndex, SurfaceOrder.Length)];

    /// <summary>
    /// Clamped so a bound index outside the three presets still yields a valid preset.
    /// </summary>
    public NotchPreset Preset => PresetOrder[Math.Clamp(PresetIndex, 0, PresetOrder.Length - 1)];

    /// <summary>Drives the mini-preset's glass opacity so the slider reads live.</summary>
    public double PreviewOpacity => 0.55 + (0.45 * Clamp(SurfaceIndex, SurfaceOrder.Length) / (SurfaceOrder.Length - 1));

    /// <summary>The chosen look, named, under the slider.</summary>
    public string SurfaceName => Surface switch
    {
        NotchSurface.Liquid => "Vidro líquido",
        NotchSurface.DarkGlass => "Vidro escuro",
        _ => "Sólido",
    };

    /// <summary>The user's own picture, so the previews read against their real desk.</summary>
    public static Avalonia.Media.Imaging.Bitmap? Wallpaper => UserProfile.Wallpaper;

    public static bool HasWallpaper => UserProfile.HasWallpaper;

    /// <summary>
    /// Math.Round uses banker's rounding, so 0.5 becomes 0 and 1.5 becomes 2.
    /// </summary>
    private static int Clamp(double raw, int count) => Math.Clamp((int)Math.Round(raw), 0, count - 1);

    partial void OnSurfaceIndexChanged(double value)
    {
        // The setting is written on every change, even during a drag, so the saved look always
        // matches the slider.
        services.Settings.Update(settings => settings with
        {
            Appearance = settings.Appearance with { Surface = Surface },
        });
        // Derived values have no backing field, so the page only redraws them when they are raised
        // here.
        OnPropertyChanged(nameof(Surface));
        OnPropertyChanged(nameof(SurfaceName));
        OnPropertyChanged(nameof(PreviewOpacity));
    }

    partial void OnPresetIndexChanged(int value)
    {
        services.Settings.Update(settings => settings with
        {
            Appearance = settings.Appearance with { Preset = Preset },
        });
        OnPropertyChanged(nameof(Preset));
    }
}
