using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

public sealed partial class TrayStepView : UserControl
{
    /// <summary>
    /// View for the tray step; binds to TrayStepViewModel.
    /// </summary>
    public TrayStepView()
    {
        // Loads the AXAML tree, including the two-way tray location binding.
        InitializeComponent();
    }
}
