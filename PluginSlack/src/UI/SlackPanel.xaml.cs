namespace PluginSlack.UI;

/// <summary>
/// The plugin's panel: the home page while signed out, the control page while signed in.
/// </summary>
public partial class SlackPanel
{
    public SlackPanel()
    {
        InitializeComponent();
    }
}
