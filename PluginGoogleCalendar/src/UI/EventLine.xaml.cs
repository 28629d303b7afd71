/*
 * Code-behind that turns a click into the popup command of the bound EventViewModel, passing the
 * control itself as the command parameter.
 */
using PluginGoogleCalendar.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace PluginGoogleCalendar.UI
{
    /// <summary>
    /// Interaction logic for EventLine.xaml
    /// </summary>
    public partial class EventLine : UserControl
    {
        public EventLine()
        {
            InitializeComponent();
        }

        void OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is not EventViewModel eventViewModel)
            {
                return;
            }
            if (eventViewModel.OpenPopupCommand.CanExecute(this) == false)
            {
                return;
            }
            eventViewModel.OpenPopupCommand.Execute(this);
            // The event is marked handled only after the command ran, so it stops bubbling to
            // parent elements.
            e.Handled = true;
        }
    }
}
