/*
 * Offers one command per social profile. Each command passes a fixed link to Open, which hands it
 * to the platform's app service.
 */
using CommunityToolkit.Mvvm.Input;
using Melrotro.App.ViewModels;
using Melrotro.Core.License;
using Melrotro.Platform;

namespace Melrotro.App.Setup.Steps;

public sealed partial class SocialStepViewModel : ObservableBase
{
    private readonly NotchServices services;

    public SocialStepViewModel(NotchServices services)
    {
        this.services = services;
    }

    /// <summary>
    /// The toolkit's RelayCommand attribute exposes this method as OpenInstagramCommand, and the
    /// two methods below it in the same way.
    /// </summary>
    [RelayCommand]
    private void OpenInstagram()
    {
        Open(MelrotroLinks.Instagram);
    }

    [RelayCommand]
    private void OpenTikTok()
    {
        Open(MelrotroLinks.TikTok);
    }

    [RelayCommand]
    private void OpenThreads()
    {
        Open(MelrotroLinks.Threads);
    }

    /// <summary>The platform's shell opens it in the default browser.</summary>
    private void Open(Uri url) => services.Platform.Apps.OpenUrl(url);
}
