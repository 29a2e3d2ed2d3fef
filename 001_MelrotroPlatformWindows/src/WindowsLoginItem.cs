using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Melrotro.Platform.Windows;

/// <summary>
/// Start at login through the current user's Run key: a value named after the app holding this
/// executable's quoted path. Only an entry for this executable counts as enabled. Registry errors
/// reach the caller.
/// </summary>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsLoginItem : ILoginItem
{
    private const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string Name = "Melrotro";

    private static string Command => $"\"{Environment.ProcessPath}\"";

    public bool IsEnabled
    {
        get
        {
            using RegistryKey? run = Registry.CurrentUser.OpenSubKey(Run);
            return run?.GetValue(Name) is string command
                && string.Equals(command, Command, StringComparison.OrdinalIgnoreCase);
        }
    }

    public void SetEnabled(bool enabled)
    {
        using RegistryKey run = Registry.CurrentUser.CreateSubKey(Run);
        if (enabled) run.SetValue(Name, Command);
        else run.DeleteValue(Name, throwOnMissingValue: false);
    }
}
