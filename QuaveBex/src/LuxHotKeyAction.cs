namespace QuaveBex;

/// <summary>
/// The built-in hotkeys; LuxHotKeys stores each name as the hotkey's settings key.
/// </summary>
public enum LuxHotKeyAction
{
    SolidColorRed,
    SolidColorGreen,
    SolidColorBlue,
    SolidColorYellow,
    SolidColorCyan,
    SolidColorMagenta,
    SolidColorOn,
    SolidColorOff,
    OpenLuxafor
}
