/*
 * Lets the user reorder account rows by dragging a handle tagged as a drag handle. A press
 * snapshots every row's container, the id order and each row's frame in the shared panel, then
 * captures the pointer on the handle. Each move asks AccountReorder for a clamped translation and
 * a shift for every row; the dragged row follows the pointer and the other rows slide with
 * animation. Releasing ends the drag and commits it, and so does a move with the left button
 * already up; losing capture ends it without committing. Offsets are reset before the view model's
 * Move is called.
 */
using System.Linq;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using Melrotro.App.Settings.Pages;
using Melrotro.Core.Geometry;
using Melrotro.Core.Settings;

namespace Melrotro.App.Settings.PageViews;

/// <summary>Dragging a row only re-orders it; the reorder applies on release.</summary>
public sealed partial class AccountsPageView : UserControl
{
    private const string HandleTag = "drag-handle";

    private static readonly TimeSpan SlideDuration = TimeSpan.FromSeconds(0.16);
    private static readonly IBrush LiftedBackground = new SolidColorBrush(Colors.White, 0.06);

    /// <summary>
    /// These snapshots are filled on press and hold only for one drag; their order follows the
    /// panel's children.
    /// </summary>
    private List<(AccountsPageViewModel.AccountRow Row, ContentPresenter Container)> rows = [];
    private Dictionary<string, RectD> frames = [];
    private List<string> ids = [];

    private AccountsPageViewModel.AccountRow? dragRow;
    private Panel? dragPanel;
    private Control? dragHandle;
    private IPointer? dragPointer;
    /// <summary>
    /// startY is the press position relative to the panel; translation is the last clamped delta,
    /// which EndDrag reuses to choose the target index.
    /// </summary>
    private double startY, translation;

    public AccountsPageView()
    {
        InitializeComponent();
        AddHandler(PointerPressedEvent, OnPointerPressed, RoutingStrategies.Bubble);
        // handledEventsToo keeps moves and releases arriving while a child marks them handled
        // during capture.
        AddHandler(PointerMovedEvent, OnPointerMoved, RoutingStrategies.Bubble, handledEventsToo: true);
        AddHandler(PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Bubble, handledEventsToo: true);
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.Source is not Control handle || handle.Tag is not HandleTag) return;
        if (handle.DataContext is not AccountsPageViewModel.AccountRow dragged) return;
        if (DataContext is not AccountsPageViewModel) return;
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        if (RowContainer(handle) is not { } container || container.GetVisualParent() is not Panel panel) return;

        // Only presenters bound to an AccountRow count, so other children of the panel are left
        // out of the reorder.
        rows = panel.Children.OfType<ContentPresenter>()
            .Where(child => child.DataContext is AccountsPageViewModel.AccountRow)
            .Select(child => (Row: (AccountsPageViewModel.AccountRow)child.DataContext!, Container: child))
            .ToList();
        ids = rows.Select(item => item.Row.Id).ToList();
        // ToDictionary throws if two rows share an Id.
        frames = rows.ToDictionary(item => item.Row.Id, item => FrameOf(item.Container, panel));
        dragRow = dragged;
        dragPanel = panel;
        dragHandle = handle;
        dragPointer = e.Pointer;
        startY = e.GetPosition(panel).Y;
        translation = 0;

        container.ZIndex = 1;
        container.Background = LiftedBackground;
        container.CornerRadius = new CornerRadius(10);
        SetOffset(container, 0, animate: false);
        handle.Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
        HandleIcon(handle).Foreground = new SolidColorBrush(Colors.White, 0.95);
        // Removing before adding keeps repeated presses from attaching the handler twice.
        handle.PointerCaptureLost -= OnHandleCaptureLost;
        handle.PointerCaptureLost += OnHandleCaptureLost;
        e.Pointer.Capture(handle);
        e.Handled = true;
    }

    private void OnHandleCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
        if (dragRow is not null) EndDrag(commit: false);
    }

    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (dragRow is null || dragPanel is null)
            return;
        // A release that never arrived is treated as a normal drop.
        if (!e.GetCurrentPoint(dragPanel).Properties.IsLeftButtonPressed)
        {
            EndDrag(commit: true);
            return;
        }
        var y = e.GetPosition(dragPanel).Y;
        // For example, a press at Y 100 and a pointer at Y 140 give a raw delta of 40, which is
        // then clamped.
        translation = AccountReorder.ClampedTranslation(y - startY, dragRow.Id, ids, frames);
        foreach (var (row, container) in rows)
        {
            var isDragged = row.Id == dragRow.Id;
            var shift = AccountReorder.Shift(row.Id, dragRow.Id, translation, ids, frames);
            // The dragged row is not animated so it tracks the pointer without lag.
            SetOffset(container, shift, animate: !isDragged);
        }
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (dragRow is null) return;
        EndDrag(commit: true);
        e.Handled = true;
    }

    private void EndDrag(bool commit)
    {
        if (dragRow is null || dragHandle is null) return;
        var row = dragRow;
        var handle = dragHandle;
        var pointer = dragPointer;
        // An aborted drag gives a null target, so no move happens.
        var target = commit ? AccountReorder.TargetIndex(ids, row.Id, translation, frames) : null;
        var from = ids.IndexOf(row.Id);
        // Clearing state before releasing capture makes OnHandleCaptureLost, fired by that
        // release, find dragRow null and do nothing.
        dragRow = null;
        dragPanel = null;
        dragHandle = null;
        dragPointer = null;

        foreach (var (_, container) in rows)
        {
            SetOffset(container, 0, animate: false);
            container.ZIndex = 0;
            container.Background = null;
        }
        rows = [];
        handle.Cursor = new Cursor(StandardCursorType.Hand);
        HandleIcon(handle).Foreground = new SolidColorBrush(Colors.White, 0.45);
        pointer?.Capture(null);

        // from is the row's index in the snapshot, so dropping a row where it started makes no
        // call.
        if (target is int to && to != from && DataContext is AccountsPageViewModel vm)
            vm.Move(row.Id, to);
    }

    private static ContentPresenter? RowContainer(Visual from)
    {
        // This walks up from the handle to the first presenter whose parent is a Panel, which is
        // the row's container.
        for (Visual? v = from; v is not null; v = v.GetVisualParent())
            if (v is ContentPresenter container && container.GetVisualParent() is Panel)
                return container;
        return null;
    }

    /// <summary>A row's layout box in its panel's own coordinates.</summary>
    private static RectD FrameOf(ContentPresenter container, Visual relativeTo)
    {
        // TranslatePoint yields null when the two visuals share no ancestor; the origin then falls
        // back to 0,0.
        var origin = container.TranslatePoint(new Point(0, 0), relativeTo) ?? new Point();
        return new RectD(origin.X, origin.Y, container.Bounds.Width, container.Bounds.Height);
    }

    /// <summary>The offset is a TranslateTransform so it can carry a transition when animated.</summary>
    private static void SetOffset(ContentPresenter container, double y, bool animate)
    {
        if (container.RenderTransform is not TranslateTransform transform)
        {
            transform = new TranslateTransform();
            container.RenderTransform = transform;
        }
        // Transitions are replaced on every call; null makes the reset jump at once instead of
        // sliding.
        transform.Transitions = animate ? new Transitions { new DoubleTransition { Property = TranslateTransform.YProperty, Duration = SlideDuration } } : null;
        transform.Y = y;
    }

    /// <summary>
    /// The cast expects the handle to be a Border whose child is a VectorIcon; any other shape
    /// throws.
    /// </summary>
    private static Melrotro.App.Controls.VectorIcon HandleIcon(Control handle) =>
        (Melrotro.App.Controls.VectorIcon)((Border)handle).Child!;
}
