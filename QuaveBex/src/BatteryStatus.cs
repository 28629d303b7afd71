namespace QuaveBex;

/// <summary>
/// The charge state a Bluetooth light or dongle reports with its battery level.
/// </summary>
public enum BatteryStatus
{
    Discharging,
    Charging,
    Full,
}
