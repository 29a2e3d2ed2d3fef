/*
 * Maps connection ids to their defaults, display names, symbols, sign-in routes and localized
 * copy, and builds the list of rows this machine can read. ListedIds starts from BaseIds, drops
 * Kiro and Devin unless asked, puts profile directories found under the home folder right after
 * their provider, then appends endpoint ids. Reconcile then matches that list against saved
 * preferences. Most lookups are ordered switches, so prefix guards and exact ids must stay in
 * their current order. HasCredential only checks for files and a cached email, and Placeholder
 * combines Title, Symbol and Explanation into a NeedsAuth reading.
 */
using Melrotro.Core.Localization;
using Melrotro.Core.Usage;

namespace Melrotro.Core.Settings;

/// <summary>
/// The connection list's truth, kept beside the models instead of inside the UI: the
/// base ids, which ids are runtimes rather than a signed-in quota source, the names and
/// symbols for a synthetic endpoint or Ollama/LM Studio `:model:` row, and the notch's
/// reconciliation against what this machine can actually read.
/// </summary>
public static class ConnectionCatalog
{
    // Ollama and LM Studio also appear as dynamic `<id>:model:<model>` rows, so they are not
    // part of this fixed set.
    public static IReadOnlyList<string> BaseIds { get; } = new[]
    {
        "claude", "cursor", "codex", "antigravity", "glm", "minimax", "grok", "devin",
        "opencode", "commandcode", "copilot", "kimi", "kiro", "ollama", "ollama-local", "lmstudio",
        "gemini-api", "deepseek", "qianwenai",
    };

    /// <summary>
    /// Any id with this prefix counts as a runtime, is titled "Endpoint" and gets endpoint copy in
    /// Explanation. It is a different test from the "endpoint:" prefix checked in ShowsPlaceholder.
    /// </summary>
    public const string EndpointPrefix = "custom-endpoint-";

    /// <summary>
    /// Every base id gets one preference, unmuted and with an empty nickname, and StartsConnected
    /// decides whether it starts on. Reconcile builds preferences for new ids the same way.
    /// </summary>
    public static IReadOnlyList<AccountPreference> DefaultPreferences() =>
        BaseIds.Select(id => new AccountPreference(id, StartsConnected(id), Muted: false, Nickname: "")).ToList();

    /// <summary>
    /// The comparison is ordinal and prefix-aware: "claude", "claude-work" and "codex-alt" start
    /// connected, while "cursor", "claudex" and "codexfoo" do not.
    /// </summary>
    public static bool StartsConnected(string id) =>
        id == "claude" || id.StartsWith("claude-", StringComparison.Ordinal)
        || id == "codex" || id.StartsWith("codex-", StringComparison.Ordinal);

    /// <summary>
    /// Only "ollama-local" is a runtime, not the base "ollama" id, so ShowsPlaceholder("ollama")
    /// still returns true.
    /// </summary>
    public static bool IsRuntime(string id) =>
        id == "ollama-local" || id == "lmstudio" || id.StartsWith(EndpointPrefix, StringComparison.Ordinal);

    /// <summary>
    /// Whether a connection may be shown with a sign-in placeholder when it has no quota
    /// source. Runtimes and synthetic model or endpoint rows never are.
    /// </summary>
    public static bool ShowsPlaceholder(string id) =>
        !IsRuntime(id)
        && !id.Contains(":model:", StringComparison.Ordinal)
        && !id.StartsWith("ollama:", StringComparison.Ordinal)
        && !id.StartsWith("lmstudio:", StringComparison.Ordinal)
        && !id.StartsWith("endpoint:", StringComparison.Ordinal);

    /// <summary>
    /// The profile guards run before the exact ids: "claude-work" becomes "Claude work" and
    /// "antigravity-a" becomes "Antigravity a". The exact "claude" id does not match the "claude-"
    /// guard, because Has sees an empty suffix. Ids that no arm matches, such as an "ollama:" model
    /// row, are returned unchanged as their own title.
    /// </summary>
    public static string Title(string id) => id switch
    {
        _ when Has(id, "claude-", out var profile) => $"Claude {profile}",
        _ when Has(id, "codex-", out var profile) => $"Codex {profile}",
        _ when Has(id, "antigravity-", out var profile) => $"Antigravity {profile}",
        _ when id.StartsWith(EndpointPrefix, StringComparison.Ordinal) => "Endpoint",
        "claude" => "Claude",
        "cursor" => "Cursor",
        "codex" => "Codex",
        "antigravity" => "Antigravity",
        "glm" => "GLM",
        "minimax" => "MiniMax",
        "grok" => "Grok",
        "devin" => "Devin",
        "opencode" => "OpenCode",
        "commandcode" => "Command Code",
        "copilot" => "GitHub Copilot",
        "kimi" => "Kimi",
        "kiro" => "Kiro",
        "ollama" or "ollama-local" => "Ollama",
        "lmstudio" => "LM Studio",
        "gemini-api" => "Gemini API",
        "deepseek" => "DeepSeek",
        "qianwenai" => "QianwenAI",
        _ => id,
    };

    /// The brand the notch would otherwise draw a bare ▣ for. Derived from the id so a new
    /// `:model:` row keeps its provider's mark without being listed here by hand.
    public static ProviderSymbol Symbol(string id) => id switch
    {
        "claude" => ProviderSymbol.Claude,
        "cursor" => ProviderSymbol.Cursor,
        "codex" => ProviderSymbol.Codex,
        "antigravity" => ProviderSymbol.Antigravity,
        "glm" => ProviderSymbol.Glm,
        "minimax" => ProviderSymbol.Minimax,
        "grok" => ProviderSymbol.Grok,
        "devin" => ProviderSymbol.Devin,
        "opencode" => ProviderSymbol.Opencode,
        "commandcode" => ProviderSymbol.Commandcode,
        "copilot" => ProviderSymbol.Copilot,
        "kimi" => ProviderSymbol.Kimi,
        "kiro" => ProviderSymbol.Kiro,
        "ollama" or "ollama-local" => ProviderSymbol.Ollama,
        "lmstudio" => ProviderSymbol.LmStudio,
        "gemini-api" => ProviderSymbol.Gemini,
        "deepseek" => ProviderSymbol.Deepseek,
        "qianwenai" => ProviderSymbol.Qianwen,
        _ when id.StartsWith("claude-", StringComparison.Ordinal) => ProviderSymbol.Claude,
        _ when id.StartsWith("codex-", StringComparison.Ordinal) => ProviderSymbol.Codex,
        _ when id.StartsWith("antigravity-", StringComparison.Ordinal) => ProviderSymbol.Antigravity,
        _ when id.StartsWith("ollama:", StringComparison.Ordinal) => ProviderSymbol.Ollama,
        _ when id.StartsWith("lmstudio:", StringComparison.Ordinal) => ProviderSymbol.LmStudio,
        _ => ProviderSymbol.Endpoint,
    };

    /// <summary>
    /// How this row gets signed in — the typed route the UI turns into an app open, a
    /// sign-in modal, or guidance.
    /// </summary>
    public static SignInRoute Route(string id) => id switch
    {
        "claude" => new SignInRoute.Guidance("claude"),
        "cursor" => new SignInRoute.OpenApp("com.todesktop.230313mzl4w4u92", "Cursor", "cursor-agent login"),
        "codex" => new SignInRoute.OpenApp("com.openai.codex", "Codex", null),
        "antigravity" => new SignInRoute.OpenApp("com.google.antigravity", "Antigravity", null),
        "glm" => new SignInRoute.Guidance("GLM"),
        "minimax" => new SignInRoute.Modal("MiniMax", new Uri("https://www.minimax.io/")),
        "grok" => new SignInRoute.Guidance("grok login"),
        "devin" => new SignInRoute.OpenApp("com.devin.devin", "Devin", null),
        "opencode" => new SignInRoute.Guidance("opencode auth login"),
        "commandcode" => new SignInRoute.Guidance("Command Code"),
        "copilot" => new SignInRoute.Guidance("gh auth login"),
        "kimi" => new SignInRoute.Guidance("kimi"),
        "kiro" => new SignInRoute.Guidance("kiro-cli login"),
        "ollama" => new SignInRoute.Guidance("OLLAMA_API_KEY"),
        "ollama-local" => new SignInRoute.OpenApp("com.electron.ollama", "Ollama", null),
        "lmstudio" => new SignInRoute.OpenApp("ai.elementlabs.lmstudio", "LM Studio", null),
        "gemini-api" => new SignInRoute.Guidance("Gemini"),
        "deepseek" => new SignInRoute.Modal("DeepSeek", new Uri("https://platform.deepseek.com/")),
        "qianwenai" => new SignInRoute.Modal("QianwenAI", new Uri("https://platform-home.qianwenai.com/")),
        _ when id.StartsWith("claude-", StringComparison.Ordinal) => new SignInRoute.Guidance($"CLAUDE_CONFIG_DIR=~/.{id} claude"),
        _ when Has(id, "codex-", out var slug) => new SignInRoute.Guidance($"codex --profile {slug}"),
        _ when id.StartsWith("antigravity-", StringComparison.Ordinal) => new SignInRoute.Guidance($"~/.gemini/{id}"),
        _ when id.StartsWith(EndpointPrefix, StringComparison.Ordinal) => new SignInRoute.Guidance("Settings"),
        _ => new SignInRoute.Guidance(id),
    };

    /// <summary>
    /// The one-time disclosure a row may add when the user arms it, or `null` for every row
    /// but Cursor.
    /// </summary>
    public static string? AccessNotice(string id, AppLanguage language)
    {
        // Only Cursor's row reads OS credential storage, so only it carries this copy.
        return id != "cursor" ? null : Copy.Text(
            "O Cursor guarda o estado dos agentes no banco local do editor, neste Mac. Para mostrar se um agente está trabalhando ou esperando você, o Melrotro lê só os cabeçalhos desses chats. A cota também lê a sessão que o Cursor já salvou, e o macOS pode pedir o item Cursor Safe Storage no chaveiro. Nada disso sai do Mac, e a leitura só acontece com o Cursor ligado.",
            "Cursor keeps agent state in the editor's local database on this Mac. To " +
                "show whether an agent is working or waiting on you, Melrotro reads only " +
                "those chat headers. Usage also reads the session Cursor already saved, and " +
                "macOS may ask for the Cursor Safe Storage item in your keychain. None of " +
                "this leaves your Mac, and the read happens only while Cursor is on.",
            language);
    }

    /// Why a signed-in, enabled row still has nothing to show, typed by provider.
    public static string Explanation(string id, AppLanguage language)
    {
        // This local helper captures language, so each arm below only has to pass the Portuguese
        // and English strings.
        string Line(string portuguese, string english) => Copy.Text(portuguese, english, language);

        // The "claude-" arm calls Copy.Text directly so it can pass the profile's directory as an
        // extra argument next to the %@ copy; "claude-work" passes "~/.claude-work". The endpoint
        // guard comes after the exact ids, and any id nothing matches gets the generic on/off
        // copy.
        return id switch
        {
            _ when Has(id, "claude-", out var profile) => Copy.Text(
                "Execute `claude` apontando para %@.",
                "Run `claude` against %@.",
                language,
                "~/.claude-" + profile),
            _ when id.StartsWith("codex-", StringComparison.Ordinal) =>
                Line("Este perfil não usa o comando `codex` sem slug.", "This profile does not use plain `codex`."),
            "claude" => Line("Execute `claude` uma vez — ele faz o login e é a origem destas leituras. Use /login lá para trocar de conta.",
                "Run `claude` once — it signs in and is the source of these readings. Use /login there to switch accounts."),
            "cursor" => Line("Abra o Cursor e entre para ler esta conta. Sem o app, use `cursor-agent login`.",
                "Open Cursor and sign in to read this account. Without the app, run `cursor-agent login`."),
            "codex" => Line("Abra o Codex e entre para ler esta conta.", "Open Codex and sign in to read this account."),
            "antigravity" => Line("Abra o Antigravity e entre para ler esta conta.", "Open Antigravity and sign in to read this account."),
            "glm" => Line("A chave do Coding Plan precisa já estar numa ferramenta (Claude Code, ZCode ou OpenCode). Não há campo de chave aqui.",
                "The Coding Plan key has to already live in a tool (Claude Code, ZCode, or OpenCode). There is no key field here."),
            "minimax" => Line("Entre na janela do MiniMax, ou cole a chave do Coding Plan.",
                "Sign in to MiniMax, or paste a Coding Plan key."),
            "grok" => Line("Execute `grok login`. O CLI renova o token.", "Run `grok login`. The CLI renews the token."),
            "devin" => Line("Instale o Devin Desktop ou o CLI. Sem nenhuma das duas fontes, esta linha some.",
                "Install Devin Desktop or the CLI. With neither source, this row stays hidden."),
            "opencode" => Line("Execute `opencode auth login` no plano Go.",
                "Run `opencode auth login` on the Go plan."),
            "commandcode" => Line("Entre no app Command Code. A sessão fica em ~/.commandcode/auth.json.",
                "Sign in to the Command Code app. The session lives in ~/.commandcode/auth.json."),
            "copilot" => Line("Execute `gh auth login` e habilite o Copilot.", "Run `gh auth login` and enable Copilot."),
            "kimi" => Line("Execute `kimi` e /login. O CLI renova o token.", "Run `kimi` and /login. The CLI renews the token."),
            "kiro" => Line("Execute `kiro-cli login`. Sem o binário, a célula não aparece.",
                "Run `kiro-cli login`. Without the binary, the cell stays hidden."),
            "ollama" => Line("Cole a chave nesta linha, ou exporte OLLAMA_API_KEY. Sair daqui apaga a chave.",
                "Paste the key on this row, or export OLLAMA_API_KEY. Signing out here deletes the key."),
            "ollama-local" => Line("Abra o Ollama. Sem o daemon, o notch não desenha a célula.",
                "Open Ollama. Without the daemon, the notch draws no cell."),
            "lmstudio" => Line("Ligue o servidor local do LM Studio. O token só é enviado se você guardou um.",
                "Start the LM Studio local server. A token is sent only if you saved one."),
            "gemini-api" => Line("Não há login. O anel soma o que o Gemini CLI, o OpenCode ou o Hermes já gravaram.",
                "There is no login. The ring sums what Gemini CLI, OpenCode, or Hermes already wrote."),
            "deepseek" => Line("Entre na janela deste app. Nada é lido do Chrome.", "Sign in inside this app. Nothing is read from Chrome."),
            "qianwenai" => Line("Entre na janela deste app. A sessão fica no armazenamento daqui.",
                "Sign in inside this app. The session stays in this app's store."),
            _ when id.StartsWith(EndpointPrefix, StringComparison.Ordinal) =>
                Line("Configure o endpoint em Settings. Desligado, ele some do notch.", "Configure the endpoint in Settings. Turned off, it leaves the notch."),
            _ => Line("Ligue para passar a ler. Desligar não encerra a sessão na ferramenta.",
                "Turn it on to start reading. Turning it off does not sign out of the tool."),
        };
    }

    /// <summary>
    /// Profile ids share their base provider's label, so "codex-alt" gives "via Codex". Other ids
    /// go through Title: "kimi" gives "via Kimi", and "antigravity-a" gives "via Antigravity a"
    /// because Antigravity profiles have no guard here.
    /// </summary>
    public static string Via(string id) => id switch
    {
        "cursor" => "via Cursor",
        "codex" => "via Codex",
        "claude" => "via Claude Code",
        "antigravity" => "via Antigravity",
        _ when id.StartsWith("codex-", StringComparison.Ordinal) => "via Codex",
        _ when id.StartsWith("claude-", StringComparison.Ordinal) => "via Claude Code",
        _ => "via " + Title(id),
    };

    /// <summary>
    /// When the route opens an app, the app's name is used: "cursor" gives "Cursor" and
    /// "ollama-local" gives "Ollama". For guidance and modal routes the name falls back to Title,
    /// so "grok" gives "Grok".
    /// </summary>
    public static string OwnerName(string id) => Route(id) is SignInRoute.OpenApp open ? open.Name : Title(id);

    /// <summary>
    /// Keep exactly the listed rows, preserving the user's saved order for ones that already
    /// exist and appending new ones at the end. A dictionary merge here could not invalidate
    /// a Claude/Codex slug the user has since uninstalled.
    /// </summary>
    public static IReadOnlyList<AccountPreference> Reconcile(
        IReadOnlyList<AccountPreference> existing,
        IReadOnlyList<string> listed)
    {
        // Builds a hash set so that the filter below checks each saved preference in constant
        // time.
        var allowed = listed.ToHashSet();
        // Saved rows go into this list first, in their saved order, and new rows are added after
        // them.
        var result = new List<AccountPreference>();
        // Records which ids already came from saved preferences, so the append step below does not
        // create them again.
        var seen = new HashSet<string>();
        // Saved preferences whose id is no longer listed are dropped. For example, with saved
        // [codex, claude-old, claude] and listed [claude, codex, kimi], this step keeps codex and
        // then claude.
        foreach (var preference in existing.Where(a => allowed.Contains(a.Id))) { result.Add(preference); seen.Add(preference.Id); }
        // Each listed id that has no saved preference gets a default one, in listed order.
        // Continuing the example, kimi is appended with StartsConnected false, which gives [codex,
        // claude, kimi].
        result.AddRange(listed.Where(id => !seen.Contains(id))
            .Select(id => new AccountPreference(id, StartsConnected(id), Muted: false, Nickname: "")));
        // The order follows the saved preferences rather than the listed ids, which is why codex
        // can stay ahead of claude.
        return result;
    }

    /// <summary>
    /// The rows this machine can actually be reading: the base ids (Kiro and Devin only when
    /// included), discovered profiles right after their provider, then endpoint rows.
    /// </summary>
    public static IReadOnlyList<string> ListedIds(string home, bool includeKiro, bool includeDevin,
        System.Collections.Generic.IReadOnlyList<string>? endpointIds = null)
    {
        // Kiro and Devin are kept only when their flag is true, and every other base id is always
        // kept, in BaseIds order.
        var ids = BaseIds.Where(id => id switch { "kiro" => includeKiro, "devin" => includeDevin, _ => true }).ToList();
        // Skips any discovered profile whose id is already in the list, so a profile can never
        // duplicate an existing row.
        var profiles = DiscoveredProfiles(home).Where(id => !ids.Contains(id)).ToList();
        // The "claude", "codex" and "antigravity" anchors are never filtered out above, so each
        // group of profiles always finds its anchor. This gives, for example, [claude,
        // claude-work, cursor, codex, ...].
        InsertAfter(ids, "claude", profiles.Where(id => id.StartsWith("claude-", StringComparison.Ordinal)));
        // InsertAfter looks up the anchor's index again on each call, so the rows inserted after
        // "claude" do not shift where the Codex profiles land.
        InsertAfter(ids, "codex", profiles.Where(id => id.StartsWith("codex-", StringComparison.Ordinal)));
        // Antigravity ids come from ~/.gemini already shaped as "antigravity-..." rather than
        // being rebuilt from a dot-prefixed folder name.
        InsertAfter(ids, "antigravity", profiles.Where(id => id.StartsWith("antigravity-", StringComparison.Ordinal)));
        // Endpoint ids always come last. A null argument is treated as empty, and any id already
        // in the list is skipped.
        ids.AddRange((endpointIds ?? System.Array.Empty<string>()).Where(id => !ids.Contains(id)));
        // The result is what Reconcile receives as its listed ids.
        return ids;
    }

    /// <summary>
    /// Both files and directories count, because Names uses EnumerateFileSystemEntries. A home
    /// folder that is missing or cannot be read yields no profiles instead of throwing.
    /// </summary>
    public static IReadOnlyList<string> DiscoveredProfiles(string home)
    {
        // Claude and Codex profiles are added in the order the directory is enumerated, and
        // Antigravity profiles come after all of them.
        var ids = new List<string>();
        // Scans only the top level of home; nested folders are not searched.
        foreach (var name in Names(home))
        {
            // Removes the leading dot, so ".claude-work" becomes the id "claude-work".
            // HasCredential later adds the dot back to find the same folder.
            if (name.StartsWith(".claude-", StringComparison.Ordinal)) ids.Add("claude-" + name[".claude-".Length..]);
            // Works the same way for Codex: ".codex-alt" becomes "codex-alt".
            if (name.StartsWith(".codex-", StringComparison.Ordinal)) ids.Add("codex-" + name[".codex-".Length..]);
        }
        // The entry names under ~/.gemini are used as ids without any change.
        ids.AddRange(Names(Path.Combine(home, ".gemini")).Where(n => n.StartsWith("antigravity-", StringComparison.Ordinal)));
        // ListedIds then removes any of these ids that are already in the base list.
        return ids;
    }

    /// <summary>
    /// Cheap "has this row been signed in" probe — file-existence and one cached sign-in
    /// email, never a spawn or a network read.
    /// </summary>
    public static bool HasCredential(string id, string home, string? cursorStatePath)
    {
        // For Cursor, the only test is whether a cached sign-in email can be read from the given
        // state path.
        if (id == "cursor") return Providers.CursorProvider.CachedEmail(cursorStatePath) is not null;
        // The default Claude profile is read from ~/.claude.
        if (id == "claude") return ClaudeCredential(Path.Combine(home, ".claude"));
        // A Claude profile id maps back to its folder by adding the dot: "claude-work" becomes
        // ~/.claude-work.
        if (id.StartsWith("claude-", StringComparison.Ordinal)) return ClaudeCredential(Path.Combine(home, "." + id));
        // Only the base Codex id consults CODEX_HOME; Codex profiles use their own folders.
        if (id == "codex")
        {
            // An unset, empty or whitespace-only CODEX_HOME is ignored.
            var environment = Environment.GetEnvironmentVariable("CODEX_HOME");
            // The row counts as signed in when auth.json exists in the Codex folder chosen here.
            return File.Exists(Path.Combine(string.IsNullOrWhiteSpace(environment) ? Path.Combine(home, ".codex") : environment, "auth.json"));
        }
        // Codex profiles check ~/.codex-<slug>/auth.json. Every other id returns false here,
        // including Antigravity profiles, runtimes and endpoints.
        return id.StartsWith("codex-", StringComparison.Ordinal) && File.Exists(Path.Combine(home, "." + id, "auth.json"));
    }

    /// <summary>
    /// Any one of the three files is enough to count as signed in.
    /// </summary>
    private static bool ClaudeCredential(string directory) =>
        File.Exists(Path.Combine(directory, ".credentials.json"))
        || File.Exists(Path.Combine(directory, "credentials.json"))
        || File.Exists(Path.Combine(directory, ".claude.json"));

    /// <summary>
    /// Profile ids name their underlying tool, and "gemini-api" names "Gemini" rather than its
    /// Title "Gemini API". All other ids fall back to Title.
    /// </summary>
    public static string SignInTarget(string id) => id switch
    {
        "claude" => "Claude Code",
        _ when id.StartsWith("claude-", StringComparison.Ordinal) => "Claude Code",
        _ when id.StartsWith("codex-", StringComparison.Ordinal) => "Codex",
        _ when id.StartsWith("antigravity-", StringComparison.Ordinal) => "Antigravity",
        "gemini-api" => "Gemini",
        _ => Title(id),
    };

    /// <summary>
    /// The six strings are in Portuguese, English, German, French, Spanish and Dutch order; in
    /// English, "Codex" gives "Codex Usage".
    /// </summary>
    public static string UsageTitle(string name, AppLanguage language) => language.Pick(
        "Uso do " + name,
        name + " Usage",
        "Nutzung von " + name,
        "Utilisation de " + name,
        "Uso de " + name,
        "Gebruik van " + name);

    /// <summary>
    /// Builds the sign-in sentence around the tool name that SignInTarget returns.
    /// </summary>
    public static string SignInPrompt(string id, AppLanguage language)
    {
        // For example, "claude-work" resolves to "Claude Code", because profiles name their tool
        // rather than their own Title.
        var target = SignInTarget(id);
        // In English this gives "Sign in to Claude Code to read your usage", in the same
        // six-language order as UsageTitle.
        return language.Pick(
            "Entre no " + target + " para ler seu uso",
            "Sign in to " + target + " to read your usage",
            "Melde dich bei " + target + " an, um die Nutzung zu lesen",
            "Connectez-vous à " + target + " pour lire votre utilisation",
            "Entra en " + target + " para leer tu uso",
            "Log in bij " + target + " om je gebruik te lezen");
    }

    // The placeholder Monitors shows when a connection has no quota source: the provider's
    // name and sign-in copy, not a fictional quota.
    public static UsageReading Placeholder(string id, string nickname, AppLanguage language, DateTimeOffset? now = null) =>
        new(id, nickname.Length == 0 ? Title(id) : nickname, Symbol(id),
            System.Array.Empty<UsageWindow>(), ReadingStatus.NeedsAuth, now ?? DateTimeOffset.Now,
            null, null, null, Explanation(id, language), ReadingKind.Quota);

    // True for `prefix` followed by a suffix, or for `prefix` alone with an empty suffix.
    private static bool Has(string id, string prefix, out string rest)
    {
        // When the prefix does not match, rest is "", so callers never receive a partial value:
        // "xcodex-a" checked against "codex-" gives "".
        rest = id.StartsWith(prefix, StringComparison.Ordinal) ? id[prefix.Length..] : "";
        // For example, "codex-alt" gives rest "alt" and true, while "codex" gives "" and false.
        return rest.Length > 0 || id == prefix;
    }

    /// <summary>
    /// The extras are inserted as one block directly after the anchor, and their order is kept.
    /// </summary>
    private static void InsertAfter(List<string> ids, string anchor, IEnumerable<string> extras)
    {
        // Looks up the anchor's current position, which may have moved after earlier inserts.
        int at = ids.IndexOf(anchor);
        // If the anchor is absent, the extras are quietly dropped instead of being appended.
        if (at >= 0) ids.InsertRange(at + 1, extras);
    }

    /// <summary>
    /// Returns bare entry names. A missing folder, or one that cannot be read, gives an empty list.
    /// </summary>
    private static List<string> Names(string directory)
    {
        // Calling ToList inside the try makes the lazy enumeration run here, so I/O and permission
        // errors raised while listing are caught too. Other exception types still propagate, and
        // OfType removes any null names.
        try { return Directory.Exists(directory) ? Directory.EnumerateFileSystemEntries(directory).Select(Path.GetFileName).OfType<string>().ToList() : new(); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return new(); }
    }
}
