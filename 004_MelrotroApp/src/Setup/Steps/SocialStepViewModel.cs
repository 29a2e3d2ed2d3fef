using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.ViewModels;
using Melrotro.Platform;

namespace Melrotro.App.Setup.Steps;

public sealed partial class SocialStepViewModel : ObservableBase
{
    /// <summary>
    /// Services are accepted for a uniform step constructor but not used.
    /// </summary>
    public SocialStepViewModel(NotchServices services)
    {
    }

    [RelayCommand]
    private static void OpenInstagram()
    {
        Open("https://instagram.com/examplecreator");
    }

    [RelayCommand]
    private static void OpenTikTok()
    {
        Open("https://tiktok.com/@examplecreator");
    }

    [RelayCommand]
    private static void OpenThreads()
    {
        Open("https://threads.com/@examplecreator");
    }

    /// <summary>
    /// Failures to launch the browser are swallowed so a click never crashes setup; only IO and
    /// invalid-operation errors are caught.
    /// </summary>
    private static void Open(string url)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception exception) when (
            exception is System.IO.IOException or InvalidOperationException)
        {
        }
    }
}
