namespace Melrotro.Core.Island;

/// One notice in the Inbox: a notification's title is its sender, its body the message.
public sealed record InboxItem(Guid Id, string App, string Title, string Body, DateTimeOffset Date)
{
    public string Sender => Title;
    public string NoticeBody => Body;
}

/// Which apps' notices take the notch by default.
public static class NotchNotices
{
    static readonly string[] ModelNames = ["Claude", "ChatGPT", "Codex", "Cursor", "Gemini", "Copilot", "DeepSeek"];

    public static bool IsWhatsApp(string app) => app.Contains("WhatsApp", StringComparison.OrdinalIgnoreCase);

    /// Whether the text names a model app anywhere in it.
    public static bool IsModelApp(string text) =>
        ModelNames.Any(name => text.Contains(name, StringComparison.OrdinalIgnoreCase));
}
