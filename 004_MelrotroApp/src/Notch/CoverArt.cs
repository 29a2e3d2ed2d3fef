using System;
using System.IO;
using Avalonia.Media.Imaging;

namespace Melrotro.App.Notch;

/// <summary>Decodes a media session's cover art for the island and the window.
/// The decode is memoised so unchanged art is not decoded again. Holding the
/// decode also holds its pixel data, so the cache is one entry: the current
/// song, with no history to leak.</summary>
internal static class CoverArt
{
    /// <summary>The width, in pixels, the art is decoded to.</summary>
    private const int DecodeWidth = 256;

    /// <summary>
    /// The last bytes handed in, kept by reference so the same array can be matched without a
    /// compare.
    /// </summary>
    private static byte[]? source;
    private static Bitmap? bitmap;

    /// <summary>The decoded art for this component, from the memo while it is unchanged.
    /// Empty or undecodable data is no art: null, and the symbol the view falls back to.</summary>
    public static Bitmap? For(byte[] png)
    {
        if (ReferenceEquals(png, source))
        {
            return bitmap;
        }

        // Equal content in a new array keeps the decode; adopting the new array lets the next call
        // take the reference path.
        if (source is not null && png.AsSpan().SequenceEqual(source))
        {
            source = png;
            return bitmap;
        }

        // Freed only after the new decode, so a failed decode also releases the old art rather
        // than leaking it.
        Bitmap? previous = bitmap;
        source = png;

        try
        {
            using MemoryStream stream = new(png);
            bitmap = Bitmap.DecodeToWidth(stream, DecodeWidth);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException
            or InvalidOperationException or System.IO.IOException)
        {
            bitmap = null;
        }

        previous?.Dispose();
        return bitmap;
    }
}
