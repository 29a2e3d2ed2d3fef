using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

public sealed partial class QuickSettingsStepView : UserControl
{
    public QuickSettingsStepView() => InitializeComponent();

}
