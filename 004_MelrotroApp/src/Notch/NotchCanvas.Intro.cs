using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Melrotro.Core.Island;
using Melrotro.Core.Localization;
using Melrotro.Core.Motion;
using Melrotro.Core.Settings;

namespace Melrotro.App.Notch;

internal sealed partial class NotchCanvas : Control
{
    static readonly string[] WelcomeKeys = ["welcome:write", "welcome:name", "welcome:tagline"];

    /// The welcome card: a greeting written out, then the name, then the tagline fading in below.
    private void DrawWelcome(DrawingContext context, Rect body, AppearanceSettings appearance)
    {
        welcomeClock ??= Stopwatch.StartNew();
        var elapsed = welcomeClock.Elapsed.TotalSeconds;
        if (elapsed < WelcomeWrite + WelcomeName + WelcomeTagline) Spinning = true;
        var s = appearance.Scale;
        var language = appearance.Language;
        // Each spring is released only once the stopwatch passes the phase before it, so the name
        // is written after the greeting and the tagline follows the name.
        var write = Math.Clamp(Motion.Value(WelcomeKeys[0], 1, Spring.Smooth(WelcomeWrite), 0), 0, 1);
        var name = Math.Clamp(Motion.Value(WelcomeKeys[1], elapsed >= WelcomeWrite ? 1 : 0, Spring.Smooth(WelcomeName), 0), 0, 1);
        var tagline = Math.Clamp(Motion.Value(WelcomeKeys[2], elapsed >= WelcomeWrite + WelcomeName ? 1 : 0, Spring.Smooth(WelcomeTagline), 0), 0, 1);

        var hello = Face(Copy.Text("olá,", "hello,", language), 30 * s, new SolidColorBrush(AccentColor(appearance)), ScriptFace);
        var brand = Face("Melrotro", 30 * s, NotchPalette.InkBrush, HeavyFace);
        var line = Text(Copy.Text("Tudo o que importa, no topo da tela.", "Everything that matters, at the top of your screen.", language),
            12 * s, NotchPalette.Dim, weight: FontWeight.Medium);
        var gap = 10 * s;
        var height = Math.Max(hello.Height, brand.Height);
        var top = body.Y + Math.Max(0, (body.Height - height - 8 * s - line.Height) / 2);
        var x = body.Center.X - (hello.Width + gap + brand.Width) / 2;
        WriteOut(context, hello, new Point(x, top + (height - hello.Height) / 2), write);
        WriteOut(context, brand, new Point(x + hello.Width + gap, top + (height - brand.Height) / 2), name);
        using (context.PushOpacity(tagline))
            context.DrawText(line, new Point(body.Center.X - line.Width / 2, top + height + 8 * s + 6 * s * (1 - tagline)));
    }

    /// Text written left to right: only the first <paramref name="progress"/> of its width shows.
    private static void WriteOut(DrawingContext context, FormattedText text, Point at, double progress)
    {
        if (progress <= 0.004) return;
        // The clip reaches above and below the line so script swashes are not cut.
        using var clip = context.PushClip(new Rect(at.X - text.Height * 0.2, at.Y - text.Height * 0.2, text.Width * progress + text.Height * 0.2, text.Height * 1.4));
        context.DrawText(text, at);
    }

    /// A welcome left on screen starts over when it next shows.
    private void ForgetWelcome()
    {
        if (welcomeClock is null) return;
        welcomeClock = null;
        foreach (var key in WelcomeKeys) Motion.Forget(key);
    }

    /// The intro's first step: a hello, a line, and a button on to the tutorial, settling in one
    /// after another.
    private void DrawIntroHello(DrawingContext context, NotchHost host, Rect body, AppearanceSettings appearance)
    {
        var elapsed = IntroElapsed(IntroStep.Hello);
        // The third part starts at 0.36 s and settles 0.3 s later; until then frames keep coming.
        if (elapsed < 0.12 + 2 * 0.12 + 0.3) Spinning = true;
        double Stage(int index) => EaseOut(Math.Clamp((elapsed - 0.12 - index * 0.12) / 0.30, 0, 1));
        var s = appearance.Scale;
        var language = appearance.Language;
        var accent = new SolidColorBrush(AccentColor(appearance));
        var title = Face(Copy.Text("Olá!", "Hello!", language), 28 * s, accent, ScriptFace);
        var line = Text(Copy.Text("O Melrotro mora aqui no topo da tela. Vamos dar uma volta rápida?",
            "Melrotro lives here at the top of your screen. Take a quick tour?", language), 12 * s, NotchPalette.Dim, weight: FontWeight.Medium);
        line.MaxTextWidth = Math.Max(1, body.Width - 40 * s);
        line.TextAlignment = TextAlignment.Center;
        var label = Copy.Text("Continuar", "Continue", language);
        var top = body.Y + Math.Max(0, (body.Height - title.Height - 6 * s - line.Height - 14 * s - 28 * s) / 2);
        var parts = new (double Y, Action<DrawingContext, double> Draw)[]
        {
            (top, (c, y) => c.DrawText(title, new Point(body.Center.X - title.Width / 2, y))),
            (top + title.Height + 6 * s, (c, y) => c.DrawText(line, new Point(body.X + 20 * s, y))),
            (top + title.Height + 6 * s + line.Height + 14 * s, (c, y) => DrawIntroButton(c, new Point(body.Center.X - IntroButtonWidth(label, s) / 2, y),
                label, accent, "intro:hello", s, () => host.State.ShowTutorial())),
        };
        for (var i = 0; i < parts.Length; i++)
        {
            var shown = Stage(i);
            if (shown <= 0) continue;
            using (context.PushOpacity(shown))
                parts[i].Draw(context, parts[i].Y + 6 * s * (1 - shown));
        }
    }

    /// Seconds since <paramref name="step"/> began; the clock restarts when the step changes.
    private double IntroElapsed(IntroStep step)
    {
        if (introClock is null || introClockStep != step)
        {
            introClock = Stopwatch.StartNew();
            introClockStep = step;
        }
        return introClock.Elapsed.TotalSeconds;
    }

    private void ForgetIntro()
    {
        introClock = null;
        introClockStep = null;
    }
}
