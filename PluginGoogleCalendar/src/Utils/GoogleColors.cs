/*
 * Builds a fixed list of colours once, in a static constructor, and adds two extension methods on
 * the MAUI Color type. Adjust caps a colour's luminosity and saturation, and ToMediaColor turns it
 * into a WPF colour through its byte components. Neither method reads the list. Each works only on
 * the colour it is given.
 */
namespace PluginGoogleCalendar.Utils
{
    using Microsoft.Maui.Graphics;
    using System.Collections.Generic;

    /// <summary>
    /// Fixed palette of 24 colours plus colour helpers.
    /// </summary>
    public static class GoogleColors
    {
        public static readonly List<Color> Colors;
        static GoogleColors()
        {
            // The capacity of 24 matches the number of entries below, so filling the list never
            // needs it to grow.
            Colors = new(24)
            {
                Color.FromArgb("#ac725e"),
                Color.FromArgb("#d06b64"),
                Color.FromArgb("#f83a22"),
                Color.FromArgb("#fa573c"),
                Color.FromArgb("#ff7537"),
                Color.FromArgb("#ffad46"),
                Color.FromArgb("#42d692"),
                Color.FromArgb("#16a765"),
                Color.FromArgb("#7bd148"),
                Color.FromArgb("#b3dc6c"),
                Color.FromArgb("#fbe983"),
                Color.FromArgb("#fad165"),
                Color.FromArgb("#92e1c0"),
                Color.FromArgb("#9fe1e7"),
                Color.FromArgb("#9fc6e7"),
                Color.FromArgb("#4986e7"),
                Color.FromArgb("#9a9cff"),
                Color.FromArgb("#b99aff"),
                Color.FromArgb("#c2c2c2"),
                Color.FromArgb("#cabdbf"),
                Color.FromArgb("#cca6ac"),
                Color.FromArgb("#f691b2"),
                Color.FromArgb("#cd74e6"),
                Color.FromArgb("#a47ae2"),
            };
        }

        /// <summary>
        /// Caps luminosity at 0.6 and saturation at 0.9 and leaves lower values unchanged.
        /// </summary>
        public static Color Adjust(this Color color)
        {
            var result = color;
            // Luminosity is capped first, so the saturation check below reads the colour after
            // that change, not the original. For example, luminosity 0.8 becomes 0.6 before
            // saturation is tested.
            if (result.GetLuminosity() > 0.6)
                result = result.WithLuminosity(0.6f);
            if (result.GetSaturation() > 0.9)
                result = result.WithSaturation(0.9f);
            return result;
        }

        public static System.Windows.Media.Color ToMediaColor(this Color color)
        {
            // The byte components are reordered to fit the WPF Color argument order, which takes
            // alpha first.
            color.ToRgba(out var r, out var g, out var b, out var a);
            return System.Windows.Media.Color.FromArgb(a, r, g, b);
        }
    }
}
