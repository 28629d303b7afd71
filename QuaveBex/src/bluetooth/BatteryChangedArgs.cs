namespace QuaveBex.bluetooth;

/// <summary>
/// A Bluetooth light's battery report: the level from 0 to 100 and its charge state.
/// </summary>
public class BatteryChangedArgs(int batteryLevel, BatteryStatus batteryStatus) : EventArgs
{
    public int BatteryLevel { get; } = batteryLevel;
    public BatteryStatus BatteryStatus { get; } = batteryStatus;
}
