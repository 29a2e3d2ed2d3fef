using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;
using Melrotro.Core.Support;

namespace Melrotro.Core.Usage;

/// <summary>
/// Reads the local-usage records Claude Code and Codex already write under the user profile into
/// per-day token and estimated-dollar totals. Read-only (never writes to those directories) and
/// stream-driven (one line in memory at a time).
/// <para>
/// Cost is derived at scan time from raw tokens against <see cref="TokenPrice"/>.
/// </para>
/// </summary>
public sealed class TrendScanner {

	public TrendScanner() { }

	/// <summary>Days across the chart's always-present x axis window.</summary>
	public const int DayCount = 30;

	// The walk skips inaccessible entries as well as hidden, system and reparse-point entries, so
	// linked directories are not descended.
	private static readonly EnumerationOptions Walk = new() {
		RecurseSubdirectories = true,
		IgnoreInaccessible = true,
		AttributesToSkip = FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint,
	};

	private readonly record struct Stamp(DateTime Modified, long Size);

	private readonly record struct Entry(string? Key, DateOnly Day, long Tokens, double Cost);

	// Per-file results land here so a rescan of an unchanged transcript is a dictionary lookup.
	private sealed record Cached(Stamp Stamp, string Provider, List<Entry> Entries);

	private readonly Lock gate = new();
	private Dictionary<string, Cached> cache = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>The ledger holds <see cref="DayCount"/> per-day buckets (<see cref="DayUsage"/>) per provider.</summary>
	public UsageLedger Scan(DateTimeOffset? at = null) {
		// The lock serialises scans so that concurrent callers do not read or replace the cache
		// mid-walk.
		lock (gate) {
			var moment = at ?? DateTimeOffset.Now;
			var now = Dates.Local(moment);
			var end = DateOnly.FromDateTime(now.DateTime);
			// Subtracting DayCount - 1 makes the window include today. With DayCount 30 and today
			// the 30th, the window starts on the 1st.
			var first = end.AddDays(-(DayCount - 1));
			var since = Dates.LocalMoment(first.Year, first.Month, first.Day, 0, 0);

			var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var root in ClaudeRoots()) Visit(root, "claude", since, seen, ParseClaude);
			foreach (var root in CodexRoots()) Visit(root, "codex", since, seen, ParseCodex);
			// Only paths visited in this scan survive, so deleted or aged-out transcripts stop
			// contributing and the cache cannot grow without bound.
			cache = cache.Where(pair => seen.Contains(pair.Key)).ToDictionary(
				pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);

			var days = new Dictionary<string, Dictionary<DateOnly, (long Tokens, double Cost)>>();
			var ids = new HashSet<string>(StringComparer.Ordinal);
			foreach (var file in cache.Values) {
				foreach (var entry in file.Entries) {
					// Cached entries can predate the window because a file parsed on an earlier
					// day still holds its older records.
					if (entry.Day < first) continue;
					// A transcript can be resumed into a fresh file carrying every message recorded so
					// far, and forked conversations replay their parent's start: the global id counts
					// each occurrence once, while requests without one are unique per occurrence.
					if (entry.Key is not null && !ids.Add(entry.Key)) continue;
					if (!days.TryGetValue(file.Provider, out var byDay))
						days[file.Provider] = byDay = [];
					var (tokens, cost) = byDay.GetValueOrDefault(entry.Day);
					byDay[entry.Day] = (tokens + entry.Tokens, cost + entry.Cost);
				}
			}

			// `days` holds only days with data, but the chart promises DayCount buckets per provider so
			// its x axis stays dated; days without usage are filled with zeros.
			var series = new Dictionary<string, ProviderTrend>();
			// A provider with no entries in the window gets no series at all, rather than thirty
			// zero days.
			foreach (var (provider, byDay) in days) {
				var window = new List<DayUsage>(DayCount);
				for (var offset = 0; offset < DayCount; offset++) {
					var day = first.AddDays(offset);
					var (tokens, cost) = byDay.GetValueOrDefault(day);
					window.Add(new DayUsage(Dates.LocalMoment(day.Year, day.Month, day.Day, 0, 0), tokens, cost));
				}
				series[provider] = new ProviderTrend(window);
			}
			return new UsageLedger(series, moment);
		}
	}

	private static IEnumerable<string> ClaudeRoots() {
		var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		yield return Path.Combine(home, ".claude", "projects");
		yield return Path.Combine(home, ".config", "claude", "projects");
		// CLAUDE_CONFIG_DIR may list several directories separated by commas. Blank items are
		// dropped.
		if (Environment.GetEnvironmentVariable("CLAUDE_CONFIG_DIR") is { Length: > 0 } extra)
			foreach (var root in extra.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
				yield return Path.Combine(root, "projects");
	}

	private static IEnumerable<string> CodexRoots() {
		var env = Environment.GetEnvironmentVariable("CODEX_HOME");
		// An empty CODEX_HOME is treated as unset.
		var home = env is { Length: > 0 } ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".codex");
		yield return Path.Combine(home, "sessions");
		yield return Path.Combine(home, "archived_sessions");
	}

	private void Visit(string root, string provider, DateTimeOffset since, HashSet<string> seen, Func<string, List<Entry>> parse) {
		if (!Directory.Exists(root)) return;
		IEnumerable<string> files;
		try { files = Directory.EnumerateFiles(root, "*.jsonl", Walk); }
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return; }
		foreach (var path in files) {
			try {
				var info = new FileInfo(path);
				// A file untouched since the window opened holds nothing inside it, and
				// dot-prefixed sidecars are skipped.
				if (!info.Exists || info.Name.StartsWith('.') || info.LastWriteTimeUtc < since.UtcDateTime) continue;
				// A transcript reached through more than one root must not be scanned (or charged
				// against) twice.
				if (!seen.Add(path)) continue;

				// A file whose modification time and size are unchanged keeps its cached entries.
				var stamp = new Stamp(info.LastWriteTimeUtc, info.Length);
				// A hit with a matching stamp keeps its entries and is not reparsed. Any change to
				// mtime or size reparses the whole file, because entries are never appended
				// incrementally.
				if (cache.TryGetValue(path, out var hit) && hit.Stamp == stamp) continue;
				cache[path] = new Cached(stamp, provider, parse(path));
			} catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
				continue;
			}
		}
	}

	// Records are scanned by substring before they are parsed: a transcript is thousands of lines and
	// only a handful carry anything this reader wants, so the residue rejects on character comparison
	// rather than a JsonDocument per line.
	private static IEnumerable<JsonElement> Lines(string path, string marker) {
		// Sharing read, write and delete lets the assistant keep appending to, or remove, the
		// transcript while it is being read.
		using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
		using var reader = new StreamReader(stream);
		while (reader.ReadLine() is { } line) {
			// The marker is only a cheap prefilter. Lines that match it still pass through the
			// structural checks in the parser.
			if (line.Length == 0 || line.Contains(marker, StringComparison.Ordinal) is false) continue;
			JsonElement element;
			try {
				using var document = JsonDocument.Parse(line);
				// The document is disposed at the end of this block, so the root is cloned to
				// outlive it.
				element = document.RootElement.Clone();
			} catch (JsonException) { continue; }
			if (element.ValueKind == JsonValueKind.Object) yield return element;
		}
	}

	private static List<Entry> ParseClaude(string path) {
		var entries = new List<Entry>();
		foreach (var line in Lines(path, "\"usage\"")) {
			if (Str(line, "type") != "assistant" || !line.TryGetProperty("message", out var message) || message.ValueKind != JsonValueKind.Object) continue;
			if (!message.TryGetProperty("usage", out var usage) || usage.ValueKind != JsonValueKind.Object) continue;
			if (DayOf(line) is not { } day) continue;

			var model = Str(message, "model") ?? "";
			// Synthetic placeholder messages carry no real spend.
			if (model == "<synthetic>") continue;
			var input = Int(usage, "input_tokens");
			var output = Int(usage, "output_tokens");
			var cacheWrite = Int(usage, "cache_creation_input_tokens");
			var cacheRead = Int(usage, "cache_read_input_tokens");
			var tokens = input + output + cacheWrite + cacheRead;
			// Records that total no tokens add nothing and are skipped.
			if (tokens <= 0) continue;

			var price = TokenPrice.Claude(model);
			var write = cacheWrite * price.CacheWrite5m;
			if (usage.TryGetProperty("cache_creation", out var split) && split.ValueKind == JsonValueKind.Object) {
				var hour = Int(split, "ephemeral_1h_input_tokens");
				var five = Int(split, "ephemeral_5m_input_tokens");
				// A zero split means the breakdown is absent, so the unsplit count stays
				// priced at the five-minute rate.
				if (hour + five > 0) write = five * price.CacheWrite5m + hour * price.CacheWrite1h;
			}
			// Prices are per million tokens. For example, 2,000 input at 3.0 plus 500 output at
			// 15.0 gives (6,000 + 7,500) / 1,000,000 = 0.0135 dollars.
			var cost = (input * price.Input + output * price.Output + cacheRead * price.CacheRead + write) / 1_000_000;
			// An assistant turn can repeat under one requestId as it streams; the same occurrence
			// carries the same id, so the global id collapses the duplicate.
			var id = Str(message, "id") is { } messageId ? $"{messageId}:{Str(line, "requestId")}" : null;
			entries.Add(new Entry(id, day, tokens, cost));
		}
		return entries;
	}

	private static List<Entry> ParseCodex(string path) {
		var entries = new List<Entry>();
		var model = "";

		// `total_token_usage` is a running total: carry it across lines and charge only the growth.
		static (long Input, long Cached, long Output, long Total) Split(JsonElement usage) =>
			(Int(usage, "input_tokens"), Int(usage, "cached_input_tokens"), Int(usage, "output_tokens"), Int(usage, "total_tokens"));

		var prior = (Input: 0L, Cached: 0L, Output: 0L, Total: 0L);
		foreach (var line in Lines(path, "\"type\"")) {
			if (!line.TryGetProperty("payload", out var payload) || payload.ValueKind != JsonValueKind.Object) continue;
			var type = Str(line, "type");
			// A model named by turn_context prices every later token_count in the file. Counts
			// that come before any turn_context are priced under the empty name.
			if (type == "turn_context" && Str(payload, "model") is { } named) {
				model = named;
				continue;
			}
			if (type != "event_msg" || Str(payload, "type") != "token_count") continue;
			if (!payload.TryGetProperty("info", out var info) || info.ValueKind != JsonValueKind.Object) continue;
			if (!info.TryGetProperty("total_token_usage", out var usage) || usage.ValueKind != JsonValueKind.Object) continue;
			if (DayOf(line) is not { } day) continue;
			var current = Split(usage);

			// A fresh conversation starts its totals over: a `total` that falls back below the running one is
			// a new chain rather than a correction, so its usage stands as written.
			if (current.Total < prior.Total) prior = default;
			var delta = (
				Input: Math.Max(0, current.Input - prior.Input),
				Cached: Math.Max(0, current.Cached - prior.Cached),
				Output: Math.Max(0, current.Output - prior.Output),
				Total: Math.Max(0, current.Total - prior.Total));
			// Prior advances even when nothing grew, so the next growth is measured from the
			// latest total.
			prior = current;
			if (delta.Total <= 0) continue;

			var price = TokenPrice.Codex(model);
			// Cached input is part of input_tokens, so only the uncached remainder is charged at
			// the input rate. For example, input 1,000 with 600 cached gives 400 at Input plus 600
			// at CacheRead. The Max guards against cached exceeding input.
			var cost = (Math.Max(0, delta.Input - delta.Cached) * price.Input + delta.Cached * price.CacheRead + delta.Output * price.Output) / 1_000_000;
			entries.Add(new Entry(null, day, delta.Total, cost));
		}
		return entries;
	}

	// Usage is bucketed by the local day of each record's own timestamp.
	private static DateOnly? DayOf(JsonElement line) {
		var stamp = Str(line, "timestamp");
		// A timestamp without an offset is read as UTC and then converted to the local day.
		return stamp is not null && DateTimeOffset.TryParse(stamp, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var parsed)
			? DateOnly.FromDateTime(Dates.Local(parsed).DateTime)
			: null;
	}

	private static string? Str(JsonElement element, string name) =>
		element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
			? value.GetString()
			: null;

	private static long Int(JsonElement element, string name) {
		if (!element.TryGetProperty(name, out var value)) return 0;
		return value.ValueKind switch {
			JsonValueKind.Number => value.TryGetInt64(out var whole) ? whole : (long)value.GetDouble(),
			JsonValueKind.String when long.TryParse(value.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) => number,
			_ => 0,
		};
	}
}
