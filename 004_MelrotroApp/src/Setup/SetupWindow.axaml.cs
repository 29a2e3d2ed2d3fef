/*
 * Hosts the setup wizard window, binding it to its view model, closing it when that view model
 * requests completion, and letting a left-button press on the drag strip move it.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Melrotro.App.Shell;

namespace Melrotro.App.Setup;

/// <summary>First-run, step-by-step wizard.</summary>
public sealed partial class SetupWindow : Window
{
    public SetupShellViewModel ViewModel { get; }

    public SetupWindow()
    {
        InitializeComponent();
        if (DragStrip is not null) DragStrip.PointerPressed += OnStripPressed;
    }

    /// <summary>
    /// Chaining to the parameterless constructor loads the markup and hooks the drag strip before
    /// the view model is bound.
    /// </summary>
    internal SetupWindow(Melrotro.Platform.NotchServices services, WindowRegistry registry) : this()
    {
        ViewModel = new SetupShellViewModel(services);
        ViewModel.CompletionRequested += (_, _) => Close();
        DataContext = ViewModel;
    }

    private void OnStripPressed(object? sender, PointerPressedEventArgs e)
    {
        // Only the left button starts a window move; other buttons leave the window in place.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) BeginMoveDrag(e);
    }
}
