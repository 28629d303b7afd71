/*
 * Converts colours between the WPF and MAUI types and between RGB and HSV, and builds a closed hue
 * strip. The conversions copy the R, G, B and A bytes into the target type's argument order. The
 * HSV helpers take hue in degrees and saturation and value in the 0 to 1 range.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using MauiColor = Microsoft.Maui.Graphics.Color;

namespace QuaveBex
{
    static class ColorUtilities
    {
        public static Color ToMediaColor(this MauiColor color)
        {
            // ToRgba gives the channels in RGBA order, but the WPF factory wants alpha first, so
            // the bytes are reordered.
            color.ToRgba(out byte r, out byte g, out byte b, out byte a);
            return Color.FromArgb(a, r, g, b);
        }

        public static MauiColor ToMauiColor(this Color color)
        {
            return MauiColor.FromRgba(color.R, color.G, color.B, color.A);
        }

        public static void ColorToHSV(Color color, out double hue, out double saturation, out double value)
        {
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));
            System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);

            hue = (drawingColor.GetHue());
            // Saturation is 1 minus min/max, forced to 0 for black so there is no division by
            // zero; for example (255,128,0) gives saturation 1 and value 1.
            saturation = (max == 0) ? 0 : 1d - (1d * min / max);
            value = max / 255d;
        }


        public static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // Each 60-degree sector picks the channel layout below; hue 360 folds back to sector
            // 0, so it is red like hue 0. For hue 120, hi is 2 and f is 0, so the result is
            // (p,v,t) = (0,255,0).
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value *= 255;
            // Convert.ToByte rounds and throws OverflowException outside 0 to 255, so value and
            // saturation must stay within 0 to 1.
            byte v = Convert.ToByte(value);
            byte p = Convert.ToByte(value * (1 - saturation));
            byte q = Convert.ToByte(value * (1 - f * saturation));
            byte t = Convert.ToByte(value * (1 - (1 - f) * saturation));

            if (hi == 0)
                return Color.FromArgb(255, v, t, p);
            else if (hi == 1)
                return Color.FromArgb(255, q, v, p);
            else if (hi == 2)
                return Color.FromArgb(255, p, v, t);
            else if (hi == 3)
                return Color.FromArgb(255, p, q, v);
            else if (hi == 4)
                return Color.FromArgb(255, t, p, v);
            else return Color.FromArgb(255, v, p, q);
        }

        public static List<Color> GenerateHsvSpectrum()
        {
            List<Color> colors = new List<Color>(8);

            // Hues go from 0-360, so every 12 degrees is 1/30th of the range.
            for (int i = 0; i < 29; i++)
                colors.Add(ColorFromHSV(i * 12, 1, 1));

            // The loop yields 29 hues from 0 to 336 degrees, and repeating red as the 30th entry
            // makes the strip end where it began.
            colors.Add(ColorFromHSV(0, 1.0, 1.0));

            return colors;
        }

        public static System.Drawing.Color MediaColorToDrawingColor(Color col)
        {
            return System.Drawing.Color.FromArgb(col.A, col.R, col.G, col.B);
        }
    }
}
