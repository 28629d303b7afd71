using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PluginGoogleCalendar.Utils;

namespace PluginGoogleCalendar.UI;

/// <summary>
/// Shows a settings colour (Microsoft.Maui.Graphics) in WPF as a brush. A target of any type (a
/// palette ComboBox's SelectedItem) gets the settings colour itself; a selection that matches no
/// palette entry (null) leaves the setting as it is.
/// </summary>
public class MauiColorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not Microsoft.Maui.Graphics.Color color) return null;
        return targetType == typeof(object) ? color : new SolidColorBrush(color.ToMediaColor());
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value as Microsoft.Maui.Graphics.Color ?? Binding.DoNothing;
}
