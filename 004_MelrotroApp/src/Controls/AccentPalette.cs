namespace Melrotro.App.Controls;

/// <summary>One accent the user can pick, as opaque RGB.</summary>
public readonly record struct AccentColor(byte Red, byte Green, byte Blue)
{
    public (byte Red, byte Green, byte Blue) Bytes => (Red, Green, Blue);
}

/// <summary>The accents of Appearance, by AccentIndex; index 0 is the default blue.</summary>
public static class AccentPalette
{
    public static IReadOnlyList<AccentColor> Colors { get; } =
    [
        new(59, 130, 246), new(175, 82, 222), new(255, 45, 85), new(255, 59, 48),
        new(255, 149, 0), new(255, 204, 0), new(52, 199, 89), new(142, 142, 147),
    ];

    /// An index out of range falls back to the default.
    public static AccentColor At(int index) => index >= 0 && index < Colors.Count ? Colors[index] : Colors[0];
}
