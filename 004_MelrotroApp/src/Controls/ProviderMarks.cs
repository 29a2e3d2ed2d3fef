using Avalonia;
using Avalonia.Media;
using Avalonia.Platform;
using Melrotro.App.Notch;

namespace Melrotro.App.Controls;

/// <summary>
/// Provider and app marks: masks under Assets/Symbols named "provider.{key}" (a provider symbol
/// such as Claude, or an app name). Without a mask, a monogram of the name stands in.
/// </summary>
internal static class ProviderMarks
{
    static readonly Dictionary<string, SymbolMark?> Found = new(StringComparer.OrdinalIgnoreCase);

    /// The mark for the key, else for the name, or null when neither has a mask.
    public static SymbolMark? AssetFor(string key, string name) => Mask(key) ?? Mask(name);

    public static void Draw(DrawingContext context, string key, Rect box, IBrush brush, string name)
    {
        if (AssetFor(key, name) is { } mark)
        {
            mark.Draw(context, box, brush);
            return;
        }
        var initial = name.Trim() is { Length: > 0 } trimmed ? trimmed[..1].ToUpperInvariant() : "?";
        var text = new FormattedText(initial, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface(FontFamily.Default, FontStyle.Normal, FontWeight.Bold), box.Height * 0.62, brush);
        context.DrawEllipse(null, new Pen(brush, Math.Max(1, box.Height / 14)), box.Center, box.Width / 2, box.Height / 2);
        context.DrawText(text, new Point(box.Center.X - text.Width / 2, box.Center.Y - text.Height / 2));
    }

    static SymbolMark? Mask(string key)
    {
        var name = "provider." + key.Trim().ToLowerInvariant().Replace(' ', '-');
        if (!Found.TryGetValue(name, out var mark))
            Found[name] = mark = AssetLoader.Exists(new Uri($"avares://Melrotro/Assets/Symbols/{name}.png")) ? new SymbolMark(name) : null;
        return mark;
    }
}
