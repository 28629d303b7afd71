using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using PluginSlack.Utils;

namespace PluginSlack.UI;

/// <summary>
/// Shows a status card's colour (Microsoft.Maui.Graphics.Color) as a WPF brush.
/// </summary>
public class ColorToBrushConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is Microsoft.Maui.Graphics.Color color ? new SolidColorBrush(color.ToMediaColor()) : null;

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => null;
}
