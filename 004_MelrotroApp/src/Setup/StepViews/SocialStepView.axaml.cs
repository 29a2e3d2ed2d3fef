using Avalonia.Controls;

namespace Melrotro.App.Setup.StepViews;

/// <summary>
/// Passo opcional de redes sociais. Cada selo aciona o comando do respectivo perfil.
/// </summary>
public sealed partial class SocialStepView : UserControl
{
    public SocialStepView()
    {
        // Loads the markup; the badge buttons bind OpenInstagramCommand, OpenTikTokCommand and
        // OpenThreadsCommand from the DataContext.
        InitializeComponent();
    }
}
