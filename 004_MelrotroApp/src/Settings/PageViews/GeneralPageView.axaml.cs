/*
 * Avalonia user control whose constructor loads its layout from markup.
 */
using Avalonia.Controls;
namespace Melrotro.App.Settings.PageViews;

public sealed partial class GeneralPageView : UserControl
{
	public GeneralPageView()
	{
		InitializeComponent();
	}
}
