namespace Melrotro.Core.Support;

/// Rounding as the copy expects it: halves away from zero, truncation toward zero.
public static class SwiftMath
{
    public static double Clamp01(double value) => double.IsNaN(value) ? 0 : Math.Clamp(value, 0, 1);

    public static double Rounded(double value) => Math.Round(value, MidpointRounding.AwayFromZero);

    public static int RoundedInt(this double value) => (int)Rounded(value);

    public static int Truncated(this double value) => (int)Math.Truncate(value);

    /// The remainder keeps the sign of the dividend, as C#'s % does.
    public static double TruncatingRemainder(double value, double divisor) => value % divisor;

    /// Upper-case hyphenated form, the one stored ids use.
    public static string Swift(this Guid guid) => guid.ToString("D").ToUpperInvariant();
}
