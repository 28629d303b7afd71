/*
 * Code-behind for a panel whose command logs an analytics event, then opens the product's store
 * page.
 */
namespace PluginMute.UI;

using CommunityToolkit.Mvvm.Input;
using QuaveBex.analytics;
using System.Diagnostics;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for MutePanel.xaml
/// </summary>
public partial class MutePanel : UserControl
{
    const string MuteStorePageUri = "https://store.example/product/mute-button/";

    public MutePanel()
    {
        this.InitializeComponent();
    }

    [RelayCommand]
    static void GoToWebsite()
    {
        AnalyticsClient.Instance.FireAndForgetSendEvent("/general/mute", "mute-goto-page", null);

        // UseShellExecute makes the operating system open the address with its default handler
        // rather than as an executable.
        Process.Start(new ProcessStartInfo(MuteStorePageUri) { UseShellExecute = true });
    }
}
