/*
 * Copies bundled BusyTag images out of the WPF application resources into a folder under local
 * application data, and maps an ARGB color to an image name. The copy helper creates the folder
 * first, overwrites any file already there, and returns the written byte count, or null on
 * failure. The color mapper matches exact ARGB values and uses the alpha channel to mark special
 * cases.
 */
using System.Windows.Media;
using System.IO;
using System;
using System.Windows;

namespace QuaveBex.busytag
{
    public static class BusyTagImages
    {
        /// <summary>
        /// Target folder shared by every copy call.
        /// </summary>
        private static readonly string BusyTagApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ralvinix\\Luxafor\\busytag");

        public static long? CopyImageFromResources(string filename)
        {
            // Kept outside the try, so a failure to create the folder is thrown to the caller
            // instead of returning null.
            Directory.CreateDirectory(BusyTagApplicationDataPath);

            try
            {
                string filePath = Path.Combine(BusyTagApplicationDataPath, filename);
                // If there is no resource stream, the null-conditional leaves sourceStream null.
                using (Stream sourceStream = Application.GetResourceStream(new Uri("pack://application:,,,/images/busytag/" + filename))?.Stream)
                using (FileStream targetStream = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    // OpenOrCreate does not truncate, so without this a shorter image would keep
                    // trailing bytes of an older, longer file.
                    targetStream.SetLength(0);
                    // With a null source the file is left empty and 0 is returned.
                    sourceStream?.CopyTo(targetStream);
                    long fileSize = targetStream.Length;
                    targetStream.Close();
                    return fileSize;
                }
            }
            catch (Exception)
            {
            }

            // Reached only when an exception was swallowed above.
            return null;
        }

        public static BusyTagImageName GetImageNameFromColor(Color color)
        {
            BusyTagImageName imageName;

            // Matches are exact on all four channels; alpha 0 and 1 separate the tomato states,
            // e.g. (0,0,255,0) is TomatoShortBreak but (1,0,255,0) is TomatoLongBreak.
            switch (color)
            {
                case var c when Equals(c, Color.FromArgb(255, 0, 0, 0)): // Off
                    imageName = BusyTagImageName.Off;
                    break;
                case var c when Equals(c, Color.FromArgb(255, 0, 0, 255)): // Blue
                    imageName = BusyTagImageName.Blue;
                    break;                 
                case var c when Equals(c, Color.FromArgb(255, 0, 255, 0)): // Green
                    imageName = BusyTagImageName.Green;
                    break;
                case var c when Equals(c, Color.FromArgb(255, 255, 0, 0)): // Red
                    imageName = BusyTagImageName.Red;
                    break;
                case var c when Equals(c, Color.FromArgb(255, 255, 255, 0)): // Yellow
                    imageName = BusyTagImageName.Yellow;
                    break;
                case var c when Equals(c, Color.FromArgb(255, 0, 255, 255)): // Cyan
                    imageName = BusyTagImageName.Cyan;
                    break;
                case var c when Equals(c, Color.FromArgb(255, 255, 0, 255)): // Magenta
                    imageName = BusyTagImageName.Magenta;
                    break;
                case var c when Equals(c, Color.FromArgb(255, 255, 255, 255)): // White
                    imageName = BusyTagImageName.White;
                    break;
                case var c when Equals(c, Color.FromArgb(0, 255, 0, 0)): // TomatoFocused
                    imageName = BusyTagImageName.TomatoFocused;
                    break;
                case var c when Equals(c, Color.FromArgb(0, 0, 255, 0)): // TomatoShortBreak
                    imageName = BusyTagImageName.TomatoShortBreak;
                    break;
                case var c when Equals(c, Color.FromArgb(1, 0, 255, 0)): // TomatoLongBreak
                    imageName = BusyTagImageName.TomatoLongBreak;
                    break;
                default:
                    imageName = null;
                    break;
            }

            if (color.A == 253)
            {
                return BusyTagImageName.Custom;
            }

            // An unmatched color with alpha 254 returns null; any other unmatched color, e.g.
            // (255,10,20,30), becomes Custom.
            if (imageName == null && color.A != 254)
            {
                return BusyTagImageName.Custom;
            }

            return imageName;
        }
    }
}
