using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Melrotro.App.Notch;

namespace Melrotro.App.Controls;

/// <summary>
/// Renders one of <see cref="IslandIcons"/> at <see cref="Size"/> in the given <see cref="Foreground"/>.
/// </summary>
public sealed class VectorIcon : Control
{
    /// <summary>
    /// The default is Circle, so a fresh icon paints a circle. Setting null, or any value outside
    /// the SymbolFor table, paints nothing but still reserves the slot.
    /// </summary>
    public static readonly StyledProperty<VectorMark?> MarkProperty =
        AvaloniaProperty.Register<VectorIcon, VectorMark?>(nameof(Mark), VectorMark.Circle);
    /// <summary>
    /// This is the side length of the square slot, 16 by default. The size handed to IslandIcons is
    /// smaller by its IconScale, which IslandIcons applies again.
    /// </summary>
    public static readonly StyledProperty<double> SizeProperty =
        AvaloniaProperty.Register<VectorIcon, double>(nameof(Size), 16d);
    /// <summary>
    /// The default is white. If it is cleared to null, Render returns early and draws nothing.
    /// </summary>
    public static readonly StyledProperty<IBrush> ForegroundProperty =
        AvaloniaProperty.Register<VectorIcon, IBrush>(nameof(Foreground), Brushes.White);
    /// <summary>
    /// Filled is passed through unchanged to IslandIcons.Draw, which decides how each glyph uses
    /// it.
    /// </summary>
    public static readonly StyledProperty<bool> FilledProperty =
        AvaloniaProperty.Register<VectorIcon, bool>(nameof(Filled), false);
    /// <summary>
    /// The default width is 2.05. It has no effect on layout, only on how the glyph is drawn.
    /// </summary>
    public static readonly StyledProperty<double> StrokeProperty =
        AvaloniaProperty.Register<VectorIcon, double>(nameof(Stroke), IslandIcons.StrokeWeight);

    static VectorIcon()
    {
        // A change to any of these properties repaints the control without a new layout, because
        // none of them changes the measured footprint.
        AffectsRender<VectorIcon>(MarkProperty, ForegroundProperty, FilledProperty, StrokeProperty);
        // Size only invalidates measure, not render directly. A new Size reaches Render through
        // the re-layout that follows.
        AffectsMeasure<VectorIcon>(SizeProperty);
    }

    public VectorMark? Mark { get => GetValue(MarkProperty); set => SetValue(MarkProperty, value); }
    public double Size { get => GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
    public IBrush? Foreground { get => GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
    public bool Filled { get => GetValue(FilledProperty); set => SetValue(FilledProperty, value); }
    public double Stroke { get => GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }

    /// <summary>
    /// The control always asks for exactly Size×Size and ignores the available space, so a parent
    /// cannot shrink the measured size by constraining it.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) => new(Size, Size);

    public override void Render(DrawingContext context)
    {
        // The mark is handed over at Size/IconScale, so IslandIcons scales it back to Size.
        if (Foreground is not { } fg || SymbolFor(Mark) is not { } symbol) return;
        // The glyph size comes from Size, while the rect passed in is the arranged bounds. With
        // the default 16, the size handed over is 12.8 units. If a parent stretches the control,
        // the slot can be larger than Size×Size.
        IslandIcons.Draw(context, symbol, Size / IslandIcons.IconScale, fg, new Rect(Bounds.Size), Filled, Stroke);
    }

    /// <summary>
    /// Maps a named mark to its <see cref="IslandIcons"/> geometry, or null for a missing or unknown
    /// value — which paints nothing.
    /// </summary>
    internal static SymbolMark? SymbolFor(VectorMark? mark) => mark switch
    {
        VectorMark.LampDesk => IslandIcons.LampDesk,
        VectorMark.Viewfinder => IslandIcons.Viewfinder,
        VectorMark.Bell => IslandIcons.Bell,
        VectorMark.Tray => IslandIcons.Tray,
        VectorMark.Timer => IslandIcons.Timer,
        VectorMark.NoteText => IslandIcons.NoteText,
        VectorMark.Checklist => IslandIcons.Checklist,
        VectorMark.Sparkles => IslandIcons.Sparkles,
        VectorMark.Gear => IslandIcons.Gear,
        VectorMark.Close => IslandIcons.Close,
        VectorMark.Bolt => IslandIcons.Bolt,
        VectorMark.Play => IslandIcons.Play,
        VectorMark.Pause => IslandIcons.Pause,
        VectorMark.Backward => IslandIcons.Backward,
        VectorMark.Forward => IslandIcons.Forward,
        VectorMark.MusicNote => IslandIcons.MusicNote,
        VectorMark.Circle => IslandIcons.Circle,
        VectorMark.Checkmark => IslandIcons.Checkmark,
        VectorMark.CheckSeal => IslandIcons.CheckSeal,
        VectorMark.Star => IslandIcons.Star,
        VectorMark.Trash => IslandIcons.Trash,
        VectorMark.Plus => IslandIcons.Plus,
        VectorMark.ArrowUp => IslandIcons.ArrowUp,
        VectorMark.Clipboard => IslandIcons.Clipboard,
        VectorMark.TrayDown => IslandIcons.TrayDown,
        VectorMark.Calendar => IslandIcons.Calendar,
        VectorMark.Server => IslandIcons.Server,
        VectorMark.MacWindow => IslandIcons.MacWindow,
        VectorMark.Grid2x2Fill => IslandIcons.Grid2x2Fill,
        VectorMark.Rectangle3Group => IslandIcons.Rectangle3Group,
        VectorMark.Display => IslandIcons.Display,
        VectorMark.PersonCircle => IslandIcons.PersonCircle,
        VectorMark.Network => IslandIcons.Network,
        VectorMark.BellBadge => IslandIcons.BellBadge,
        VectorMark.Magnifier => IslandIcons.Magnifier,
        VectorMark.Power => IslandIcons.Power,
        VectorMark.Pencil => IslandIcons.Pencil,
        VectorMark.BellSlash => IslandIcons.BellSlash,
        VectorMark.Lines3 => IslandIcons.Lines3,
        VectorMark.ChevronDown => IslandIcons.ChevronDown,
        VectorMark.ChevronRight => IslandIcons.ChevronRight,
        VectorMark.ArrowCounterclockwise => IslandIcons.ArrowCounterclockwise,
        VectorMark.WebCamera => IslandIcons.WebCamera,
        VectorMark.PersonFill => IslandIcons.PersonFill,
        VectorMark.KeyFill => IslandIcons.KeyFill,
        VectorMark.HandRaised => IslandIcons.HandRaised,
        VectorMark.Accessibility => IslandIcons.Accessibility,
        VectorMark.LockFill => IslandIcons.LockFill,
        VectorMark.LocationFill => IslandIcons.LocationFill,
        VectorMark.Wifi => IslandIcons.Wifi,
        VectorMark.Battery100 => IslandIcons.Battery100,
        VectorMark.Globe => IslandIcons.Globe,
        VectorMark.MenuBar => IslandIcons.MenuBar,
        VectorMark.CloseCircle => IslandIcons.CloseCircle,
        VectorMark.CheckCircle => IslandIcons.CheckCircle,
        VectorMark.Moon => IslandIcons.Moon,
        VectorMark.Microphone => IslandIcons.Microphone,
        VectorMark.Speaker => IslandIcons.Speaker,
        _ => null
    };
}
