using Melrotro.Core.Settings;

namespace Melrotro.Core.Localization;

/// The app's copy is written twice: Portuguese for a Portuguese language, English for every other.
public static class Copy
{
    /// Each "%@" takes the next of <paramref name="args"/>, in order.
    public static string Text(string portuguese, string english, AppLanguage language, params string[] args)
    {
        var text = language.Resolved() == AppLanguage.Portuguese ? portuguese : english;
        foreach (var arg in args)
        {
            int at = text.IndexOf("%@", StringComparison.Ordinal);
            if (at < 0) break;
            text = string.Concat(text.AsSpan(0, at), arg, text.AsSpan(at + 2));
        }
        return text;
    }
}
