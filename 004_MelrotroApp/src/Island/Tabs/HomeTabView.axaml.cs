/*
 * Shows the home tab: the current media's title, artist, cover art and position, the transport
 * buttons and a short to-do list, all read from the host. Bind stores the presentation and its
 * host, then calls Refresh. Refresh reads the host state once, so it must be called again to show
 * later changes. The buttons and the Enter key do nothing until Bind has set a host.
 */
using Melrotro.App.Notch;
using Melrotro.Core.Island;
using Melrotro.Platform;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace Melrotro.App.Island.Tabs;

/// <summary>Tab INÍCIO: mídia + scrubber + transporte + todo. Lê o estado do host.</summary>
internal sealed partial class HomeTabView : UserControl
{
    /// <summary>
    /// Both stay null until Bind runs, and each handler below checks the host before acting.
    /// </summary>
    private IslandPresentation? model;
    private NotchHost? host;

    public HomeTabView()
    {
        InitializeComponent();

        PrevButton.Click += (_, _) => Transport(MediaTransport.Previous);
        PlayButton.Click += (_, _) => Transport(MediaTransport.Toggle);
        NextButton.Click += (_, _) => Transport(MediaTransport.Next);

        NewTaskBox.KeyDown += (_, e) =>
        {
            // Only Enter with non-empty text adds a task; the box is cleared only after the add.
            if (e.Key == Avalonia.Input.Key.Enter && host != null && !string.IsNullOrEmpty(NewTaskBox.Text))
            {
                host.Todos.Add(NewTaskBox.Text!);
                NewTaskBox.Text = "";
            }
        };
    }

    public void Bind(IslandPresentation presentation)
    {
        model = presentation;
        host = presentation.Host;
        Refresh();
    }

    /// <summary>Re-lê mídia + todos do host.</summary>
    public void Refresh()
    {
        if (host == null) return;

        var media = host.NowPlaying;
        // With no media, the text, slider and cover are reset so the previous track does not
        // linger.
        if (media == null)
        {
            TitleText.Text = "Nada tocando";
            ArtistText.Text = "";
            Scrubber.Value = 0;
            PosText.Text = "0:00";
            DurText.Text = "0:00";
            CoverHost.Background = null;
            CoverHost.Child = null;
        }
        else
        {
            TitleText.Text = media.Title;
            ArtistText.Text = media.Artist;
            var duration = media.Duration;
            var elapsed = media.Elapsed();
            // A duration of zero or less falls back to a maximum of 1, so the slider always has a
            // non-empty range.
            Scrubber.Maximum = duration > 0 ? duration : 1;
            Scrubber.Value = elapsed;
            PosText.Text = Format(elapsed);
            DurText.Text = Format(duration);

            // The old cover is cleared first, so a track without artwork shows no image.
            CoverHost.Child = null;
            var artwork = media.Artwork;
            if (artwork is { Length: > 0 })
            {
                using var stream = new MemoryStream(artwork);
                CoverHost.Child = new Image
                {
                    Source = new Bitmap(stream),
                    Stretch = Stretch.UniformToFill,
                };
            }
        }

        TodoList.Items.Clear();
        // Done items are included, capped at 7; each checkbox toggles its own item by Id.
        foreach (var item in host.Todos.Visible(showDone: true, limit: 7))
        {
            var row = new CheckBox
            {
                Content = item.Title,
                IsChecked = item.Done,
                Tag = item.Id,
                Margin = new Avalonia.Thickness(0, 2),
            };
            row.Click += (_, _) => host.Todos.ToggleDone(item.Id);
            TodoList.Items.Add(row);
        }
    }

    private void Transport(MediaTransport cmd)
    {
        if (host == null) return;
        IMediaSource media = host.Services.Platform.Media;
        switch (cmd)
        {
            case MediaTransport.Previous: media.PreviousAsync(); break;
            case MediaTransport.Next: media.NextAsync(); break;
            // Any command other than Previous or Next toggles play.
            default: media.TogglePlayAsync(); break;
        }
    }

    private static string Format(double seconds)
    {
        // Negative input shows as 0:00; 3725 seconds gives "1:02:05" and 125 gives "2:05".
        var t = TimeSpan.FromSeconds(Math.Max(0, seconds));
        return t.TotalHours >= 1
            ? $"{(int)t.TotalHours}:{t.Minutes:D2}:{t.Seconds:D2}"
            : $"{t.Minutes}:{t.Seconds:D2}";
    }
}
