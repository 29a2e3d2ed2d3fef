/*
 * Holds the location step's consent flag as a bindable property; setting it triggers no other
 * action in this class.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Melrotro.App.ViewModels;
using Melrotro.Platform;

namespace Melrotro.App.Setup.Steps;

public sealed partial class LocationStepViewModel : ObservableBase
{
    private readonly NotchServices services;

    [ObservableProperty]
    private bool consent;

    public LocationStepViewModel(NotchServices services)
    {
        this.services = services;
    }
}
