using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Melrotro.Core.Geometry;
using Melrotro.Core.Island;
using Melrotro.Core.Localization;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;

namespace Melrotro.App.Notch;

internal sealed partial class NotchCanvas : Control
{
    private void DrawContent(
        DrawingContext context,
        NotchHost host,
        RectD stage,
        AppearanceSettings appearance)
    {
        double scale = appearance.Scale;
        var language = appearance.Language;
        double row = NotchGeometry.TopRowHeight(host.NotchSize);

        // Set by whichever drawer places an actual file tray this frame — the
        // welcome card also draws one, so it cannot claim the drop zone.
        shelfTray = null;

        var body = new Rect(
            stage.X,
            stage.Y + row,
            stage.Width,
            Math.Max(0, stage.Height - row));

        if (host.State.Intro == IntroStep.Welcome)
        {
            DrawWelcome(context, body, appearance);
            return;
        }

        // A name typed inside the welcome card must not survive into the real
        // notch once the card is gone.
        ForgetWelcome();

        if (host.State.Intro == IntroStep.Hello)
        {
            DrawIntroHello(context, host, body, appearance);
            return;
        }

        if (host.State.Intro == IntroStep.Tutorial)
        {
            DrawIntroTutorial(context, host, body, appearance);
            return;
        }

        ForgetIntro();

        // The top row: tabs down the left, the device chrome up the right.
        DrawTabBar(context, host, stage, row, language);

        // A switch arrives as a shift along the strip rather than a cut, so the
        // new page is born on the side it came from and settles into place.
        if (pageTab != host.State.Tab)
        {
            pageTab = host.State.Tab;
            Motion.Forget("page.enter");
            ForgetExits();

            // Each stay earns its own rise: the flag belongs to one entrance.
            agentsShown = false;
        }

        // Clamped because the spring can overshoot, and opacity outside 0 to 1 is not meaningful.
        double entrance = Math.Clamp(
            Enter("page", Spring.Smooth(0.3)),
            0,
            1);

        var fade = context.PushOpacity(entrance);
        var shift = context.PushTransform(
            Matrix.CreateTranslation(
                (host.State.TabForward ? 64 : -64) * (1 - entrance) * scale,
                0));

        switch (host.State.Tab)
        {
            case IslandTab.Agents:
                DrawAgents(context, host, body, scale, language);
                break;
            case IslandTab.Home:
                DrawHome(context, host, body, scale, language);
                break;
            case IslandTab.Todos:
                DrawTodosTab(context, host, body, scale, language);
                break;
            case IslandTab.Notes:
                DrawNotesTab(context, host, body, scale, language);
                break;
            case IslandTab.Shelf:
                DrawShelf(context, host, body, scale, language);
                break;
            case IslandTab.Timer:
                DrawTimer(context, host, body, scale, language);
                break;
            case IslandTab.Calendar:
                DrawCalendarTab(context, host, body, scale, language);
                break;
            case IslandTab.Inbox:
                DrawInbox(context, host, body, scale, language);
                break;
            case IslandTab.Shortcuts:
                DrawShortcutsTab(context, host, body, scale, language);
                break;
            default:
                Centered(
                    context,
                    body,
                    Copy.Text(
                        "Chega numa próxima fase do port.",
                        "Arrives in a later phase of the port.",
                        language),
                    12 * scale,
                    NotchPalette.Faint);
                break;
        }

        // Drawn after the page transforms are disposed, so leaving pages are not shifted with the
        // entering one.
        shift.Dispose();
        fade.Dispose();
        DrawLeaving(context);
    }

    /// <summary>
    /// Countdown, presets, start and the active sessions, occupying the same
    /// body as the agents.
    /// </summary>
    private void DrawTimer(
        DrawingContext context,
        NotchHost host,
        Rect body,
        double scale,
        AppLanguage language)
    {
        var clock = host.Clock;
        double s = scale;
        bool focus = clock.Mode == TimerMode.Focus;

        double digitSize = 46 * s;
        string digits = $"{clock.Minutes}:00";

        var startLabel = Face(Copy.Text("Começar", "Start", language), 12 * s, Brushes.Black, UiSemi);
        var modeFocus = Face(Copy.Text("Foco", "Focus", language), 12 * s, Brushes.White, UiSemi);
        var modeBreak = Face(Copy.Text("Pausa", "Break", language), 12 * s, NotchPalette.InkBrush, UiSemi);
        var clockFace = Face(digits, digitSize, NotchPalette.Focus, RoundedBold);

        // The mode chain leads: a select toggle, so Focus and Break read as
        // one pair with the active end filled.
        double modeH = modeFocus.Height + 8 * s;

        // The rolling digits ascend past the top edge on a round, so the strip
        // is held down by how far the glyphs overshoot it.
        double clockH = Math.Min(clockFace.Height, clockFace.Baseline + 3 * s);
        double startH = startLabel.Height + 14 * s;
        double controlsH = modeH + 8 * s + clockH + 8 * s + startH;

        // The ruler, then either a row of preset chips or up to two session rows.
        double presetsH = 44 * s;
        var presetSample = Face("25 min", 12 * s, NotchPalette.InkBrush, UiSemi);
        double chipH = presetSample.Height + 12 * s;
        // Action height follows what the right column will draw: one chip row when idle, otherwise
        // up to two 38-high session rows.
        double actions = presetsH + 10 * s + (clock.Sessions.Count == 0
            ? chipH
            : Math.Min(2, clock.Sessions.Count) * (38 * s));

        double block = Math.Max(controlsH, actions);
        // Centred vertically, but never closer than 4 to the top of the body when the block is
        // taller than the body.
        double top = body.Y + Math.Max(4 * s, (body.Height - block) / 2);

        const double side = 20;
        double left = body.X + side * s;

        // The controls open the block rather than trailing it — a right column
        // left empty below the ruler read as a component with no content.
        double controlsTop = top + (block - controlsH) / 2;

        var modeBounds = new Rect(left, controlsTop, modeFocus.Width + 20 * s, modeH);
        var modeOther = new Rect(modeBounds.Right + 2 * s, controlsTop, modeBreak.Width + 20 * s, modeH);

        string modeFocusId = Zone(modeBounds, "timer:mode:focus");
        string modeBreakId = Zone(modeOther, "timer:mode:break");

        // The shared pill morphs between the two ends rather than cutting, so
        // switching reads as the toggle sliding under your finger.
        double slide = Motion.Value("timer:mode", focus ? 1 : 0, NotchMotion.Tab);
        using (PushPress(context, modeBounds, modeFocusId, 0.92))
        {
            // Near-zero fills are skipped instead of drawn almost invisible; the threshold mirrors
            // the 0.996 check for the other end.
            if (slide > 0.004)
            {
                using (context.PushOpacity(slide))
                {
                    context.DrawRectangle(
                        NotchPalette.Focus,
                        null,
                        modeBounds,
                        modeH / 2,
                        modeH / 2);
                }
            }

            // Labels never drop below 0.45, so the inactive end stays readable.
            using (context.PushOpacity(0.45 + (0.55 * slide)))
            {
                context.DrawText(
                    modeFocus,
                    new Point(modeBounds.X + (10 * s), modeBounds.Y + ((modeH - modeFocus.Height) / 2)));
            }
        }

        using (PushPress(context, modeOther, modeBreakId, 0.92))
        {
            if (slide < 0.996)
            {
                using (context.PushOpacity(1 - slide))
                {
                    context.DrawRectangle(
                        NotchPalette.Chip,
                        null,
                        modeOther,
                        modeH / 2,
                        modeH / 2);
                }
            }

            using (context.PushOpacity(0.45 + (0.55 * (1 - slide))))
            {
                context.DrawText(
                    modeBreak,
                    new Point(modeOther.X + (10 * s), modeOther.Y + ((modeH - modeBreak.Height) / 2)));
            }
        }

        timerHits.Add((modeBounds, TimerGesture.FocusMode, 0));
        timerHits.Add((modeOther, TimerGesture.BreakMode, 0));

        controlsTop += modeH + (8 * s);

        // The minutes roll instead of cutting, so turning the ruler reads as
        // one count continuing to its new value.
        bool slower = clock.Minutes < heroMinutes;
        heroMinutes = clock.Minutes;

        DrawRolling(
            context,
            "timer:hero",
            digits,
            digitSize,
            NotchPalette.Focus,
            RoundedBold,
            new Point(left, controlsTop),
            slower);

        controlsTop += clockH + (8 * s);

        // Start banner — the whole pill is the primary action.
        const double glyph = 8;
        // Width is built from the same pieces used to place the glyph and label below: 14 padding,
        // glyph, 6 gap, label, 14 padding.
        double packW = (14 * s) + (glyph * s) + (6 * s) + startLabel.Width + (14 * s);
        var startBounds = new Rect(left, controlsTop, packW, startH);
        string startId = Zone(startBounds, "timer:start");
        using (PushPress(context, startBounds, startId, 0.92))
        {
            var fill = new SolidColorBrush(NotchPalette.Ink, 0.9 + (0.1 * Hover(startId)));
            context.DrawRectangle(
                fill,
                null,
                startBounds,
                startH / 2,
                startH / 2);

            DrawPlay(
                context,
                new Rect(
                    startBounds.X + (14 * s),
                    startBounds.Y + ((startH - (glyph * s * 1.15)) / 2),
                    glyph * s,
                    (glyph * 1.15) * s),
                Brushes.Black);
            context.DrawText(
                startLabel,
                new Point(
                    startBounds.X + (14 * s) + (glyph * s) + (6 * s),
                    startBounds.Y + ((startH - startLabel.Height) / 2)));
        }

        timerHits.Add((startBounds, TimerGesture.Start, 0));

        // Right column — the ruler IS the control for running a timer: drag
        // any number of minutes, press once.
        const double controlsWidth = 190;
        double rightLeft = left + (controlsWidth * s) + (18 * s);
        // The column never narrows below 40, even if that runs past the body's right
        // edge.
        double rightWidth = Math.Max(40, body.Right - (20 * s) - rightLeft);

        // The right column is centred in the same block as the controls.
        double rightTop = top + ((block - actions) / 2);

        // Quicker than typing a number when the count changes often.
        var ruler = new Rect(rightLeft, rightTop, rightWidth, presetsH);
        timerRuler = ruler;

        DrawRuler(
            context,
            ruler,
            Motion.Value("timer:minutes", clock.Minutes, rulerSpring),
            s);
        timerHits.Add((ruler, TimerGesture.Ruler, 0));

        double sessionsTop = ruler.Bottom + (10 * s);

        if (clock.Sessions.Count == 0)
        {
            double x = rightLeft;

            foreach (int minutes in (int[])[5, 15, 25, 45, 60])
            {
                string label = minutes >= 60
                    ? "1h"
                    : $"{minutes} min";
                var chipLabel = Face(label, 12 * s, NotchPalette.InkBrush, UiSemi);

                var chip = new Rect(x, sessionsTop, chipLabel.Width + (24 * s), chipH);
                // Presets that would pass the right margin are dropped along with every later one,
                // so a narrow notch shows only the shorter durations.
                if (chip.Right > body.Right - (12 * s))
                {
                    break;
                }

                // Invariant formatting keeps zone ids stable across cultures.
                string presetId = Zone(chip, $"timer:preset:{minutes.ToString(System.Globalization.CultureInfo.InvariantCulture)}");

                double hot = Hover(presetId);
                double press = Pressed(presetId, 0.93);

                Present(
                    context,
                    presetId,
                    (drawing, presence) =>
                    {
                        double alpha = Math.Clamp(presence, 0, 1);

                        using (drawing.PushOpacity(alpha))
                        {
                            using (drawing.PushTransform(
                                Matrix.CreateTranslation(-chip.Center.X, -chip.Center.Y)
                                * Matrix.CreateScale(press, press)
                                * Matrix.CreateTranslation(chip.Center.X, chip.Center.Y)))
                            {
                                // Translucent at rest so the plate still shows,
                                // denser under the pointer.
                                using (drawing.PushOpacity(0.45 + (0.15 * hot)))
                                {
                                    drawing.DrawRectangle(
                                        NotchPalette.Chip,
                                        null,
                                        chip,
                                        chipH / 2,
                                        chipH / 2);
                                }

                                drawing.DrawText(
                                    chipLabel,
                                    new Point(chip.X + (12 * s), chip.Y + ((chipH - chipLabel.Height) / 2)));
                            }
                        }
                    });
                timerHits.Add((chip, TimerGesture.Preset, minutes));

                x = chip.Right + (6 * s);
            }
        }
        else
        {
            bool showSeconds = host.Settings.Island.ShowTimerSeconds;

            // Only the first two sessions get rows and hit areas; their index is what the pause
            // and cancel gestures carry.
            for (int index = 0; index < Math.Min(2, clock.Sessions.Count); index++)
            {
                var session = clock.Sessions[index];
                var row = new Rect(rightLeft, sessionsTop + (index * (38 * s)), rightWidth, 34 * s);

                // Keyed by session id rather than index, so a row keeps its presence animation
                // when a session above it goes away.
                string rowKey = $"timer:session:{session.Id:N}";

                var pause = new Rect(
                    row.Right - (68 * s),
                    row.Y + (4 * s),
                    26 * s,
                    26 * s);
                var cancel = new Rect(
                    row.Right - (36 * s),
                    row.Y + (4 * s),
                    26 * s,
                    26 * s);
                string pauseKey = Zone(pause, $"{rowKey}:pause");
                string cancelKey = Zone(cancel, $"{rowKey}:cancel");

                timerHits.Add((pause, TimerGesture.Pause, index));
                timerHits.Add((cancel, TimerGesture.Cancel, index));

                // Rows bloom in and out with the same spring the rest of the
                // notch uses, so starting or cancelling a timer animates rather
                // than popping the card taller.
                Present(
                    context,
                    rowKey,
                    (drawing, presence) =>
                    {
                        double alpha = Math.Clamp(presence, 0, 1);

                        using (drawing.PushOpacity(alpha))
                        {
                            DrawSessionRow(
                                drawing,
                                session,
                                row,
                                pause,
                                pauseKey,
                                cancel,
                                cancelKey,
                                s,
                                language,
                                showSeconds);
                        }
                    });
            }
        }
    }

    private static void DrawPlay(DrawingContext context, Rect box, IBrush brush)
    {
        var path = new StreamGeometry();
        using (var g = path.Open())
        {
            g.BeginFigure(new Point(box.X, box.Y), true);
            g.LineTo(new Point(box.Right, box.Y + (box.Height / 2)), true);
            g.LineTo(new Point(box.X, box.Bottom), true);
            g.EndFigure(true);
        }

        context.DrawGeometry(brush, null, path);
    }

    private static void DrawPause(DrawingContext context, Rect box, IBrush brush)
    {
        // Bars are at least 1.6 wide so the glyph survives small boxes; the gap is 0.7 of a bar
        // and the pair is centred.
        double bar = Math.Max(1.6, box.Width * 0.12);
        double height = box.Height * 0.38;
        double top = box.Y + ((box.Height - height) / 2);
        double gap = bar * 0.7;
        double left = box.X + ((box.Width - (bar * 2) - gap) / 2);
        context.DrawRectangle(
            brush,
            null,
            new Rect(left, top, bar, height),
            bar / 2,
            bar / 2);
        context.DrawRectangle(
            brush,
            null,
            new Rect(left + bar + gap, top, bar, height),
            bar / 2,
            bar / 2);
    }

    /// <summary>
    /// A framed timeline centred on the pointer with a single value indicator,
    /// so the eye goes to the position that changes rather than to a filled
    /// bar whose length competed with the number beside it.
    /// </summary>
    private static void DrawRuler(
        DrawingContext context,
        Rect ruler,
        double minutes,
        double scale)
    {
        const int maximum = 90;
        double pitch = 9 * scale;

        // The selected value sits under the centre pointer; the ticks run on
        // one kept pitch in each direction from it.
        double selectedX = ruler.X + (ruler.Width / 2);
        // Puts the middle of the tick for the given minutes under the centre pointer. Example:
        // minutes 25 at pitch 9 places tick 1 at 24 pitches left of centre, so tick 25 lands on
        // selectedX. Fractional minutes from the spring slide the strip smoothly between ticks.
        double originX = selectedX - (((minutes - 1) + 0.5) * pitch);

        // The fade reaches in from each edge by 40, or a third of
        // the ruler when it is narrower.
        double edge = Math.Min(40 * scale, ruler.Width / 3);

        using (context.PushClip(ruler))
        {
            for (int tick = 1; tick <= maximum; tick++)
            {
                double x = originX + (((tick - 1) * pitch) + (pitch / 2));

                // Ticks outside the clip are skipped before drawing.
                if (x < ruler.X - pitch || x > ruler.Right + pitch)
                {
                    continue;
                }

                // A position-only fade keeps the run a ruler with reach on
                // both sides of the indicator.
                double fade = RulerFade(x, ruler, edge);

                if (fade < 0.04)
                {
                    continue;
                }

                bool major = tick % 5 == 0;
                double width = (major ? 2 : 1.5) * scale;
                double height = (major ? 18 : 10) * scale;
                // Major ticks peak near opaque and minor ones below half, both scaled by the edge
                // fade; labels share this alpha so they fade with their tick.
                byte alpha = (byte)Math.Clamp((major ? 242 : 115) * fade, 0, 255);

                context.DrawRectangle(
                    new SolidColorBrush(Color.FromArgb(alpha, 0xFF, 0x94, 0x29)),
                    null,
                    new Rect(
                        x - (width / 2),
                        ruler.Y + scale,
                        width,
                        height),
                    width / 2,
                    width / 2);

                if (major)
                {
                    var label = Face(
                        tick.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        9 * scale,
                        new SolidColorBrush(Color.FromArgb(alpha, 0xFF, 0x94, 0x29)),
                        RoundedSemi);
                    context.DrawText(
                        label,
                        new Point(x - (label.Width / 2), ruler.Y + height + (3 * scale)));
                }
            }
        }

        // One value indicator, always visible, with no bar behind it — the
        // minutes number is the communication.
        double pointerWidth = 2 * scale;
        var pointer = new Rect(
            selectedX - (pointerWidth / 2),
            ruler.Y - scale,
            pointerWidth,
            24 * scale);
        context.DrawRectangle(
            Brushes.White,
            null,
            pointer,
            pointerWidth / 2,
            pointerWidth / 2);
    }

    /// <summary>0 dark at an edge, 1 bright at reach length on either side.</summary>
    private static double RulerFade(double x, Rect ruler, double edge)
    {
        // Distance to the nearer edge, so the fade is symmetric and peaks at the centre.
        double distance = Math.Min(x - ruler.X, ruler.Right - x);

        double value = Math.Clamp(distance / edge, 0, 1);

        // SmoothStep, so the band rolls off instead of cutting at the span.
        return value * value * (3 - (2 * value));
    }

    private static bool IsImageFile(string path)
    {
        string extension = System.IO.Path.GetExtension(path);
        return extension.Equals(".png", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".bmp", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".gif", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".webp", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Keeps the start and end visible rather than clipping one side.</summary>
    private static string MiddleEllipsis(string value, int max)
    {
        string trimmed = value.Trim();
        // Below 5 there is no room for a head, an ellipsis and a tail that are each useful, so the
        // trimmed text is returned whole even when it is longer than max.
        if (trimmed.Length <= max || max < 5)
        {
            return trimmed;
        }

        // One character is spent on the ellipsis and the rest split with the spare going to the
        // tail. Example: max 10 gives head 4 and tail 5.
        int head = (max - 1) / 2;
        int tail = max - 1 - head;
        return trimmed[..head] + "…" + trimmed[^tail..];
    }

    private void DrawTabBar(
        DrawingContext context,
        NotchHost host,
        RectD stage,
        double row,
        AppLanguage language)
    {
        var tabs = host.Settings.Island.Tabs;
        var selected = host.State.Tab;

        double notchWidth = host.NotchSize.Width;
        double wingroom = Math.Max(0, (stage.Width - 20 - notchWidth) / 2);
        double left = stage.X + 10;

        // Names appear in whatever room remains either side of the notch.
        TabLabels labels = TabLabels.Icons;
        // Tries the most generous layout first, measured at full size, and falls back to labelling
        // only the selected tab, then to icons alone.
        if (TabRowWidth(tabs, selected, TabLabels.All, language, 1) <= wingroom)
        {
            labels = TabLabels.All;
        }
        else if (TabRowWidth(tabs, selected, TabLabels.Selected, language, 1) <= wingroom)
        {
            labels = TabLabels.Selected;
        }

        double fit = labels == TabLabels.Icons ? TabIconsFit : 1;
        double room = wingroom;

        // When the icons alone overflow the wing, they may run on up to the
        // chrome, and only then shrink, never below the minimum fit.
        if (labels == TabLabels.Icons)
        {
            double needed = TabRowWidth(tabs, selected, TabLabels.Icons, language, fit);
            if (needed > wingroom)
            {
                // Room extends to just short of the chrome (20 for the stage inset, 12 as a gap)
                // but never below the wing.
                room = Math.Max(
                    wingroom,
                    stage.Width - 20 - ChromeWidth(host) - 12);

                if (needed > room)
                {
                    // Shrinks only by the ratio still needed and never below TabIconsMinFit; at
                    // that floor the loop below may still drop tabs that do not fit.
                    fit *= Math.Max(TabIconsMinFit, room / needed);
                }
            }
        }

        double height = 26 * fit;
        double centeredTop = stage.Y + ((row - height) / 2);

        var cursor = left;

        foreach (var tab in tabs)
        {
            bool labelled = labels == TabLabels.All
                || (labels == TabLabels.Selected && tab == selected);

            double width = PillWidth(tab, labelled, language, fit);

            // The 1-pixel allowance stops rounding from dropping a tab that fits; later tabs are
            // not drawn and get no hit area.
            if (cursor + width > left + room + 1)
            {
                break;
            }

            var area = new Rect(cursor, centeredTop, width, height);
            string tabId = Zone(area, $"tab:{tab}");

            double filled = Motion.Value($"{tabId}.press", tab == selected ? 1 : 0, NotchMotion.Tab);
            double hot = Hover(tabId);

            using (PushPress(context, area, tabId, 0.92))
            {
                // Warm state, not a second motion: hover and selection share the
                // same capsule so the row does not start vibrating under the
                // pointer.
                double lift = Math.Max(filled, hot * 0.55);
                if (lift > 0.004)
                {
                    using (context.PushOpacity(lift))
                    {
                        context.DrawRectangle(
                            NotchPalette.Chip,
                            null,
                            area,
                            height / 2,
                            height / 2);
                    }
                }

                using (context.PushOpacity(Math.Max(0.4 + (0.35 * hot), 0.4 + (0.6 * filled))))
                {
                    // The tab is a symbol, with its name beside it where the
                    // row has room for it.
                    double mark = TabIconExtent(fit);
                    var caption = labelled
                        ? Text(
                            tab.Title(language),
                            13 * fit,
                            NotchPalette.InkBrush,
                            bold: true)
                        : null;

                    double contentWidth = mark + (caption is null
                        ? 0
                        : 4 + caption.Width);

                    double start = area.X + ((area.Width - contentWidth) / 2);

                    var (glyph, filledMark) = IslandIcons.Tab(tab);
                    IslandIcons.Draw(
                        context,
                        glyph,
                        mark,
                        NotchPalette.InkBrush,
                        new Rect(start, area.Y + ((height - mark) / 2), mark, mark),
                        filledMark,
                        IslandIcons.StrokeWeight * fit);

                    if (caption is not null)
                    {
                        context.DrawText(
                            caption,
                            new Point(
                                start + mark + 4,
                                area.Y + ((height - caption.Height) / 2)));
                    }
                }
            }

            tabHits.Add((area, tab));

            cursor = area.Right + (2 * fit);
        }

        DrawChrome(context, host, stage, row);
    }

    /// <summary>
    /// The width of the device controls at the right of the top row:
    /// settings, the battery reading, and close.
    /// </summary>
    private static double ChromeWidth(NotchHost host)
    {
        if (host.BatteryPercent is not int percent)
        {
            // Only the two buttons when no battery reading exists.
            return 64;
        }

        var text = Face($"{percent}%", 11, NotchPalette.Dim, RoundedSemi);
        // Mirrors DrawChrome's layout: two 26-wide buttons with their gaps, the 25.5 battery
        // frame, a 5 gap and the percentage text. Keep the two in step, or the tabs will run under
        // the chrome.
        return (2 * (26 + 10)) + 25.5 + 5 + text.Width;
    }

    private void DrawChrome(
        DrawingContext context,
        NotchHost host,
        RectD stage,
        double row)
    {
        double height = 26;
        double top = stage.Y + ((row - height) / 2);
        double right = stage.X + stage.Width - 10 - 26;

        var close = new Rect(right, top, 26, 26);
        DrawChromeButton(context, close, IslandIcons.Close, 11, Chrome.Close, false);

        right -= 28;

        // 28 is the 26 button plus a 2 gap, so settings sits just left of close.
        var settings = new Rect(right, top, 26, 26);
        DrawChromeButton(context, settings, IslandIcons.Gear, 13, Chrome.Settings, true);

        if (host.BatteryPercent is not int percent)
        {
            return;
        }

        const double bodyWidth = 25.5;
        const double bodyHeight = 11.5;

        // The frame is 25.5 wide so the 23 body plus a 1 gap and the 1.5 nub fit exactly.
        var frame = new Rect(
            right - 8 - bodyWidth,
            top + ((height - bodyHeight) / 2),
            bodyWidth,
            bodyHeight);

        DrawBattery(context, frame, percent, host.Charging);

        var label = Face($"{percent}%", 11, NotchPalette.Dim, RoundedSemi);
        context.DrawText(
            label,
            new Point(frame.X - 5 - label.Width, top + ((height - label.Height) / 2)));
    }

    private void DrawChromeButton(
        DrawingContext context,
        Rect box,
        SymbolMark mark,
        double size,
        Chrome kind,
        bool filled)
    {
        string id = Zone(box, $"chrome:{kind}");
        double hot = Hover(id);
        using (PushPress(context, box, id, 0.86))
        {
            if (hot > 0.004)
            {
                using (context.PushOpacity(hot))
                {
                    context.DrawRectangle(
                        NotchPalette.Chip,
                        null,
                        box,
                        box.Width / 2,
                        box.Height / 2);
                }
            }

            // Near full ink at rest, brightening fully under the pointer.
            using (context.PushOpacity(0.82 + (0.18 * hot)))
            {
                IslandIcons.Draw(context, mark, size, NotchPalette.InkBrush, box, filled, stroke: 2.3);
            }
        }

        chromeHits.Add((box, kind));
    }

    /// <summary>
    /// An outlined body with a filled charge level and a terminal nub, the
    /// conventional battery glyph at a size that reads in the chrome.
    /// </summary>
    private static void DrawBattery(
        DrawingContext context,
        Rect box,
        int percent,
        bool charging)
    {
        double nub = 1.5;
        var body = new Rect(box.X, box.Y, 23, box.Height);

        context.DrawRectangle(
            null,
            new Pen(new SolidColorBrush(NotchPalette.Ink, 0.35), 1),
            body,
            3.5,
            3.5);

        var terminal = new Rect(
            body.Right + 1,
            box.Y + ((box.Height - 4) / 2),
            nub,
            4);

        context.DrawRectangle(
            new SolidColorBrush(NotchPalette.Ink, 0.35),
            null,
            terminal,
            1,
            1);

        int level = Math.Clamp(percent, 0, 100);
        var fill = charging
            ? (IBrush)NotchPalette.Calm
            : level > 20
                ? new SolidColorBrush(NotchPalette.Ink, 0.85)
                : NotchPalette.Critical;

        // The 17 maximum is the body's 23 width less 2 on each side and a little more. A minimum
        // width of 2 keeps an empty battery visible.
        var charge = new Rect(body.X + 2, body.Y + 2, Math.Max(2, 17 * level / 100.0), body.Height - 4);

        context.DrawRectangle(fill, null, charge, 2, 2);

        if (charging)
        {
            IslandIcons.Draw(
                context,
                IslandIcons.Bolt,
                7,
                Brushes.Black,
                body,
                true,
                stroke: IslandIcons.StrokeWeight);
        }
    }

    /// <summary>
    /// Read-only cards: changes happen in the previews, so here they only
    /// answer "what is waiting".
    /// </summary>
    private void DrawHome(
        DrawingContext context,
        NotchHost host,
        Rect body,
        double scale,
        AppLanguage language)
    {
        var widgets = host.Settings.Island.OpenWidgets;

        if (widgets.Count == 0)
        {
            Centered(
                context,
                body,
                Copy.Text(
                    "Escolha widgets nas configurações.",
                    "Choose widgets in settings.",
                    language),
                12 * scale,
                NotchPalette.Dim);
            return;
        }

        // No drag strip is drawn here; the frames take the whole row.
        homeStrip = null;
        homeCells.Clear();

        double padX = 8 * scale;

        var inner = new Rect(
            body.X + padX,
            body.Y + (6 * scale),
            Math.Max(0, body.Width - (padX * 2)),
            Math.Max(0, body.Height - (20 * scale)));

        // The frames are a full-bleed row: each keeps its minimum width where
        // an even share would be smaller, and the rest share what remains.
        int count = widgets.Count;
        // One pixel per seam is reserved first, and startX steps past it after each frame, so the
        // frames and seams together fill inner.Width.
        double seams = count - 1;
        double usable = Math.Max(0, inner.Width - seams);
        double[] widths = FrameWidths(
            [.. widgets.Select(widget => widget.MinWidth() * scale)],
            usable);

        double startX = inner.X;
        for (int index = 0; index < count; index++)
        {
            double frameWidth = widths[index];
            var box = new Rect(startX, inner.Y, frameWidth, inner.Height);

            double gutter = 10 * scale;
            var card = new Rect(
                box.X + gutter,
                box.Y,
                Math.Max(0, box.Width - (gutter * 2)),
                box.Height);

            DrawHomeWidget(context, host, widgets[index], card, scale, language);
            startX += frameWidth;

            if (index < count - 1)
            {
                // A hairline seam between neighbouring frames.
                var divider = new Rect(startX, inner.Y + (6 * scale), 1, Math.Max(0, inner.Height - (12 * scale)));
                context.DrawRectangle(NotchPalette.Hairline, null, divider, 0, 0);
                startX++;
            }
        }
    }

    /// <summary>
    /// One width per region, summing to <paramref name="usable"/>. Any region
    /// whose minimum exceeds an even share is held at that minimum; the
    /// remainder is divided evenly among the rest so the row fills the notch.
    /// </summary>
    private static double[] FrameWidths(double[] minimums, double usable)
    {
        int count = minimums.Length;
        double[] widths = new double[count];
        if (count == 0)
        {
            return widths;
        }

        var open = Enumerable.Range(0, count).ToList();
        double remaining = usable;

        while (open.Count > 0)
        {
            // The 0.01 allowance below keeps a minimum that equals the share to rounding from
            // counting as squeezed.
            double share = open.Count == 0 ? 0 : remaining / open.Count;

            // Anything below its minimum is frozen at that minimum and leaves
            // the pot for the others.
            var squeezed = open.Where(index => minimums[index] > share + 0.01).ToList();

            // Stops when nothing is under its minimum, when every open region is (all keep their
            // minimum, so the sum can exceed usable), or when the pot is spent. Example: minimums
            // 120, 40, 40 with usable 300 freeze the first at 120, then share the 180 left as 90
            // and 90.
            if (squeezed.Count == 0 || squeezed.Count == open.Count || remaining <= 0)
            {
                double even = open.Count == 0 || remaining <= 0
                    ? 0
                    : remaining / open.Count;

                foreach (int index in open)
                {
                    widths[index] = squeezed.Count == open.Count ? minimums[index] : Math.Max(0, even);
                }

                break;
            }

            foreach (int index in squeezed)
            {
                widths[index] = minimums[index];
                remaining -= minimums[index];
                open.Remove(index);
            }
        }

        return widths;
    }
}
