using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Avalonia.Media.Imaging;
using Microsoft.Win32;

namespace Melrotro.App.Shell;

/// <summary>
/// What Melrotro knows about the Windows account it is running under — the
/// first name, the account picture and the desktop wallpaper.
///
/// The picture comes from the registry's AccountPicture store, the per-user
/// AccountPictures folder, or the stock user-192.png at ProgramData. All of
/// it is resolved once.
/// </summary>
public static class UserProfile
{
    /// <summary>
    /// Lazy makes each lookup run once per process; a null result is cached too, so a picture added
    /// later is not seen until restart.
    /// </summary>
    private static readonly Lazy<Bitmap?> PictureCache = new(LoadPicture);
    private static readonly Lazy<Bitmap?> WallpaperCache = new(LoadWallpaper);

    /// <summary>First part of the account name with its first letter capitalised, or "você" when there is no account name.</summary>
    public static string FirstName
    {
        get
        {
            var account = Environment.UserName;
            if (string.IsNullOrWhiteSpace(account))
            {
                return "você";
            }

            // Takes the text before the first separator, so "ana.silva" gives "Ana" and "joao_p"
            // gives "Joao".
            var name = account.Split('.', ' ', '_', '-')[0];
            // A one-letter name is upper-cased whole; longer names keep the rest of their letters
            // as typed.
            return name.Length > 1
                ? char.ToUpperInvariant(name[0]) + name[1..]
                : name.ToUpperInvariant();
        }
    }

    /// <summary>Fallback glyph for an account with no picture yet.</summary>
    public static string Initials => FirstName.Length == 0
        ? "?"
        : FirstName[..1].ToUpperInvariant();

    /// <summary>The account's own picture, or nothing when there is none.</summary>
    public static Bitmap? Picture => PictureCache.Value;

    public static bool HasPicture => PictureCache.Value is not null;

    /// <summary>
    /// The account's desktop wallpaper. Read from the registry's WallPaper
    /// first, then the TranscodedWallpaper in the user's own profile.
    /// </summary>
    public static Bitmap? Wallpaper => WallpaperCache.Value;

    public static bool HasWallpaper => WallpaperCache.Value is not null;

    /// <summary>
    /// Order is registry store, then the AccountPictures folder, then the stock image; the first
    /// that opens wins.
    /// </summary>
    private static Bitmap? LoadPicture()
    {
        // Returns null off Windows, so HasPicture is false there.
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        try
        {
            // The registry's AccountPicture store first; the folder
            // fallbacks below cover what it cannot provide.
            if (WindowsIdentity.GetCurrent().User?.Value is { Length: > 0 } sid)
            {
                // Keyed by the account's SID under HKLM, so the read may fail with a security or
                // access error, which the filter below catches.
                using var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\AccountPicture\Users\" + sid);
                if (key is not null)
                {
                    // Largest size first.
                    foreach (var size in new[] { 1080, 448, 424, 240, 208, 192, 96, 64, 48 })
                    {
                        // Skips entries whose file is missing or zero-length so a stale entry
                        // falls through to a smaller size.
                        // An undecodable file falls through the same way.
                        if (key.GetValue($"Image{size}") is string cached &&
                            File.Exists(cached) && new FileInfo(cached).Length > 0 &&
                            Open(cached) is { } picture)
                        {
                            return picture;
                        }
                    }
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
        }

        var largest = Largest(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Windows", "AccountPictures"));
        if (largest is not null)
        {
            return largest;
        }

        // Used when neither the store nor the folder yields a picture; null if the file is absent.
        return Open(@"C:\ProgramData\Microsoft\User Account Pictures\user-192.png");
    }

    /// <summary>
    /// The desktop wallpaper: the registry's WallPaper file, or else the
    /// TranscodedWallpaper Windows keeps in the profile.
    /// </summary>
    private static Bitmap? LoadWallpaper()
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        // The chosen file first, then the transcoded copy.
        var candidates = new[] { RegistryWallpaperPath(), TranscodedPath() };

        // An empty or unset registry value is skipped so the transcoded copy is tried.
        foreach (var candidate in candidates)
        {
            if (string.IsNullOrWhiteSpace(candidate))
            {
                continue;
            }

            // A file that exists but fails to decode falls through to the next candidate.
            if (Open(candidate) is { } bitmap)
            {
                return bitmap;
            }
        }

        return null;
    }

    /// <summary>
    /// Null when the key or value is missing or unreadable.
    /// </summary>
    private static string? RegistryWallpaperPath()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop");
            return key?.GetValue("WallPaper") as string;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            return null;
        }
    }

    private static string TranscodedPath() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Microsoft", "Windows", "Themes", "TranscodedWallpaper");

    /// <summary>The largest PNG in the account's AccountPictures store.</summary>
    private static Bitmap? Largest(string folder)
    {
        try
        {
            if (!Directory.Exists(folder))
            {
                return null;
            }

            // Only non-empty PNGs are considered; the largest file wins.
            var largest = new DirectoryInfo(folder)
                .EnumerateFiles("*.png")
                .Where(file => file.Length > 0)
                .MaxBy(file => file.Length);

            // Size is judged by file bytes, not pixel dimensions.
            return largest is null ? null : Open(largest.FullName);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns null for a missing, locked or undecodable file instead of throwing; other exception
    /// types still propagate.
    /// </summary>
    private static Bitmap? Open(string path)
    {
        try
        {
            return File.Exists(path) ? new Bitmap(path) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return null;
        }
    }
}
