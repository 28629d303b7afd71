using InTheHand.Bluetooth;

namespace QuaveBex.bluetooth;

/// <summary>
/// A Bluetooth light and, once connected, the characteristic its commands are written to.
/// </summary>
public class BluetoothLuxaforDevice(BluetoothDevice bluetoothDevice)
{
    public BluetoothDevice BluetoothDevice { get; } = bluetoothDevice;
    internal GattCharacteristic? Light { get; set; }
}
