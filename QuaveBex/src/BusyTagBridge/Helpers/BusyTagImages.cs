/*
 * Names the images the device can show and copies image files into a shared application-data
 * folder. BusyTagImageName is a string smart enum whose Value is the file base name, so Value plus
 * an extension gives the file name used on disk and on the device. The two copy methods create the
 * folder, overwrite the target file and report its length. They return null instead of throwing
 * when the copy fails. GetImageNameFromColor maps a WPF color to one of these names by exact RGBA
 * match, falling back to Custom.
 */
using System;
using System.IO;
using System.Windows;

namespace QuaveBex.BusyTagBridge.Helpers;

using Ardalis.SmartEnum;

public class BusyTagImageName(string name, string value) : SmartEnum<BusyTagImageName, string>(name, value)
{
    public static BusyTagImageName Off = new("Off", "off");
    public static BusyTagImageName Red = new("Red", "red");
    public static BusyTagImageName Green = new("Green", "green");
    public static BusyTagImageName Blue = new("Blue", "blue");
    public static BusyTagImageName Yellow = new("Yellow", "yellow");
    public static BusyTagImageName Cyan = new("Cyan", "cyan");
    public static BusyTagImageName Magenta = new("Magenta", "magenta");
    public static BusyTagImageName White = new("White", "white");

    /// <summary>
    /// GetImageNameFromColor reaches the tomato names only through colors with alpha 0 or 1, never
    /// through opaque colors.
    /// </summary>
    public static BusyTagImageName TomatoFocused = new("TomatoFocused", "tomato_focused");
    public static BusyTagImageName TomatoShortBreak = new("TomatoShortBreak", "tomato_short_break");
    public static BusyTagImageName TomatoLongBreak = new("TomatoLongBreak", "tomato_long_break");

    public static BusyTagImageName Custom = new("Custom", "custom");

    public static BusyTagImageName Update = new("Update", "update");
}

public static class BusyTagImages
{
    /// <summary>
    /// The folder lies under the machine-wide common application data directory, so every user of
    /// the machine shares it.
    /// </summary>
    private static readonly string BusyTagApplicationDataPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ralvinix\\Luxafor\\busytag");

    public static long? CopyImageFromResources(string filename, string? filepath = null)
    {
        Directory.CreateDirectory(BusyTagApplicationDataPath);
        try
        {
            filepath ??= Path.Combine(BusyTagApplicationDataPath, filename);

            using Stream? stream = Application
                .GetResourceStream(new Uri($"pack://application:,,,/images/busytag/{filename}"))
                ?.Stream;
            using FileStream fileStream = new(filepath, FileMode.OpenOrCreate);
            // OpenOrCreate keeps an existing file's bytes, so truncating first stops a shorter
            // image from leaving the tail of an older, longer one behind.
            fileStream.SetLength(0);
            // If the pack resource is not found, the stream is null, the file stays empty and the
            // method returns 0 rather than null.
            stream?.CopyTo(fileStream);
            var length = fileStream.Length;
            fileStream.Close();
            return length;
        }
        catch (Exception)
        {
            // ignored
        }

        return null;
    }

    public static (long? Bytes, string FilePath) CopyImageFromStream(Stream imageStream, BusyTagImageName name,
        string extension)
    {
        Directory.CreateDirectory(BusyTagApplicationDataPath);
        try
        {
            var path = Path.Combine(BusyTagApplicationDataPath, name.Value + extension);
            using FileStream fileStream = new(path, FileMode.OpenOrCreate);
            fileStream.SetLength(0);
            imageStream?.CopyTo(fileStream);
            var length = fileStream.Length;
            fileStream.Close();
            return (length, path);
        }
        catch (Exception)
        {
            // ignored
        }

        return (null, "");
    }

    public static BusyTagImageName GetImageNameFromColor(System.Windows.Media.Color color)
    {
        BusyTagImageName? imageName = (color.R, color.G, color.B, color.A) switch
        {
            (0, 0, 0, 255) => BusyTagImageName.Off,
            (255, 0, 0, 255) => BusyTagImageName.Red,
            (0, 255, 0, 255) => BusyTagImageName.Green,
            (0, 0, 255, 255) => BusyTagImageName.Blue,
            (255, 255, 0, 255) => BusyTagImageName.Yellow,
            (0, 255, 255, 255) => BusyTagImageName.Cyan,
            (255, 0, 255, 255) => BusyTagImageName.Magenta,
            (255, 255, 255, 255) => BusyTagImageName.White,

            (255, 0, 0, 0) => BusyTagImageName.TomatoFocused,
            (0, 255, 0, 0) => BusyTagImageName.TomatoShortBreak,
            (0, 255, 0, 1) => BusyTagImageName.TomatoLongBreak,
            _ => null
        };

        if (color.A == 253)
        {
            return BusyTagImageName.Custom;
        }

        // An unmatched color gives Custom unless its alpha is 254, in which case null is returned;
        // for example (10,20,30,255) gives Custom and (10,20,30,254) gives null.
        if (imageName == null && color.A != 254)
        {
            return BusyTagImageName.Custom;
        }

        return imageName;
    }
}
