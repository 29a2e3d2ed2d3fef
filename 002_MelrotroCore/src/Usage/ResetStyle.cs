/*
 * Builds the localized text that says when a usage window resets and what each window is called.
 * Label chooses between a clock time, a countdown, or a mix of both, depending on the renewal
 * style. UsageBoardCopy uses ResetStyle to build headlines and day stamps, and it picks the
 * primary and companion windows from RingMath.CardWindows. Every string comes from language.Pick
 * with six variants in a fixed order.
 */
namespace Melrotro.Core.Usage;

using Melrotro.Core.Settings;
using Melrotro.Core.Support;

/// <summary>Pure copy for "when does this window reset" across the rings, glyph, and cards.</summary>
public static class ResetStyle
{
    /// <summary>"Resets at 10:40" for a reset later today, "Resets Tue, 3:20" when it is a later
    /// day, "Resets now" when the moment has passed.</summary>
    public static string Label(
        DateTimeOffset date,
        DateTimeOffset now,
        RenewalStyle style,
        AppLanguage language)
    {
        // The code treats remaining as seconds left before the reset, so zero or less means the
        // moment has passed.
        var remaining = Dates.Since(date, now);
        switch (style)
        {
            case RenewalStyle.Date when remaining <= 0:
                return ResetsNow(language);
            case RenewalStyle.Date:
                return Clock(date, now, language);
            case RenewalStyle.Remaining:
                return RemainingLabel(remaining, language);
            default:
                // Any other style is a hybrid: a countdown in minutes under an hour, otherwise a
                // clock time. For example, 20 seconds gives 20/60 ≈ 0.33, which rounds to 0, and
                // Math.Max lifts it to "Resets in 1 min".
                return remaining <= 0
                    ? ResetsNow(language)
                    : remaining < 3600
                        ? InMinutes(Math.Max(1, SwiftMath.RoundedInt(remaining / 60)), language)
                        : Clock(date, now, language);
        }
    }

    private static string ResetsNow(AppLanguage language) => language.Pick(
        "Renova agora", "Resets now", "Wird jetzt erneuert", "Se renouvelle maintenant", "Se renueva ahora", "Vernieuwt nu");
    private static string InMinutes(int minutes, AppLanguage language) => language.Pick(
        $"Renova em {minutes} min", $"Resets in {minutes} min", $"Erneuert sich in {minutes} Min.", $"Se renouvelle dans {minutes} min", $"Se renueva en {minutes} min", $"Vernieuwt over {minutes} min");

    /// <summary>
    /// Builds a countdown in whole units and leaves out a zero sub-unit. For example, 5,400 s gives
    /// 1 hour with 1,800 s left over, so 30 min and "Resets in 1h 30m", while 7,200 s gives just
    /// "2h". For a day or more, 97,200 s gives 1 day with 10,800 s left over, so "1d 3h".
    /// </summary>
    private static string RemainingLabel(double remaining, AppLanguage language)
    {
        if (remaining <= 0) return ResetsNow(language);
        if (remaining < 3600) return InMinutes(Math.Max(1, SwiftMath.RoundedInt(remaining / 60)), language);
        if (remaining < 86_400)
        {
            var hours = SwiftMath.Truncated(remaining / 3600);
            var minutes = SwiftMath.Truncated(SwiftMath.TruncatingRemainder(remaining, 3600) / 60);
            return minutes == 0
                ? language.Pick($"Renova em {hours}h", $"Resets in {hours}h", $"Erneuert sich in {hours} Std.", $"Se renouvelle dans {hours} h", $"Se renueva en {hours} h", $"Vernieuwt over {hours} u")
                : language.Pick($"Renova em {hours}h {minutes}m", $"Resets in {hours}h {minutes}m", $"Erneuert sich in {hours} Std. {minutes} Min.", $"Se renouvelle dans {hours} h {minutes} min", $"Se renueva en {hours} h {minutes} min", $"Vernieuwt over {hours} u {minutes} min");
        }
        var days = SwiftMath.Truncated(remaining / 86_400);
        var dayHours = SwiftMath.Truncated(SwiftMath.TruncatingRemainder(remaining, 86_400) / 3600);
        return dayHours == 0
            ? language.Pick($"Renova em {days}d", $"Resets in {days}d", $"Erneuert sich in {days} T.", $"Se renouvelle dans {days} j", $"Se renueva en {days} d", $"Vernieuwt over {days} d")
            : language.Pick($"Renova em {days}d {dayHours}h", $"Resets in {days}d {dayHours}h", $"Erneuert sich in {days} T. {dayHours} Std.", $"Se renouvelle dans {days} j {dayHours} h", $"Se renueva en {days} d {dayHours} h", $"Vernieuwt over {days} d {dayHours} u");
    }

    /// <summary>
    /// Shows only the HH:mm time when the reset falls on the same local day as now. Otherwise the
    /// day stamp goes in front, so a reset days away is not mistaken for today.
    /// </summary>
    private static string Clock(DateTimeOffset date, DateTimeOffset now, AppLanguage language)
    {
        var time = Dates.Format(date, "HH:mm", language.LocaleIdentifier());
        if (Dates.SameLocalDay(date, now))
        {
            return language.Pick(
                $"Renova às {time}", $"Resets at {time}", $"Erneuert sich um {time}", $"Se renouvelle à {time}", $"Se renueva a las {time}", $"Vernieuwt om {time}");
        }
        var day = DayStamp(date, language);
        return language.Pick(
            $"Renova {day}, {time}", $"Resets {day}, {time}", $"Erneuert sich am {day}, {time}", $"Se renouvelle le {day}, {time}", $"Se renueva el {day}, {time}", $"Vernieuwt op {day}, {time}");
    }

    /// <summary>
    /// Formats the date with the language's own day pattern, then removes every period, so
    /// abbreviated day names appear without dots. ResetDay uses this too.
    /// </summary>
    internal static string DayStamp(DateTimeOffset date, AppLanguage language) =>
        Dates.Format(date, language.DayStampFormat(), language.LocaleIdentifier()).Replace(".", string.Empty, StringComparison.Ordinal);
}

public static class UsageBoardCopy
{
    /// <summary>
    /// Adds the reset text only when the window has a ResetsAt; otherwise the headline is just the
    /// window name.
    /// </summary>
    public static string Headline(UsageWindow window, DateTimeOffset now, RingOptions options)
    {
        var name = WindowName(window, options.Language);
        return window.ResetsAt is { } resetsAt
            ? $"{name} · {ResetDay(resetsAt, now, options.Language)}"
            : name;
    }

    public static string ResetDay(DateTimeOffset date, DateTimeOffset now, AppLanguage language)
    {
        // A reset within a day always gets a countdown, whatever options.Renewal says, and a
        // passed date lands here too, giving "Resets now". Later resets show only the day, with no
        // time.
        if (Dates.Since(date, now) < 86_400)
        {
            return ResetStyle.Label(date, now, RenewalStyle.Remaining, language);
        }
        var day = ResetStyle.DayStamp(date, language);
        return language.Pick(
            $"Renova em {day}", $"Resets in {day}", $"Erneuert sich am {day}", $"Se renouvelle le {day}", $"Se renueva el {day}", $"Vernieuwt op {day}");
    }
    /// <summary>
    /// Pairs the window name with its used percentage, for example "Weekly 41%".
    /// </summary>
    public static string Companion(UsageWindow window, AppLanguage language) =>
        $"{WindowName(window, language)} {PercentCopy.Percent(window.UsedFraction, language)}";

    public static string CardName(UsageWindow window, AppLanguage language)
    {
        // Lowercasing makes the match against these fixed English labels ignore case.
        var label = window.Label.ToLowerInvariant();
        if (label == "current session")
        {
            return language.Pick("Sessão", "Session", "Sitzung", "Session", "Sesión", "Sessie");
        }
        // "all models" is renamed only when the window is weekly-kind, whereas WindowName renames
        // "weekly limit" and "weekly" for any kind.
        if (window.Kind == WindowKind.Weekly && label is "all models" or "weekly limit" or "weekly")
        {
            return language.Pick("Semanal", "Weekly", "Wöchentlich", "Hebdo", "Semanal", "Wekelijks");
        }
        return WindowName(window, language);
    }

    public static string WindowName(UsageWindow window, AppLanguage language)
    {
        // A span of one hour or more but under a day wins over the label. For example, 18,000 s
        // gives 5 hours, so "5-hour" in English.
        if (window.Span is { } span && span >= 3600 && span < 86_400)
        {
            var hours = Math.Max(1, SwiftMath.RoundedInt(span / 3600));
            return hours == 1
                ? language.Pick("1 hora", "1-hour", "1 Std.", "1 h", "1 hora", "1 uur")
                : language.Pick($"{hours} horas", $"{hours}-hour", $"{hours} Std.", $"{hours} h", $"{hours} horas", $"{hours} uur");
        }
        var label = window.Label.ToLowerInvariant();
        return label is "weekly limit" or "weekly"
            ? language.Pick("Semanal", "Weekly", "Wöchentlich", "Hebdo", "Semanal", "Wekelijks")
            : window.Label;
    }

    public static UsageWindow? PrimaryWindow(UsageReading reading, RingOptions options)
    {
        var windows = RingMath.CardWindows(reading, options);
        // Prefers the first Standard card window, then any card window; Extra windows count only
        // when ShowSpark lets them into the card list. Returns null when there are none.
        return windows.FirstOrDefault(w => w.Kind == WindowKind.Standard) ?? windows.FirstOrDefault();
    }

    public static UsageWindow? CompanionWindow(UsageReading reading, RingOptions options)
    {
        var windows = RingMath.CardWindows(reading, options);
        var primary = PrimaryWindow(reading, options);
        // Prefers another weekly window as the companion, then any other non-Extra window. Windows
        // are told apart by Id, so one that shares the primary's Id is skipped.
        return primary is null ? null :
            windows.FirstOrDefault(w => w.Kind == WindowKind.Weekly && w.Id != primary.Id) ??
            windows.FirstOrDefault(w => w.Id != primary.Id && w.Kind != WindowKind.Extra);
    }
}
