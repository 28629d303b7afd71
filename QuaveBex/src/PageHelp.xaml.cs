using System.Windows;
using QuaveBex.utils;

namespace QuaveBex;

/// <summary>
/// Shows the dongle's signal strength (MainWindow fills RssiPanel and RssiLabel) and lets the user
/// check for updates.
/// </summary>
public partial class PageHelp
{
    private readonly Updates.Updater _updater;

    public PageHelp(Updates.Updater updater)
    {
        _updater = updater;
        InitializeComponent();
    }

    private void CheckForUpdates_Click(object sender, RoutedEventArgs e) => _updater.CheckForUpdates(false).Forget();
}
