namespace Melrotro.Core.Island;

/// <summary>What a state mutation asks the renderer to animate, if anything.</summary>
public sealed record NotchChange(Motion.Spring? Motion, bool Layout);

/// <summary>The island's open/closed/peek machine. Must run on one thread.</summary>
public sealed class NotchState
{
    public static readonly TimeSpan ContentDelay = TimeSpan.FromMilliseconds(110);
    public static readonly TimeSpan HoverClearDelay = TimeSpan.FromMilliseconds(180);
    public static readonly TimeSpan PinSuppression = TimeSpan.FromMilliseconds(250);

    private readonly TimeProvider time = TimeProvider.System;
    /// <summary>
    /// Guards only the swap of timer slots; state fields are not locked, which is why callers must
    /// stay on one thread.
    /// </summary>
    private readonly Lock gate = new();
    private int openToken;
    private ITimer? hoverClear, contentTimer, pinTimer;
    private bool cardHovered, ignorePin, holdArmed;

    public event EventHandler<NotchChange>? Changed;

    public bool IsOpen { get; private set; }
    public bool IsPinned { get; private set; }
    public bool ShowContent { get; private set; }
    public string? HoveredId { get; private set; }
    public IslandTab Tab { get; private set; } = IslandTab.Home;
    public bool Peeking { get; private set; }
    public int Nudges { get; private set; }
    public IntroStep? Intro { get; private set; }
    public bool TabForward { get; private set; } = true;
    public bool DropTargeted { get; private set; }
    public bool HeldClosed { get; private set; }
    public bool DemoRunning { get; private set; }

    /// <summary>
    /// Closed, the corner radius follows the notch height with a floor of 8; a notch 32 tall gives
    /// 16, one 10 tall gives 8.
    /// </summary>
    public double BottomRadius(double notchHeight) => IsOpen ? Geometry.NotchGeometry.OpenCornerRadius : Math.Max(8, notchHeight / 2);

    /// <summary>A double click fires two button downs; without this its second leg
    /// would re-pin what the first one opened.</summary>
    public void SuppressNextPin()
    {
        ignorePin = true;
        Replace(ref pinTimer, time.CreateTimer(_ => ignorePin = false, null, PinSuppression, System.Threading.Timeout.InfiniteTimeSpan));
    }

    public void SetPeeking(bool value)
    {
        if (Peeking == value) return;
        if (value) Nudges++;
        Peeking = value;
        Raise(Motion.NotchMotion.Peek, layout: true);
    }

    /// <summary>Grow the header first, then fade the content in after the shell catches up.</summary>
    public void Open(bool animated = true)
    {
        if (IsOpen) return;
        HeldClosed = false;
        holdArmed = false;
        // Each open takes a new token so that a content timer left over from an earlier open,
        // which Close also outdates, cannot reveal content after a later close and reopen.
        int token = Interlocked.Increment(ref openToken);
        IsOpen = true;
        Peeking = false;
        if (!animated)
        {
            ShowContent = true;
            Raise(null, layout: true);
            return;
        }
        Raise(Motion.NotchMotion.Open, layout: true);
        Replace(ref contentTimer, time.CreateTimer(_ =>
        {
            // The callback runs on a timer thread, so the token is read with Volatile; it also
            // rechecks IsOpen in case a close raced ahead of the token bump.
            if (token != Volatile.Read(in openToken) || !IsOpen) return;
            ShowContent = true;
            Raise(Motion.NotchMotion.Content, layout: false);
        }, null, ContentDelay, System.Threading.Timeout.InfiniteTimeSpan));
    }

    public void PinOpen()
    {
        IsPinned = true;
        Open(animated: true);
    }

    /// <summary>The user said this panel should leave: lose the pin and close.
    /// Without letting go of the pin it would have no way to close at all. Does
    /// nothing while closed or while the walkthrough holds the island.</summary>
    public void ForceClose()
    {
        if (!IsOpen || DemoRunning) return;
        IsPinned = false;
        Close();
    }

    /// <summary>The minimize control speaks the same language everywhere. In a
    /// walkthrough it backs out and ends it; over the welcome panel it finishes
    /// for good and never appears again; otherwise it puts the island aside
    /// until the pointer is moved away and back.</summary>
    public void Minimize()
    {
        if (DemoRunning)
        {
            EndDemo();
            return;
        }
        if (Intro == IntroStep.Welcome)
        {
            FinishIntro();
            return;
        }
        // Other intro steps own the island, so minimize does nothing while one is showing.
        if (!IsOpen || Intro != null) return;
        // The minimize press can be followed by a button down on the pill, which would otherwise
        // pin the island straight back open.
        SuppressNextPin();
        IsPinned = false;
        HeldClosed = true;
        holdArmed = false;
        Close();
    }

    /// <summary>After a minimize the island stays shut until the pointer has left
    /// the pill and come back. Returns true while it is still held closed.</summary>
    public bool ConsumeHold(bool pointerOverPill)
    {
        if (!HeldClosed) return false;
        if (pointerOverPill && holdArmed)
        {
            HeldClosed = false;
            holdArmed = false;
            return false;
        }
        // Arming happens only once the pointer is seen off the pill, so staying on the pill after
        // minimizing keeps it shut.
        if (!pointerOverPill) holdArmed = true;
        return true;
    }

    /// <summary>An open started here keeps pinned, and a tutorial belongs to its own
    /// ending rather than to the pointer drifting off.</summary>
    public void Close()
    {
        // Pinned or intro states make this a no-op; callers that really mean to close clear the
        // pin or intro first.
        if (!IsOpen || IsPinned || Intro != null) return;
        // Bumping the token outdates any pending content reveal from the open being closed.
        Interlocked.Increment(ref openToken);
        Replace(ref hoverClear, null);
        cardHovered = false;
        ShowContent = false;
        HoveredId = null;
        IsOpen = false;
        DropTargeted = false;
        Raise(Motion.NotchMotion.Close, layout: true);
    }

    public void TogglePin()
    {
        if (DemoRunning) return; // the walkthrough holds the island; pinning is for playing
        // The pin request swallowed here is the second leg of a double click or a press right
        // after minimize; the flag is spent either way.
        if (ignorePin)
        {
            ignorePin = false;
            return;
        }
        if (!IsOpen)
        {
            IsPinned = true;
            Open();
            return;
        }
        IsPinned = !IsPinned;
        Raise(null, layout: false);
    }

    /// <summary>Switch tabs, remembering which way along the strip the move went.</summary>
    public void SelectTab(IslandTab tab, IReadOnlyList<IslandTab>? order = null)
    {
        if (Tab == tab) return;
        var tabs = order ?? IslandTabExtensions.AllCases;
        // A tab missing from the order counts as index 0, so the direction is still defined.
        int from = Math.Max(0, IndexOf(tabs, Tab)), to = Math.Max(0, IndexOf(tabs, tab));
        TabForward = to >= from;
        Tab = tab;
        HoveredId = null;
        Raise(Motion.NotchMotion.Tab, layout: true);
    }

    public void BeginIntro()
    {
        IsPinned = true;
        Intro = IntroStep.Hello;
        if (IsOpen) Raise(Motion.NotchMotion.Open, layout: true);
        else Open(animated: true);
    }

    /// <summary>Move the intro on to the feature tour.</summary>
    public void ShowTutorial()
    {
        Intro = IntroStep.Tutorial;
        Raise(Motion.NotchMotion.Open, layout: true);
    }

    public event EventHandler? IntroFinished;

    public void FinishIntro()
    {
        // Every intro step reports finishing, the tutorial's start button included.
        bool wasIntro = Intro is not null;
        Intro = null;
        if (wasIntro) IntroFinished?.Invoke(this, EventArgs.Empty);
        // The pin and intro must be cleared before Close, which refuses while either is set.
        IsPinned = false;
        Raise(Motion.NotchMotion.ContentOut, layout: true);
        Close();
    }

    public void DropHover(bool inside, bool shelf)
    {
        // Only edges are handled; repeated reports of the same side do nothing.
        if (DropTargeted == inside) return;
        DropTargeted = inside;
        Raise(Motion.NotchMotion.ContentOut, layout: false);
        if (!inside) return;
        if (shelf && Tab != IslandTab.Shelf) SelectTab(IslandTab.Shelf);
        Open();
    }

    // ---- Pointer ----

    public void PointerOver(string? overId)
    {
        if (overId is not null)
        {
            Replace(ref hoverClear, null);
            SetHovered(overId);
        }
        else if (HoveredId is not null && hoverClear is null) ScheduleHoverClear();
    }

    public void RingHover(string id, bool inside)
    {
        if (inside)
        {
            Replace(ref hoverClear, null);
            SetHovered(id);
        }
        else if (HoveredId == id) ScheduleHoverClear();
    }

    public void HoverCard(bool inside)
    {
        cardHovered = inside;
        if (inside) Replace(ref hoverClear, null);
        else ScheduleHoverClear();
    }

    private void SetHovered(string? id)
    {
        if (HoveredId == id) return;
        HoveredId = id;
        Raise(Motion.NotchMotion.Content, layout: true);
    }

    private void ScheduleHoverClear()
        => Replace(ref hoverClear, time.CreateTimer(_ =>
        {
            // A hover card under the pointer keeps the hovered item; leaving the card schedules
            // the clear again.
            if (cardHovered) return;
            Replace(ref hoverClear, null);
            SetHovered(null);
        }, null, HoverClearDelay, System.Threading.Timeout.InfiniteTimeSpan));

    private void Replace(ref ITimer? slot, ITimer? next)
    {
        ITimer? prev;
        lock (gate)
        {
            prev = slot;
            slot = next;
        }
        // Disposal runs outside the lock, and passing the same timer again does not dispose the
        // one being kept.
        if (!ReferenceEquals(prev, next)) prev?.Dispose();
    }

    private void Raise(Motion.Spring? motion, bool layout)
        => Changed?.Invoke(this, new NotchChange(motion, layout));

    public void SetDemoRunning(bool running)
    {
        DemoRunning = running;
        // The walkthrough pins the island so pointer departures do not close it; ending it unpins.
        IsPinned = running;
        Raise(null, layout: false);
    }

    /// <summary>The real persisted walkthrough uses the same surface as the
    /// temporary demo, but stays open until the user chooses how to finish it.</summary>
    public void ShowWelcome()
    {
        Intro = IntroStep.Welcome;
        Raise(Motion.NotchMotion.Open, layout: true);
    }

    /// <summary>Leave the walkthrough and put away whatever it left on screen,
    /// optionally landing on the given tab.</summary>
    public void EndDemo(IslandTab? returnTo = null)
    {
        // Clearing the running flag, intro and pin first is what lets Close actually close.
        DemoRunning = false;
        Intro = null;
        IsPinned = false;
        Close();
        if (returnTo is { } tab && Tab != tab)
        {
            // The tab is set directly rather than through SelectTab so that no tab-slide motion
            // plays while the island closes.
            Tab = tab;
            TabForward = true;
            HoveredId = null;
            Raise(null, layout: true);
        }
    }

    private static int IndexOf(IReadOnlyList<IslandTab> tabs, IslandTab tab)
    {
        for (int i = 0; i < tabs.Count; i++) if (tabs[i] == tab) return i;
        return -1;
    }
}
