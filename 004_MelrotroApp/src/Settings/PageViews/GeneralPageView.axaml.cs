using Avalonia.Controls;
using System.CodeDom.Compiler;
using Avalonia.Media.Immutable;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Input;
using Melrotro.App.Controls;
namespace Melrotro.App.Settings.PageViews;

public sealed partial class GeneralPageView : UserControl
{
	/// <summary>
	/// Code-behind only loads the markup; all text, state and commands come from the bound
	/// GeneralPageViewModel.
	/// </summary>
	public GeneralPageView()
	{
		InitializeComponent();
	}
}
