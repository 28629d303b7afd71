/*
 * Code-behind whose only work is loading the user popup content's XAML.
 */
namespace PluginGoogleCalendar.UI;

public partial class UserPopupContent
{
    public UserPopupContent() => InitializeComponent();
}
