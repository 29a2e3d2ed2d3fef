using Avalonia.Markup.Xaml;
using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

/// <summary>
/// Code-behind for the welcome step; its AXAML turns off compiled bindings, so every binding there
/// resolves by name on the runtime DataContext.
/// </summary>
public sealed partial class WelcomeStepView : UserControl
{
    public WelcomeStepView() => InitializeComponent();
}
