using System.Windows;
using System.Windows.Controls;

namespace QuaveBex;

/// <summary>
/// Lists Solid color, Colorblind and the loaded plugins; the chosen entry is the active one and
/// its pane, or the plugin's own GUI, is shown.
/// </summary>
public partial class PageGeneral : UserControl
{
    private object? _activePlugin;

    public PluginsList Plugins { get; } = new();

    public PageGeneral()
    {
        InitializeComponent();
        ccPlugins.Collection = Plugins;
        // A plugin that activates itself ("Activate") lands here as if it was chosen in the list.
        Plugins.ActivePluginChanged += OnPluginsActivePluginChanged;
    }

    /// <summary>
    /// Loads the plugins, restores the lights from the settings and re-activates the last active
    /// entry (Solid color when there is none).
    /// </summary>
    public void LoadPlugins()
    {
        Plugins.LoadPlugins();
        PaneColor.RestoreLightsFromSettings();

        var last = LuxSettings.LastActivePlugin;
        if (last == liColorblindColor.Name)
        {
            ActivePlugin = liColorblindColor;
        }
        else
        {
            ActivePlugin = (object?)Plugins.GetPluginByName(last) ?? liSolidColor;
        }
    }

    /// <summary>
    /// Null (a colour set from the tray or a hotkey), an EmulatedIPlugin or a PluginViewItem.
    /// The tray's own EmulatedIPlugin entries are matched by name.
    /// </summary>
    public object? ActivePlugin
    {
        get => _activePlugin;
        set
        {
            if (value is EmulatedIPlugin emulated)
            {
                value = emulated.Name == liColorblindColor.Name ? liColorblindColor : liSolidColor;
            }

            _activePlugin = value;
            Plugins.ActivePlugin = value as PluginViewItem;
            if (value == liSolidColor || value == liColorblindColor)
            {
                // The light leaves a plug-in's colour for the pane's own selection.
                LuxLight.RestoreSolidColorToDevice();
            }
            lstFeatures.SelectedItem = value;

            PaneColor.Visibility = value is PluginViewItem || value == liColorblindColor ? Visibility.Collapsed : Visibility.Visible;
            PaneColorblind.Visibility = value == liColorblindColor ? Visibility.Visible : Visibility.Collapsed;
            PluginContent.Content = (value as PluginViewItem)?.Plugin.Gui();

            if (value is PluginViewItem item)
            {
                LuxSettings.LastActivePlugin = item.Name;
            }
            else if (value is EmulatedIPlugin entry)
            {
                LuxSettings.LastActivePlugin = entry.Name;
            }
        }
    }

    private void lstFeatures_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (lstFeatures.SelectedItem != null && lstFeatures.SelectedItem != _activePlugin)
        {
            ActivePlugin = lstFeatures.SelectedItem;
        }
    }

    private void OnPluginsActivePluginChanged(object? sender, EventArgs e)
    {
        if (Plugins.ActivePlugin != null && Plugins.ActivePlugin != _activePlugin)
        {
            ActivePlugin = Plugins.ActivePlugin;
        }
    }
}
