/*
 * Code-behind that gives the control a new CalendarControlsViewModel as its data context before
 * the XAML loads, so bindings resolve against it.
 */
using PluginGoogleCalendar.ViewModel;
using System.Windows.Controls;

namespace PluginGoogleCalendar.UI
{
    /// <summary>
    /// Interaction logic for CalendarControls.xaml
    /// </summary>
    public partial class CalendarControls : UserControl
    {
        public CalendarControls()
        {
            DataContext = new CalendarControlsViewModel();
            InitializeComponent();
        }
    }
}
