/*
 * Code-behind that sets a new CalendarViewModel as data context before loading the XAML, so each
 * view gets its own view model.
 */
using PluginGoogleCalendar.ViewModel;
using System.Windows.Controls;

namespace PluginGoogleCalendar.UI
{
    /// <summary>
    /// Interaction logic for CalendarView.xaml
    /// </summary>
    public partial class CalendarView : UserControl
    {
        public CalendarView()
        {
            DataContext = new CalendarViewModel();
            InitializeComponent();
        }
    }
}
