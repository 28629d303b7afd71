using System.Windows.Controls;

namespace PluginGoogleCalendar.UI
{
    /// <summary>
    /// Interaction logic for CalendarDateButton.xaml
    /// </summary>
    public partial class CalendarDateButton : UserControl
    {
        public CalendarDateButton()
        {
            // No code-behind logic; all behaviour comes from the XAML.
            InitializeComponent();
        }
    }
}
