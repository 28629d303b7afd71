namespace QuaveBex.lux;

/// <summary>
/// The device status icon shown in the main window's status bar.
/// </summary>
public enum StatusIconType
{
    Ok,
    Waiting,
    Error,
}
