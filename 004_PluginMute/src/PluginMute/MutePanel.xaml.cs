using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PluginMute
{
    /// <summary>
    /// Interaction logic for MutePanel.xaml
    /// </summary>
    public partial class MutePanel : UserControl
    {
        public MutePanel()
        {
            InitializeComponent();
        }

        public static readonly RoutedUICommand GoToWebsiteCommand = new RoutedUICommand();

        private void GoToWebsiteCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always enabled, so bound controls are never greyed out.
            e.CanExecute = true;
        }

        private void GoToWebsiteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // UseShellExecute defaults to true on .NET Framework, so the default browser opens the
            // page.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example/microphone-mute-button/"));
        }

        public bool IsRunning { get; set; }
    }
}
