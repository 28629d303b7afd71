/*
 * Code-behind whose only work is loading the selected-calendar panel's XAML.
 */
namespace PluginGoogleCalendar.UI;

public partial class SelectedCalendarPanel
{
    public SelectedCalendarPanel() => InitializeComponent();
}
