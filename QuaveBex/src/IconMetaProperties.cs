/*
 * Attaches two brush-valued properties to UI elements and uses them to paint small circular menu
 * icons. IconColor gives the color a circle is drawn in, and SendColor holds the color the menu
 * item stands for. RefreshSolidColorMenuItemIcon reads both from an Image and checks whether
 * SendColor matches the currently selected color. It then hands off to DrawMenuIcon, which renders
 * a filled disc for a match and a ring otherwise. Drawing goes through GDI+ straight into the
 * pixel memory of a WPF WriteableBitmap, which then becomes the Image source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuaveBex
{
    public static class IconMetaProperties
    {
        /// <summary>
        /// Both attached properties default to null, so an element without them set reads back
        /// null.
        /// </summary>
        public static readonly DependencyProperty IconColorProperty = DependencyProperty.RegisterAttached("IconColor", typeof(SolidColorBrush), typeof(IconMetaProperties),
            new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty SendColorProperty = DependencyProperty.RegisterAttached("SendColor", typeof(SolidColorBrush), typeof(IconMetaProperties),
            new FrameworkPropertyMetadata(null));

        public static SolidColorBrush GetIconColor(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (SolidColorBrush)element.GetValue(IconColorProperty);
        }

        public static void SetIconColor(UIElement element, SolidColorBrush value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(IconColorProperty, value);
        }


        public static SolidColorBrush GetSendColor(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return (SolidColorBrush)element.GetValue(SendColorProperty);
        }

        public static void SetSendColor(UIElement element, SolidColorBrush value)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            element.SetValue(SendColorProperty, value);
        }


        public static void RefreshSolidColorMenuItemIcon(System.Windows.Media.Color selectedColor, Image icon, int w = 0, int h = 0)
        {
            if (icon != null)
            {
                // Each brush is turned into its color text through ToString, and an empty string
                // is treated as unset. The text is parsed back with ColorConverter below, so
                // brushes are compared and drawn by color value alone.
                string col_str = icon.GetValue(IconMetaProperties.IconColorProperty).ToString();
                string send_str = icon.GetValue(IconMetaProperties.SendColorProperty).ToString();
                if (col_str != "")
                {
                    bool filled = false;
                    // The icon is drawn filled only when SendColor equals the selected color in
                    // every channel, including alpha. For example, a red SendColor with red
                    // selected gives a disc, and with blue selected gives a ring.
                    if (send_str != "" && (System.Windows.Media.Color)ColorConverter.ConvertFromString(send_str) == selectedColor)
                    {
                        filled = true;
                    }
                    System.Windows.Media.Color col = (System.Windows.Media.Color)ColorConverter.ConvertFromString(col_str);
                    // A w or h of zero means the size comes from the Image's rounded Width or
                    // Height, and an unset (NaN) size falls back to 16 pixels.
                    if (w == 0) w = double.IsNaN(icon.Width) ? 16 : (int)Math.Round(icon.Width);
                    if (h == 0) h = double.IsNaN(icon.Height) ? 16 : (int)Math.Round(icon.Height);

                    DrawMenuIcon(icon, w, h, col, filled);
                }
            }
        }

        private static void DrawMenuIcon(Image icon, int w, int h, System.Windows.Media.Color col, bool filled)
        {
            //create a write-able bitmap to draw in
            WriteableBitmap wbmp = new WriteableBitmap(w, h, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null);

            //lock the bitmap
            wbmp.Lock();

            // The System.Drawing bitmap wraps the locked back buffer instead of owning pixels.
            // Format32bppPArgb matches the Pbgra32 layout, so GDI+ draws directly into the WPF
            // pixels, which is why the buffer stays locked until drawing ends.
            try
            {
                //get a graphics reference for the bitmap so we can draw to it
                using var bitmap = new System.Drawing.Bitmap(
                           wbmp.PixelWidth,
                           wbmp.PixelHeight,
                           wbmp.BackBufferStride,
                           System.Drawing.Imaging.PixelFormat.Format32bppPArgb,
                           wbmp.BackBuffer);
                using var graph = System.Drawing.Graphics.FromImage(bitmap);

                // Set anti-aliasing
                graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                // Draw the ellipse
                if (filled)
                {
                    using var brush = new System.Drawing.SolidBrush(ColorUtilities.MediaColorToDrawingColor(col));
                    // The disc fills the box from 0 to w-1, for example 0..15 for a 16-pixel icon.
                    graph.FillEllipse(brush, 0, 0, w - 1, h - 1);
                }
                else
                {
                    using var pen = new System.Drawing.Pen(ColorUtilities.MediaColorToDrawingColor(col), 2);
                    // The 2-pixel pen is centered on the path, so an inset of 1 with size w-2
                    // keeps the ring inside the bitmap. For w=16 the path runs 1..15 and the
                    // stroke reaches 0..16.
                    graph.DrawEllipse(pen, 1, 1, w - 2, h - 2);
                }

                //specify the area of the bitmap that changed
                wbmp.AddDirtyRect(new Int32Rect(0, 0, w, h));

                //display to icon
                icon.Source = wbmp;
            }
            finally
            {
                //release the back buffer and make it available for display
                wbmp.Unlock();
            }
        }

    }
}
