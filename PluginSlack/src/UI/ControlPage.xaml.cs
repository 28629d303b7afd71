namespace PluginSlack.UI;

public partial class ControlPage
{
    /// <summary>
    /// The code-behind only loads the XAML.
    /// </summary>
    public ControlPage()
    {
        InitializeComponent();
    }
}
