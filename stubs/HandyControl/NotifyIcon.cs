// Stand-in for HandyControl's NotifyIcon (HandyControl is not served by any registry here).
// It is H.NotifyIcon.Wpf's TaskbarIcon under HandyControl's XAML name, so the tray icon and its
// context menu work as MainWindow.xaml declares them.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    public class NotifyIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// The icon is created once the XAML has set it up rather than when its window loads, since
        /// a window started hidden in the tray never loads.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ForceCreate(false);
        }
    }
}
