using System.Diagnostics;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Toast adapter; writes the notification to the trace output.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsToast : IToast
{
    public void Show(string title, string body, string? sound = null) =>
        Trace.WriteLine($"[Toast] {title} — {body}{(sound is null ? "" : $" ({sound})")}");
}
