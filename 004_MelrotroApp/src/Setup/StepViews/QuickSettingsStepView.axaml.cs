using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace Melrotro.App.Setup.StepViews;

public sealed class QuickSettingsStepView : UserControl
{
    public QuickSettingsStepView() => InitializeComponent();

    [ExcludeFromCodeCoverage]
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
