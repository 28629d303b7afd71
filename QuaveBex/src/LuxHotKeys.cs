/*
 * Builds the list of global hotkey entries, one per fixed action, plus any that plugins add
 * through AddCustomAction. Each color handler sets a presence color on the main window's general
 * page and then clears that page's ActivePlugin. Setting Enabled inside an initializer registers
 * nothing yet, because Action and Shortcut are still null at that point. An entry gets a live
 * HotKey only once a shortcut is assigned later, for example through its ShortcutText setter.
 */
using QuaveBex.PluginContracts;
using System;
using System.Collections.ObjectModel;

namespace QuaveBex;

public class LuxHotKeys : ObservableCollection<LuxHotKey>
{
    public LuxHotKeys()
    {

        // Title is what is shown to the user, and HotKeyAction is the enum name used as the
        // entry's key.
        Add(new LuxHotKey
        {
            Title = "Solid Color Red",
            HotKeyAction = LuxHotKeyAction.SolidColorRed.ToString(),
            Enabled = true,
            Action = OnSetColorRed
        });
        Add(new LuxHotKey
        {
            Title = "Solid Color Green",
            HotKeyAction = LuxHotKeyAction.SolidColorGreen.ToString(),
            Enabled = true,
            Action = OnSetColorGreen
        });
        Add(new LuxHotKey
        {
            Title = "Solid Color Blue",
            HotKeyAction = LuxHotKeyAction.SolidColorBlue.ToString(),
            Enabled = true,
            Action = OnSetColorBlue
        });
        Add(new LuxHotKey
        {
            Title = "Solid Color Yellow",
            HotKeyAction = LuxHotKeyAction.SolidColorYellow.ToString(),
            Enabled = true,
            Action = OnSetColorYellow
        });
        Add(new LuxHotKey
        {
            Title = "Solid Color Cyan",
            HotKeyAction = LuxHotKeyAction.SolidColorCyan.ToString(),
            Enabled = true,
            Action = OnSetColorCyan
        });
        Add(new LuxHotKey
        {
            Title = "Solid Color Magenta",
            HotKeyAction = LuxHotKeyAction.SolidColorMagenta.ToString(),
            Enabled = true,
            Action = OnSetColorMagenta
        });
        Add(new LuxHotKey
        {
            Title = "Solid Color On",
            HotKeyAction = LuxHotKeyAction.SolidColorOn.ToString(),
            Enabled = true,
            Action = OnSetColorOn
        });
        Add(new LuxHotKey
        {
            Title = "Solid Color Off",
            HotKeyAction = LuxHotKeyAction.SolidColorOff.ToString(),
            Enabled = true,
            Action = OnSetColorOff
        });
        Add(new LuxHotKey
        {
            Title = "Open Luxafor",
            HotKeyAction = LuxHotKeyAction.OpenLuxafor.ToString(),
            Enabled = true,
            Action = OnShowForm
        });

    }

    /// <summary>
    /// The new entry's handler ignores the HotKey it receives and forwards the press to the
    /// plugin's callback.
    /// </summary>
    public void AddCustomAction(string _title, string _id, EventHandler callback)
    {
        Add(new LuxHotKey
        {
            Title = _title,
            HotKeyAction = _id,
            Enabled = true,
            Action = (hotKey)  =>
            {
                // The sender is null, and the event args carry the title, the id and the callback
                // itself, so the plugin can tell which of its shortcuts fired.
                callback.Invoke(null, new RegisterShortcutEventArgs(_title,_id,callback));
            }
        });
        // This runs only after the entry has been added, so the entry is already in this
        // collection when the settings for _id are loaded.
        LuxSettings.LoadHotKey(_id);
    }

    private void OnSetColorRed(HotKey hotKey)
    {
        // SetCurrentPresence takes the converted color rather than a WPF Color, so each handler
        // converts with ColorUtilities.ToMauiColor first.
        App.mainForm.PageGeneral.PaneColor.SetCurrentPresence(ColorUtilities.ToMauiColor(System.Windows.Media.Colors.Red));
        App.mainForm.PageGeneral.ActivePlugin = null;
    }

    private void OnSetColorGreen(HotKey hotKey)
    {
        // Colors.Lime is the full-intensity green (0,255,0); WPF's Colors.Green is only (0,128,0).
        App.mainForm.PageGeneral.PaneColor.SetCurrentPresence(ColorUtilities.ToMauiColor(System.Windows.Media.Colors.Lime));
        App.mainForm.PageGeneral.ActivePlugin = null;
    }

    private void OnSetColorBlue(HotKey hotKey)
    {
        App.mainForm.PageGeneral.PaneColor.SetCurrentPresence(ColorUtilities.ToMauiColor(System.Windows.Media.Colors.Blue));
        App.mainForm.PageGeneral.ActivePlugin = null;
    }

    private void OnSetColorYellow(HotKey hotKey)
    {
        App.mainForm.PageGeneral.PaneColor.SetCurrentPresence(ColorUtilities.ToMauiColor(System.Windows.Media.Colors.Yellow));
        App.mainForm.PageGeneral.ActivePlugin = null;
    }

    private void OnSetColorCyan(HotKey hotKey)
    {
        App.mainForm.PageGeneral.PaneColor.SetCurrentPresence(ColorUtilities.ToMauiColor(System.Windows.Media.Colors.Cyan));
        App.mainForm.PageGeneral.ActivePlugin = null;
    }

    private void OnSetColorMagenta(HotKey hotKey)
    {
        App.mainForm.PageGeneral.PaneColor.SetCurrentPresence(ColorUtilities.ToMauiColor(System.Windows.Media.Colors.Magenta));
        App.mainForm.PageGeneral.ActivePlugin = null;
    }

    private void OnSetColorCustom(HotKey hotKey)
    {
        LuxLight.SetSolidColor(LuxCustomColorMediator.CustomColor);
        App.mainForm.PageGeneral.ActivePlugin = null;
    }

    private void OnSetColorOn(HotKey hotKey)
    {
        // "On" is shown as white, and "Off" below as black.
        App.mainForm.PageGeneral.PaneColor.SetCurrentPresence(ColorUtilities.ToMauiColor(System.Windows.Media.Colors.White));
        App.mainForm.PageGeneral.ActivePlugin = null;
    }

    private void OnSetColorOff(HotKey hotKey)
    {
        App.mainForm.PageGeneral.PaneColor.SetCurrentPresence(ColorUtilities.ToMauiColor(System.Windows.Media.Colors.Black));
        App.mainForm.PageGeneral.ActivePlugin = null;
    }

    /// <summary>
    /// Show makes a hidden window visible, and Activate then brings it to the foreground. Neither
    /// call changes the light.
    /// </summary>
    private void OnShowForm(HotKey hotKey)
    {
        App.mainForm.Show();
        App.mainForm.Activate();
    }
}
