/*
 * Carries an immutable snapshot of device presence, Rssi, battery level and battery status as
 * event arguments, all set once by the constructor.
 */
using System;

namespace QuaveBex;

public class DongleDataChangedArgs : EventArgs
{
    public DongleDataChangedArgs(bool devicePresent, int rssi, int batteryLevel, BatteryStatus batteryStatus)
    {
        DevicePresent = devicePresent;
        Rssi = rssi;
        BatteryLevel = batteryLevel;
        BatteryStatus = batteryStatus;
    }

    public bool DevicePresent { get; }
    public int Rssi { get; }
    public int BatteryLevel { get; }
    public BatteryStatus BatteryStatus { get; }
}
