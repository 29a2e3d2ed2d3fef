/*
 * Turns agent sessions into short localized strings: phase labels, titles, detail and action
 * lines, and elapsed or relative times. Each translated string passes six versions to
 * language.Pick in one fixed language order. Untitled and FallbackDetail are also the fallbacks
 * that CursorActivity.Make fills in, which lets Title and Action recognise them.
 */
using System.Globalization;
using Melrotro.Core.Settings;
using Melrotro.Core.Support;

namespace Melrotro.Core.Activity;

/// One palpable label per phase, per language. Waiting says “something needs you”,
/// not the phase name “Waiting”: it states the human condition.
public static class ActivityCopy
{
    /// <summary>
    /// Title compares against this by exact string, so a session that still holds the fallback gets
    /// a translated placeholder.
    /// </summary>
    public const string Untitled = "Untitled chat";
    public const string FallbackDetail = "Cursor";

    /// <summary>
    /// Any phase other than Busy, Waiting or Success falls through to the idle label.
    /// </summary>
    public static string Phase(AgentPhase phase, AppLanguage language) =>
        phase switch
        {
            AgentPhase.Busy     => language.Pick("trabalhando", "working", "arbeitet", "en cours", "trabajando", "bezig"),
            AgentPhase.Waiting  => language.Pick("esperando", "waiting", "wartet", "en attente", "esperando", "wacht"),
            AgentPhase.Success  => language.Pick("concluído", "complete", "fertig", "terminé", "completado", "klaar"),
            _ => language.Pick("ocioso", "idle", "inaktiv", "inactif", "inactivo", "inactief")
        };

    public static string Title(AgentSession session, AppLanguage language) =>
        session.Title == Untitled
            ? language.Pick("Chat sem título", Untitled, "Chat ohne Titel", "Discussion sans titre", "Chat sin título", "Chat zonder titel")
            : session.Title;

    public static string Detail(AgentSession session, AppLanguage language)
    {
        // Only Waiting replaces the detail. Every other phase shows the stored text, even when
        // that text is the fallback.
        if (session.Phase != AgentPhase.Waiting)
        {
            return session.Detail;
        }

        return language.Pick(
            "precisa da sua resposta",
            "needs your input",
            "braucht deine Antwort",
            "a besoin de votre réponse",
            "necesita tu respuesta",
            "heeft je antwoord nodig");
    }

    /// The line the island places: what is happening, else the phase's own words.
    public static string Action(AgentSession session, AppLanguage language)
    {
        string detail = session.Detail.Trim();
        // Detail that is blank after trimming, equals the fallback, or repeats the title adds
        // nothing, so the phase label is used instead.
        if (detail.Length > 0 && detail != FallbackDetail && detail != session.Title)
        {
            return detail;
        }

        return Phase(session.Phase, language);
    }

    /// Elapsed wall-clock time written as h:mm:ss, or m:ss.
    public static string Clock(DateTimeOffset date, DateTimeOffset now)
    {
        // A date at or before the Unix epoch counts as unset.
        if (date.ToUnix() <= 0)
        {
            return "";
        }

        // Negative elapsed time is clamped to zero, so a date later than now renders as 0:00.
        int seconds = Math.Max(0, Dates.Since(now, date).Truncated());
        int minutes = seconds / 60;
        int secs = seconds % 60;
        // 3725 seconds is 62 minutes and 5 seconds, written 1:02:05, while 125 seconds gives 2:05.
        return minutes >= 60
            ? string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", minutes / 60, minutes % 60, secs)
            : string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", minutes, secs);
    }

    /// A brick's rest evidence, one significant unit only.
    public static string Ago(DateTimeOffset date, DateTimeOffset now, AppLanguage language)
    {
        if (date.ToUnix() <= 0)
        {
            return "";
        }

        double seconds = Math.Max(0, Dates.Since(now, date));
        if (seconds < 45)
        {
            return language.Pick("agora", "just now", "gerade eben", "à l'instant", "ahora", "zojuist");
        }

        // Minutes and hours have a floor of 1, and the unit suffixes are not translated. For
        // example, 7200 seconds gives 2 h and 172800 gives 2 d.
        return seconds < 3600
            ? $"{Math.Max(1, (seconds / 60).RoundedInt())} min"
            : seconds < 86400
                ? $"{Math.Max(1, (seconds / 3600).RoundedInt())} h"
                : $"{Math.Max(1, (seconds / 86400).Truncated())} d";
    }
}
