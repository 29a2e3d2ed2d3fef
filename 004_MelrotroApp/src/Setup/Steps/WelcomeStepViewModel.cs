using System.Reflection;
using Melrotro.App.Shell;
using Melrotro.App.ViewModels;
using Melrotro.Platform;

namespace Melrotro.App.Setup.Steps;

/// <summary>
/// The greeting has no choice to record. It exists so the account the window
/// opened with is visibly acknowledged before the deeper pages ask for decisions.
/// </summary>
public sealed class WelcomeStepViewModel(NotchServices _) : ObservableBase
{
    /// <summary>"Oi, &lt;first name&gt;!" — the first thing the app says about the person who is using it.</summary>
    public static string Greeting => $"Oi, {UserProfile.FirstName}!";

    /// <summary>
    /// Bound next to Avatar so the initials can stand in when HasAvatar is false.
    /// </summary>
    public static string Initials => UserProfile.Initials;

    public static Avalonia.Media.Imaging.Bitmap? Avatar => UserProfile.Picture;

    public static bool HasAvatar => UserProfile.HasPicture;

    /// <summary>The user's own picture, so the preview below reads as their desk.</summary>
    public static Avalonia.Media.Imaging.Bitmap? Wallpaper => UserProfile.Wallpaper;

    public static bool HasWallpaper => UserProfile.HasWallpaper;

    public static string Version => typeof(WelcomeStepViewModel).Assembly.GetName().Version?.ToString(3) ?? "1.2.2";
}
