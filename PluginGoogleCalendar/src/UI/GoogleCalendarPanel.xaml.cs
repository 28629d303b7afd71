/*
 * Code-behind whose only work is loading the calendar panel's XAML.
 */
namespace PluginGoogleCalendar.UI;

public partial class GoogleCalendarPanel
{
    public GoogleCalendarPanel() => InitializeComponent();
}
