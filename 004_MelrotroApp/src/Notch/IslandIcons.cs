using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;
using Melrotro.Core.Island;

namespace Melrotro.App.Notch;

/// <summary>The island's icons, named by the symbols they were taken from.
/// Each mark carries its name and, where there is one, the name of its
/// other member.</summary>
internal static class IslandIcons
{
    /// <summary>The default stroke weight an icon is drawn with.</summary>
    public const double StrokeWeight = 2.05;

    /// <summary>The scale applied to an icon's point size.</summary>
    public const double IconScale = 1.25;

    /// <summary>The canvas the marks draw in, against the scaled point size.</summary>
    private const double CanvasSpan = 1.2;

    /// <summary>
    /// Ordinal keys: names that differ only in case or culture make separate marks.
    /// </summary>
    private static readonly Dictionary<string, SymbolMark> ByName = new(StringComparer.Ordinal);

    /// <summary>The mark named, created once per name and kept for later calls.</summary>
    public static SymbolMark Named(string name)
    {
        // Not locked, so this is meant for one thread; two racing callers could each build a mark
        // for one name, the later one stored.
        if (!ByName.TryGetValue(name, out SymbolMark mark))
        {
            // A mark made here has no filled member and no rotation, unlike the fixed marks below.
            mark = new SymbolMark(name, null, 0d);
            ByName[name] = mark;
        }

        return mark;
    }

    /// <summary>
    /// Constructed once when the class is first used; the third argument is a rotation in degrees,
    /// zero for all but the down chevron.
    /// </summary>
    public static readonly SymbolMark LampDesk = new("lamp.desk.fill", null, 0d);
    public static readonly SymbolMark Viewfinder = new("camera.viewfinder", null, 0d);
    public static readonly SymbolMark WebCamera = new("web.camera", null, 0d);
    /// <summary>
    /// The second name is the filled member, used when a mark is drawn filled; marks with null have
    /// none.
    /// </summary>
    public static readonly SymbolMark Bell = new("bell", "bell.fill", 0d);
    public static readonly SymbolMark BellBadge = new("bell.badge", "bell.badge.fill", 0d);
    public static readonly SymbolMark BellSlash = new("bell.slash", null, 0d);
    public static readonly SymbolMark Tray = new("tray.fill", null, 0d);
    public static readonly SymbolMark Calendar = new("calendar", null, 0d);
    public static readonly SymbolMark Sun = new("sun.max", "sun.max.fill", 0d);
    public static readonly SymbolMark Timer = new("timer", null, 0d);
    public static readonly SymbolMark NoteText = new("note.text", null, 0d);
    public static readonly SymbolMark Checklist = new("checklist", null, 0d);
    public static readonly SymbolMark Sparkles = new("sparkles", null, 0d);
    public static readonly SymbolMark Gear = new("gearshape.fill", null, 0d);
    public static readonly SymbolMark Close = new("xmark", null, 0d);
    public static readonly SymbolMark CloseCircle = new("xmark.circle.fill", null, 0d);
    public static readonly SymbolMark Bolt = new("bolt", "bolt.fill", 0d);
    public static readonly SymbolMark Speaker = new("speaker.wave.2.fill", null, 0d);
    public static readonly SymbolMark SpeakerMuted = new("speaker.slash.fill", null, 0d);
    /// <summary>The volume readout's bands: one wave for low, three for high.</summary>
    public static readonly SymbolMark SpeakerLow = new("speaker.wave.1.fill", null, 0d);
    public static readonly SymbolMark SpeakerHigh = new("speaker.wave.3.fill", null, 0d);
    public static readonly SymbolMark Microphone = new("mic.fill", null, 0d);
    public static readonly SymbolMark Download = new("arrow.down.circle.fill", null, 0d);
    public static readonly SymbolMark Moon = new("moon.fill", null, 0d);
    // The media transport controls.
    public static readonly SymbolMark Play = new("play.fill", null, 0d);
    public static readonly SymbolMark Pause = new("pause.fill", null, 0d);
    public static readonly SymbolMark Backward = new("backward.fill", null, 0d);
    public static readonly SymbolMark Forward = new("forward.fill", null, 0d);
    public static readonly SymbolMark MusicNote = new("music.note", null, 0d);
    public static readonly SymbolMark Circle = new("circle", null, 0d);
    public static readonly SymbolMark Checkmark = new("checkmark", null, 0d);
    public static readonly SymbolMark CheckCircle = new("checkmark.circle.fill", null, 0d);
    public static readonly SymbolMark CheckSeal = new("checkmark.seal", "checkmark.seal.fill", 0d);
    public static readonly SymbolMark Star = new("star", "star.fill", 0d);
    public static readonly SymbolMark Trash = new("trash", null, 0d);
    public static readonly SymbolMark Plus = new("plus", null, 0d);
    public static readonly SymbolMark ArrowUp = new("arrow.up", null, 0d);
    public static readonly SymbolMark Clipboard = new("doc.on.clipboard", null, 0d);
    public static readonly SymbolMark TrayDown = new("tray.and.arrow.down", "tray.and.arrow.down.fill", 0d);
    public static readonly SymbolMark Server = new("server.rack", null, 0d);
    public static readonly SymbolMark MacWindow = new("macwindow", null, 0d);
    public static readonly SymbolMark Grid2x2Fill = new("square.grid.2x2.fill", null, 0d);
    public static readonly SymbolMark Rectangle3Group = new("rectangle.3.group.fill", null, 0d);
    public static readonly SymbolMark Display = new("display", null, 0d);
    public static readonly SymbolMark PersonCircle = new("person.crop.circle.fill", null, 0d);
    public static readonly SymbolMark Network = new("network", null, 0d);
    public static readonly SymbolMark Magnifier = new("magnifyingglass", null, 0d);
    public static readonly SymbolMark Power = new("power", null, 0d);
    /// <summary>The setup aisle's action and explainer set; the chevron drawn
    /// rotated a quarter turn where a disclosure is open.</summary>
    public static readonly SymbolMark Pencil = new("pencil", null, 0d);
    public static readonly SymbolMark Lines3 = new("line.3.horizontal", null, 0d);
    public static readonly SymbolMark ChevronRight = new("chevron.right", null, 0d);
    /// <summary>
    /// The down chevron is the right chevron turned 90 degrees, so both share one name and differ
    /// only in rotation.
    /// </summary>
    public static readonly SymbolMark ChevronDown = new("chevron.right", null, 90d);
    public static readonly SymbolMark ArrowCounterclockwise = new("arrow.counterclockwise", null, 0d);
    public static readonly SymbolMark PersonFill = new("person.fill", null, 0d);
    public static readonly SymbolMark KeyFill = new("key.fill", null, 0d);
    public static readonly SymbolMark HandRaised = new("hand.raised.fill", null, 0d);
    public static readonly SymbolMark Accessibility = new("accessibility", null, 0d);
    public static readonly SymbolMark LockFill = new("lock.fill", null, 0d);
    public static readonly SymbolMark LocationFill = new("location.fill", null, 0d);

    /// <summary>The station detail line's icons: the connection's Wi-Fi
    /// arcs, the battery's full cell, the language globe.</summary>
    public static readonly SymbolMark Wifi = new("wifi", null, 0d);
    public static readonly SymbolMark Battery100 = new("battery.100", null, 0d);
    public static readonly SymbolMark Globe = new("globe", null, 0d);
    /// <summary>The menu-bar mark.</summary>
    public static readonly SymbolMark MenuBar = new("menubar", null, 0d);

    /// <summary>The mark a tab resolves to, and whether it is drawn filled.</summary>
    public static (SymbolMark Mark, bool Filled) Tab(IslandTab tab) => tab switch
    {
        IslandTab.Home => (LampDesk, true),
        IslandTab.Mirror => (Viewfinder, false),
        IslandTab.Inbox => (Bell, true),
        IslandTab.Shelf => (Tray, true),
        IslandTab.Timer => (Timer, false),
        IslandTab.Notes => (NoteText, false),
        IslandTab.Todos => (Checklist, false),
        IslandTab.Calendar => (Calendar, false),
        IslandTab.Shortcuts => (Bolt, true),
        _ => (Sparkles, true),
    };

    /// <summary>One mark at its scaled size, centred on the box handed in.</summary>
    public static void Draw(
        DrawingContext context, SymbolMark mark, double size, IBrush brush, Rect box,
        bool filled = false, double stroke = StrokeWeight)
    {
        // At size 16 the span is 16 × 1.25 × 1.2 = 24, centred in the box; a box smaller than the
        // span gives a negative offset and the mark overhangs it.
        double span = size * IconScale * CanvasSpan;
        var bounds = new Rect(
            box.X + ((box.Width - span) / 2d),
            box.Y + ((box.Height - span) / 2d),
            span,
            span);

        mark.Draw(context, bounds, brush, filled);
    }
}
