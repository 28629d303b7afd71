namespace PluginSlack.UI;

public partial class HomePage
{
    /// <summary>
    /// The code-behind only loads the XAML, which declares no content.
    /// </summary>
    public HomePage()
    {
        InitializeComponent();
    }
}
