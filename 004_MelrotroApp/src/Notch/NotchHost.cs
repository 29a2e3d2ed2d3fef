/*
 * Hosts the notch overlay window: it measures the display, sizes and places a transparent window
 * over the notch, and drives seven spring values that the canvas draws as the growing or shrinking
 * slab. Service and platform events are marshalled onto the UI thread, where they update cached
 * data and then relayout, republish live activities or just repaint. A 50 ms poll reads the global
 * cursor and button, and a frame loop advances the springs, the hit region and the two overlaid
 * text fields until everything settles. Geometry is kept in screen units with y growing upward,
 * converted to device pixels only for window placement and hit regions.
 */
using System.ComponentModel;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Melrotro.App.Island;
using Melrotro.App.Services.Sound;
using Melrotro.App.Settings;
using Melrotro.Core.Activity;
using Melrotro.Core.Clipboard;
using Melrotro.Core.Geometry;
using Melrotro.Core.Island;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;
using Melrotro.Core.Shelf;
using Melrotro.Core.Usage;
using Melrotro.Platform;

namespace Melrotro.App.Notch;

internal sealed partial class NotchHost : IDisposable
{
    /// <summary>
    /// Replaced as a whole list on each session update from services.Cursor, so readers on the UI
    /// thread never see a list being modified.
    /// </summary>
    public IReadOnlyList<AgentSession> AgentSessions { get; private set; } = [];

    /// <summary>
    /// Fed every session list in turn; OnAgentSessions marks a session finished on the canvas only
    /// when Observe returns one.
    /// </summary>
    readonly SessionCompletionWatcher completions = new();
    /// <summary>
    /// Offsets applied to the task field so it moves with the slab between PlaceComposer calls;
    /// FollowStage writes them.
    /// </summary>
    readonly TranslateTransform taskShift = new();
    readonly TranslateTransform noteShift = new();
    /// <summary>
    /// Scale and shift are grouped on the note field, scale first, around its centre (origin 0.5,
    /// 0.5).
    /// </summary>
    readonly ScaleTransform noteScale = new();

    /// <summary>
    /// Poll cadence; the tick counts in Poll are multiples of this, so 10 ticks are 0.5 s, 20 ticks
    /// 1 s and 40 ticks 2 s.
    /// </summary>
    static readonly TimeSpan TrackInterval = TimeSpan.FromMilliseconds(50);

    readonly Window window;
    readonly NotchCanvas canvas;
    readonly IslandSurface? island;
    readonly IslandPresentation? presentation;
    readonly NotchServices services;
    readonly IOverlay overlay;
    readonly Action? openSettings;
    readonly Action? openAccounts;
    readonly DispatcherTimer trackTimer;
    readonly DispatcherTimer calendarTimer;
    readonly DispatcherTimer clockTimer;
    bool wasOpen;
    DispatcherTimer? demoTimer;
    readonly TextBox? taskField;
    readonly TextBox? noteField;
    readonly DispatcherTimer noteSaveTimer;
    /// <summary>
    /// Stage rectangle the fields were last positioned for; FollowStage shifts them by how far
    /// Stage has moved since.
    /// </summary>
    RectD fieldsAnchor;
    /// <summary>
    /// Id of the note the editor is bound to: null when hidden, Guid.Empty when the editor shows no
    /// stored note yet, so the first typed text creates one.
    /// </summary>
    Guid? editingNote;
    /// <summary>
    /// Set while the editor's text is loaded from the store, so that load does not count as an edit
    /// and start the save timer.
    /// </summary>
    bool suppressNoteEcho;
    static readonly TimeSpan DemoDwell = TimeSpan.FromMilliseconds(900);
    static readonly TimeSpan DemoWelcomeHold = TimeSpan.FromMilliseconds(4_200);

    /// <summary>
    /// Slab frame in canvas-local units; Stage reads these four directly, clamping width and height
    /// at zero.
    /// </summary>
    readonly SpringValue x = new(), y = new(), width = new(), height = new();

    readonly SpringValue radius = new(12), shoulder = new(), content = new();
    readonly MotionRegistry motion = new();
    /// <summary>
    /// All seven springs, advanced together by Frame; content only drives opacity and is not
    /// snapped by Relayout.
    /// </summary>
    readonly SpringValue[] springs;
    double scaling = 1;
    bool islandMoving;
    /// <summary>
    /// Union of every rect the slab has covered during the current spring flight; null when no
    /// flight is being tracked.
    /// </summary>
    RectD? hitEnvelope;

    /// <summary>
    /// Sentinel far outside any screen, used as the cursor position when the pointer has left the
    /// window.
    /// </summary>
    static readonly PointD Nowhere = new(-100_000, -100_000);
    RectD screen, notch, canvasFrame;
    PixelRect screenPixels;
    /// <summary>
    /// placed is false until the first Measure so the first layout snaps instead of animating;
    /// animating guards against requesting more than one frame callback at a time; folded records
    /// whether a fullscreen app has hidden the window.
    /// </summary>
    bool placed, animating, buttonWasDown, folded;
    int tick;
    TimeSpan? lastFrame;
    PointD lastMouse = Nowhere;
    PowerState power;
    bool opened;
    IReadOnlyList<LaunchShortcut>? discoveredShortcuts;
    bool scanningShortcuts;

    public NotchHost(
        Window window,
        NotchCanvas canvas,
        IslandSurface? islandSurface,
        NotchServices services,
        Action? openSettings = null,
        Action? openAccounts = null)
    {
        this.window = window;
        this.canvas = canvas;
        springs = [x, y, width, height, radius, shoulder, content];
        island = islandSurface;
        this.services = services;
        this.openSettings = openSettings;
        this.openAccounts = openAccounts;
        // Power state is read once here and then replaced only by Power.Changed, so BatteryPercent
        // and Charging read this copy.
        overlay = services.Platform.Overlay;
        power = services.Platform.Power.Current;
        State = new NotchState();
        Tracker = new NotchTracker(State);

        // The canvas reads its layout values back through this host, so it is set before the first
        // PublishLive and RefreshIsland.
        canvas.Host = this;
        canvas.RenderBodyInCanvas = true;
        Readings = services.VisibleReadings();
        ClipboardEntries = services.Clipboard.Entries;
        NowPlaying = services.Platform.Media.Current;
        PublishLive();
        if (island is not null)
        {
            presentation = new IslandPresentation(this);
            // Opening settings from the island first suppresses the next pin, matching the canvas
            // settings button below.
            island.Attach(presentation, () =>
            {
                State.SuppressNextPin();
                openSettings?.Invoke();
            });
        }
        taskField = window.FindControl<TextBox>("TaskField");
        if (island is not null)
        {
            // The island surface starts hidden, transparent and not hit-testable; SyncIslandLayout
            // sets the same three values after each layout and frame.
            island.IsVisible = false;
            island.IsHitTestVisible = false;
            island.Opacity = 0;
        }
        // Each handler from here on posts to the UI thread, so services may raise their events
        // from any thread while state and controls are touched only by the dispatcher.
        State.Changed += (_, change) => Dispatcher.UIThread.Post(() =>
        {
            OnStateChanged(change);
        });
        // A settings change can alter notch size, visibility or the intro flag, so it remeasures,
        // repositions the text fields and rechecks the intro.
        services.Settings.Changed += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            Measure();
            PlaceComposer();
            ConsiderIntro();
        });
        services.License.Changed += (_, _) => Dispatcher.UIThread.Post(ConsiderIntro);
        // Finishing the intro is persisted in settings, which is one of the conditions
        // ConsiderIntro checks before beginning it again.
        State.IntroFinished += (_, _) => services.Settings.Update(
            settings => settings with { Island = settings.Island with { IntroSeen = true } });
        services.Usage.ReadingsChanged += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            Readings = services.VisibleReadings();
            RefreshIsland();
        });
        services.Usage.LedgerChanged += (_, _) => Dispatcher.UIThread.Post(RefreshIsland);
        canvas.UsageRefreshRequested += () =>
        {
            services.Usage.RefreshNow();
            canvas.InvalidateVisual();
            Nudge();
        };
        canvas.TabClicked += tab => State.SelectTab(tab, Settings.Island.Tabs);
        canvas.SettingsClicked += () => { State.SuppressNextPin(); openSettings?.Invoke(); };
        canvas.AccountsRequested += () => { State.SuppressNextPin(); openAccounts?.Invoke(); };
        canvas.CloseClicked += () => State.Minimize();
        // Any command other than Previous or Next, such as play or pause, toggles playback.
        canvas.TransportClicked += command =>
        {
            var media = services.Platform.Media;
            switch (command)
            {
                case MediaTransport.Previous: media.PreviousAsync(); break;
                case MediaTransport.Next: media.NextAsync(); break;
                default: media.TogglePlayAsync(); break;
            }
        };
        canvas.MediaSeeked += seconds => services.Platform.Media.SeekAsync(seconds);
        services.Platform.Power.Changed += (_, state) => Dispatcher.UIThread.Post(() =>
        {
            power = state;
            RefreshIsland();
        });
        services.Clipboard.Changed += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            ClipboardEntries = services.Clipboard.Entries;
            RefreshIsland();
        });
        services.Platform.Media.Changed += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            NowPlaying = services.Platform.Media.Current;
            PublishLive();
            RefreshIsland();
        });
        // A change of the current live kind changes the closed capsule's extra width and depth in
        // Input(), so the slab is laid out again with animation.
        services.LiveKinds.Changed += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            Relayout(animated: true);
            RefreshIsland();
        });
        services.Timers.Changed += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            PublishLive();
            RefreshIsland();
        });
        services.Todos.Changed += (_, _) => Dispatcher.UIThread.Post(RefreshIsland);
        services.Shelf.Changed += (_, _) => Dispatcher.UIThread.Post(RefreshIsland);
        services.Days.Changed += (_, _) => Dispatcher.UIThread.Post(RefreshIsland);
        services.Inbox.Changed += (_, _) => Dispatcher.UIThread.Post(RefreshIsland);
        // Plays the waiting sound for a session that stopped in the Waiting phase and the done
        // sound for any other finished session, only when session sounds are enabled.
        services.Activity.AgentFinished += (_, session) => Dispatcher.UIThread.Post(() =>
        {
            var notifications = Settings.Notifications;
            if (notifications.PlaySessionSound)
            {
                SoundPreview.Play(session.Phase == AgentPhase.Waiting
                    ? notifications.WaitingSound : notifications.DoneSound);
            }
        });
        services.Activity.LimitRenewed += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            if (Settings.Notifications.PlayResetSound) SoundPreview.Play(Settings.Notifications.ResetSound);
        });
        AgentSessions = services.Cursor.Sessions;
        services.Cursor.Changed += (sessions) => Dispatcher.UIThread.Post(
            () => OnAgentSessions(sessions));
        canvas.CalendarAccessRequested += () => _ = RequestCalendarAccessAsync();
        canvas.ShortcutRequested += LaunchShortcut;
        canvas.TodoToggled += id => services.Todos.ToggleDone(id);
        canvas.TodoDeleted += id => services.Todos.Delete(id);
        canvas.TodoPrioritised += id => services.Todos.TogglePriority(id);
        canvas.TodoSubmitted += SubmitTask;
        canvas.NoteAdded += () =>
        {
            var item = services.Notes.Add();
            canvas.SelectedNote = item.Id;
            RefreshIsland();
            Dispatcher.UIThread.Post(FocusNote, DispatcherPriority.Background);
        };
        canvas.NoteSelected += id => { canvas.SelectedNote = id; RefreshIsland(); };
        // Pending text is saved before deletion, and the editor is unbound from the deleted id so
        // a later SaveNote cannot write to it.
        canvas.NoteDeleted += id =>
        {
            SaveNote();
            if (editingNote == id) editingNote = null;
            services.Notes.Delete(id);
            if (canvas.SelectedNote == id) canvas.SelectedNote = null;
            RefreshIsland();
        };
        canvas.NoteStyled += (id, style) =>
        {
            // Styling with no note selected creates a note first, so the style has a note to apply
            // to.
            if (id == Guid.Empty) id = services.Notes.Add().Id;
            services.Notes.ToggleStyle(id, style);
        };
        services.Notes.Changed += (_, _) => Dispatcher.UIThread.Post(RefreshIsland);
        canvas.ShelfPasteRequested += PasteIntoShelf;
        DragDrop.SetAllowDrop(canvas, true);
        // Drop handlers are registered with handledEventsToo false, so they do not run for drag
        // events a child control has already handled.
        canvas.AddHandler(DragDrop.DragEnterEvent, OnShelfDragEnter, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
        canvas.AddHandler(DragDrop.DragOverEvent, OnShelfDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
        canvas.AddHandler(DragDrop.DragLeaveEvent, OnShelfDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
        canvas.AddHandler(DragDrop.DropEvent, OnShelfDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble, false);
        // The stage rectangle is captured when the canvas lays out the composer, and placement
        // runs at Render priority with that value; FollowStage later shifts the fields by any
        // movement since.
        canvas.ComposerLayoutChanged += () =>
        {
            var drawnAt = Stage;
            Dispatcher.UIThread.Post(() => PlaceComposer(drawnAt), DispatcherPriority.Render);
        };
        if (taskField is not null)
        {
            taskField.RenderTransform = taskShift;
            // Tunnel routing with handledEventsToo lets the host see clicks and keys before the
            // TextBox consumes them, so it can take input focus and catch Enter and Escape.
            taskField.AddHandler(InputElement.PointerPressedEvent, OnTaskPressed, RoutingStrategies.Tunnel, handledEventsToo: true);
            taskField.AddHandler(InputElement.KeyDownEvent, OnTaskKey, RoutingStrategies.Tunnel, handledEventsToo: true);
            taskField.LostFocus += (_, _) => overlay.SetAcceptsInput(false);
            // The canvas draws its own copy of the draft, so every edit is mirrored and repainted.
            taskField.TextChanged += (_, _) =>
            {
                canvas.ComposerDraft = taskField.Text ?? string.Empty;
                canvas.InvalidateVisual();
            };
        }
        // A 0.4 s debounce for saving the note body; each keystroke restarts it in the TextChanged
        // handler below.
        noteSaveTimer = new DispatcherTimer(
            TimeSpan.FromSeconds(0.4), DispatcherPriority.Background, (_, _) => SaveNote());
        // The DispatcherTimer constructor that takes a callback also starts the timer, so it is
        // stopped here until the first edit.
        noteSaveTimer.Stop();
        if (window.Content is Panel root)
        {
            noteField = new TextBox
            {
                Name = "NoteField",
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                Background = Brushes.Transparent,
                BorderThickness = default,
                VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Top,
                Padding = default,
                SelectionBrush = new SolidColorBrush(Colors.White, 0.25),
                RenderTransformOrigin = new RelativePoint(0.5, 0.5, RelativeUnit.Relative),
                RenderTransform = new TransformGroup { Children = { noteScale, noteShift } },
                IsVisible = false
            };
            noteField.Classes.Add("notchField");
            root.Children.Add(noteField);
            noteField.AddHandler(InputElement.PointerPressedEvent, OnNotePressed, RoutingStrategies.Tunnel, handledEventsToo: true);
            noteField.LostFocus += (_, _) => { SaveNote(); overlay.SetAcceptsInput(false); };
            // With editingNote at Guid.Empty, the first non-empty text creates a note and binds
            // the editor to it; clearing an empty placeholder creates nothing.
            noteField.TextChanged += (_, _) =>
            {
                if (suppressNoteEcho) return;
                if (editingNote == Guid.Empty)
                {
                    if (string.IsNullOrEmpty(noteField.Text)) return;
                    editingNote = services.Notes.Add().Id;
                    canvas.SelectedNote = editingNote;
                }
                noteSaveTimer.Stop();
                noteSaveTimer.Start();
            };
        }

        // Native overlay attachment needs the platform handle, which is available only once the
        // window has opened; the intro is delayed one second by gating ConsiderIntro on opened.
        window.Opened += (_, _) =>
        {
            if (window.TryGetPlatformHandle() is { } handle) overlay.Attach(handle.Handle);
            Measure();
            OpenForDevelopment();
            DispatcherTimer.RunOnce(() =>
            {
                opened = true;
                ConsiderIntro();
            }, TimeSpan.FromSeconds(1));
        };
        window.ScalingChanged += (_, _) => Measure();
        if (window.Screens is { } screens) screens.Changed += (_, _) => Measure();

        // Without a global pointer, hover tracking comes from window pointer events; with one,
        // Poll reads the cursor itself and only presses come from the window.
        if (!overlay.HasGlobalPointer)
        {
            window.PointerMoved += (_, e) => Sample(FromWindow(e.GetPosition(window)));
            window.PointerExited += (_, _) => Sample(Nowhere);
            window.PointerPressed += (_, e) => Press(FromWindow(e.GetPosition(window)), e);
        }
        else
        {
            window.PointerPressed += (_, e) => Press(FromWindow(e.GetPosition(window)), e);
        }

        // Input priority keeps cursor polling ahead of background work such as the calendar
        // refresh and the clock.
        trackTimer = new DispatcherTimer(TrackInterval, DispatcherPriority.Input, (_, _) => Poll());
        trackTimer.Start();
        calendarTimer = new DispatcherTimer(TimeSpan.FromMinutes(5), DispatcherPriority.Background,
            (_, _) => services.Days.RefreshAsync());
        calendarTimer.Start();
        // Repaints every second while clocks are visible, and keeps the frame loop alive while the
        // canvas is spinning.
        clockTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background,
            (_, _) =>
            {
                if (canvas.ShowsLiveClocks)
                    canvas.InvalidateVisual();
                if (canvas.Spinning) Nudge();
            });
        clockTimer.Start();
    }

    public NotchServices Services => services;
    public NotchState State { get; }
    public NotchTracker Tracker { get; }
    public AppSettings Settings => services.Settings.Snapshot;
    public UsageLedger Ledger => services.Usage.Ledger;
    public bool UsageRefreshing => services.Usage.IsRefreshing;
    public IReadOnlyList<ShelfFile> ShelfFiles => services.Shelf.Files;
    public IReadOnlyList<UsageReading> Readings { get; private set; } = [];
    public IReadOnlyList<ClipboardEntry> ClipboardEntries { get; private set; } = [];
    public NowPlaying? NowPlaying { get; private set; }
    public TimerCenter Clock => services.Timers;
    public TodoStore Todos => services.Todos;
    public DayCenter Days => services.Days;
    public NotesStore Notes => services.Notes;
    public MotionRegistry Motion => motion;

    public int? BatteryPercent => power.Percent;
    public bool Charging => power.Charging;
    public LiveKind? ActiveLive => services.LiveKinds.Current;
    public double Volume => services.Platform.Audio.Volume;
    public SizeD NotchSize => notch.Size;
    /// <summary>
    /// Clamped because underdamped springs can pass below zero while shrinking.
    /// </summary>
    public RectD Stage => new(x.Value, y.Value, Math.Max(0, width.Value), Math.Max(0, height.Value));
    public double BottomRadius => radius.Value;
    public double Shoulder => shoulder.Value;
    public double ContentOpacity => Math.Clamp(content.Value, 0, 1);

    /// <summary>
    /// Cycles through the configured tabs one per DemoDwell, then shows the welcome for
    /// DemoWelcomeHold, then ends. With 3 tabs: start selects tab 0; ticks 1 and 2 select tabs 1
    /// and 2; tick 3 shows the welcome and lengthens the interval; tick 4 ends on tab 0. The tab
    /// list is copied once, so settings changes during the demo do not alter it.
    /// </summary>
    public void StartDemo()
    {
        var tabs = Settings.Island.Tabs.ToList();
        if (State.DemoRunning || tabs.Count == 0) return;
        var step = 0;
        State.SetDemoRunning(true);
        State.SelectTab(tabs[0], tabs);
        State.PinOpen();
        demoTimer?.Stop();
        demoTimer = new DispatcherTimer(DemoDwell, DispatcherPriority.Normal, (_, _) =>
        {
            // Anything else that clears DemoRunning stops the timer on its next tick.
            if (!State.DemoRunning) { StopDemoTimer(); return; }
            if (++step < tabs.Count) { State.SelectTab(tabs[step], tabs); return; }
            // The demo ends once the welcome has been held for one tick; until then the tick shows
            // it.
            if (State.Intro != Melrotro.Core.Island.IntroStep.Welcome)
            {
                State.ShowWelcome();
                if (demoTimer is not null) demoTimer.Interval = DemoWelcomeHold;
                return;
            }
            StopDemoTimer();
            State.EndDemo(tabs[0]);
        });
        demoTimer.Start();
    }

    void StopDemoTimer()
    {
        demoTimer?.Stop();
        demoTimer = null;

    }

    /// <summary>
    /// Stops every timer the host started, so no further polls, refreshes or demo steps run.
    /// </summary>
    public void Dispose()
    {
        demoTimer?.Stop();
        trackTimer.Stop();
        calendarTimer.Stop();
        clockTimer.Stop();
    }

    void OnAgentSessions(IReadOnlyList<AgentSession> sessions)
    {
        AgentSessions = sessions;
        var confirmed = completions.Observe(sessions);
        if (confirmed is not null)
        {
            canvas.MarkFinished(confirmed.Id);
        }
        RefreshIsland();
        Nudge();
    }

    /// <summary>
    /// Snapshot of everything layout depends on; the capsule values come from the live kind only
    /// while the island is closed, and are zero otherwise or when nothing is live.
    /// </summary>
    LayoutInput Input() => new(
        Screen: screen,
        Notch: notch,
        Appearance: Settings.Appearance,
        OpenWidgets: Settings.Island.OpenWidgets,
        IsOpen: State.IsOpen,
        Peeking: State.Peeking,
        Tab: State.Tab,
        Intro: State.Intro,
        CapsuleExtra: ClosedLive?.CapsuleExtra ?? 0,
        CapsuleDepth: ClosedLive?.CapsuleDepth ?? 0);

    LiveKind? ClosedLive => State.IsOpen ? null : ActiveLive;

    void Measure()
    {
        // Falls back to the primary screen when the window's screen is unknown, and does nothing
        // if neither exists.
        var display = window.Screens?.ScreenFromWindow(window) ?? window.Screens?.Primary;
        if (display == null)
            return;
        var appearance = Settings.Appearance;
        scaling = display.Scaling;
        screenPixels = display.Bounds;
        // Screen size in device-independent units; for example 3000 by 2000 pixels at scaling 1.5
        // gives 2000 by 1333.3.
        screen = new RectD(0, 0, screenPixels.Width / scaling, screenPixels.Height / scaling);
        // Uses the notch width from appearance settings, the primary screen's reported notch width
        // or the fallback width, as NotchGeometry chooses.
        var notchWidth = NotchGeometry.ResolvedNotchWidth(
            appearance.NotchWidth, NotchGeometry.FallbackNotch.Width,
            services.Platform.Screens.All.FirstOrDefault(s => s.IsPrimary)?.NotchWidth);
        notch = NotchGeometry.NotchRect(screen, notchWidth, appearance.ResolvedNotchHeight);
        // The window must span the widest possible state, otherwise the spring animates past the
        // resize and pops. Position by the full frame's own origin, not by replaying its size.
        canvasFrame = NotchLayout.Canvas(Input());
        window.Width = canvasFrame.Width;
        window.Height = canvasFrame.Height;
        // Layout y grows upward, so the window's top pixel row is found from the distance between
        // the canvas top and the screen top. A canvas whose MaxY equals the screen height lands at
        // screenPixels.Y.
        window.Position = new PixelPoint(
            screenPixels.X + (int)Math.Round(canvasFrame.X * scaling),
            screenPixels.Y + (int)Math.Round((screen.Height - canvasFrame.MaxY) * scaling));
        // The first Measure snaps the slab into place; later ones animate towards the new layout.
        Relayout(animated: placed);
        placed = true;
    }

    void Relayout(bool animated)
    {
        // A zero-width screen means Measure has not run, so there is nothing to lay out against.
        if (screen.Width < 1) return;
        Tracker.Relayout(Input());
        if (Tracker.TargetFrame is not { } target) return;

        // The tracker's target is in screen units; springs run in canvas-local units, so the
        // target is shifted into the canvas frame.
        var local = NotchGeometry.Local(target, canvasFrame);
        var living = ClosedLive is not null;
        // An active live kind in the closed state uses the open motion, so the capsule grows with
        // the same feel as opening.
        var motion = State.IsOpen || living ? NotchMotion.Open
            : State.Peeking ? NotchMotion.Peek : NotchMotion.Close;
        // A live capsule gets a corner radius based on at least 32 units of height, so a shallow
        // notch still gives a rounded capsule.
        var radius = State.BottomRadius(living ? Math.Max(notch.Height, 32) : notch.Height);
        var shoulder = NotchGeometry.Shoulder(State.IsOpen, living);

        if (!animated)
        {
            x.Snap(local.X); y.Snap(local.Y); width.Snap(local.Width); height.Snap(local.Height);
            this.radius.Snap(radius); this.shoulder.Snap(shoulder);
        }
        else
        {
            x.AnimateTo(local.X, motion); y.AnimateTo(local.Y, motion);
            width.AnimateTo(local.Width, motion); height.AnimateTo(local.Height, motion);
            this.radius.AnimateTo(radius, motion); this.shoulder.AnimateTo(shoulder, motion);
        }
        // A new target starts a new flight, so the previous envelope is dropped before the hit
        // region is rebuilt.
        hitEnvelope = null;
        islandMoving = animated;
        UpdateHitRegion();
        StartAnimating();
        canvas.InvalidateVisual();
        SyncIslandLayout();
    }

    public void Nudge() => StartAnimating();

    void StartAnimating()
    {
        if (animating) return;
        animating = true;
        lastFrame = null;
        window.RequestAnimationFrame(Frame);
    }

    void Frame(TimeSpan now)
    {
        // The first frame after StartAnimating has no previous time and assumes one 60 Hz frame,
        // instead of a step covering the whole idle gap.
        var dt = lastFrame is { } previous ? (now - previous).TotalSeconds : 1.0 / 60.0;
        lastFrame = now;
        var active = false;
        foreach (var spring in springs) active |= spring.Advance(dt);
        // Only the slab springs count as moving for the hit envelope; registry motions and
        // spinning just keep frames coming.
        islandMoving = active;
        active |= motion.Advance(dt);
        active |= canvas.Spinning;
        UpdateHitRegion();
        FollowStage();
        canvas.InvalidateVisual();
        SyncIslandLayout();
        // The loop stops itself once nothing is active, clearing animating so the next
        // StartAnimating can request a frame again.
        if (active) window.RequestAnimationFrame(Frame);
        else animating = false;
    }

    void UpdateHitRegion()
    {
        // Hit regions are set only when the overlay supplies its own pointer input; without that,
        // the window's pointer events are used instead.
        if (!overlay.HasGlobalPointer || Tracker.TargetFrame is not { } target) return;
        var frame = new RectD(x.Value, y.Value, Math.Max(0, width.Value), Math.Max(0, height.Value));
        var visible = NotchLayout.Inset(frame, -8, -8);
        var gated = NotchLayout.Inset(NotchGeometry.Local(target, canvasFrame), -8, -8);
        // While a size spring settles, cover every size it passes through. An exact hit rect
        // mid-flight shifts under the cursor and flickers hover on and off.
        List<RectD> regions;
        if (islandMoving)
        {
            // The envelope only grows during a flight: it starts as the union of the current and
            // target rects, then adds each frame's visible rect.
            var envelope = NotchLayout.Union(hitEnvelope ?? NotchLayout.Union(visible, gated), visible);
            hitEnvelope = envelope;
            regions = [envelope];
        }
        else
        {
            hitEnvelope = null;
            regions = [visible, gated];
        }
        // While closed, the hover rect around the notch also stays hit-testable so the pill can be
        // hovered and clicked.
        if (!State.IsOpen)
            regions.Add(NotchGeometry.Local(NotchLayout.ClosedHoverRect(Input()), canvasFrame));

        // Converts to device pixels, flooring the origin and ceiling the size; at scaling 1.25 a
        // rect at x 10.3 with width 100.1 becomes x 12, width 126.
        overlay.SetHitRegion(regions.Select(r => (
            X: (int)Math.Floor(r.X * scaling), Y: (int)Math.Floor(r.Y * scaling),
            Width: (int)Math.Ceiling(r.Width * scaling), Height: (int)Math.Ceiling(r.Height * scaling))).ToList());
    }

    void Poll()
    {
        if (screen.Width < 1) return;
        tick++;

        // Every 20 ticks, about once a second, the fullscreen check runs and the host's live kinds
        // are republished.
        if (tick % 20 == 0) { CheckFullscreen(); PublishLive(); }
        services.LiveKinds.Tick();
        if (Clock.HasRunning && tick % 10 == 0) Clock.Tick();
        // Music and volume capsules repaint on every tick; a timer capsule every half second.
        if (ClosedLive is LiveKind.Music or LiveKind.Volume
            || (ClosedLive is LiveKind.Timer && tick % 10 == 0)) canvas.InvalidateVisual();
        // Every 2 seconds the overlay is raised again so other windows do not stay above it.
        if (tick % 40 == 0) overlay.BringToFront();
        if (State.IsOpen && NowPlaying is { Playing: true } && tick % 10 == 0)
            canvas.InvalidateVisual();
        // Tick() runs first when a timer is running, so the tab repaints whenever it reports a
        // change, and at least every half second.
        if (State.IsOpen && State.Tab is IslandTab.Home or IslandTab.Timer
            && Clock.HasRunning && (Clock.Tick() || tick % 10 == 0))
            canvas.InvalidateVisual();

        // Without a readable global cursor, the last known position is tracked again so hover
        // state still updates with layout changes.
        if (!overlay.HasGlobalPointer || overlay.CursorPixels() is not { } c)
        {
            Sample(lastMouse);
            return;
        }

        // Converts the cursor from top-down screen pixels to upward-growing units; at scaling 2, a
        // cursor 100 pixels below the screen top gives y = screen.Height - 50.
        var mouse = new PointD((c.X - screenPixels.X) / scaling, screen.Height - (c.Y - screenPixels.Y) / scaling);

        Sample(mouse);

        var down = overlay.PrimaryButtonDown();
        // Only a press edge counts; holding the button down does not repeat PressAnywhere on later
        // polls.
        if (down && !buttonWasDown) Tracker.PressAnywhere(Input(), mouse);
        buttonWasDown = down;
    }

    void CheckFullscreen()
    {
        // Acts only when the folded state flips; folding force-closes the island and hides the
        // window by opacity rather than closing it.
        var fullscreen = Settings.Appearance.FoldForFullscreen && overlay.ForegroundIsFullscreen();
        if (fullscreen == folded) return;
        folded = fullscreen;
        if (fullscreen) State.ForceClose();
        window.Opacity = fullscreen ? 0 : 1;
    }

    void Sample(PointD mouse)
    {
        lastMouse = mouse;
        // The position is still stored while folded, so tracking resumes from it after the fold
        // ends.
        if (folded) return;
        Tracker.Track(Input(), mouse);
    }

    /// <summary>
    /// Presses on interactive canvas parts or the visible island surface are left to those
    /// controls.
    /// </summary>
    void Press(PointD mouse, PointerPressedEventArgs e)
    {
        var local = e.GetPosition(canvas);
        var overIsland = island is { IsVisible: true } &&
            new Rect(island.Bounds.Size).Contains(e.GetPosition(island));
        if (canvas.HitsInteractive(local) || overIsland) return;
        // A press inside the closed hover rect is a click on the pill, not a press outside the
        // island.
        if (!State.IsOpen && NotchLayout.ClosedHoverRect(Input()).Contains(mouse))
        {
            Tracker.ClickPill();
            return;
        }
        Tracker.PressAnywhere(Input(), mouse);
    }

    void OpenForDevelopment()
    {
        // Starts the demo 1.5 s after opening when the variable equals "1".
        if (Environment.GetEnvironmentVariable("MELROTRO_DEMO") == "1")
        {
            DispatcherTimer.RunOnce(StartDemo, TimeSpan.FromSeconds(1.5));
        }
        var requested = Environment.GetEnvironmentVariable("MELROTRO_OPEN");
        // Any non-empty value pins the island open; a value naming a tab, in any letter case, also
        // selects that tab first.
        if (requested is not { Length: > 0 }) return;
        if (Enum.TryParse(requested, true, out IslandTab tab))
            State.SelectTab(tab, Settings.Island.Tabs);
        State.PinOpen();
    }

    /// <summary>
    /// Window coordinates grow downward from the canvas top; this flips them into screen units with
    /// y growing upward.
    /// </summary>
    PointD FromWindow(Point point) => new(canvasFrame.X + point.X, canvasFrame.MaxY - point.Y);

    void PlaceComposer() => PlaceComposer(Stage);

    void PlaceComposer(RectD drawnAt)
    {
        fieldsAnchor = drawnAt;
        FollowStage();
        PlaceNoteEditor();
        if (taskField is null) return;
        var spec = canvas.Composer;
        if (spec is not { } s || s.Bounds.Width <= 8 || s.Bounds.Height <= 8
            || ContentOpacity <= 0.35 || !State.IsOpen
            || State.Tab is not (IslandTab.Home or IslandTab.Todos))
        {
            // Hiding clears the drafted text and gives up keyboard input, but only on the
            // transition from visible.
            if (taskField.IsVisible)
            {
                taskField.IsVisible = false;
                canvas.ComposerDraft = string.Empty;
                overlay.SetAcceptsInput(false);
            }
            return;
        }
        var bounds = s.Bounds;
        taskField.IsVisible = true;
        taskField.Margin = new Avalonia.Thickness(bounds.X, bounds.Y, 0, 0);
        taskField.Width = bounds.Width;
        taskField.Height = bounds.Height;
        taskField.FontSize = s.FontSize;
        taskField.Padding = new Avalonia.Thickness(s.LeadPadding, 0, 0, 0);
        taskField.CornerRadius = new Avalonia.CornerRadius(s.Corner);
        if (taskField.Watermark != s.Placeholder) taskField.Watermark = s.Placeholder;
    }

    void PlaceNoteEditor()
    {
        if (noteField is null) return;
        var spec = canvas.NoteEditor;
        // Same visibility rules as the task field, except the tab must be Home or Notes.
        if (spec is not { } s || s.Bounds.Width <= 8 || s.Bounds.Height <= 8
            || ContentOpacity <= 0.35 || !State.IsOpen
            || State.Tab is not (IslandTab.Home or IslandTab.Notes))
        {
            // Hiding saves the current text first, then unbinds the editor.
            if (noteField.IsVisible)
            {
                SaveNote();
                noteField.IsVisible = false;
                editingNote = null;
                overlay.SetAcceptsInput(false);
            }
            return;
        }
        // Switching to another note saves the old one and loads the new body; a missing note loads
        // as empty text.
        if (editingNote != s.Note)
        {
            SaveNote();
            editingNote = s.Note;
            suppressNoteEcho = true;
            noteField.Text = services.Notes.Find(s.Note)?.Body ?? string.Empty;
            suppressNoteEcho = false;
        }
        var bounds = s.Bounds;
        noteField.IsVisible = true;
        noteField.Margin = new Avalonia.Thickness(bounds.X, bounds.Y, 0, 0);
        noteField.Width = bounds.Width;
        noteField.Height = bounds.Height;
        noteField.FontSize = s.FontSize;
        // Line height is 1.5 times the font size; at 14 that is 21.
        noteField.LineHeight = s.FontSize * 1.5;
        noteField.FontWeight = s.Bold ? Avalonia.Media.FontWeight.Bold : Avalonia.Media.FontWeight.Normal;
        noteField.FontStyle = s.Italic ? Avalonia.Media.FontStyle.Italic : Avalonia.Media.FontStyle.Normal;
        noteField.Opacity = s.Opacity;
        noteScale.ScaleX = s.Scale;
        noteScale.ScaleY = s.Scale;
    }

    // Sitting where it lands would leave a frame where it trails the slab.
    void FollowStage()
    {
        var frame = Stage;
        // For example, fields placed with the stage at x 100, with the stage now at x 112, are
        // shifted 12 units right.
        var dx = frame.X - fieldsAnchor.X;
        var dy = frame.Y - fieldsAnchor.Y;
        foreach (var shift in new[] { taskShift, noteShift })
        {
            // Only changes larger than 0.01 are written, so a settled stage does not keep touching
            // the transforms.
            if (Math.Abs(shift.X - dx) > 0.01 || Math.Abs(shift.Y - dy) > 0.01)
            {
                shift.X = dx;
                shift.Y = dy;
            }
        }
    }

    void SubmitTask()
    {
        if (taskField is null) return;
        // A null Text is submitted as an empty string.
        services.Todos.Add(taskField.Text ?? string.Empty);
        taskField.Text = string.Empty;
        canvas.ComposerDraft = string.Empty;
        RefreshIsland();
    }

    void SaveNote()
    {
        // Stopping the timer first means a pending debounce cannot save the same text again.
        noteSaveTimer.Stop();
        if (editingNote is not { } id || noteField is null) return;
        // Nothing is saved when no note is bound or the editor was never created.
        services.Notes.Update(id, noteField.Text ?? string.Empty);
    }

    /// <summary>
    /// Runs at Background priority after a note is added, by which point the editor has been made
    /// visible for the new note; otherwise it does nothing.
    /// </summary>
    void FocusNote()
    {
        if (noteField is not { IsVisible: true }) return;
        // The overlay must accept input and the window be active before focus gives the field the
        // keyboard.
        overlay.SetAcceptsInput(true);
        window.Activate();
        noteField.Focus();
    }

    void OnNotePressed(object? sender, PointerPressedEventArgs e)
    {
        overlay.SetAcceptsInput(true);
        window.Activate();
        noteField?.Focus();
    }

    void OnTaskPressed(object? sender, PointerPressedEventArgs e)
    {
        overlay.SetAcceptsInput(true);
        window.Activate();
        taskField?.Focus();
    }

    async System.Threading.Tasks.Task RequestCalendarAccessAsync()
    {
        // The refresh is what discovers access state; only a refusal opens the system calendar
        // privacy page.
        await services.Days.RefreshAsync();
        if (services.Days.Denied)
            services.Platform.Apps.OpenUrl(new Uri("ms-settings:privacy-calendar"));
    }

    void ConsiderIntro()
    {
        // The intro starts only after the post-open delay, if not seen before, not already
        // running, no demo is running, the welcome is complete and the notch is not hidden.
        if (!opened || Settings.Island.IntroSeen || State.Intro.HasValue
            || State.DemoRunning || !services.License.WelcomeCompleted
            || Settings.Appearance.Visibility == NotchVisibility.Hidden)
            return;
        State.BeginIntro();
    }

    // The application scan runs once off the UI thread and is cached. Until it lands, configured
    // names without a custom entry resolve to an empty shortcut.
    public IReadOnlyList<LaunchShortcut> ChosenShortcuts()
    {
        if (discoveredShortcuts is null && !scanningShortcuts)
        {
            // The flag keeps repeated calls during a scan from starting more scans.
            scanningShortcuts = true;
            var apps = services.Platform.Apps;
            _ = System.Threading.Tasks.Task.Run(() =>
            {
                var found = apps.Shortcuts();
                Dispatcher.UIThread.Post(() =>
                {
                    // Results are stored on the UI thread, then the island repaints so resolved
                    // shortcuts replace empty ones.
                    discoveredShortcuts = found;
                    scanningShortcuts = false;
                    RefreshIsland();
                });
            });
        }

        var island = Settings.Island;
        var known = discoveredShortcuts ?? [];
        return island.ShortcutNames
            .Select(name => LaunchShortcuts.Find(name, island.CustomShortcuts, known)
                ?? new LaunchShortcut(name, string.Empty))
            .ToList();
    }

    void LaunchShortcut(string name)
    {
        // Settings and the cached list are read on the UI thread before the background work
        // starts.
        var custom = Settings.Island.CustomShortcuts;
        var apps = services.Platform.Apps;
        var known = discoveredShortcuts;
        _ = System.Threading.Tasks.Task.Run(() =>
        {
            // A name not found in the cache triggers a fresh scan, whose result also replaces the
            // cache on the UI thread.
            var shortcut = LaunchShortcuts.Find(name, custom, known ?? []);
            if (shortcut is null)
            {

                var fresh = apps.Shortcuts();
                Dispatcher.UIThread.Post(() => discoveredShortcuts = fresh);
                shortcut = LaunchShortcuts.Find(name, custom, fresh);
            }
            if (shortcut is not null) apps.Launch(shortcut);
        });
    }

    void OnShelfDragEnter(object? sender, DragEventArgs e)
    {
        // Only drags carrying files are accepted; anything else shows no drop effect and leaves
        // hover state alone.
        if (!e.DataTransfer.Contains(DataFormat.File))
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }
        e.DragEffects = DragDropEffects.Copy;
        State.DropHover(true, shelf: true);
    }

    void OnShelfDragOver(object? sender, DragEventArgs e) =>
        e.DragEffects = e.DataTransfer.Contains(DataFormat.File)
            ? DragDropEffects.Copy : DragDropEffects.None;

    /// <summary>
    /// Leaving clears the drop hover with the shelf flag off.
    /// </summary>
    void OnShelfDragLeave(object? sender, RoutedEventArgs e) =>
        State.DropHover(false, shelf: false);

    /// <summary>
    /// Files are imported one after another, awaiting each import; entries without a local path are
    /// skipped.
    /// </summary>
    async void OnShelfDrop(object? sender, DragEventArgs e)
    {
        State.DropHover(false, shelf: false);
        if (!e.DataTransfer.Contains(DataFormat.File)) return;
        e.Handled = true;
        foreach (var item in e.DataTransfer.TryGetFiles() ?? [])
        {
            var path = item.TryGetLocalPath();
            if (!string.IsNullOrEmpty(path))
                await services.Shelf.ImportPathAsync(path);
        }
    }

    void PasteIntoShelf()
    {
        // Takes the newest clipboard entry by its At time; an empty history gives a null kind,
        // which matches no case.
        var latest = services.Clipboard.Entries
            .OrderByDescending(entry => entry.At).FirstOrDefault();
        switch (latest?.Kind)
        {
            case ClipboardKind.FileRef:
                if (latest.FilePath is { Length: > 0 } path)
                {
                    // Screen clips are imported as a copy under the given name, other paths by
                    // reference.
                    if (ShelfStore.IsScreenClip(path))
                        services.Shelf.ImportCopy(path, "Captura");
                    else services.Shelf.ImportPath(path);
                }
                break;
            case ClipboardKind.Text:
                services.Shelf.ImportText(latest.Text ?? string.Empty);
                break;
            case ClipboardKind.Image:
                if (latest.Png is { Length: > 0 } png) services.Shelf.ImportImage(png);
                break;
        }
    }

    internal void MoveShelfItem(int from, int to) => services.Shelf.Move(from, to);
    internal void RemoveShelfItem(string path) => services.Shelf.Remove(path);

    internal static void OpenShelfItem(string path)
    {
        // Opens the item with its associated application; the listed launch failures are ignored.
        try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
        catch (Exception ex) when (ex is IOException or Win32Exception or InvalidOperationException) { }
    }

    internal static void RevealShelfItem(string path)
    {
        try
        {
            // The path is quoted inside the /select argument so paths with spaces still select the
            // right file.
            Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"")
            { UseShellExecute = false });
        }
        catch (Exception ex) when (ex is IOException or Win32Exception or InvalidOperationException) { }
    }

    /// <summary>
    /// A state change fades the body with the state's content flag, on the change's spring (or at
    /// once), relays the frame when asked, and republishes what the closed pill shows.
    /// </summary>
    void OnStateChanged(NotchChange change)
    {
        // Content fades in only when the island is open and the state allows content; otherwise it
        // fades to zero.
        var shown = State.IsOpen && State.ShowContent ? 1 : 0;
        if (change.Motion is { } spring) content.AnimateTo(shown, spring);
        else content.Snap(shown);
        // A change without a spring relays the frame without animation.
        if (change.Layout) Relayout(animated: change.Motion is not null);
        // Leaving the island saves the note being typed.
        if (wasOpen && !State.IsOpen) SaveNote();
        wasOpen = State.IsOpen;
        // Usage refreshes faster while someone is looking at it.
        services.Usage.SetWatching(State.IsOpen && State.Tab == IslandTab.Agents);
        PublishLive();
        PlaceComposer();
        RefreshIsland();
        StartAnimating();
    }

    /// <summary>The live kinds the host itself owns: music playing, a running timer, the pinned provider.</summary>
    void PublishLive()
    {
        var lives = services.LiveKinds;
        // Publishing null under a key clears that live kind; music appears only when the activity
        // is enabled and media is playing.
        lives.Publish("music", Settings.Island.Activities.NowPlaying && NowPlaying is { Playing: true } ? new LiveKind.Music() : null);
        lives.Publish("timer", Clock.HasRunning ? new LiveKind.Timer() : null);
        lives.Publish("pinned", Settings.Island.PinnedProviderId is not null ? new LiveKind.Pinned() : null);
    }

    void RefreshIsland()
    {
        canvas.InvalidateVisual();
        RefreshSurface();
    }

    /// <summary>
    /// Only a visible island surface is refreshed.
    /// </summary>
    void RefreshSurface()
    {
        if (island is { IsVisible: true }) island.Refresh();
    }

    void SyncIslandLayout()
    {
        if (island is null) return;
        island.IsVisible = false;
        island.IsHitTestVisible = false;
        island.Opacity = 0;
    }

    void OnTaskKey(object? sender, KeyEventArgs e)
    {
        if (taskField is null) return;
        // Enter submits the draft and is marked handled, so the TextBox does not also process it.
        if (e.Key == Key.Enter)
        {
            SubmitTask();
            e.Handled = true;
            return;
        }
        // Escape clears the draft, moves focus to the canvas and stops accepting keyboard input.
        if (e.Key == Key.Escape)
        {
            taskField.Text = "";
            canvas.ComposerDraft = string.Empty;
            canvas.Focusable = true;
            canvas.Focus();
            overlay.SetAcceptsInput(false);
            e.Handled = true;
        }
    }
}
