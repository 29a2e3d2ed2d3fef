/*
 * Draws the AI usage page of the notch island: a header with refresh and accounts buttons and cost
 * totals, then a horizontally scrolling strip of one card per usage account. DrawAgents lays out
 * the page, draws the header, then either an empty state or the card strip. Each card stacks its
 * header, optional activity row, quota or plan content and trend block top to bottom, and each
 * section returns the y where the next one starts. Scroll extents, the strip rectangle and card
 * hit rectangles are rebuilt on every draw, so hit-testing always matches the last frame drawn.
 * MarkFinished queues a flash for a session and asks for a redraw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Melrotro.App.Controls;
using Melrotro.Core.Activity;
using Melrotro.Core.Localization;
using Melrotro.Core.Island;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;
using Melrotro.Core.Usage;

namespace Melrotro.App.Notch;

internal sealed partial class NotchCanvas : Control
{
    const double WingPadding = 11; // island padding size
    const double AgentsWheelPitch = 60;
    const double AgentCardWidth = 206;
    const double AgentCardGap = 10;
    const double AgentSpinSeconds = 1.1;
    const double AgentPulseSeconds = 1.8;
    /// <summary>
    /// Seconds for one full turn of the refresh arrow while usage is refreshing; it is compared
    /// against UTC ticks, so the spin keeps going across frames without stored state.
    /// </summary>
    const double AgentRefreshSpinSeconds = 0.9;
    /// <summary>
    /// Visible card strip from the last draw; it is null when there are no readings, so nothing in
    /// the strip can be hit-tested.
    /// </summary>
    Rect? agentsStrip;
    /// <summary>
    /// Target horizontal scroll of the card strip. It is clamped to 0..agentsMaxScroll on every
    /// draw, and the drawn position eases toward it through the "agent:strip" motion.
    /// </summary>
    double agentsOffset;
    /// <summary>
    /// Total card width minus the visible width, floored at zero. For example, three cards at s = 1
    /// need 3 × (206 + 10) − 10 = 638, so a 500-wide area gives 138.
    /// </summary>
    double agentsMaxScroll;
    /// <summary>
    /// Set on the first draw of the page, when every meter motion for the current readings is
    /// dropped so the meters start fresh.
    /// </summary>
    bool agentsShown;

    // True when a card shows agent sessions; keeps the clock alive so
    // elapsed time can tick.
    bool agentsHaveSessions;
    DateOnly? calendarMonth;

    bool draggingRuler;
    int dragMinutes;
    double dragX;

    Rect? timerRuler;

    double rulerWheel;
    Rect? scrubberTrack;
    double? scrubbing;

    Rect? todoComposer;
    Rect? publishedComposer;
    Rect? publishedEditor;
    (Guid?, double?, bool?, bool?) publishedNote;
    IslandTab? pageTab;

    const double TabIconsFit = 0.72;
    const double TabIconsMinFit = 0.7;

    Rect? homeStrip;
    double? homeDragFrom; // scroll position at press while dragging
    double homeDragRaw;
    double homeWheel;

    const double HomeCellWidth = 30;
    // Inbox list geometry for scroll hit-testing, kept in the canvas's own
    // scroll units.
    const double InboxWheelPitch = 60; // scroll pitch for inbox lists and cards
    double inboxOffset;
    double inboxMaxScroll;
    Rect? inboxList;

    // Hover and press per control key.
    string? hovered;
    string? pressedKey;
    const double ShelfDragThreshold = 4; // past this the drag takes over from the click
    const double ShelfWheelPitch = 60; // scroll pitch of the shelf trays
    double shelfOffset;
    double shelfMaxScroll; // canvas units
    double shelfScroll; // animated scroll position
    double shelfOrigin; // hit band start
    Rect? shelfTray;
    ShelfPress shelfPress;
    string? shelfDragPath; // null while the press stays a click
    int shelfDragFrom;
    int shelfDragTo;
    double shelfGrab;
    double shelfDragX; // canvas units
    const double NoteWheelPitch = 40; // scroll pitch of the notes list
    Rect? notesList;
    double notesOffset;
    double notesMaxScroll;
    public event Action? AccountsRequested;
    public event Action? UsageRefreshRequested;
    /// <summary>
    /// Only set to true here, while the refresh glyph draws during a usage refresh.
    /// </summary>
    public bool Spinning { get; private set; }
    public bool ShowsLiveClocks => agentsHaveSessions;

    // Welcome animation: two writing phases chained through the motion
    // registry, a tagline fade, then a guided tour. The clock is a stopwatch
    // rather than wall time, so a clock jump cannot skip an animation.
    const double WelcomeWrite = 1.1; // seconds, per phase
    const double WelcomeName = 0.8;
    const double WelcomeTagline = 1.12;
    Stopwatch? welcomeClock;
    Stopwatch? introClock; // tour step timer, restarted per step
    IntroStep? introClockStep; // the step the clock belongs to

    /// <summary>
    /// Adds the session to the flash set and drops any stored motion under its flash key, so the
    /// next FlashAmount read for it starts anew. The visual is then invalidated so the flash gets
    /// drawn.
    /// </summary>
    public void MarkFinished(string sessionId)
    {
        agentFlashes.Add(sessionId);
        Motion.Forget(FlashKey(sessionId));
        InvalidateVisual();
    }

    /// <summary>
    /// The page is inset 20s on each side, 4s at the top and 18s in total height. agentCardHits is
    /// cleared first so it holds only the cards drawn in this frame.
    /// </summary>
    void DrawAgents(DrawingContext context, NotchHost host, Rect body, double s, AppLanguage language)
    {
        agentCardHits.Clear();
        // Math.Max keeps the page size non-negative when the body is smaller than the insets.
        var page = new Rect(body.X + 20 * s, body.Y + 4 * s, Math.Max(0, body.Width - 40 * s), Math.Max(0, body.Height - 18 * s));
        var now = DateTimeOffset.Now;
        var options = host.Settings.RingOptions();
        var readings = AgentAccounts(host.Readings);
        var ledger = host.Ledger;

        // Runs once: each meter key (account id plus window id) of the current readings is
        // forgotten before any meter is drawn.
        if (!agentsShown)
        {
            agentsShown = true;
            foreach (var reading in readings)
            {
                foreach (var window in reading.Windows)
                    Motion.Forget(MeterKey(reading.Id, window.Id));
            }
        }

        // The header reports its own height, and cards begin 8s below it.
        var header = DrawAgentsHeader(context, host, page, ledger, s, language);
        var top = page.Y + header + 8 * s;
        var area = new Rect(page.X, top, page.Width, Math.Max(0, page.Bottom - top));
        // With no readings the strip is set to null, so an area from an earlier frame is not used
        // for scrolling or hits.
        if (readings.Count == 0)
        {
            DrawAgentsEmpty(context, area, s, language);
            agentsStrip = null;
            return;
        }
        DrawAgentCards(context, host, readings, ledger, options, area, s, language, now);
    }

    /// <summary>
    /// Places quota readings first, then all other kinds. Where keeps each group in its input
    /// order, so [usage A, quota B, quota C] becomes [B, C, A].
    /// </summary>
    static List<UsageReading> AgentAccounts(IReadOnlyList<UsageReading> readings)
    {
        var accounts = new List<UsageReading>();
        accounts.AddRange(readings.Where(r => r.Kind == ReadingKind.Quota));
        accounts.AddRange(readings.Where(r => r.Kind != ReadingKind.Quota));
        return accounts;
    }

    /// <summary>
    /// Motion keys are built from plain strings; account "a" with window "w" gives
    /// "agent:meter:a:w".
    /// </summary>
    static string MeterKey(string accountId, string windowId) => "agent:meter:" + accountId + ":" + windowId;

    static string FlashKey(string sessionId) => "agent:flash:" + sessionId;

    /// <summary>
    /// The header is a fixed 26s tall. The accounts button sits flush right and refresh sits 2s to
    /// its left. The two cost figures run left to right after the title and must end 8s before the
    /// refresh button.
    /// </summary>
    double DrawAgentsHeader(DrawingContext context, NotchHost host, Rect page, UsageLedger ledger, double s, AppLanguage language)
    {
        var height = 26 * s;
        var mid = page.Y + height / 2;
        var size = 26 * s;
        var accounts = new Rect(page.Right - size, page.Y, size, size);
        var refresh = new Rect(accounts.X - 2 * s - size, page.Y, size, size);

        DrawBoardButton(context, refresh, "agent:refresh", () => UsageRefreshRequested?.Invoke(), (c, box, brush) =>
        {
            var angle = 0.0;
            if (host.UsageRefreshing)
            {
                Spinning = true;
                // Seconds taken modulo the spin period, then divided by the period, give the
                // fraction of a turn. For example, 0.45 s into a 0.9 s cycle gives 0.5 × τ = π,
                // half a turn.
                angle = DateTime.UtcNow.Ticks / 1e7 % AgentRefreshSpinSeconds / AgentRefreshSpinSeconds * Math.Tau;
            }
            // Moves the box centre to the origin, mirrors horizontally, rotates, then moves back.
            // Mirroring before rotation flips the counterclockwise arrow, and rotating about the
            // centre keeps the glyph inside its button.
            var spin = Matrix.CreateTranslation(-box.Center.X, -box.Center.Y)
                * Matrix.CreateScale(-1, 1)
                * Matrix.CreateRotation(angle)
                * Matrix.CreateTranslation(box.Center.X, box.Center.Y);
            using (c.PushTransform(spin))
                IslandIcons.Draw(c, IslandIcons.ArrowCounterclockwise, 9.5 * s, brush, box, false, IslandIcons.StrokeWeight);
        });
        DrawBoardButton(context, accounts, "agent:accounts:header", () => AccountsRequested?.Invoke(),
            (c, box, brush) => DrawSliders(c, box.Center, s, brush));

        var title = Text(Copy.Text("Uso de IA", "AI Usage", language), 15 * s, NotchPalette.InkBrush, false, FontWeight.SemiBold);
        context.DrawText(title, new Point(page.X, mid - title.Height / 2));

        // Costs show only when the ledger has data; otherwise the title stands alone.
        if (ledger.HasData)
        {
            var x = page.X + title.Width + 14 * s;
            var limit = refresh.X - 8 * s;
            foreach (var (label, value) in new[]
            {
                (Copy.Text("Hoje", "Today", language), TrendCopy.Cost(ledger.TodayCost)),
                (Copy.Text("30 dias", "30 days", language), TrendCopy.Cost(ledger.MonthCost)),
            })
            {
                var labelText = Text(label, 12 * s, NotchPalette.Dim, false, FontWeight.Medium);
                var valueText = Text(value, 12 * s, NotchPalette.InkBrush, false, FontWeight.SemiBold);
                // A label and value pair is drawn whole or not at all. On the first pair that
                // would cross the limit the method returns at once, so neither the later pair nor
                // the "estimated" note appears.
                if (x + labelText.Width + 4 * s + valueText.Width > limit)
                    return height;
                context.DrawText(labelText, new Point(x, mid - labelText.Height / 2));
                x += labelText.Width + 4 * s;
                context.DrawText(valueText, new Point(x, mid - valueText.Height / 2));
                x += valueText.Width + 10 * s;
            }
            // The "estimated" note follows the last cost value, but only when it fits before the
            // limit.
            var note = Text(Copy.Text("estimado", "estimated", language), 11 * s, NotchPalette.Faint, false, FontWeight.Medium);
            if (x + note.Width <= limit)
                context.DrawText(note, new Point(x, mid - note.Height / 2));
        }
        return height;
    }

    /// <summary>
    /// Registers the button's hit area and click action, then draws it inside the press effect. A
    /// chip fades in with hover, and the glyph brush runs from 50% opacity at rest to full on
    /// hover. The corner radius scales with the box height against a 26-unit reference.
    /// </summary>
    void DrawBoardButton(DrawingContext context, Rect box, string key, Action run, Action<DrawingContext, Rect, IBrush> glyph)
    {
        Button(box, key, run);
        var hover = Hover(key);
        using (PushPress(context, box, key, 0.9))
        {
            // Near-zero hover skips drawing the chip entirely.
            if (hover > 0.01)
            {
                using (context.PushOpacity(hover))
                    context.DrawRectangle(NotchPalette.Chip, null, box, 8 * (box.Height / 26), 8 * (box.Height / 26));
            }
            glyph(context, box, new SolidColorBrush(NotchPalette.Ink, 0.5 + 0.5 * hover));
        }
    }

    /// <summary>
    /// Draws three horizontal tracks 4.5s apart, centred on the given point, each with a ring knob
    /// at its stop fraction. Track segments leave a 1s gap around the knob and are drawn only when
    /// they still have length. For example, a stop of 0.3 on a 13s track puts the knob 3.9s in, so
    /// the left segment ends 0.7s in and is drawn.
    /// </summary>
    static void DrawSliders(DrawingContext context, Point centre, double s, IBrush brush)
    {
        var pen = new Pen(brush, 1.5 * s, lineCap: PenLineCap.Round);
        var half = 6.5 * s;
        var knob = 2.2 * s;
        double[] stops = { 0.68, 0.3, 0.55 };
        for (var i = 0; i < 3; i++)
        {
            var y = centre.Y + (i - 1) * 4.5 * s;
            var left = centre.X - half;
            var right = centre.X + half;
            var at = left + (right - left) * stops[i];
            if (at - knob - 1 * s > left)
                context.DrawLine(pen, new Point(left, y), new Point(at - knob - 1 * s, y));
            if (at + knob + 1 * s < right)
                context.DrawLine(pen, new Point(at + knob + 1 * s, y), new Point(right, y));
            context.DrawEllipse(null, pen, new Point(at, y), knob, knob);
        }
    }

    /// <summary>
    /// Lays cards out left to right at a fixed width and gap, offset by the eased scroll. Cards are
    /// clipped to the area, and only visible cards get hit rectangles and zones.
    /// </summary>
    void DrawAgentCards(DrawingContext context, NotchHost host, List<UsageReading> readings, UsageLedger ledger, RingOptions options, Rect area, double s, AppLanguage language, DateTimeOffset now)
    {
        var gap = AgentCardGap * s;
        var width = AgentCardWidth * s;
        // The trailing gap is subtracted once because n cards have only n − 1 gaps between them.
        var total = readings.Count * (width + gap) - gap;
        agentsMaxScroll = Math.Max(0, total - area.Width);
        // Clamping here keeps the offset valid after cards are removed or the area widens.
        agentsOffset = Math.Clamp(agentsOffset, 0, agentsMaxScroll);
        agentsStrip = area;
        var scroll = Motion.Value("agent:strip", agentsOffset, NotchMotion.Tab);
        var pinned = host.Settings.Island.PinnedProviderId;
        // Idle sessions are excluded, so only active sessions count toward a card's activity row.
        var live = host.AgentSessions.Where(session => session.Phase != AgentPhase.Idle).ToList();

        using (context.PushClip(area))
        {
            for (var i = 0; i < readings.Count; i++)
            {
                var reading = readings[i];
                var card = new Rect(area.X + i * (width + gap) - scroll, area.Y, width, area.Height);
                // Cards fully outside the area are skipped, with no drawing, hit rectangle or
                // zone.
                if (card.Right < area.X || card.X > area.Right)
                    continue;

                var sessions = ActivitySummary.Ordered(live.Where(session => session.ProviderId == reading.Id));
                // Only ever raised here; any card with active sessions keeps the live clocks
                // running.
                agentsHaveSessions |= sessions.Count > 0;
                // The hit rectangle is cut to the visible area, so a card scrolled half out of
                // view reacts only on its shown part.
                var hit = card.Intersect(area);
                agentCardHits.Add((hit, reading.Id));
                var key = "agent:card:" + reading.Id;
                Zone(hit, key);
                // The entrance value, clamped to 0..1, feeds Bloom to give the card's scale and
                // opacity. Stale readings are further dimmed to 70%.
                var (scale, opacity) = Bloom(Math.Clamp(Enter(key, null), 0, 1), 0.9);
                using (context.PushOpacity(opacity * (reading.Status == ReadingStatus.Stale ? 0.7 : 1)))
                using (context.PushTransform(About(card.Center, scale)))
                    DrawAgentCard(context, reading, ledger.Trend(reading.Id), sessions, pinned == reading.Id, card, options, s, language, now);
            }
        }
    }

    /// <summary>
    /// Draws a faint fill and a border that is brighter when the provider is pinned. Content is
    /// inset 12s horizontally and 10s vertically. Each section returns its bottom, and the next one
    /// starts 8s below it.
    /// </summary>
    void DrawAgentCard(DrawingContext context, UsageReading reading, ProviderTrend? trend, IReadOnlyList<AgentSession> sessions, bool pinned, Rect card, RingOptions options, double s, AppLanguage language, DateTimeOffset now)
    {
        var radius = 16 * s;
        context.DrawRectangle(new SolidColorBrush(Colors.White, 0.03), null, card, radius, radius);
        context.DrawRectangle(null, new Pen(new SolidColorBrush(Colors.White, pinned ? 0.22 : 0.1), 1), card.Deflate(0.5), radius, radius);
        var inner = new Rect(card.X + 12 * s, card.Y + 10 * s, Math.Max(0, card.Width - 24 * s), Math.Max(0, card.Height - 20 * s));

        using (context.PushClip(card))
        {
            var hasTrend = trend is not null && !trend.IsEmpty;
            var y = inner.Y;
            y = DrawCardHeader(context, reading, inner, y, s, language) + 8 * s;
            if (sessions.Count > 0)
                y = DrawCardActivity(context, sessions, inner, y, s, language, now) + 8 * s;
            y = DrawCardContent(context, reading, hasTrend, inner, y, options, s, language, now);
            // The trend block is drawn only when there is a non-empty trend and the card shows
            // rings or is not a quota reading. Quota cards that show the connect prompt therefore
            // never get a trend.
            if (hasTrend && (reading.ShowsRing || reading.Kind != ReadingKind.Quota))
                DrawTrendBlock(context, reading.Id, trend!, inner, y + 8 * s, s, language, now);
        }
    }

    /// <summary>
    /// Row height comes from measuring the account name. A stale label, shown only on ring cards,
    /// narrows the right edge. The name is clipped to leave room for the plan badge (badge width
    /// plus 12s padding plus a 7s gap), and the badge is drawn only if it still fits after the
    /// clipped name.
    /// </summary>
    static double DrawCardHeader(DrawingContext context, UsageReading reading, Rect inner, double y, double s, AppLanguage language)
    {
        var lineHeight = Text(reading.Name, 14 * s, NotchPalette.InkBrush, false, FontWeight.SemiBold).Height;
        var mid = y + lineHeight / 2;
        var mark = 14 * s;
        ProviderMarks.Draw(context, reading.Symbol.ToString(), new Rect(inner.X, mid - mark / 2, mark, mark), NotchPalette.InkBrush, reading.Name);

        var right = inner.Right;
        if (reading.Status == ReadingStatus.Stale && reading.ShowsRing)
        {
            var stale = Text(Copy.Text("desatualizado", "stale", language), 10 * s, NotchPalette.Faint, false, FontWeight.Medium);
            right -= stale.Width;
            context.DrawText(stale, new Point(right, mid - stale.Height / 2));
            right -= 4 * s;
        }

        var x = inner.X + mark + 7 * s;
        var plan = PlanBadge(reading);
        var badge = plan != null ? Text(plan, 10 * s, new SolidColorBrush(NotchPalette.Ink, 0.85), false, FontWeight.SemiBold) : null;
        var reserve = badge is null ? 0 : badge.Width + 12 * s + 7 * s;
        var name = Clipped(reading.Name, 14 * s, NotchPalette.InkBrush, FontWeight.SemiBold, Math.Max(1, right - x - reserve));
        context.DrawText(name, new Point(x, mid - name.Height / 2));
        x += name.Width + 7 * s;

        if (badge is not null && x + badge.Width + 12 * s <= right)
        {
            var pill = new Rect(x, mid - (badge.Height + 4 * s) / 2, badge.Width + 12 * s, badge.Height + 4 * s);
            context.DrawRectangle(new SolidColorBrush(Colors.White, 0.12), null, pill, pill.Height / 2, pill.Height / 2);
            context.DrawText(badge, new Point(pill.X + 6 * s, pill.Y + 2 * s));
        }
        return y + lineHeight;
    }

    /// <summary>
    /// Returns a title-cased plan name for quota readings only. Underscores become spaces and
    /// repeated spaces collapse, so " pro_max  plan" becomes "Pro Max Plan". A blank plan gives
    /// null.
    /// </summary>
    static string? PlanBadge(UsageReading reading)
    {
        if (reading.Kind != ReadingKind.Quota)
            return null;
        var plan = reading.Plan?.Trim();
        if (string.IsNullOrEmpty(plan))
            return null;
        var words = plan.Replace('_', ' ').Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return string.Join(' ', words.Select(word => char.ToUpperInvariant(word[0]) + word.Substring(1).ToLowerInvariant()));
    }

    /// <summary>
    /// Shows one row for the first session in the ordered list. Its elapsed clock and a "+N" count
    /// for the other sessions are right-aligned, so three sessions show "+2". The action text is
    /// clipped to whatever width is left. A flash highlight shows behind the row while the
    /// session's flash amount is above a small threshold.
    /// </summary>
    double DrawCardActivity(DrawingContext context, IReadOnlyList<AgentSession> sessions, Rect inner, double y, double s, AppLanguage language, DateTimeOffset now)
    {
        var lead = sessions[0];
        // A single digit is measured only to get the row height for this font size.
        var probe = Text("0", 11 * s, NotchPalette.Dim, false, FontWeight.Medium);
        var row = new Rect(inner.X, y, inner.Width, probe.Height);

        var flash = FlashAmount(lead.Id);
        if (flash > 0.004)
        {
            using (context.PushOpacity(0.3 * flash))
                context.DrawRectangle(NotchPalette.Calm, null, row.Inflate(new Thickness(4 * s, 1 * s)), 6 * s, 6 * s);
        }
        DrawPhaseMark(context, lead.Phase, new Point(row.X + 3 * s, row.Center.Y), 3 * s, s);

        var right = row.Right;
        var clock = ActivityCopy.Clock(lead.Since, now);
        if (clock.Length > 0)
        {
            var clockText = Text(clock, 11 * s, NotchPalette.Faint, false, FontWeight.Medium);
            right -= clockText.Width;
            context.DrawText(clockText, new Point(right, row.Center.Y - clockText.Height / 2));
            right -= 4 * s;
        }
        if (sessions.Count > 1)
        {
            var more = Text("+" + (sessions.Count - 1).ToString(CultureInfo.InvariantCulture), 11 * s, NotchPalette.Faint, false, FontWeight.Medium);
            right -= more.Width;
            context.DrawText(more, new Point(right, row.Center.Y - more.Height / 2));
            right -= 4 * s;
        }

        var x = row.X + 12 * s;
        var action = Clipped(ActivityCopy.Action(lead, language), 11 * s, lead.Phase == AgentPhase.Busy ? NotchPalette.Focus : NotchPalette.Dim, FontWeight.Medium, Math.Max(1, right - x));
        context.DrawText(action, new Point(x, row.Center.Y - action.Height / 2));
        return row.Bottom;
    }

    /// <summary>
    /// Handles three cases. Quota readings with rings draw window rows. Quota readings without
    /// rings show a message and a Connect button. Any other reading shows its plan or name, plus
    /// its detail text.
    /// </summary>
    double DrawCardContent(DrawingContext context, UsageReading reading, bool hasTrend, Rect inner, double y, RingOptions options, double s, AppLanguage language, DateTimeOffset now)
    {
        if (reading.Kind == ReadingKind.Quota && reading.ShowsRing)
        {
            // With a trend block below, only two windows are shown so it has room; otherwise three
            // are shown. Rows after the first are spaced 7s apart.
            var windows = RingMath.CardWindows(reading, options).Take(hasTrend ? 2 : 3).ToList();
            for (var i = 0; i < windows.Count; i++)
            {
                if (i > 0)
                    y += 7 * s;
                y = DrawWindowRow(context, reading.Id, windows[i], inner, y, options, s, language, now);
            }
            return y;
        }

        if (reading.Kind == ReadingKind.Quota)
        {
            // A reading that needs auth gets its provider's sign-in prompt; any other failure gets
            // a generic connection message.
            var message = Text(reading.Status == ReadingStatus.NeedsAuth
                    ? ConnectionCatalog.SignInPrompt(reading.Id, language)
                    : Copy.Text("Não foi possível ler o uso. Confira a conexão da conta.", "Couldn't read usage. Check the account connection.", language),
                12 * s, NotchPalette.Dim, false, FontWeight.Medium);
            // The message wraps to the card width and is cut with an ellipsis after three lines.
            message.MaxTextWidth = Math.Max(1, inner.Width);
            message.MaxLineCount = 3;
            message.Trimming = TextTrimming.CharacterEllipsis;
            context.DrawText(message, new Point(inner.X, y));
            y += message.Height + 8 * s;

            var label = Text(Copy.Text("Conectar", "Connect", language), 12 * s, NotchPalette.InkBrush, false, FontWeight.SemiBold);
            var icon = 10 * s;
            // Button width is label plus icon plus a 4s gap plus 10s padding on each side. Height
            // is the label plus 10s.
            var button = new Rect(inner.X, y, label.Width + icon + 4 * s + 20 * s, label.Height + 10 * s);
            var key = Button(button, "agent:connect:" + reading.Id, () => AccountsRequested?.Invoke());
            var hover = Hover(key);
            using (PushPress(context, button, key, 0.94))
            {
                context.DrawRectangle(new SolidColorBrush(Colors.White, 0.1 + 0.06 * hover), null, button, button.Height / 2, button.Height / 2);
                var x = button.X + 10 * s;
                var mid = button.Center.Y;
                var pen = new Pen(NotchPalette.InkBrush, 1.4 * s, lineCap: PenLineCap.Round);
                // The arrow icon is a diagonal stroke with two short arms meeting at its top-right
                // end, forming the head.
                var arm = icon * 0.32;
                context.DrawLine(pen, new Point(x + icon / 2 - arm, mid + arm), new Point(x + icon / 2 + arm, mid - arm));
                context.DrawLine(pen, new Point(x + icon / 2 - arm * 0.4, mid - arm), new Point(x + icon / 2 + arm, mid - arm));
                context.DrawLine(pen, new Point(x + icon / 2 + arm, mid - arm), new Point(x + icon / 2 + arm, mid + arm * 0.4));
                context.DrawText(label, new Point(x + icon + 4 * s, button.Center.Y - label.Height / 2));
            }
            return button.Bottom;
        }

        // Non-quota readings show their plan, falling back to the name, clipped to the card width.
        var title = Clipped(reading.Plan ?? reading.Name, 13 * s, NotchPalette.InkBrush, FontWeight.SemiBold, inner.Width);
        context.DrawText(title, new Point(inner.X, y));
        y += title.Height + 4 * s;

        var detail = reading.Detail;
        // Detail text is optional and limited to two wrapped lines.
        if (detail != null)
        {
            var detailText = Text(detail, 12 * s, NotchPalette.Dim, false, FontWeight.Medium);
            detailText.MaxTextWidth = Math.Max(1, inner.Width);
            detailText.MaxLineCount = 2;
            detailText.Trimming = TextTrimming.CharacterEllipsis;
            context.DrawText(detailText, new Point(inner.X, y));
            y += detailText.Height;
        }
        return y;
    }
}
