namespace Melrotro.Core.Settings;

/// <summary>
/// The notch options' floating, vertical and scale checks, gathered as extension members
/// rather than leaving each call site to spell the comparison.
/// </summary>
public static class NotchOptionExtensions
{
    /// <summary>
    /// Only the Floating style counts.
    /// </summary>
    public static bool IsFloating(this NotchStyle style) => style == NotchStyle.Floating;

    /// <summary>
    /// Left and right edges stack vertically. Top and bottom do not.
    /// </summary>
    public static bool IsVertical(this NotchEdge edge) => edge is NotchEdge.Left or NotchEdge.Right;

    /// <summary>
    /// Small shrinks by 14% and Large grows by 18%. Any other preset keeps scale 1.
    /// </summary>
    public static double Scale(this NotchPreset preset) => preset switch
    {
        NotchPreset.Small => 0.86,
        NotchPreset.Large => 1.18,
        _ => 1,
    };
}
