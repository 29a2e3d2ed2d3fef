using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

public sealed partial class LocationStepView : UserControl
{
    public LocationStepView()
    {
        // Loads the XAML whose ToggleSwitch binds Consent on the inherited DataContext.
        InitializeComponent();
    }
}
