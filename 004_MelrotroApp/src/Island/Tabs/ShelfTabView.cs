/*
 * Shows a strip of tiles, one for each clipboard entry held by the bound presentation, and imports
 * files dropped onto the drop area. Bind has to be called first, because Refresh and drops return
 * early until a model is set. Pressing a tile hands its entry to the clipboard service. A drop
 * imports each dropped item that has a local path, one at a time, and then rebuilds the strip.
 */
using Avalonia;
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Melrotro.App.Controls;
using Melrotro.Core.Clipboard;

namespace Melrotro.App.Island.Tabs;

internal sealed partial class ShelfTabView : UserControl
{
    private IslandPresentation? model;

    public ShelfTabView()
    {
        InitializeComponent();
        // DropWell only receives drag-over and drop events once it allows drops.
        DragDrop.SetAllowDrop(DropWell, true);
        DropWell.AddHandler(DragDrop.DragOverEvent, OnDragOver);
        DropWell.AddHandler(DragDrop.DropEvent, OnDrop);
    }

    public void Bind(IslandPresentation presentation)
    {
        model = presentation;
    }

    public void Refresh()
    {
        if (model == null)
        {
            return;
        }

        // Clearing first means each Refresh rebuilds the whole strip instead of adding duplicate
        // tiles.
        TileStrip.Items.Clear();
        foreach (var entry in model.ClipboardEntries)
        {
            // Each tile's press handler restores its own entry.
            var border = new Border
            {
                Width = 84,
                Height = 96,
                CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush(0x1FFFFFFF),
                Tag = entry
            };

            border.Child = BuildTile(entry);
            border.PointerPressed += (_, _) =>
            {
                model.Host.Services.Clipboard.RestoreAsync(entry);
            };

            TileStrip.Items.Add(border);
        }
    }

    private static StackPanel BuildTile(ClipboardEntry entry)
    {
        var panel = new StackPanel { Margin = new Thickness(8), Spacing = 6 };

        // The pattern needs a non-null, non-empty PNG array, so an image entry with no bytes gets
        // the text icon instead.
        if (entry.Kind == ClipboardKind.Image && entry.Png is { Length: > 0 } png)
        {
            using var ms = new MemoryStream(png);
            panel.Children.Add(new Image
            {
                Source = new Bitmap(ms),
                Width = 52,
                Height = 52
            });
        }
        else
        {
            panel.Children.Add(new VectorIcon
            {
                Mark = VectorMark.NoteText,
                Size = 28,
                HorizontalAlignment = HorizontalAlignment.Center
            });
        }

        panel.Children.Add(new TextBlock
        {
            Text = entry.Preview,
            FontSize = 10,
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 28,
            TextTrimming = TextTrimming.CharacterEllipsis
        });

        return panel;
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // Only drags that carry files get the Copy effect, and other drags keep the default
        // effect.
        if (e.DataTransfer.Contains(DataFormat.File))
        {
            e.DragEffects = DragDropEffects.Copy;
        }
    }

    private async void OnDrop(object? sender, DragEventArgs e)
    {
        if (model == null || !e.DataTransfer.Contains(DataFormat.File))
        {
            return;
        }

        // TryGetFiles can return null, and the empty array turns the loop into a no-op.
        foreach (var item in e.DataTransfer.TryGetFiles() ?? Array.Empty<IStorageItem>())
        {
            var local = item.TryGetLocalPath();
            // Items with no local file-system path are skipped.
            if (!string.IsNullOrEmpty(local))
            {
                // Each import is awaited before the next one starts, so imports run in order.
                await model.Host.Services.Shelf.ImportPathAsync(local);
            }
        }

        // The strip is rebuilt once, after every import has finished.
        Refresh();
    }
}
