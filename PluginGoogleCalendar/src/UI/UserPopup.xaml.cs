/*
 * Code-behind whose only work is loading the user popup's XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PluginGoogleCalendar.UI;

public partial class UserPopup
{
    public UserPopup() => InitializeComponent();
}
