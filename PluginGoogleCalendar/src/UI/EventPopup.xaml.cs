using System.Windows;
using System.Windows.Controls.Primitives;

namespace PluginGoogleCalendar.UI
{
    /// <summary>
    /// Interaction logic for EventPopup.xaml
    /// </summary>
    public partial class EventPopup : Popup
    {
        public EventPopup()
        {
            // The popup's content and placement are defined entirely in XAML.
            InitializeComponent();
        }
    }
}
