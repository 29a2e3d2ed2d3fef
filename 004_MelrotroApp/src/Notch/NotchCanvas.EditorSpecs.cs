using Avalonia;
using Avalonia.Controls;
using System;

namespace Melrotro.App.Notch;

/// <summary>The composer's pill, its placeholder and its font.</summary>
internal sealed record ComposerSpec(
    Rect Bounds, double FontSize, double Corner, double LeadPadding, string Placeholder);

/// <summary>The note card's frame, its body font and trim.</summary>
internal sealed record NoteEditorSpec(
    Rect Bounds, double FontSize, bool Bold, bool Italic, bool Underline,
    Guid Note, double Scale = 1d, double Opacity = 1d);

internal sealed partial class NotchCanvas : Control
{
    /// <summary>
    /// Timer gestures the canvas tells apart. Members take implicit values 0 through 6 in
    /// declaration order, so inserting or reordering members changes their numbers.
    /// </summary>
    private enum TimerGesture
    {
        FocusMode,
        BreakMode,
        Start,
        Ruler,
        Preset,
        Pause,
        Cancel
    }
}
