/*
 * Immutable records hold the notch appearance choices, with defaults that apply when a setting is
 * absent from saved JSON. The computed properties are marked JsonIgnore, so they are rebuilt from
 * stored fields and never persisted. EdgeOffsets keeps one offset per screen edge, and
 * AppearanceSettings.Offset reads the one for the selected Edge.
 */
using System.Text.Json.Serialization;
using Melrotro.Core.Geometry;

namespace Melrotro.Core.Settings;

public sealed record EdgeOffsets
{
    public double Top { get; init; }
    public double Bottom { get; init; }
    public double Left { get; init; }
    public double Right { get; init; }

    /// <summary>
    /// Maps an edge to its field; any value other than Top, Bottom or Left, including an undefined
    /// enum value, reads Right.
    /// </summary>
    public double Value(NotchEdge edge) => edge switch
    {
        NotchEdge.Top => Top,
        NotchEdge.Bottom => Bottom,
        NotchEdge.Left => Left,
        _ => Right
    };

    /// <summary>
    /// Returns a copy with only the given edge changed and leaves this instance untouched;
    /// unmatched edges fall to Right, as in Value.
    /// </summary>
    public EdgeOffsets With(double value, NotchEdge edge) => edge switch
    {
        NotchEdge.Top => this with { Top = value },
        NotchEdge.Bottom => this with { Bottom = value },
        NotchEdge.Left => this with { Left = value },
        _ => this with { Right = value }
    };
}

public sealed record AppearanceSettings
{
    public RenewalStyle Renewal { get; init; } = RenewalStyle.Date;
    public bool ShowPace { get; init; }
    public bool ShowSpark { get; init; } = true;
    public WeeklyRingStyle WeeklyRing { get; init; } = WeeklyRingStyle.Outside;
    public bool ClaudeDailyRing { get; init; }
    public NotchVisibility Visibility { get; init; } = NotchVisibility.Hover;
    public NotchOpenTrigger OpenTrigger { get; init; } = NotchOpenTrigger.Click;
    public bool Haptics { get; init; } = true;
    public NotchStyle NotchStyle { get; init; } = NotchStyle.Classic;
    public bool FoldForFullscreen { get; init; } = true;
    public NotchEdge Edge { get; init; } = NotchEdge.Top;
    public EdgeOffsets Offsets { get; init; } = new();
    public NotchSurface Surface { get; init; } = NotchSurface.Solid;
    public NotchSizeMode SizeMode { get; init; } = NotchSizeMode.Preset;
    public NotchPreset Preset { get; init; } = NotchPreset.Medium;
    public double CustomScale { get; init; } = 1.0;
    public double WatchLimit { get; init; } = 0.5;
    public double CriticalLimit { get; init; } = 0.7;
    public int AccentIndex { get; init; }
    public AppIconPolicy IconPolicy { get; init; } = AppIconPolicy.MenuBar;
    public AppLanguage Language { get; init; } = AppLanguage.System;
    public double NotchHeight { get; init; } = NotchGeometry.DefaultNotchHeight;

    /// <summary>
    /// Omitted from written JSON while null, so files saved without a width stay free of the key.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? NotchWidth { get; init; }

    [JsonIgnore] public double ResolvedNotchHeight => NotchGeometry.ClampedNotchHeight(NotchHeight);
    /// <summary>
    /// Custom mode uses CustomScale and any other mode uses the preset's scale, then the result is
    /// clamped to 0.7–1.6; for example, a CustomScale of 2.0 yields 1.6 and 0.5 yields 0.7.
    /// </summary>
    [JsonIgnore] public double Scale => Math.Min(Math.Max(SizeMode == NotchSizeMode.Custom ? CustomScale : Preset.Scale(), 0.7), 1.6);
    [JsonIgnore] public double Offset => Offsets.Value(Edge);
}
