/*
 * Keeps the app's user settings in the current user's registry hive and exposes them as static
 * properties. Every getter and setter first calls CheckLoadSettings, which on first use reads all
 * stored values into the F-prefixed fields. Every setter then writes the whole set back through
 * SaveSettings, unless SavingDisabled is set. Hotkey state is loaded into HotKeysList by the
 * static constructor and written again on each save. Plugin settings live under their own subkeys
 * and are read or written as name/value collections, while StartWithWindows works on the per-user
 * Run key directly.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using QuaveBex.PluginContracts;
using Microsoft.Win32;

namespace QuaveBex;

internal static class LuxSettings
{
    private const string KEY_NAME_WINDOWS_STARTUP = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
    private const string KEY_NAME_APP = @"SOFTWARE\Ralvinix\Luxafor\Settings";
    private const string KEY_NAME_HOTKEYS = @"SOFTWARE\Ralvinix\Luxafor\Settings\Hotkeys";
    private const string KEY_NAME_PLUGINS = @"SOFTWARE\Ralvinix\Luxafor\Plugins";
    private const string KEY_NAME_NOTIFICATION_PLUGINS = @"SOFTWARE\Ralvinix\Luxafor\NotificationPlugins";

    private const string VAL_NAME_WINDOWS_STARTUP_APP = "Luxafor";
    private const string VAL_NAME_START_MINIMIZED = "StartMinimized";
    private const string VAL_NAME_WEBHOOK_ID = "OutgoingWebhookId";
    private const string VAL_NAME_WEBHOOK_URL = "OutgoingWebhookUrl";
    private const string VAL_NAME_IN_WEBHOOK_ENABLED = "IncomingWebhookEnabled";
    private const string VAL_NAME_IN_WEBHOOK_PORT = "IncomingWebhookPort";
    private const string VAL_NAME_IN_WEBHOOK_TOKEN = "IncomingWebhookToken";
    private const string VAL_NAME_CUSTOM_COLOR = "CustomColor";
    private const string VAL_NAME_SELECTED_COLOR = "SelectedColor";
    private const string VAL_NAME_BRIGHTNESS = "Brightness";
    private const string VAL_NAME_LAST_ACTIVE_PLUGIN = "LastActivePlugin";

    /// <summary>
    /// Fallbacks used by ReloadSettings when a stored colour is missing or does not parse.
    /// </summary>
    public static readonly Color DefaultCustomColor = Color.FromArgb(255, 255, 165, 0);
    public static readonly Color DefaultSelectedColor = Color.FromArgb(255, 0, 0, 0);
    /// <summary>
    /// Filled by the static constructor, so its entries already hold registry values before any
    /// other member of this class runs.
    /// </summary>
    public static LuxHotKeys HotKeysList;

    private static RegistryKey _rkRun;
    private static RegistryKey _rkApp;
    /// <summary>
    /// Set at the start of ReloadSettings, so the registry is read only once per process; later
    /// changes made to the key by other means are not picked up.
    /// </summary>
    private static bool Loaded;

    // Flag to disable saving settings
    public static bool SavingDisabled;

    /// <summary>
    /// Null means the Run key has not been checked yet; the StartWithWindows getter fills it once
    /// and then answers from this cache.
    /// </summary>
    private static bool? FRunWithWindows;
    private static bool? FStartMinimized;
    private static string FOutgoingWebhookCallerId = "";
    private static string FOutgoingWebhookUrl = "";
    /// <summary>
    /// These initial values survive ReloadSettings whenever the stored port or token is missing or
    /// empty.
    /// </summary>
    private static bool FIncomingWebhookEnabled = true;
    private static string FIncomingWebhookPort = "5383";
    private static string FIncomingWebhookToken = "luxafor";
    private static Color FCustomColor;
    private static Color FSelectedColor;
    private static double FBrightness;
    private static string FLastActivePlugin;

    /// <summary>
    /// Hotkeys are read here rather than in ReloadSettings, so they load even if no other setting
    /// is ever touched.
    /// </summary>
    static LuxSettings()
    {
        HotKeysList = new LuxHotKeys();
        LoadHotKeys();
    }

    /// <summary>
    /// A value of any registry type is turned into text with ToString; a missing value gives
    /// defaultVal.
    /// </summary>
    private static string ReadStringSetting(string valueName, string defaultVal = "")
    {
        InitAppKey();
        var value = _rkApp.GetValue(valueName);
        if (value == null) return defaultVal;
        try
        {
            return value.ToString();
        }
        catch
        {
            return defaultVal;
        }
    }

    /// <summary>
    /// The unboxing cast only works for a value stored as a DWORD, such as the ones SaveSettings
    /// writes. A string "1" or a QWORD throws and yields defaultVal, so a string "1" for
    /// StartMinimized would read as false.
    /// </summary>
    private static int ReadIntSetting(string valueName, int defaultVal = 0)
    {
        InitAppKey();
        var value = _rkApp.GetValue(valueName);
        if (value == null) return defaultVal;
        try
        {
            return (int)value;
        }
        catch
        {
            return defaultVal;
        }
    }

    /// <summary>
    /// Brightness is stored as invariant-culture text, so "0.75" reads back as 0.75 whatever the
    /// user's locale; text that does not parse gives defaultVal.
    /// </summary>
    private static double ReadDoubleSetting(string valueName, double defaultVal = 0)
    {
        InitAppKey();
        var value = _rkApp.GetValue(valueName);
        if (value == null) return defaultVal;
        var stringValue = value.ToString();
        try
        {
            return double.Parse(stringValue, CultureInfo.InvariantCulture);
        }
        catch
        {
            return defaultVal;
        }
    }

    /// <summary>
    /// Parses the text that Color.ToString wrote, e.g. "#FFFFA500" for DefaultCustomColor; text
    /// ColorConverter rejects throws and is replaced by defaultVal.
    /// </summary>
    private static Color ReadColorSetting(string valueName, Color defaultVal)
    {
        InitAppKey();
        var value = _rkApp.GetValue(valueName);
        if (value == null) return defaultVal;
        var stringValue = value.ToString();
        try
        {
            return (Color)ColorConverter.ConvertFromString(stringValue);
        }
        catch
        {
            return defaultVal;
        }
    }

    /// <summary>
    /// Loaded is set first, so the properties this method sets indirectly cannot trigger a second
    /// load.
    /// </summary>
    private static void ReloadSettings()
    {
        Loaded = true;

        FStartMinimized = ReadIntSetting(VAL_NAME_START_MINIMIZED) == 1;
        FOutgoingWebhookCallerId = ReadStringSetting(VAL_NAME_WEBHOOK_ID);
        FOutgoingWebhookUrl = ReadStringSetting(VAL_NAME_WEBHOOK_URL);
        // Defaults to 1, so a missing value leaves the incoming webhook enabled.
        FIncomingWebhookEnabled = ReadIntSetting(VAL_NAME_IN_WEBHOOK_ENABLED, 1) == 1;

        var inWebhookPort = ReadStringSetting(VAL_NAME_IN_WEBHOOK_PORT);
        // An empty string means no stored value, so the field keeps its initializer default.
        FIncomingWebhookPort = inWebhookPort == "" ? FIncomingWebhookPort : inWebhookPort;

        var inWebhookToken = ReadStringSetting(VAL_NAME_IN_WEBHOOK_TOKEN);
        FIncomingWebhookToken = inWebhookToken == "" ? FIncomingWebhookToken : inWebhookToken;

        //COLOR SETTINGS
        FCustomColor = ReadColorSetting(VAL_NAME_CUSTOM_COLOR, DefaultCustomColor);
        FSelectedColor = ReadColorSetting(VAL_NAME_SELECTED_COLOR, DefaultSelectedColor);

        // Half brightness is used when no value is stored or it does not parse.
        FBrightness = ReadDoubleSetting(VAL_NAME_BRIGHTNESS, 0.5);
        FLastActivePlugin = ReadStringSetting(VAL_NAME_LAST_ACTIVE_PLUGIN);
    }

    private static void InitAppKey()
    {
        // CreateSubKey opens the key for writing, or creates it if absent; the handle is cached
        // and kept for the life of the process.
        if (_rkApp == null) _rkApp = Registry.CurrentUser.CreateSubKey(KEY_NAME_APP);
    }

    /// <summary>
    /// Writes every field, not only the changed one. Setters call CheckLoadSettings before
    /// assigning, so the untouched fields hold loaded values rather than initializer defaults and
    /// do not overwrite what is stored.
    /// </summary>
    private static void SaveSettings()
    {
        if (SavingDisabled) return;
        InitAppKey();

        // Comparing with true maps a null FStartMinimized to 0.
        _rkApp.SetValue(VAL_NAME_START_MINIMIZED, FStartMinimized == true ? 1 : 0);
        _rkApp.SetValue(VAL_NAME_WEBHOOK_ID, FOutgoingWebhookCallerId);
        _rkApp.SetValue(VAL_NAME_WEBHOOK_URL, FOutgoingWebhookUrl);
        _rkApp.SetValue(VAL_NAME_IN_WEBHOOK_ENABLED, FIncomingWebhookEnabled ? 1 : 0);
        _rkApp.SetValue(VAL_NAME_IN_WEBHOOK_PORT, FIncomingWebhookPort);
        _rkApp.SetValue(VAL_NAME_IN_WEBHOOK_TOKEN, FIncomingWebhookToken);

        //COLOR SETTINGS
        _rkApp.SetValue(VAL_NAME_CUSTOM_COLOR, FCustomColor.ToString());
        _rkApp.SetValue(VAL_NAME_SELECTED_COLOR, FSelectedColor.ToString());
        _rkApp.SetValue(VAL_NAME_BRIGHTNESS, FBrightness.ToString(CultureInfo.InvariantCulture));
        // A null plugin name is skipped, so a previously stored name stays in the registry.
        if (FLastActivePlugin != null) _rkApp.SetValue(VAL_NAME_LAST_ACTIVE_PLUGIN, FLastActivePlugin);

        // Hotkeys are saved on every settings change as well.
        SaveHotKeys();
    }

    private static void CheckLoadSettings()
    {
        if (!Loaded) ReloadSettings();
    }

    //HOTKEYS
    private static void SaveHotKeys()
    {
        // Each hotkey is stored as two values named after its action, e.g. action X gives
        // "X.Enabled" (DWORD 1 or 0) and "X.Shortcut" (text).
        var rkHotkeys = Registry.CurrentUser.CreateSubKey(KEY_NAME_HOTKEYS);

        foreach (var hotkey in HotKeysList)
        {
            var hotKeyAction = hotkey.HotKeyAction + ".";
            var enabledKeyValue = 0;
            if (hotkey.Enabled) enabledKeyValue = 1;

            // Written as an int so that the (int) cast in LoadHotKeys and LoadHotKey reads it
            // back.
            rkHotkeys.SetValue(hotKeyAction + "Enabled", enabledKeyValue);
            rkHotkeys.SetValue(hotKeyAction + "Shortcut", hotkey.ShortcutText);
        }

        rkHotkeys.Close();
    }

    /// <summary>
    /// Only hotkeys already in HotKeysList are looked up; a missing Enabled value defaults to 1
    /// (enabled) and a missing Shortcut to empty text.
    /// </summary>
    private static void LoadHotKeys()
    {
        var rkHotkeys = Registry.CurrentUser.CreateSubKey(KEY_NAME_HOTKEYS);
        foreach (var hotkey in HotKeysList)
        {
            var hotkeyID = hotkey.HotKeyAction + ".";

            var enabledValue = rkHotkeys.GetValue(hotkeyID + "Enabled", 1); //Default 1

            hotkey.Enabled = (int)enabledValue == 1;
            var shortcutValue = rkHotkeys.GetValue(hotkeyID + "Shortcut", "");
            hotkey.ShortcutText = shortcutValue.ToString();
        }


        rkHotkeys.Close();
    }

    /// <summary>
    /// Reloads just the entries whose action text equals _id; if none match, the list is left as it
    /// was.
    /// </summary>
    public static void LoadHotKey(string _id)
    {
        var rkHotkeys = Registry.CurrentUser.CreateSubKey(KEY_NAME_HOTKEYS);

        foreach (var hotkey in HotKeysList)
        {
            if (hotkey.HotKeyAction.ToString() != _id) continue;
            var hotkeyID = hotkey.HotKeyAction + ".";

            var enabledValue = rkHotkeys.GetValue(hotkeyID + "Enabled", 1); //Default 1

            hotkey.Enabled = (int)enabledValue == 1;
            var shortcutValue = rkHotkeys.GetValue(hotkeyID + "Shortcut", "");
            hotkey.ShortcutText = shortcutValue.ToString();
        }

        rkHotkeys.Close();
    }

    public static PluginSettings ReadPluginSettings(string PluginName)
    {
        // CreateSubKey creates the plugin's subkey if absent, so a new plugin gets an empty
        // collection; ReadPluginSettingsFromKey closes the key.
        var rkPlugin = Registry.CurrentUser.CreateSubKey(KEY_NAME_PLUGINS + @"\" + PluginName);

        return ReadPluginSettingsFromKey(rkPlugin);
    }

    public static NotificationPluginSettings ReadNotificationPlugins()
    {
        // Reads the values stored directly on the notification parent key, not those of its per-ID
        // subkeys.
        var rkPlugin = Registry.CurrentUser.CreateSubKey(KEY_NAME_NOTIFICATION_PLUGINS);

        return ReadNotificationPluginSettingsFromKey(rkPlugin);
    }

    public static NotificationPluginSettings ReadNotificationPluginSettings(string ID)
    {
        var rkPlugin = Registry.CurrentUser.CreateSubKey(KEY_NAME_NOTIFICATION_PLUGINS + @"\" + ID);

        return ReadNotificationPluginSettingsFromKey(rkPlugin);
    }

    /// <summary>
    /// Copies the generic plugin settings into a NotificationPluginSettings; value names within one
    /// key are unique, so each is added once.
    /// </summary>
    public static NotificationPluginSettings ReadNotificationPluginSettingsFromKey(RegistryKey key)
    {
        var plugin = ReadPluginSettingsFromKey(key);
        var notificationPlugin = new NotificationPluginSettings();

        foreach (var keyValuePair in plugin)
        {
            notificationPlugin.Add(keyValuePair.Key, keyValuePair.Value);
        }

        return notificationPlugin;
    }

    /// <summary>
    /// Takes ownership of key and closes it. Only string and integer values are kept; multi-string
    /// and binary values are skipped.
    /// </summary>
    private static PluginSettings ReadPluginSettingsFromKey(RegistryKey key)
    {
        var plugin = new PluginSettings();
        foreach (var valueName in key.GetValueNames())
        {
            var value = key.GetValue(valueName);
            if (value is string || value is int || value is long || value is ulong)
            {
                plugin.Add(valueName, value);
            }
        }

        key.Close();
        return plugin;
    }

    public static void WriteNotificationPlugins(NotificationPluginSettings settings)
    {
        var rkPlugin = Registry.CurrentUser.CreateSubKey(KEY_NAME_NOTIFICATION_PLUGINS);
        SavePluginSettingsToKey(settings, rkPlugin);
    }

    public static void WriteNotificationPluginSettings(string ID, NotificationPluginSettings settings)
    {
        var rkPlugin = Registry.CurrentUser.CreateSubKey(KEY_NAME_NOTIFICATION_PLUGINS + @"\" + ID);
        SavePluginSettingsToKey(settings, rkPlugin);
    }

    public static void WritePluginSettings(string PluginName, PluginSettings settings)
    {
        var rkPlugin = Registry.CurrentUser.CreateSubKey(KEY_NAME_PLUGINS + @"\" + PluginName);
        SavePluginSettingsToKey(settings, rkPlugin);
    }

    /// <summary>
    /// Takes ownership of key and closes it after writing. Value names absent from settings stay in
    /// the registry untouched.
    /// </summary>
    private static void SavePluginSettingsToKey(PluginSettings settings, RegistryKey key)
    {
        foreach (var keyValuePair in settings)
        {
            //Delete entry if someone tries to save null-valued entry
            if (keyValuePair.Value == null)
            {
                try
                {
                    key.DeleteValue(keyValuePair.Key);
                }
                catch
                {
                    //ignored
                }

                continue;
            }

            // Values of any type not listed here or in the bool branch are not written.
            if (keyValuePair.Value is string || keyValuePair.Value is int || keyValuePair.Value is long ||
                keyValuePair.Value is ulong)
            {
                key.SetValue(keyValuePair.Key, keyValuePair.Value);
            }
            else if (keyValuePair.Value is bool)
            {
                var v = 0;
                if ((keyValuePair.Value as bool?) == true) v = 1;
                key.SetValue(keyValuePair.Key, v);
            }
        }

        key.Close();
    }

    public static bool StartWithWindows
    {
        get
        {
            // Opened writable on first use; the result stays null if the Run key does not exist,
            // and the getter then reports false.
            if (_rkRun == null)
                _rkRun = Registry.CurrentUser.OpenSubKey(KEY_NAME_WINDOWS_STARTUP, true);

            if (FRunWithWindows != null) return (bool)FRunWithWindows;

            FRunWithWindows = _rkRun?.GetValue(VAL_NAME_WINDOWS_STARTUP_APP) != null;
            return (bool)FRunWithWindows;
        }
        set
        {
            if (_rkRun == null)
                _rkRun = Registry.CurrentUser.OpenSubKey(KEY_NAME_WINDOWS_STARTUP, true);

            // If the Run key cannot be opened, nothing changes, not even the cached
            // FRunWithWindows.
            if (_rkRun == null) return;

            FRunWithWindows = value;
            if (!value)
            {
                // The false argument makes removing an absent value a no-op instead of an
                // exception.
                _rkRun.DeleteValue(VAL_NAME_WINDOWS_STARTUP_APP, false);
                return;
            }

            // The entry points at the executable in the app's base directory.
            var path = System.AppContext.BaseDirectory + "QuaveBex.exe";
            _rkRun.SetValue(VAL_NAME_WINDOWS_STARTUP_APP, path);
        }
    }

    /// <summary>
    /// Each settings property below follows the same pattern: load once, then on set replace the
    /// field and save every setting.
    /// </summary>
    public static bool StartMinimized
    {
        get
        {
            CheckLoadSettings();
            // GetValueOrDefault turns null into false.
            return FStartMinimized.GetValueOrDefault();
        }
        set
        {
            CheckLoadSettings();
            FStartMinimized = value;
            SaveSettings();
        }
    }

    public static string OutgoingWebhookCallerId
    {
        get
        {
            CheckLoadSettings();
            return FOutgoingWebhookCallerId;
        }
        set
        {
            CheckLoadSettings();
            FOutgoingWebhookCallerId = value;
            SaveSettings();
        }
    }

    public static string OutgoingWebhookUrl
    {
        get
        {
            CheckLoadSettings();
            return FOutgoingWebhookUrl;
        }
        set
        {
            CheckLoadSettings();
            FOutgoingWebhookUrl = value;
            SaveSettings();
        }
    }

    public static string IncomingWebhookPort
    {
        get
        {
            CheckLoadSettings();
            return FIncomingWebhookPort;
        }
        set
        {
            CheckLoadSettings();
            FIncomingWebhookPort = value;
            SaveSettings();
        }
    }

    public static string IncomingWebhookToken
    {
        get
        {
            CheckLoadSettings();
            return FIncomingWebhookToken;
        }
        set
        {
            CheckLoadSettings();
            FIncomingWebhookToken = value;
            SaveSettings();
        }
    }

    public static bool IncomingWebhookEnabled
    {
        get
        {
            CheckLoadSettings();
            return FIncomingWebhookEnabled;
        }
        set
        {
            CheckLoadSettings();
            FIncomingWebhookEnabled = value;
            SaveSettings();
        }
    }

    public static Color CustomColor
    {
        get
        {
            CheckLoadSettings();
            return FCustomColor;
        }
        set
        {
            CheckLoadSettings();
            FCustomColor = value;
            SaveSettings();
        }
    }

    public static Color SelectedColor
    {
        get
        {
            CheckLoadSettings();
            return FSelectedColor;
        }
        set
        {
            CheckLoadSettings();
            FSelectedColor = value;
            SaveSettings();
        }
    }

    public static double Brightness
    {
        get
        {
            CheckLoadSettings();
            return FBrightness;
        }
        set
        {
            CheckLoadSettings();
            FBrightness = value;
            SaveSettings();
        }
    }

    public static string LastActivePlugin
    {
        get
        {
            CheckLoadSettings();
            return FLastActivePlugin;
        }
        set
        {
            CheckLoadSettings();
            // Setting null keeps the old stored name, because SaveSettings skips a null
            // FLastActivePlugin.
            FLastActivePlugin = value;
            SaveSettings();
        }
    }
}
