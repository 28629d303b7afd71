using QuaveBex.PluginContracts;

namespace QuaveBex;

/// <summary>
/// A loaded general plugin as listed on the General page and in the tray's Features menu.
/// </summary>
public class PluginViewItem
{
    public IPlugin Plugin { get; set; } = null!;

    public string Name => Plugin.Name;
}
