namespace PluginSlack.UI;

public partial class HomePage
{
    /// <summary>
    /// The code-behind only loads the XAML.
    /// </summary>
    public HomePage()
    {
        InitializeComponent();
    }
}
