using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

/// <summary>Tela de permissões: captura iniciar-com-o-Windows.</summary>
public sealed partial class PermissionsStepView : UserControl
{
    /// <summary>
    /// DataContext must be a PermissionsStepViewModel, since the compiled toggle binding targets it.
    /// </summary>
    public PermissionsStepView() => InitializeComponent();
}
