/*
 * Turns layout metrics and global pointer positions into NotchState calls: Relayout tracks the
 * target frame plus a short-lived copy of the one before it, Track peeks, opens on dwell and
 * closes after a delay, and PressAnywhere closes on outside clicks. Its two one-shot timers clear
 * themselves when they fire and are not restarted while pending.
 */
using Melrotro.Core.Geometry;
using Melrotro.Core.Settings;

namespace Melrotro.Core.Island;

/// <summary>The hover and close heuristics the platform arbitrates.</summary>
public sealed class NotchTracker(NotchState state, TimeProvider? time = null)
{
    public static readonly TimeSpan PeekOpenDelay = TimeSpan.FromMilliseconds(160);
    public static readonly TimeSpan CloseDelay = TimeSpan.FromMilliseconds(200);
    /// <summary>
    /// A replaced frame still counts in hit tests this long: a change at time T keeps the old frame
    /// live until T plus 600 ms.
    /// </summary>
    public static readonly TimeSpan PreviousFrameGrace = TimeSpan.FromMilliseconds(600);

    private readonly TimeProvider time = time ?? TimeProvider.System;
    private ITimer? peekWork, closeWork;

    public NotchState State { get; } = state;
    public RectD? TargetFrame { get; private set; }
    public bool TakesPointer { get; private set; }

    private RectD? previousFrame;
    private DateTimeOffset previousUntil;
    private LayoutInput? lastInput;
    private PointD lastMouse;

    /// <summary>Fold the latest metrics into the island. Returns true when the
    /// frame moved, so the platform knows to resize before presenting again.</summary>
    public bool Relayout(LayoutInput input)
    {
        lastInput = input;
        var frame = NotchLayout.DesiredFrame(input);
        if (TargetFrame == frame) return false;
        if (TargetFrame is { } previous)
        {
            previousFrame = previous;
            previousUntil = time.GetUtcNow() + PreviousFrameGrace;
        }
        TargetFrame = frame;
        // Uses the last pointer Track saw, which is the default point before Track has run.
        UpdatePassThrough(input, lastMouse);
        return true;
    }

    /// <summary>Global mouse motion while the click window is clipped away.</summary>
    public void Track(LayoutInput input, PointD mouse)
    {
        lastInput = input;
        lastMouse = mouse;
        var appearance = input.Appearance;
        if (appearance.Visibility == NotchVisibility.Hidden) return;
        // Always visibility reopens and pins a closed island unless a minimize holds it shut.
        if (appearance.Visibility == NotchVisibility.Always && !State.IsOpen && !State.HeldClosed)
            State.PinOpen();

        UpdatePassThrough(input, mouse);
        if (!State.IsOpen)
        {
            bool inHover = NotchLayout.ClosedHoverRect(input).Contains(mouse);
            // No peek while held; ConsumeHold releases the hold once the pointer has left and
            // returned.
            if (State.ConsumeHold(inHover)) { EndPeek(); return; }
            if (inHover) { CancelClose(); BeginPeek(appearance); }
            else EndPeek();
            return;
        }

        var hitRect = NotchLayout.LiveRect(NotchLayout.DesiredFrame(input), TargetFrame, LivePrevious());
        if (hitRect.Contains(mouse)) { CancelClose(); return; }
        // Leaving starts the state's hover clear; only an unpinned island gets the delayed close.
        State.PointerOver(null);
        if (!State.IsPinned) ScheduleClose();
    }

    /// <summary>Any click on the screen. In click mode, a click outside the open
    /// island closes it.</summary>
    public void PressAnywhere(LayoutInput input, PointD mouse)
    {
        var appearance = input.Appearance;
        if (appearance.OpenTrigger != NotchOpenTrigger.Click ||
            appearance.Visibility != NotchVisibility.Hover ||
            !State.IsOpen ||
            State.Intro != null)
            return;
        var hitRect = NotchLayout.LiveRect(NotchLayout.DesiredFrame(input), TargetFrame, LivePrevious());
        if (hitRect.Contains(mouse)) return;
        // ForceClose drops the pin so the close goes through, and does nothing during the
        // walkthrough.
        State.ForceClose();
    }

    /// <summary>A click on the pill while the panel is open decides whether it stays.</summary>
    public void ClickPill() => State.TogglePin();

    private void BeginPeek(AppearanceSettings appearance)
    {
        State.SetPeeking(true);
        // Only the hover trigger opens on dwell, and a pending dwell timer is not
        // restarted on each move.
        if (appearance.OpenTrigger != NotchOpenTrigger.Hover || peekWork is not null) return;
        // On firing, opens only if still peeking and the latest pointer lies in the hover rect
        // inset by -6 on both axes.
        peekWork = time.CreateTimer(_ =>
        {
            peekWork?.Dispose();
            peekWork = null;
            if (!State.Peeking || lastInput is not { } input) return;
            var hover = NotchLayout.ClosedHoverRect(input);
            if (NotchLayout.Inset(hover, -6, -6).Contains(lastMouse)) State.Open();
        }, null, PeekOpenDelay, System.Threading.Timeout.InfiniteTimeSpan);
    }

    private void EndPeek()
    {
        peekWork?.Dispose();
        peekWork = null;
        State.SetPeeking(false);
    }

    private void CancelClose()
    {
        closeWork?.Dispose();
        closeWork = null;
    }

    private void ScheduleClose()
    {
        // Keeping a pending close means the 200 ms runs from the first exit, not the latest move.
        if (closeWork is not null) return;
        closeWork = time.CreateTimer(_ =>
        {
            closeWork?.Dispose();
            closeWork = null;
            State.Close();
        }, null, CloseDelay, System.Threading.Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// previousUntil starts at its default minimum, so nothing is live before the first frame
    /// change.
    /// </summary>
    private RectD? LivePrevious() => time.GetUtcNow() < previousUntil ? previousFrame : null;

    private void UpdatePassThrough(LayoutInput input, PointD mouse)
    {
        // Before the first Relayout there is no frame, and TakesPointer keeps its value, false at
        // first.
        if (TargetFrame is not { } frame) return;
        TakesPointer = NotchLayout.TakesPointer(input, frame, LivePrevious(), mouse);
    }
}
