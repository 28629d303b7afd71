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
            // UseShellExecute lets the OS open the page in the default browser; without it, .NET
            // Core tries to run the URL as an executable and throws.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example/microphone-mute-button/") { UseShellExecute = true });
        }

        public bool IsRunning { get; set; }
    }
}
