using Avalonia.Controls;


namespace Melrotro.App.Settings.PageViews;




/// <summary>
/// Ollama 提供商設定頁：啟用開關、可編輯欄位、動作按鈕與狀態說明。
/// </summary>


public sealed class OllamaPageView : UserControl

{
    /// <summary>
    /// Loads the markup, whose compiled bindings expect an OllamaPageViewModel as DataContext.
    /// </summary>
    public OllamaPageView() { this.InitializeComponent(); }

    /// <summary>
    /// Passing false skips loading the markup, so the page has none of its controls or compiled
    /// bindings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
