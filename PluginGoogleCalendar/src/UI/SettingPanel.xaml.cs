/*
 * Code-behind whose only work is loading the settings panel's XAML.
 */
namespace PluginGoogleCalendar.UI;

public partial class SettingPanel
{
    public SettingPanel() => InitializeComponent();
}
