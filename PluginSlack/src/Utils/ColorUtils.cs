/*
 * Converts MAUI colours to WPF media colours and moves strongly saturated colours into a middle
 * luminosity band.
 */
using MediaColor = System.Windows.Media.Color;
using Color = Microsoft.Maui.Graphics.Color;

namespace PluginSlack.Utils;

public static class ColorUtils
{
    public static MediaColor ToMediaColor(this Color color)
    {
        color.ToRgba(out var r, out var g, out var b, out var a);
        return MediaColor.FromArgb(a, r, g, b);
    }

    public static Color AdjustColor(this Color color)
    {
        if (color.GetSaturation() < 0.7 || color.GetLuminosity() >= 0.4 && color.GetLuminosity() <= 0.6)
        {
            return color;
        }

        // Only a luminosity below 0.4 or above 0.6 reaches here, so this test picks the dark side:
        // 0.3 rises to 0.4, while 0.8 falls through to 0.6.
        if (color.GetLuminosity() - 0.4 < 0.08)
        {
            return color.WithSaturation(0.7f).WithLuminosity(0.4f);
        }

        return color.WithSaturation(0.7f).WithLuminosity(0.6f);
    }
}
