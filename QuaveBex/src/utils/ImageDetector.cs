using QuaveBex.Models;
using System.IO;
using System.Windows.Media.Imaging;

namespace QuaveBex.utils;

/// <summary>This class provides methods for reading the size/dimensions of images.</summary>
public static class ImageDetector
{
    #region Methods

    /// <summary>Returns the image dimensions of a given image stream.</summary>
    /// <param name="stream">A stream set at the start of the image header.</param>
    /// <returns>The <see cref="PixelSize"/> of the given image.</returns>
    public static PixelSize GetDimensions(Stream stream)
    {
        // DelayCreation with no caching reads the header rather than the full pixels. Only the
        // first frame counts, and the stream is left open for the caller.
        var bitmapFrame = BitmapDecoder
            .Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None)
            .Frames[0];
        return new PixelSize(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight);
    }

    /// <summary>Returns the image dimensions of a given image file path.</summary>
    /// <param name="path">The path of the image file.</param>
    /// <returns>The <see cref="PixelSize"/> of the given image.</returns>
    public static PixelSize GetDimensions(string path)
    {
        // The file is closed as soon as the size is read, because nothing is cached.
        using var fileStream = File.OpenRead(path);
        return GetDimensions(fileStream);
    }

    #endregion
}
