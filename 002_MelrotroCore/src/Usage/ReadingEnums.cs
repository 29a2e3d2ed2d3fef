/*
 * Labels used on usage readings: which provider icon to show, what kind of reading it is, and its
 * status.
 */
namespace Melrotro.Core.Usage;

/// The icon shown for a provider.
public enum ProviderSymbol
{
    Claude, Codex, Cursor, Deepseek, Ollama, LmStudio, Endpoint, Antigravity, Glm, Grok,
    Kimi, Opencode, Commandcode, Minimax, Gemini, Copilot, Kiro, Devin, Qianwen
}

public enum ReadingKind { Quota, Model, Pricing }

/// <summary>
/// Error and NeedsAuth are how a provider reports a failed fetch.
/// </summary>
public enum ReadingStatus { Live, Stale, NeedsAuth, Error }
