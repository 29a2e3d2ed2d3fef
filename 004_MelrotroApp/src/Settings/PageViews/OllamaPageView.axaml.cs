using Avalonia.Controls;


namespace Melrotro.App.Settings.PageViews;




/// <summary>
/// Ollama 提供商設定頁：啟用開關、可編輯欄位、動作按鈕與狀態說明。
/// </summary>


public sealed partial class OllamaPageView : UserControl

{
    /// <summary>
    /// Loads the markup, whose compiled bindings expect an OllamaPageViewModel as DataContext.
    /// </summary>
    public OllamaPageView() { this.InitializeComponent(); }

}
