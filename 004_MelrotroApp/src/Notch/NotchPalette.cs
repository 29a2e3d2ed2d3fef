using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Melrotro.Core.Settings;

namespace Melrotro.App.Notch;

/// <summary>
/// The fixed chrome tones the notch draws its own scrim, plates and hairlines in.
/// These read as materials over unknown wallpapers and unknown app chrome, so they
/// are shared between the notch and the panel rather than left to the theme.
/// </summary>
internal static class NotchPalette
{
    /// <summary>The scrim behind the notch's content, by the chosen material.</summary>
    public static IBrush Surface(NotchSurface surface)
    {
        // Solid gives an opaque black scrim; any other material gives black at 82% opacity, so the
        // wallpaper shows faintly through.
        return surface == NotchSurface.Solid ? Brushes.Black : new SolidColorBrush(Colors.Black, 0.82);
    }

    /// <summary>How hot a reading is: calm under the watch line, then watched, then critical.</summary>
    public static IBrush Tone(double fraction, double watch, double critical)
    {
        // Critical is checked first, so a reading at or past both lines reads critical. With watch
        // 0.7 and critical 0.9, a fraction of 0.95 is critical, 0.8 is watched and 0.5 is calm.
        if (fraction >= critical)
        {
            return Critical;
        }
        return fraction >= watch ? Watch : Calm;
    }

    /// <summary>
    /// Static fields initialize in textual order, so Ink must be set before the brushes below
    /// derive from it.
    /// </summary>
    public static readonly Color Ink = LookupColor("NotchInkColor", Color.FromArgb(255, 240, 240, 240));

    /// <summary>The labels and readings the eye lands on first.</summary>
    public static readonly IBrush InkBrush = Brush("NotchInkBrush", new SolidColorBrush(Ink));

    /// <summary>Secondary type: supporting labels and metadata.</summary>
    public static readonly IBrush Dim = Brush("NotchDimBrush", new SolidColorBrush(Ink, 0.5));

    /// <summary>Tertiary type: captions and add-on metrics the eye may skip.</summary>
    public static readonly IBrush Faint = Brush("NotchFaintBrush", new SolidColorBrush(Ink, 0.32));

    /// <summary>The seat behind a gauge and the keycap wells.</summary>
    public static readonly IBrush Chip = Brush("NotchChipBrush", new SolidColorBrush(Colors.White, 0.10));

    /// <summary>The unfilled groove of every gauge and of the quota lanes.</summary>
    public static readonly IBrush Track = new SolidColorBrush(Colors.White, 0.12);

    /// <summary>Dividers, the capsule's lit bezel, and a model's resting state.</summary>
    public static readonly IBrush Hairline = new SolidColorBrush(Colors.White, 0.08);

    /// <summary>The hover plate behind a quiet control and the search field.</summary>
    public static readonly IBrush Field = new SolidColorBrush(Colors.White, 0.06);

    /// <summary>A control that cannot act right now, legible but clearly off.</summary>
    public static readonly IBrush Inactive = new SolidColorBrush(Ink, 0.42);

    /// <summary>Healthy and on: live, ready, inside the limit.</summary>
    public static readonly IBrush Calm = Brush("NotchCalmBrush", new SolidColorBrush(Color.FromRgb(48, 209, 88)));

    /// <summary>Asking for attention: approaching the limit, a soft update, a warning.</summary>
    public static readonly IBrush Watch = Brush("NotchWatchBrush", new SolidColorBrush(Color.FromRgb(255, 159, 10)));

    /// <summary>Act now: blocking, stalled, out of the limit, broken.</summary>
    public static readonly IBrush Critical = Brush("NotchCriticalBrush", new SolidColorBrush(Color.FromRgb(255, 69, 58)));

    /// <summary>Drop acceptance: the shelf tray lit while a file hovers over the notch.</summary>
    public static readonly Color DropColor = Color.FromRgb(10, 132, 255);
    /// <summary>
    /// This brush is built straight from DropColor, so the theme cannot override it the way it can
    /// the looked-up brushes.
    /// </summary>
    public static readonly IBrush Drop = new SolidColorBrush(DropColor);

    /// <summary>Jump-to-app: a clearly clickable hover the calm tones would not signal.</summary>
    public static readonly IBrush Focus = new SolidColorBrush(Color.FromRgb(255, 148, 41));

    /// <summary>The warm highlight of shortcut glyphs and a starred to-do.</summary>
    public static readonly IBrush Spark = new SolidColorBrush(Color.FromRgb(255, 204, 51));

    /// <summary>Accent marks: an event's fallback stripe, a done to-do's check, live download and screenshot glyphs. Follows the app's accent color.</summary>
    public static readonly IBrush Accent = Brush("NotchAccentBrush", new SolidColorBrush(LookupColor("NotchAccentColor", Color.FromRgb(59, 130, 246))));

    /// <summary>A resource color the theme may overlay, with a literal floor so the notch draws under any test host.</summary>
    private static Color LookupColor(string key, Color fallback)
    {
        // Resources are read once, when the class first initializes. A theme change after that
        // point does not reach these fields.
        if (Application.Current?.Resources is { } resources &&
            resources.TryGetResource(key, null, out var value) && value is Color color)
        {
            return color;
        }
        return fallback;
    }

    /// <summary>A resource brush the theme may overlay, with a literal floor so the notch draws under any test host.</summary>
    private static IBrush Brush(string key, IBrush fallback)
    {
        // A resource under this key that is not a brush is ignored, and the literal fallback is
        // used.
        if (Application.Current?.Resources is { } resources &&
            resources.TryGetResource(key, null, out var value) && value is IBrush brush)
        {
            return brush;
        }
        return fallback;
    }
}
