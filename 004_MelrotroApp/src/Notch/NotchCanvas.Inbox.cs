/*
 * Draws the inbox page. An optional notice asks for notification access, followed by either an
 * empty message or a Clear link above a scrolling, clipped list of notification cards. Card
 * heights are measured up front by InboxCardHeight, so the total length can bound inboxOffset.
 * inboxList and inboxMaxScroll are rewritten on each draw that reaches the list. Each visible card
 * is drawn through Present under its own key.
 */
using Avalonia;
using Avalonia.Media;
using Melrotro.Core.Island;
using Melrotro.Core.Localization;
using Melrotro.Core.Support;

namespace Melrotro.App.Notch;

sealed partial class NotchCanvas
{
    private void DrawInbox(
        DrawingContext context, NotchHost host, Rect body, double s, Melrotro.Core.Settings.AppLanguage language)
    {
        InboxCenter inbox = host.Services.Inbox;
        Rect page = Page(body, s);
        double top = page.Y;
        // inboxList is cleared first and set again only when a list is laid out, so it is null
        // while the inbox is empty.
        inboxList = null;
        if (host.Services.Platform.Notifications.Access != Access.Granted)
        {
            // The access panel pushes the content down by its height plus 8*s.
            top = DrawInboxAccess(context, host, page, s, language) + 8 * s;
        }

        IReadOnlyList<InboxItem> items = inbox.Items;
        var area = new Rect(page.X, top, page.Width, Math.Max(0, page.Bottom - top));
        if (items.Count == 0)
        {
            // An empty inbox resets the scroll offset, so new items start at the top.
            inboxOffset = 0;
            DrawInboxEmpty(context, area, s, language);
            return;
        }

        FormattedText clear = Text(
            Copy.Text("Limpar", "Clear", language), 11 * s, NotchPalette.Dim, weight: FontWeight.SemiBold);
        var clearBox = new Rect(area.Right - clear.Width - 4 * s, area.Y, clear.Width + 4 * s, clear.Height + 2 * s);
        // Clear empties the inbox and redraws at once.
        string clearKey = Button(clearBox, "inbox:clear", () =>
        {
            inbox.Clear();
            InvalidateVisual();
        });
        // The label fades from 75% to full opacity with hover.
        using (context.PushOpacity(0.75 + 0.25 * Hover(clearKey)))
        {
            context.DrawText(clear, new Point(clearBox.X + 2 * s, clearBox.Y + 1 * s));
        }

        var list = new Rect(area.X, clearBox.Bottom + 8 * s, area.Width, Math.Max(0, area.Bottom - clearBox.Bottom - 8 * s));
        inboxList = list;
        double gap = 6.0 * s;
        var heights = items.Select(item => InboxCardHeight(item, list.Width, s)).ToList();
        // The scroll range is whatever stacked height exceeds the list's height. Three 60 point
        // cards with 6 point gaps stack to 192, so a 150 point list scrolls up to 42. Clamping
        // here pulls the offset back when items are removed.
        double total = heights.Sum() + gap * Math.Max(0, items.Count - 1);
        inboxMaxScroll = Math.Max(0, total - list.Height);
        inboxOffset = Math.Clamp(inboxOffset, 0, inboxMaxScroll);
        using DrawingContext.PushedState clip = context.PushClip(list);
        double y = list.Y - inboxOffset;
        for (int index = 0; index < items.Count; index++)
        {
            InboxItem item = items[index];
            var card = new Rect(list.X, y, list.Width, heights[index]);
            y += heights[index] + gap;
            // Cards wholly above or below the clipped list are skipped, but y still advances, so
            // later cards keep their place.
            if (card.Bottom < list.Y || card.Y > list.Bottom) continue;
            // The key holds the item's id in its digits-only format, giving each card its own
            // Present progress.
            string key = "inbox:card:" + item.Id.ToString("N");
            Present(context, key, (c, progress) => DrawInboxCard(c, inbox, item, card, key, progress, s, language));
        }
    }

    private double DrawInboxAccess(
        DrawingContext context, NotchHost host, Rect page, double s, Melrotro.Core.Settings.AppLanguage language)
    {
        FormattedText copy = Text(
            Copy.Text(
                "Os avisos dos outros apps chegam aqui quando o Windows deixa o Melrotro ler as notificações, em Privacidade e segurança › Notificações.",
                "Banners from other apps arrive here once Windows lets Melrotro read notifications, under Privacy & security › Notifications.",
                language),
            11 * s, NotchPalette.Dim, weight: FontWeight.Medium);
        copy.MaxTextWidth = Math.Max(1, page.Width - 24 * s);
        FormattedText button = Text(
            Copy.Text("Abrir configurações", "Open Settings", language), 11 * s, Brushes.White, weight: FontWeight.SemiBold);
        const double height = 24;
        // The panel holds 8*s above the copy, 8*s between the copy and the 24*s button, and 8*s at
        // the bottom. Its bottom edge is returned for the caller's layout.
        double block = 8 * s + copy.Height + 8 * s + height * s + 8 * s;
        var panel = new Rect(page.X, page.Y, page.Width, block);
        context.DrawRectangle(new SolidColorBrush(Colors.White, 0.05), null, panel, 16 * s, 16 * s);
        context.DrawText(copy, new Point(panel.X + 12 * s, panel.Y + 8 * s));
        var box = new Rect(panel.X + 12 * s, panel.Y + 16 * s + copy.Height, button.Width + 24 * s, height * s);
        // The click asks the platform for notification access; the returned task is not waited on
        // here.
        string key = Button(box, "inbox:access", () => host.Services.Platform.Notifications.RequestAccessAsync());
        using DrawingContext.PushedState press = PushPress(context, box, key);
        context.DrawRectangle(NotchPalette.Accent, null, box, height * s / 2, height * s / 2);
        context.DrawText(button, new Point(box.Center.X - button.Width / 2, box.Center.Y - button.Height / 2));
        return panel.Bottom;
    }

    private static void DrawInboxEmpty(DrawingContext context, Rect area, double s, Melrotro.Core.Settings.AppLanguage language)
    {
        FormattedText copy = Text(
            Copy.Text("As mensagens dos seus apps aparecem aqui.", "Messages from your apps show up here.", language),
            12 * s, NotchPalette.Faint, weight: FontWeight.Medium);
        const double glyph = 20;
        // The bell and the message form one block centred in the area: a 20*s square bell over a
        // 6*s gap.
        double block = glyph * s + 6 * s + copy.Height;
        double top = area.Y + Math.Max(0, (area.Height - block) / 2);
        IslandIcons.Draw(context, IslandIcons.BellBadge, glyph * s / IslandIcons.IconScale, NotchPalette.Faint,
            new Rect(area.Center.X - glyph * s / 2, top, glyph * s, glyph * s), false, IslandIcons.StrokeWeight);
        context.DrawText(copy, new Point(area.Center.X - copy.Width / 2, top + glyph * s + 6 * s));
    }

    // A card's height: the app line, the title and up to two lines of body, never under
    // fifty points.
    private static double InboxCardHeight(InboxItem item, double width, double s)
    {
        // The body text width is the card width less 60*s. At scale 1, a 300 point card leaves
        // 240.
        double textWidth = Math.Max(1, width - 20 * s - 30 * s - 10 * s);
        // The app and title lines are measured from fixed sample strings, so only the body's text
        // changes a card's height.
        double height = 10 * s + Text("App", 10 * s, NotchPalette.Dim).Height + 2 * s
            + Text("Title", 12 * s, NotchPalette.InkBrush).Height;
        if (item.Body.Length > 0)
        {
            FormattedText body = Text(item.Body, 11 * s, NotchPalette.Dim);
            body.MaxTextWidth = textWidth;
            // The body counts for at most two wrapped lines plus a 2*s gap, and an empty body adds
            // nothing.
            body.MaxLineCount = 2;
            height += 2 * s + body.Height;
        }

        return Math.Max(height + 10 * s, 50 * s);
    }
}
