/*
 * Code-behind whose only work is loading the home page's XAML.
 */
namespace PluginGoogleCalendar.UI;

public partial class HomePage
{
    public HomePage() => InitializeComponent();
}
