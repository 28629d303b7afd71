using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PluginGoogleCalendar.Utils;

namespace PluginGoogleCalendar.UI;

/// <summary>
/// Shows a settings colour (Microsoft.Maui.Graphics) in WPF, as a brush or a colour as the target
/// asks, and turns a WPF colour or brush back into a settings colour. A target of any type (a
/// palette ComboBox's SelectedItem) gets the settings colour itself; a selection that matches no
/// palette entry (null) leaves the setting as it is.
/// </summary>
public class MauiColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not Microsoft.Maui.Graphics.Color color) return null;
        if (targetType == typeof(object)) return color;
        var mediaColor = color.ToMediaColor();
        return targetType == typeof(Color) ? mediaColor : new SolidColorBrush(mediaColor);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var mediaColor = value is SolidColorBrush brush ? brush.Color : value as Color?;
        if (mediaColor is { } c) return Microsoft.Maui.Graphics.Color.FromRgba(c.R, c.G, c.B, c.A);
        return value as Microsoft.Maui.Graphics.Color ?? Binding.DoNothing;
    }
}
