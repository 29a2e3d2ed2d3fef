using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

/// <summary>
/// Code-behind for the welcome step; its AXAML binds the WelcomeStepViewModel's members.
/// </summary>
public sealed partial class WelcomeStepView : UserControl
{
    public WelcomeStepView() => InitializeComponent();
}
