/*
 * Code-behind that gives each EventList its own new EventListViewModel as data context before the
 * XAML loads.
 */
using PluginGoogleCalendar.ViewModel;
using System.Windows.Controls;

namespace PluginGoogleCalendar.UI
{
    /// <summary>
    /// Interaction logic for EventList.xaml
    /// </summary>
    public partial class EventList : UserControl
    {
        public EventList()
        {
            DataContext = new EventListViewModel();
            InitializeComponent();
        }
    }
}
