using Avalonia.Controls;


namespace Melrotro.App.Settings.PageViews;




/// <summary>
/// Ollama provider settings page: the enable switch, editable fields, action buttons and status line.
/// </summary>


public sealed partial class OllamaPageView : UserControl

{
    /// <summary>
    /// Loads the markup, whose compiled bindings expect an OllamaPageViewModel as DataContext.
    /// </summary>
    public OllamaPageView() { this.InitializeComponent(); }

}
