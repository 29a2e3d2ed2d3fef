using System.Diagnostics;
using System.Runtime.InteropServices;
using Melrotro.Core.Settings;

namespace Melrotro.App.Services.Sound;

/// <summary>
/// Plays a named alert sound ("Glass", "Ping"...) from the OS's own sound folders with the OS's
/// player; where there is no such file or player, nothing plays.
/// </summary>
internal static class SoundPreview
{
    static readonly string[] Folders = OperatingSystem.IsWindows()
        ? [Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media")]
        : OperatingSystem.IsMacOS() ? ["/System/Library/Sounds"] : ["/usr/share/sounds"];

    public static void Play(string name)
    {
        var file = Folders.Where(Directory.Exists)
            .SelectMany(folder => Directory.EnumerateFiles(folder, name + ".*", SearchOption.AllDirectories))
            .FirstOrDefault();
        if (file is null) return;
        if (OperatingSystem.IsWindows())
        {
            PlaySound(file, 0, SndFilename | SndAsync);
            return;
        }
        var player = OperatingSystem.IsMacOS() ? "afplay" : "paplay";
        if (!ToolProbe.CommandExists(player)) return;
        try { Process.Start(player, [file])?.Dispose(); }
        catch (System.ComponentModel.Win32Exception) { }
    }

    const uint SndAsync = 0x0001, SndFilename = 0x00020000;

    [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
    static extern bool PlaySound(string file, nint module, uint flags);
}
