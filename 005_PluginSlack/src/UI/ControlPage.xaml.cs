namespace PluginSlack.UI;

public partial class ControlPage
{
    /// <summary>
    /// The code-behind only loads the XAML, which declares no content.
    /// </summary>
    public ControlPage()
    {
        InitializeComponent();
    }
}
