using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Melrotro.Core.Settings;
using Melrotro.Core.Usage;

namespace Melrotro.Core.Providers;

/// <summary>The Claude plan limits, read from the CLI's `/usage` screen.</summary>
/// <remarks>
/// Runs the Claude CLI with `--print /usage` and reads its ANSI-stripped stdout with a pure parser.
/// Output that carries no session line — a plan answering `/usage` without any figures — parses
/// to no windows and reports an error, so it never reads as quota.</remarks>
public sealed partial class ClaudeProvider(
    string home,
    TimeProvider? clock = null,
    string? scratch = null) : IUsageProvider
{
    /// <summary>A usage line, e.g. "Current session: 3% used · resets 7:36am (Pacific/Honolulu)".</summary>
    //   All-models week:  "Current week (all models): 68% used · resets Jul 9 at 9am (Pacific/Honolulu)"
    // groups: `session` (word) | `week` (bracketed name) | `pct` (number) | `reset` (text)
    [GeneratedRegex("^Current (?:(?<session>session)|week \\((?<week>[^)]+)\\)):\\s*(?<pct>\\d+(?:\\.\\d+)?)%\\s*used(?:\\s*[·•|\\-]\\s*resets\\s+(?<reset>.+?))?\\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline)]
    private static partial Regex UsageLine();

    /// <summary>
    /// Only colour and style sequences are stripped; other escapes pass through to the line parser.
    /// </summary>
    [GeneratedRegex("\\u001B\\[[0-9;]*m")]
    private static partial Regex Ansi();

    // The screen paints in pieces; a capture cut off by this limit becomes ReadingStatus.Error.
    private static readonly TimeSpan Watchdog = TimeSpan.FromSeconds(20);

    private readonly TimeProvider clock = clock ?? TimeProvider.System;
    private readonly Lock gate = new();

    private string? cachedBinary;
    private string home = home;
    private string? scratch = scratch;

    public string Id {
        get;
    } = "claude";

    public async Task<UsageReading> FetchAsync(DateTimeOffset now, CancellationToken cancellationToken)
    {
        // Without a binary there is nothing to ask — sign-in is the way out.
        var binary = Binary();
        if (binary == null)
        {
            return Failed(ReadingStatus.NeedsAuth, now);
        }

        // Running from its own scratch folder keeps the CLI from picking up project settings in
        // the host's working directory.
        var cwd = scratch ?? Path.Combine(Path.GetTempPath(), "Melrotro", "usage-scratch");
        try
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(cwd);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Fall back to the temp directory itself.
            cwd = Path.GetTempPath();
        }

        var info = new ProcessStartInfo(binary)
                   {
                       CreateNoWindow = true,
                       RedirectStandardInput = true,
                       RedirectStandardOutput = true,
                       RedirectStandardError = true,
                       UseShellExecute = false,
                       WorkingDirectory = cwd,
                       StandardOutputEncoding = Encoding.UTF8
                   };
        // Arguments are passed one by one, never joined into a single string.
        foreach (var argument in new[] { "--print", "--no-session-persistence", "--strict-mcp-config", "/usage" })
        {
            info.ArgumentList.Add(argument);
        }

        try
        {
            using var process = Process.Start(info);
            if (process == null)
            {
                return Failed(ReadingStatus.Error, now);
            }

            // Closed stdin keeps the CLI from waiting for input that never comes.
            process.StandardInput.Close();
            using var watchdog = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            watchdog.CancelAfter(Watchdog);
            string stdout;
            try
            {
                // Stderr is drained alongside stdout so a full error pipe cannot stall the child
                // before stdout ends.
                var stderr = process.StandardError.ReadToEndAsync(watchdog.Token);
                stdout = await process.StandardOutput.ReadToEndAsync(watchdog.Token)
                    .ConfigureAwait(false);
                await process.WaitForExitAsync(watchdog.Token).ConfigureAwait(false);
                // Stderr is read only to empty the pipe; its text is discarded.
                _ = await stderr.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Timed out or cancelled: the child and its tree are killed.
                try
                {
                    // Killing the whole tree also ends helpers the CLI started, which would
                    // otherwise hold the pipes open.
                    process.Kill(true);
                }
                catch (InvalidOperationException) {}

                return Failed(ReadingStatus.Error, now);
            }

            // A failed run is treated as signed out.
            if (process.ExitCode != 0)
            {
                return Failed(ReadingStatus.NeedsAuth, now);
            }

            // Parse receives local wall time while the reading is stamped with the caller's now;
            // resets resolve against the former.
            var windows = Parse(stdout, clock.GetLocalNow());
            // Figures with no session line count as an error, never as zero use.
            return windows.Count == 0
                ? Failed(ReadingStatus.Error, now)
                : new UsageReading(Id, ConnectionCatalog.Title(Id), ProviderSymbol.Claude, windows,
                    ReadingStatus.Live, now);
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or Win32Exception)
        {
            // The binary could not be started or read.
            return Failed(ReadingStatus.Error, now);
        }
    }

    private UsageReading Failed(ReadingStatus status, DateTimeOffset now)
    {
        return UsageReading.Failed(Id, ConnectionCatalog.Title(Id), ProviderSymbol.Claude, status, now: now);
    }

    /// <summary>The CLI binary's path, or null when none is found.</summary>
    /// <remarks><c>CLAUDE_BINARY</c> forces a path; otherwise the known install locations are tried,
    /// then <c>PATH</c>. Memoised under the gate.</remarks>
    private string? Binary()
    {
        using (gate.EnterScope())
        {
            // The first lookup is kept for the life of the provider, including a null result, so a
            // later install is only found by a new instance.
            return cachedBinary ??= FindBinary(home);
        }
    }

    internal static string? FindBinary(string home)
    {
        var candidates = new List<string>();
        // A forced path that does not exist is skipped and the search goes on.
        var forced = Environment.GetEnvironmentVariable("CLAUDE_BINARY");
        if (!string.IsNullOrWhiteSpace(forced))
        {
            candidates.Add(forced);
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Candidates are checked in this order and the first existing file wins.
            candidates.Add(Path.Combine(home, ".local", "bin", "claude.exe"));
            candidates.Add(Path.Combine(local, "Microsoft", "WinGet", "Links", "claude.exe"));
            candidates.Add(Path.Combine(local, "Programs", "claude", "claude.exe"));
            candidates.Add(Path.Combine(home, ".claude", "local", "claude.exe"));
            // The npm install is a .cmd shim, which Process.Start with UseShellExecute off can run
            // on Windows.
            candidates.Add(Path.Combine(roaming, "npm", "claude.cmd"));
        }
        else
        {
            candidates.Add(Path.Combine(home, ".local", "bin", "claude"));
            candidates.Add(Path.Combine(home, ".claude", "local", "claude"));
            candidates.Add("/opt/homebrew/bin/claude");
            candidates.Add("/usr/local/bin/claude");
        }

        foreach (var candidate in candidates)
        {
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        var path = Environment.GetEnvironmentVariable("PATH");
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        var extensions = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? new[] { ".exe", ".cmd", ".bat" }
            : new[] { "" };
        foreach (var dir in path.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            foreach (var extension in extensions)
            {
                var candidate = Path.Combine(dir, "claude" + extension);
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        return null;
    }

    internal static IReadOnlyList<UsageWindow> Parse(string stdout, DateTimeOffset now)
    {
        var text = Ansi().Replace(stdout, "");
        var windows = new List<UsageWindow>();
        foreach (Match match in UsageLine().Matches(text))
        {
            if (!double.TryParse(
                    match.Groups["pct"].Value,
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out var percent))
            {
                continue;
            }

            var session = match.Groups["session"].Success;
            var week = match.Groups["week"].Value;
            // Weekly names become ids, e.g. "Opus 4" becomes "weekly_opus_4" and "all models"
            // becomes "weekly_all".
            var id = session ? "session" : WeekId(week);
            // The first line per id wins; a repeated line later in the screen cannot overwrite it.
            if (windows.Any(window => window.Id == id))
            {
                continue;
            }

            var reset = match.Groups["reset"].Success
                ? ResetDate(match.Groups["reset"].Value, now)
                : null;
            windows.Add(new UsageWindow(
                id,
                session ? "Current session" : WeekLabel(week),
                percent / 100,
                reset,
                session ? WindowKind.Standard : WindowKind.Weekly,
                session ? null : 7 * 24 * 3600));
        }

        // A screen that carried no session line was not the usage screen.
        return windows.Any(window => window.Id == "session") ? windows.OrderBy(window => Rank(window.Id)).ToList() : [];
    }

    /// <remarks>The job's wall timezone is in the screen ("resets 7:36am (Pacific/Honolulu)"), so
    /// a zone this OS cannot name falls back to local rather than refusing the whole reset. Date
    /// only resets carry no clock, and the year is the live one — walked so Dec/Jan edges land
    /// nearest the fetch rather than a year out.</remarks>
    internal static DateTimeOffset? ResetDate(string text, DateTimeOffset now)
    {
        var body = text.Trim();
        var zone = TimeZoneInfo.Local;
        // The last parenthesis is taken, so only a trailing zone is split off; an unknown zone is
        // still removed from the body so the date can parse.
        var open = body.LastIndexOf('(');
        if (open >= 0 && body.EndsWith(')'))
        {
            if (TimeZoneInfo.TryFindSystemTimeZoneById(
                    body[(open + 1)..^1],
                    out var named))
            {
                zone = named;
            }

            body = body[..open].Trim();
        }

        // "resets 2pm", not only "resets 2:00pm".
        body = Regex.Replace(body, "(?i)(am|pm)$", " $1")
            .Replace(" at ", " ", StringComparison.Ordinal)
            .Replace(",", "", StringComparison.Ordinal);
        // Upper-casing lets "am"/"pm" and lower-case month names match the invariant "tt" and
        // "MMM" patterns.
        body = Regex.Replace(body, "\\s+", " ").ToUpperInvariant();

        // The CLI's own forms: "Jul 9 at 9am", with or without minutes, and a bare "Jan 1".
        string[] formats = ["MMM d h:mm tt", "MMM d h tt", "MMM d"];
        if (!DateTime.TryParseExact(
                body,
                formats,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AllowWhiteSpaces,
                out var parsed))
        {
            // A session reset may carry only its clock ("2pm", "7:36am"): the next such time in the
            // screen's zone. Anything else unreadable leaves the window without a time rather than
            // dropping its percentage.
            if (!DateTime.TryParseExact(body, ["h:mm tt", "h tt"], CultureInfo.InvariantCulture,
                    DateTimeStyles.AllowWhiteSpaces, out var clock))
                return null;
            var local = TimeZoneInfo.ConvertTime(now, zone).DateTime;
            var next = local.Date.Add(clock.TimeOfDay);
            if (next <= local) next = next.AddDays(1);
            return new DateTimeOffset(next, zone.GetUtcOffset(next));
        }

        // The year search runs in the screen's zone, so "Dec 31" read just after midnight on Jan 1
        // there still resolves to the coming or just-passed date rather than one a year away.
        var anchor = TimeZoneInfo.ConvertTime(now, zone);
        DateTimeOffset? best = null;
        // Trying the previous, current and next year keeps the reset nearest the fetch; a Jul 9
        // reset seen on Jul 10 resolves to yesterday, not next July.
        foreach (var year in new[] { anchor.Year - 1, anchor.Year, anchor.Year + 1 })
        {
            DateTime candidate;
            try
            {
                candidate = new DateTime(year, parsed.Month, parsed.Day, parsed.Hour, parsed.Minute, 0,
                    DateTimeKind.Unspecified);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Feb 29 has no date in a non-leap year, so that year is skipped rather than
                // failing the whole reset.
                continue;
            }

            // The offset is taken at the candidate's own wall time, so a reset across a
            // daylight-saving change gets that day's offset, not today's.
            var resolved = new DateTimeOffset(candidate, zone.GetUtcOffset(candidate));
            // Distance is measured in absolute seconds, so a reset just behind the fetch can win
            // over one almost a year ahead.
            if (best == null || Math.Abs((resolved - now).TotalSeconds) < Math.Abs((best.Value - now).TotalSeconds))
            {
                best = resolved;
            }
        }

        return best;
    }

    private static string WeekId(string name) => "weekly_" + (name.Equals("all models", StringComparison.OrdinalIgnoreCase)
        ? "all"
        : name.ToLowerInvariant().Replace(' ', '_'));

    private static string WeekLabel(string name) => name.Equals("all models", StringComparison.OrdinalIgnoreCase) ? "All models" : name;

    /// <summary>
    /// Session first, then the all-models week, then every other week in the order read, since
    /// OrderBy is stable.
    /// </summary>
    private static int Rank(string id) => id switch
    {
        "session" => 0, "weekly_all" => 1, _ => 2
    };
}
