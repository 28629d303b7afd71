/*
 * Crash-report prompt that shows the event id, can open the log folder, and records the user's
 * answer in SendCrash before closing.
 */
using System.Diagnostics;
using System.Windows;

namespace QuaveBex.forms
{
    /// <summary>
    /// Asks whether to send the crash report; SendCrash holds the answer once the dialog closes.
    /// </summary>
    public partial class CrashReportWindow : Window
    {
        private readonly string _logDirectoryPath;

        /// <summary>
        /// Stays false if the window is closed without either button.
        /// </summary>
        public bool SendCrash { get; private set; }

        public CrashReportWindow(string logDirectoryPath, string eventId)
        {
            _logDirectoryPath = logDirectoryPath;
            InitializeComponent();
            EventIdText.Text = eventId;
        }

        private void OpenLogFolder_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell open the folder path; without it the path would be
            // started as a program.
            Process.Start(new ProcessStartInfo(_logDirectoryPath) { UseShellExecute = true });
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            SendCrash = true;
            Close();
        }

        private void DontSend_Click(object sender, RoutedEventArgs e)
        {
            SendCrash = false;
            Close();
        }
    }
}
