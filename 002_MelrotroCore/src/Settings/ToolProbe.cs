namespace Melrotro.Core.Settings;

/// <summary>
/// The "is this CLI installed" probe behind the Kiro and Devin rows: a plain `$PATH` scan,
/// no spawn, no shell-profile resources.
/// </summary>
public static class ToolProbe
{
    /// <summary>
    /// Checks only that a file exists, not that it can be run. An empty or unset PATH returns
    /// false.
    /// </summary>
    public static bool CommandExists(string name, string? path = null, string? pathExt = null)
    {
        var directories = (path ?? Environment.GetEnvironmentVariable("PATH") ?? "")
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
        // On Windows the bare name is tried first, then each PATHEXT suffix, e.g. "kiro-cli.EXE".
        // Elsewhere only the bare name is tried.
        var extensions = OperatingSystem.IsWindows()
            ? (pathExt ?? Environment.GetEnvironmentVariable("PATHEXT") ?? ".EXE;.CMD;.BAT").Split(';', StringSplitOptions.RemoveEmptyEntries).Prepend("")
            : new[] { "" };
        return directories.Any(directory => extensions.Any(ext => File.Exists(Path.Combine(directory, name + ext))));
    }
}
