/*
 * Draws the island's outline, content and hit targets in a single Render pass, and turns pointer
 * and wheel input into clock, media and list changes or public events. Each Render clears the
 * per-frame composer specs and hit rectangles, draws through RenderIsland, then publishes the
 * composer layout. The pointer handlers later test points against the rectangles the last frame
 * recorded, so input acts on what was last drawn. A press is offered to targets in a fixed order:
 * right-click menus, registered actions, the media scrubber, the home strip, tabs, chrome buttons,
 * to-dos, the shelf and timer controls, and the first match consumes it. Drags capture the pointer
 * on press, update on move and release capture on release, and any visible change ends with
 * InvalidateVisual plus Host.Nudge.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Melrotro.Core.Geometry;
using Melrotro.Core.Island;
using Melrotro.Core.Localization;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;
using Melrotro.Core.Shelf;

namespace Melrotro.App.Notch;

/// <summary>
/// Draws the whole island in one pass. A single Render per frame, rather than
/// a tree of controls each carrying its own opacity and transform.
/// </summary>
internal sealed partial class NotchCanvas : Control
{
    /// <summary>
    /// Text drawn by this control is antialiased rather than using the platform default mode.
    /// </summary>
    public NotchCanvas()
    {
        RenderOptions.SetTextRenderingMode(this, TextRenderingMode.Antialias);
    }

    /// <summary>
    /// Source of settings, stage, state, clock and media; while it is null RenderIsland draws
    /// nothing and the handlers' null-conditional calls do nothing.
    /// </summary>
    public NotchHost? Host { get; set; }

    private readonly HashSet<string> agentFlashes = new();
    private readonly List<(Rect Bounds, string Id)> agentCardHits = new();
    /// <summary>
    /// Each list pairs a rectangle drawn in the current frame with what it stands for. RenderIsland
    /// clears these before drawing, and the handlers scan them front to back, so where rectangles
    /// overlap the earliest entry wins.
    /// </summary>
    private readonly List<(Rect Bounds, IslandTab Tab)> tabHits = new();
    private readonly List<(Rect Bounds, Chrome Kind)> chromeHits = new();
    private readonly List<(Rect Bounds, Guid Id)> todoHits = new();
    private readonly List<(Rect Bounds, ShelfFile File)> shelfHits = new();
    private readonly List<(Rect Bounds, TimerGesture Gesture, int Value)> timerHits = new();
    /// <summary>
    /// Pixels of horizontal drag per timer minute, recomputed on each ruler press as max(6, 9 ×
    /// appearance scale): scale 0.5 gives 6, scale 2 gives 18.
    /// </summary>
    private double dragPitch = 9;
    /// <summary>
    /// Scale and opacity of the note editor as last announced through ComposerLayoutChanged; (1, 1)
    /// matches what PublishComposer reports when no editor exists.
    /// </summary>
    private (double Scale, double Opacity) publishedLook = (1, 1);
    /// <summary>
    /// Set to the Tab spring for drag and wheel changes and to the Content spring for preset taps,
    /// just before the clock's minutes change.
    /// </summary>
    private Spring rulerSpring = NotchMotion.Tab;
    private int heroMinutes = -1;
    /// <summary>
    /// Set to half a second after a scrub is released.
    /// </summary>
    private DateTime scrubHoldUntil = DateTime.MinValue;

    /// <summary>
    /// True when the island draws its own content. A separate window that asks
    /// the same question would draw a second copy behind the notch.
    /// </summary>
    public bool RenderBodyInCanvas { get; set; } = true;

    public string ComposerDraft { get; set; } = string.Empty;

    private readonly List<(Rect Bounds, DateOnly Day)> homeCells = new();
    private double homeScale = 1;
    private double homeTimerSeconds = -1;
    private readonly List<(Rect Bounds, string Zone)> zones = new();
    private readonly List<(Rect Bounds, Action Run)> actions = new();
    private readonly HashSet<string> liveKeys = new();
    private readonly HashSet<string> seenKeys = new();
    private readonly Dictionary<string, RollingText> rolling = new();
    private readonly Dictionary<string, Action<DrawingContext, double>> exits = new();
    private readonly Dictionary<string, Action<DrawingContext, double>> leaving = new();
    private readonly MotionRegistry detached = new();
    private readonly Dictionary<string, Bitmap> shelfImages = new();
    private readonly HashSet<string> shelfPending = new();
    private readonly HashSet<string> shelfShown = new();
    private readonly Dictionary<string, double> shelfSettle = new();
    private double shelfStep = 1;
    private double shelfWidth = 1;
    private readonly List<(Rect Bounds, Guid Id)> noteRowHits = new();
    public event Action<IslandTab>? TabClicked;
    public event Action? SettingsClicked;
    public event Action? CloseClicked;
    public event Action<MediaTransport>? TransportClicked;
    public event Action<double>? MediaSeeked;
    public event Action? TodoSubmitted;
    public event Action<Guid>? TodoPrioritised;
    public event Action? NoteAdded;
    public event Action<Guid>? NoteSelected;
    public event Action<Guid, NoteStyle>? NoteStyled;
    public Guid? SelectedNote { get; set; }

    /// <summary>
    /// Bounds as last published, so this only changes when PublishComposer accepts a new layout,
    /// not on every frame.
    /// </summary>
    public Rect? TodoComposer => publishedComposer;
    public ComposerSpec? Composer { get; private set; }
    public NoteEditorSpec? NoteEditor { get; private set; }
    public event Action<Guid>? TodoToggled;
    public event Action<Guid>? TodoDeleted;
    public event Action? ComposerLayoutChanged;

    /// <summary>
    /// True when the point lands on something the canvas handles. The window's
    /// pass-through then leaves empty notch empty.
    /// </summary>
    public bool HitsInteractive(Point point) =>
        HitsTab(point, out _) ||
        chromeHits.Exists(hit => hit.Bounds.Contains(point)) ||
        todoHits.Exists(hit => hit.Bounds.Contains(point)) ||
        shelfHits.Exists(hit => hit.Bounds.Contains(point)) ||
        timerHits.Exists(hit => hit.Bounds.Contains(point)) ||
        actions.Exists(hit => hit.Bounds.Contains(point));

    /// <summary>
    /// Returns the first tab rectangle containing the point; on a miss the out value is Home, which
    /// callers must ignore unless the result is true.
    /// </summary>
    public bool HitsTab(Point point, out IslandTab tab)
    {
        foreach (var (bounds, hit) in tabHits)
            if (bounds.Contains(point))
            {
                tab = hit;
                return true;
            }

        tab = IslandTab.Home;
        return false;
    }

    /// <summary>
    /// The specs are nulled before drawing so that a frame which draws no composer or editor
    /// publishes null. PublishComposer has to follow RenderIsland because drawing is what fills
    /// Composer and NoteEditor again.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        // Antialiased edges and high-quality bitmap scaling apply to everything drawn in this
        // frame and are popped when Render returns.
        using var options = context.PushRenderOptions(new RenderOptions
        {
            EdgeMode = EdgeMode.Antialias,
            BitmapInterpolationMode = BitmapInterpolationMode.HighQuality,
        });
        todoComposer = null;
        Composer = null;
        NoteEditor = null;
        ResetZones();
        RenderIsland(context);
        PublishComposer();
        SweepZones();
    }

    private void RenderIsland(DrawingContext context)
    {
        // The host is read once into a local so the whole frame draws against the same instance.
        var host = Host;
        if (host is null) return;
        var appearance = host.Settings.Appearance;
        var stage = host.Stage;
        // A stage narrower or shorter than one pixel draws nothing, not even the outline, and
        // leaves last frame's hit lists in place.
        if (stage.Width < 1 || stage.Height < 1) return;

        // The outline depends on the edge setting, the host's bottom radius and shoulder, and
        // whether the notch style is Floating; it is filled before any content so content sits on
        // top.
        var outline = NotchOutline.Path(stage, appearance.Edge, host.BottomRadius, host.Shoulder, appearance.NotchStyle == NotchStyle.Floating);
        context.DrawGeometry(NotchPalette.Surface(appearance.Surface), null, Geometry(outline));

        // Clearing here means that a closed frame keeps only the targets DrawClosedLive registers,
        // so the open view's buttons can't be hit after the island closes.
        tabHits.Clear();
        chromeHits.Clear();
        todoHits.Clear();
        shelfHits.Clear();
        timerHits.Clear();
        timerRuler = null;
        homeStrip = null;
        scrubberTrack = null;
        inboxList = null;
        Spinning = false;
        agentsHaveSessions = false;
        agentsStrip = null;
        notesList = null;
        noteRowHits.Clear();

        // When open, content counts as fully visible even if the host's fade is still rising: open
        // with ContentOpacity 0.3 gives 1, closed with 0.3 gives 0.3.
        double content = host.State.IsOpen ? Math.Max(host.ContentOpacity, 1) : host.ContentOpacity;
        // Near-zero content switches to the closed live view and skips the body entirely.
        if (content <= 0.01)
        {
            ForgetWelcome();
            DrawClosedLive(context, host, stage);
            return;
        }

        // With RenderBodyInCanvas false the outline is still drawn, but no body and no body hit
        // targets.
        if (RenderBodyInCanvas)
        {
            // The fade is capped at 1 because the open case can yield a value above 1; the clip
            // keeps content inside the stage rectangle.
            using var fade = context.PushOpacity(Math.Min(content, 1));
            using var clip = context.PushClip(new Rect(stage.X, stage.Y, stage.Width, stage.Height));
            DrawContent(context, host, stage, appearance);
        }
    }

    private void PublishComposer()
    {
        // With no editor the look is (1, 1) and every field of the note tuple is null, so removing
        // the editor counts as a change once.
        var look = (NoteEditor?.Scale ?? 1, NoteEditor?.Opacity ?? 1);
        var note = (NoteEditor?.Note, NoteEditor?.FontSize, NoteEditor?.Bold, NoteEditor?.Italic);
        // Raises ComposerLayoutChanged only when something moved by half a pixel or more, the note
        // or its size, bold or italic changed, or the editor's scale or opacity shifted by 0.001 or
        // more. Without this the event would fire on every frame.
        if (Same(publishedComposer, Composer?.Bounds) &&
            Same(publishedEditor, NoteEditor?.Bounds) &&
            publishedNote == note &&
            Math.Abs(publishedLook.Scale - look.Item1) < 0.001 &&
            Math.Abs(publishedLook.Opacity - look.Item2) < 0.001)
            return;

        publishedComposer = Composer?.Bounds;
        publishedEditor = NoteEditor?.Bounds;
        publishedNote = note;
        publishedLook = look;
        todoComposer = publishedComposer;
        ComposerLayoutChanged?.Invoke();
    }

    /// <summary>
    /// Both present: equal when X, Y, width and height each differ by under half a pixel (10.0
    /// against 10.4 is the same, 10.0 against 10.5 is not). Otherwise equal only when both are
    /// null.
    /// </summary>
    private static bool Same(Rect? left, Rect? right)
    {
        if (left is { } a && right is { } b)
            return Math.Abs(a.X - b.X) < 0.5 &&
                   Math.Abs(a.Y - b.Y) < 0.5 &&
                   Math.Abs(a.Width - b.Width) < 0.5 &&
                   Math.Abs(a.Height - b.Height) < 0.5;

        return left is null && right is null;
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        var point = e.GetPosition(this);
        // The pressed zone is recorded before any target handles the press, so press feedback
        // shows whatever handler then takes it.
        if (SetPressed(ZoneAt(point)))
            InvalidateVisual();
        // A right click goes first to the agent menu, then to a note row's menu; only if neither
        // takes it does it fall through, where a right click on a to-do deletes it.
        if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed && ShowAgentMenu(point))
        {
            e.Handled = true;
            return;
        }

        if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
        {
            var row = NoteRowAt(point);
            if (row is { } note)
            {
                ShowNoteMenu(note);
                e.Handled = true;
                return;
            }
        }

        // Registered actions outrank the scrubber, tabs and every list below, so a button drawn
        // over a tab gets the press.
        if (RunAction(point))
        {
            e.Handled = true;
            InvalidateVisual();
            Host?.Nudge();
            return;
        }

        if (scrubberTrack is { } track && track.Contains(point))
        {
            // Maps the press onto the track as a fraction: track X 100 and width 200, pressed at X
            // 150, gives 0.25. The width floor of 1 avoids dividing by zero.
            scrubbing = Math.Clamp((point.X - track.X) / Math.Max(track.Width, 1), 0, 1);
            // Capture keeps moves and the release arriving here even when the pointer leaves the
            // track.
            e.Pointer.Capture(this);
            e.Handled = true;
            InvalidateVisual();
            Host?.Nudge();
            return;
        }

        if (HomeStripPressed(point))
        {
            e.Pointer.Capture(this);
            e.Handled = true;
            InvalidateVisual();
            Host?.Nudge();
            return;
        }

        if (HitsTab(point, out var tab))
        {
            TabClicked?.Invoke(tab);
            e.Handled = true;
            return;
        }

        // The first chrome rectangle containing the point consumes the press, even when its kind
        // matches none of the cases.
        foreach (var (bounds, chrome) in chromeHits)
        {
            if (!bounds.Contains(point)) continue;
            switch (chrome)
            {
                case Chrome.Settings: SettingsClicked?.Invoke(); break;
                case Chrome.Close: CloseClicked?.Invoke(); break;
                case Chrome.Previous: TransportClicked?.Invoke(MediaTransport.Previous); break;
                case Chrome.Toggle: TransportClicked?.Invoke(MediaTransport.Toggle); break;
                case Chrome.Next: TransportClicked?.Invoke(MediaTransport.Next); break;
            }
            e.Handled = true;
            return;
        }

        foreach (var (bounds, id) in todoHits)
        {
            if (!bounds.Contains(point)) continue;
            if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
                TodoDeleted?.Invoke(id);
            else
                TodoToggled?.Invoke(id);
            e.Handled = true;
            return;
        }

        if (BeginShelfPress(e, point))
            return;

        // Timer targets come last, after the shelf has had the chance to start its own press.
        foreach (var (bounds, gesture, value) in timerHits)
        {
            if (!bounds.Contains(point)) continue;
            if (gesture == TimerGesture.Ruler && Host?.Clock is { } clock)
            {
                // The ruler keeps its grab, the hand stopping where it was
                // dropped. Every other gesture acts on the press: starting a
                // run on the button's release felt as if the button had failed.
                draggingRuler = true;
                dragMinutes = clock.Minutes;
                dragX = point.X;
                // The pitch is fixed for the whole drag, so changing the scale mid-drag doesn't
                // shift the mapping.
                dragPitch = Math.Max(6.0, 9.0 * Host.Settings.Appearance.Scale);
                e.Pointer.Capture(this);
            }
            else ApplyTimer(gesture, value);
            e.Handled = true;
            return;
        }
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        var point = e.GetPosition(this);
        // Hover, shelf, scrubber, home strip and ruler updates are all run and folded into one
        // flag, so a move causes at most one redraw.
        bool changed = SetHover(ZoneAt(point));
        if (MoveShelf(e, point))
            changed = true;

        if (scrubbing.HasValue && scrubberTrack is { } track)
        {
            // The scrubber fraction follows the pointer only while a scrub is active and a track
            // was drawn; it is clamped, so dragging past either end holds 0 or 1.
            scrubbing = Math.Clamp((point.X - track.X) / Math.Max(track.Width, 1), 0, 1);
            changed = true;
        }

        if (HomeStripMoved(point))
            changed = true;

        if (draggingRuler && Host?.Clock is { } clock)
        {
            // Steps are measured from the press position, not the last move, so rounding never
            // accumulates: pitch 9 and 28 px to the right gives round(3.11) = 3, and minutes
            // become the starting value minus 3. Dragging right lowers the time.
            int steps = (int)Math.Round((point.X - dragX) / dragPitch);
            rulerSpring = NotchMotion.Tab;
            clock.SetMinutes(dragMinutes - steps);
            changed = true;
        }

        if (changed)
        {
            InvalidateVisual();
            Host?.Nudge();
        }
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        var host = Host;
        if (host is not null && HomeStripWheel(e.GetPosition(this), e.Delta, host))
        {
            e.Handled = true;
            InvalidateVisual();
            host.Nudge();
            return;
        }

        // The short-circuit lets only the first list that accepts the wheel scroll; the home strip
        // gets it before any of them.
        if (WheelShelf(e) || WheelNotes(e) || WheelAgents(e) || WheelInbox(e))
        {
            InvalidateVisual();
            Host?.Nudge();
            return;
        }

        // The ruler reacts to the wheel only while the pointer is inside the ruler drawn last
        // frame.
        if (timerRuler is not { } ruler || !ruler.Contains(e.GetPosition(this)) || Host is not { } owner)
            return;

        double pitch = Math.Max(6.0, 9.0 * owner.Settings.Appearance.Scale);
        // Both wheel axes feed a pixel accumulator and only whole pitches become minutes, with the
        // remainder kept: at pitch 9, a delta of 0.5 adds 4.5 and gives no step; a second 0.5
        // reaches 9, takes one step and lowers the minutes by 1. The cast truncates toward zero,
        // so −4.5 also gives no step.
        rulerWheel += (e.Delta.X + e.Delta.Y) * pitch;
        int steps = (int)(rulerWheel / pitch);
        if (steps != 0)
        {
            rulerWheel -= steps * pitch;
            rulerSpring = NotchMotion.Tab;
            owner.Clock.SetMinutes(owner.Clock.Minutes - steps);
            InvalidateVisual();
            owner.Nudge();
        }
        // The wheel is consumed inside the ruler even when it didn't add up to a whole step.
        e.Handled = true;
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        // The non-short-circuit | makes sure hover and pressed state are both cleared when the
        // pointer leaves.
        if (SetHover(null) | SetPressed(null))
        {
            InvalidateVisual();
            Host?.Nudge();
        }
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        // The shelf ends its drag first and is passed true; its result only decides whether to
        // redraw.
        if (EndShelf(true))
        {
            InvalidateVisual();
            Host?.Nudge();
        }

        if (SetPressed(null))
        {
            InvalidateVisual();
            Host?.Nudge();
        }

        var host = Host;
        if (host is not null && HomeStripReleased(e.GetPosition(this), host))
        {
            e.Pointer.Capture(null);
            InvalidateVisual();
            host.Nudge();
        }

        if (scrubbing is { } fraction)
        {
            // A seek is raised only for media longer than one second, at fraction × duration: 0.25
            // of 200 s seeks to 50 s.
            if (Host?.NowPlaying is { } playing && playing.Duration > 1)
                MediaSeeked?.Invoke(fraction * playing.Duration);
            scrubHoldUntil = DateTime.UtcNow.AddSeconds(0.5);
            e.Pointer.Capture(null);
            InvalidateVisual();
        }

        // On release the ruler keeps the minutes its last move set; no further clock call is made
        // here.
        if (!draggingRuler) return;
        draggingRuler = false;
        e.Pointer.Capture(null);
    }

    /// <summary>
    /// Handles every timer gesture except the ruler drag. Start also minimizes the island unless
    /// visibility is Hover, and Preset switches to the Content spring before jumping straight to
    /// its value.
    /// </summary>
    private void ApplyTimer(TimerGesture gesture, int value)
    {
        if (Host?.Clock is not { } clock) return;
        switch (gesture)
        {
            case TimerGesture.FocusMode: clock.Mode = TimerMode.Focus; break;
            case TimerGesture.BreakMode: clock.Mode = TimerMode.BreakTime; break;
            case TimerGesture.Start:
                clock.Begin();
                if (Host.Settings.Appearance.Visibility != NotchVisibility.Hover)
                    Host.State.Minimize();
                break;
            case TimerGesture.Preset:
                rulerSpring = NotchMotion.Content;
                clock.SetMinutes(value);
                break;
            case TimerGesture.Pause: clock.Toggle(value); break;
            case TimerGesture.Cancel: clock.Cancel(value); break;
        }
        InvalidateVisual();
        Host?.Nudge();
    }

    private void DrawEventRow(DrawingContext context, NotchHost host, Rect row, CalendarEvent calendarEvent, double progress, double hover, System.Globalization.CultureInfo culture, double s, AppLanguage language)
    {
        // Progress is clamped to 0–1 before the bloom, and the scale pivots on the row's
        // left-middle point, so rows grow out from their left edge.
        var (scale, alpha) = Bloom(Math.Clamp(progress, 0, 1), 0.9);
        string key = "cal:ev:" + calendarEvent.Id;
        using var opacity = context.PushOpacity(alpha);
        using var bloom = context.PushTransform(About(new Point(row.X, row.Center.Y), scale));
        var link = calendarEvent.MeetingUrl;
        // The button exists even without a meeting link; pressing it then does nothing.
        Button(row, key, () =>
        {
            if (link is not null)
                host.Services.Platform.Apps.OpenUrl(link);
        });
        // Hover glow below 0.004 is skipped rather than drawn almost invisibly.
        if (hover > 0.004)
        {
            using var glow = context.PushOpacity(hover);
            context.DrawRectangle(NotchPalette.Chip, null, row, 10 * s, 10 * s);
        }
        // The calendar's own colour, marking which calendar it came from.
        IBrush stripe = Color.TryParse(calendarEvent.Color, out var stripeColor)
                        ? new SolidColorBrush(stripeColor)
                        : NotchPalette.Accent;
        // The stripe is 3 × s wide and 26 × s tall, centred vertically; a colour string that
        // doesn't parse falls back to the accent brush.
        var stripeRect = new Rect(row.X + 4 * s, row.Y + (row.Height - 26 * s) / 2, 3 * s, 26 * s);
        context.DrawRectangle(stripe, null, stripeRect, 1.5 * s, 1.5 * s);
        var action = link is null ? null : Text(Copy.Text("Entrar", "Join", language), 10 * s, NotchPalette.InkBrush, false, FontWeight.SemiBold);
        double actionWidth = action is null ? 0 : action.Width + 14 * s;
        double textLeft = stripeRect.Right + 8 * s;
        // Text width is what remains between the stripe and the pill plus its gap, floored at 0:
        // for s = 1, a row from 0 to 300 and a 30 px label (44 px pill), textLeft is 15 and the
        // title gets 300 − 15 − 52 = 233 px.
        double textWidth = Math.Max(0, row.Right - textLeft - (action is null ? 0 : actionWidth + 8 * s));
        var title = Text(calendarEvent.Title.Length > 0 ? calendarEvent.Title : Copy.Text("Evento", "Event", language), 12 * s, NotchPalette.InkBrush, false, FontWeight.SemiBold);
        title.MaxTextWidth = textWidth;
        title.MaxLineCount = 1;
        title.Trimming = TextTrimming.CharacterEllipsis;
        // Timed events use the culture's short time pattern, so the same start shows in 24-hour
        // form for de-DE and in 12-hour form for en-US.
        string when = calendarEvent.AllDay ? Copy.Text("Dia todo", "All day", language) : calendarEvent.Start.LocalDateTime.ToString("t", culture);
        var time = Text(when, 11 * s, NotchPalette.Dim, false, FontWeight.Medium);
        // Title, a one-pixel gap and time form one block, centred vertically in the row.
        double block = title.Height + 1 * s + time.Height;
        double y0 = row.Y + (row.Height - block) / 2;
        context.DrawText(title, new Point(textLeft, y0));
        context.DrawText(time, new Point(textLeft, y0 + title.Height + 1 * s));
        if (action is not null)
        {
            // The Join pill is right-aligned 8 × s in from the row edge and is 20 × s tall around
            // the row centre.
            var pill = new Rect(row.Right - 8 * s - actionWidth, row.Center.Y - 10 * s, actionWidth, 20 * s);
            context.DrawRectangle(new SolidColorBrush(Colors.White, 0.12), null, pill, 10 * s, 10 * s);
            context.DrawText(action, new Point(pill.X + 7 * s, pill.Y + (pill.Height - action.Height) / 2));
        }
    }

    private void DrawCalendarAccessCard(DrawingContext context, Rect area, double s, AppLanguage language)
    {
        // The card is bounded before anything is placed.
        var box = new Rect(area.X, area.Y, area.Width, Math.Min(area.Height, 96 * s));
        context.DrawRectangle(NotchPalette.Field, null, box, 14 * s, 14 * s);
        // Padding is 12 × s at the sides and 10 × s top and bottom, with sizes floored at 0 so a
        // tiny area can't produce a negative rectangle.
        var textArea = new Rect(box.X + 12 * s, box.Y + 10 * s, Math.Max(0, box.Width - 24 * s), Math.Max(0, box.Height - 20 * s));
        var title = Text(Copy.Text("O Calendário está bloqueado", "Calendar access is off", language), 12 * s, NotchPalette.InkBrush, false, FontWeight.SemiBold);
        var message = Text(Copy.Text("Permita o acesso para ver os eventos do dia aqui.", "Allow access to see the day's events here.", language), 11 * s, NotchPalette.Dim, false, FontWeight.Medium);
        message.MaxTextWidth = textArea.Width;
        context.DrawText(title, textArea.TopLeft);
        context.DrawText(message, new Point(textArea.X, textArea.Y + title.Height + 4 * s));
        var label = Text(Copy.Text("Permitir acesso", "Allow access", language), 11 * s, Brushes.Black, false, FontWeight.SemiBold);
        double h = 24 * s;
        // The pill sits 10 × s above the card bottom and is sized to its label plus 22 × s, so its
        // width follows the language; a press raises CalendarAccessRequested.
        var hotSpot = new Rect(textArea.X, box.Bottom - 10 * s - h, label.Width + 22 * s, h);
        string key = Button(hotSpot, "cal:allow", () => CalendarAccessRequested?.Invoke());
        using var press = PushPress(context, hotSpot, key, 0.94);
        context.DrawRectangle(NotchPalette.Focus, null, hotSpot, h / 2, h / 2);
        context.DrawText(label, new Point(hotSpot.X + 11 * s, hotSpot.Y + (h - label.Height) / 2));
    }

    /// <summary>
    /// Maps the resolved language to a fixed culture for calendar dates and times; any language not
    /// listed falls back to en-US.
    /// </summary>
    private static System.Globalization.CultureInfo CalendarCulture(AppLanguage language) =>
        System.Globalization.CultureInfo.GetCultureInfo(language.Resolved() switch
        {
            AppLanguage.Portuguese => "pt-BR",
            AppLanguage.German => "de-DE",
            AppLanguage.French => "fr-FR",
            AppLanguage.Spanish => "es-ES",
            AppLanguage.Dutch => "nl-NL",
            _ => "en-US",
        });

    /// <summary>
    /// Upper-cases only the first character using the culture's rules, for example "segunda" to
    /// "Segunda"; empty text is returned as it is.
    /// </summary>
    private static string Capitalise(string text, System.Globalization.CultureInfo culture) =>
        text.Length == 0 ? text : char.ToUpper(text[0], culture) + text[1..];
}
