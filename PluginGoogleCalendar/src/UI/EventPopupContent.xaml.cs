/*
 * Code-behind whose only work is loading the event popup's XAML.
 */
namespace PluginGoogleCalendar.UI;

public partial class EventPopupContent
{
    public EventPopupContent() => InitializeComponent();
}
