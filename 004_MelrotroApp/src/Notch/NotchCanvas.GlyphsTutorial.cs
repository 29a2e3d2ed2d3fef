/*
 * Holds the notch canvas's shared fonts, brushes and tuning constants, and draws the first-run
 * tutorial. DrawIntroTutorial reads the time since the tutorial step began and gives each of four
 * tip cells, then a finish button, its own staggered eased fade and scale. The cells and button
 * are laid out from the scale factor and drawn with the canvas's text, icon, press and hover
 * helpers. DrawIntroButton passes its rect, id and action to Button, and uses the returned key for
 * both the press effect and the hover overlay.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Melrotro.Core.Island;
using Melrotro.Core.Localization;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;
using Melrotro.Core.Shelf;

namespace Melrotro.App.Notch;

internal sealed partial class NotchCanvas : Control
{
    #region Glyphs
    private static readonly FontFamily UiFace = new("avares://Melrotro/Assets/Fonts#Inter, $Default");
    private static readonly FontFamily RoundedFace = new("avares://Melrotro/Assets/Fonts#Nunito, $Default");
    private static readonly Typeface RoundedBold = new(RoundedFace, weight: FontWeight.Bold);
    private static readonly Typeface RoundedSemi = new(RoundedFace, weight: FontWeight.SemiBold);
    private static readonly Typeface UiSemi = new(UiFace, weight: FontWeight.SemiBold);
    private static readonly IBrush MusicBars = new SolidColorBrush(Color.FromRgb(237, 89, 184));
    private static readonly IBrush FocusMode = new SolidColorBrush(Color.FromRgb(125, 120, 242));
    private static readonly IBrush ChargingGreen = new SolidColorBrush(Color.FromRgb(77, 217, 102));
    private static readonly IBrush Ample = new SolidColorBrush(Color.FromRgb(40, 224, 123));
    private static readonly IBrush Attention = new SolidColorBrush(Color.FromRgb(245, 228, 0));
    private static readonly IBrush Severe = new SolidColorBrush(Color.FromRgb(255, 69, 0));
    private static readonly IBrush SystemOrange = new SolidColorBrush(Color.FromRgb(255, 159, 10));
    private static readonly double[] BarSpeeds = [5.1, 7.3, 6.2, 8.4];
    private static readonly Spring HoverSpring = Spring.Smooth(0.15);
    private static readonly IBrush RestingTray = new SolidColorBrush(Alpha(NotchPalette.Ink, 0.50));
    private static readonly IBrush DropTray = new SolidColorBrush(Alpha(NotchPalette.DropColor, 0.90));
    /// <summary>
    /// The family string lists fallbacks in order, so a later face is used when an earlier one is
    /// not installed.
    /// </summary>
    private static readonly Typeface ScriptFace = new(new FontFamily("Segoe Script, Ink Free, Gabriola"), weight: FontWeight.Bold);
    private static readonly Typeface HeavyFace = new(UiFace, weight: FontWeight.Black);
    #endregion

    /// <summary>
    /// From and To both start at the constructor text, so a new instance shows no change until To
    /// is set.
    /// </summary>
    private sealed class RollingText(string text)
    {
        public string From { get; set; } = text;
        public string To { get; set; } = text;
        public bool Down { get; set; }
    }

    #region Dragging
    private sealed record ShelfPress(ShelfFile File, Point Origin, Rect Bounds, PointerPressedEventArgs Trigger);
    #endregion

    #region Intro
    /// <summary>First-run tips: four icon-and-caption cells settle in one after another, followed by a start button.</summary>
    private void DrawIntroTutorial(DrawingContext context, NotchHost host, Rect body, AppearanceSettings appearance)
    {
        var elapsed = IntroElapsed(IntroStep.Tutorial);
        // 0.12 + 4 × 0.11 + 0.3 = 0.86 is when the last stage (index 4, the button) reaches 1, so
        // Spinning is set while any stage is still animating.
        if (elapsed < 0.12 + 4 * 0.11 + 0.3) Spinning = true;
        var s = appearance.Scale;
        var language = appearance.Language;
        var tips = new[]
        {
            ("cursorarrow.rays", Copy.Text("Passe o mouse ou clique para abrir", "Hover or click to open", language)),
            ("arrow.left.arrow.right", Copy.Text("Use as abas no topo para trocar de página", "Use the tabs on top to switch pages", language)),
            ("tray.and.arrow.down", Copy.Text("Arraste arquivos para a bandeja", "Drag files onto the tray", language)),
            ("arrow.up.arrow.down", Copy.Text("Clique no × para recolher a ilha", "Click × to fold the island", language)),
        };
        var margin = 18 * s;
        // Math.Max keeps the width at least 1 when the body is narrower than both margins (36 ×
        // s).
        var frame = new Rect(body.X + margin, body.Y, Math.Max(1, body.Width - margin * 2), body.Height);
        var iconSize = 42 * s;
        var cell = frame.Width / tips.Length;
        // Stage i starts at 0.12 + 0.11·i and lasts 0.30 before easing; for i = 1 at elapsed 0.38,
        // (0.38 − 0.23) / 0.30 = 0.5, which eases to 0.875.
        double Stage(int index) => EaseOut(Math.Clamp((elapsed - 0.12 - index * 0.11) / 0.30, 0, 1));
        var captions = tips.Select(tip =>
        {
            var layout = Text(tip.Item2, 10 * s, NotchPalette.Dim, weight: FontWeight.Medium);
            // Captions wrap to the cell minus 6 × s of padding on each side, which matches the x
            // offset used when they are drawn.
            layout.MaxTextWidth = Math.Max(1, cell - 12 * s);
            layout.MaxLineCount = 2;
            layout.TextAlignment = TextAlignment.Center;
            return layout;
        }).ToList();
        // The tallest caption sets the group height, so every icon sits on the same row and the
        // button clears all captions.
        var captionHeight = captions.Max(t => t.Height);
        var group = iconSize + 8 * s + captionHeight;
        var buttonHeight = 28 * s;
        var totalHeight = group + 12 * s + buttonHeight;
        // Content is centered vertically, and the clamp pins it to the frame top when it is taller
        // than the frame.
        var top = frame.Y + Math.Max(0, (frame.Height - totalHeight) / 2);
        for (var i = 0; i < tips.Length; i++)
        {
            var visible = Stage(i);
            var center = new Point(frame.X + cell * i + cell / 2, top + iconSize / 2);
            // Dividers go only between cells and are drawn before the visibility check, so they
            // show before a cell fades in.
            if (i < tips.Length - 1)
            {
                var dividerX = frame.X + cell * (i + 1);
                context.DrawLine(new Pen(new SolidColorBrush(Colors.White, 0.08), 1), new Point(dividerX, top + 4 * s), new Point(dividerX, top + iconSize + captionHeight));
            }
            if (visible <= 0) continue;
            using (context.PushOpacity(visible))
            using (context.PushTransform(About(new Point(center.X, top + (iconSize + captionHeight) / 2), 0.85 + 0.15 * visible)))
            {
                context.DrawEllipse(NotchPalette.Chip, null, center, iconSize / 2, iconSize / 2);
                IslandIcons.Draw(context, IslandIcons.Named(tips[i].Item1), 18 * s / IslandIcons.IconScale, NotchPalette.InkBrush, new Rect(center.X - iconSize / 2, top, iconSize, iconSize), filled: false);
                context.DrawText(captions[i], new Point(frame.X + cell * i + 6 * s, top + iconSize + 8 * s));
            }
        }
        // Index 4 puts the button 0.11 after the last tip's start.
        var buttonStage = Stage(tips.Length);
        if (buttonStage <= 0) return;
        var title = Copy.Text("Começar a usar", "Start using", language);
        var buttonWidth = IntroButtonWidth(title, s);
        using (context.PushOpacity(buttonStage))
        {
            // The button is centered on the body rather than the inset frame, and this relies on
            // IntroButtonWidth using the same width formula as DrawIntroButton.
            DrawIntroButton(context, new Point(body.Center.X - buttonWidth / 2, top + iconSize + 8 * s + captionHeight + 12 * s), title, new SolidColorBrush(AccentColor(appearance)), "intro:finish", s, () => host.State.FinishIntro());
        }
    }

    private static double IntroButtonWidth(string title, double s) => Text(title, 12 * s, NotchPalette.InkBrush, weight: FontWeight.SemiBold).Width + 28 * s;

    private Rect DrawIntroButton(DrawingContext context, Point at, string title, IBrush fill, string id, double s, Action run)
    {
        var layout = Text(title, 12 * s, NotchPalette.InkBrush, weight: FontWeight.SemiBold);
        var rect = new Rect(at.X, at.Y, layout.Width + 28 * s, 28 * s);
        var key = Button(rect, id, run);
        // The press scope wraps the fill, hover overlay and text, so all three follow the press
        // effect together.
        using var _ = PushPress(context, rect, key, 0.93);
        // A corner radius of half the height gives pill ends.
        context.DrawRectangle(fill, null, rect, rect.Height / 2, rect.Height / 2);
        var hover = Hover(key);
        // A hover value this close to zero is skipped rather than drawn as an invisible overlay.
        if (hover > 0.004) context.DrawRectangle(new SolidColorBrush(Colors.White, 0.08 * hover), null, rect, rect.Height / 2, rect.Height / 2);
        // 14 × s is half the 28 × s added to the text width, so the label sits centered
        // horizontally.
        context.DrawText(layout, new Point(rect.X + 14 * s, rect.Y + (rect.Height - layout.Height) / 2));
        return rect;
    }

    /// <summary>
    /// Cubic ease-out; for example, t = 0.5 gives 1 − 0.125 = 0.875.
    /// </summary>
    private static double EaseOut(double t) => 1 - Math.Pow(1 - t, 3);

    /// <summary>
    /// Cubic ease-in-out with symmetric halves; t = 0.25 gives 0.0625 and t = 0.75 gives 0.9375.
    /// </summary>
    private static double EaseInOut(double t) => t < 0.5 ? 4 * t * t * t : 1 - Math.Pow(-2 * t + 2, 3) / 2;
    #endregion

    private enum Chrome
    {
        Settings,
        Close,
        Previous,
        Toggle,
        Next,
    }

    private enum TabLabels
    {
        All,
        Selected,
        Icons,
    }
}
