/*
 * Drives a countdown timer panel from a shared TimerCenter taken from the presentation's host in
 * Bind, and nothing acts on the clock before that. The mode buttons, start button, slider and
 * preset buttons all write to that clock, and Refresh reads it back to redraw the time text and
 * mode highlighting. Refresh does nothing until Bind has run.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using Melrotro.Core.Island;

namespace Melrotro.App.Island.Tabs;

/// <summary>Timer: focus/break mode, duration slider, presets and start button.</summary>
internal sealed partial class TimerTabView : UserControl
{
    private IslandPresentation? model;
    private TimerCenter? clock;

    public TimerTabView()
    {
        InitializeComponent();
        FocusBtn.Click += (_, _) => SetMode(TimerMode.Focus);
        BreakBtn.Click += (_, _) => SetMode(TimerMode.BreakTime);
        StartBtn.Click += (_, _) => clock?.Begin();
        Ruler.ValueChanged += (_, _) => clock?.SetMinutes((int)Ruler.Value);

        // Each preset button keeps its minute count in Tag; 60 and above are labelled "1h", so 45
        // shows as "45 min".
        foreach (int preset in new[] { 5, 15, 25, 45, 60 })
        {
            Button btn = new()
            {
                Content = preset >= 60 ? "1h" : preset + " min",
                Margin = new Thickness(0, 0, 6, 6),
                Tag = preset
            };
            btn.Click += (_, _) =>
            {
                if (btn.Tag is int value && clock is not null)
                {
                    clock.SetMinutes(value);
                    // Moving the slider also raises ValueChanged when the value differs, which
                    // passes the same minutes to the clock again.
                    Ruler.Value = value;
                }
            };
            Presets.Children.Add(btn);
        }
    }

    public void Bind(IslandPresentation presentation)
    {
        model = presentation;
        // The null-forgiving operator assumes the host always supplies a clock here.
        clock = presentation.Host.Clock!;
        Ruler.Value = clock.Minutes;
        Refresh();
    }

    public void Refresh()
    {
        if (clock is null)
        {
            return;
        }

        // While running, the last session's remaining seconds are shown; otherwise the configured
        // minutes with ":00", such as "25:00".
        ClockText.Text = clock.HasRunning && clock.Sessions.Count > 0
            ? Format(clock.Sessions[^1].LeftNow)
            : clock.Minutes + ":00";

        bool focus = clock.Mode == TimerMode.Focus;
        FocusBtn.Opacity = focus ? 1.0 : 0.6;
        BreakBtn.Opacity = focus ? 0.6 : 1.0;
        FocusBtn.Background = focus
            ? new SolidColorBrush(0xFFFF8A3D)
            : new SolidColorBrush(0x1FFFFFFF);
        BreakBtn.Background = focus
            ? new SolidColorBrush(0x1FFFFFFF)
            : new SolidColorBrush(0x33FFFFFF);
    }

    private static string Format(double seconds)
    {
        // Negative remaining time is clamped to zero, and whole minutes are not wrapped into
        // hours: 125.4 seconds gives "2:05" and 5400 seconds gives "90:00".
        TimeSpan ts = TimeSpan.FromSeconds(Math.Max(0, seconds));
        return (int)ts.TotalMinutes + ":" + ts.Seconds.ToString("D2");
    }

    private void SetMode(TimerMode mode)
    {
        if (clock is not null)
        {
            clock.Mode = mode;
            Refresh();
        }
    }
}
