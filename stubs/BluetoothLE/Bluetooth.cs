// Stand-in for the Bluetooth LE library behind BluetoothDevice.Gatt (InTheHand.BluetoothLE, not
// served by any registry here). Only the members the host calls. The stand-in has no radio: a
// device request or look-up finds no device, so no device, GATT server or characteristic is ever
// made.
namespace InTheHand.Bluetooth
{
    public static class Bluetooth
    {
        /// <summary>Lets the user pick a device that offers one of the given services; null when
        /// none is picked.</summary>
        public static Task<BluetoothDevice?> RequestDeviceAsync(params Guid[] services) =>
            Task.FromResult<BluetoothDevice?>(null);
    }

    public class BluetoothDevice
    {
        private BluetoothDevice(string id, string name)
        {
            Id = id;
            Name = name;
            Gatt = new RemoteGattServer();
        }

        public string Id { get; }
        public string Name { get; }
        public RemoteGattServer Gatt { get; }

        public event EventHandler? GattServerDisconnected;

        /// <summary>A device seen before, by its id; null when it is not in range.</summary>
        public static Task<BluetoothDevice?> FromIdAsync(string id) => Task.FromResult<BluetoothDevice?>(null);
    }

    public class RemoteGattServer
    {
        internal RemoteGattServer()
        {
        }

        public Task ConnectAsync() => throw new InvalidOperationException("No Bluetooth LE radio");

        public void Disconnect()
        {
        }

        public Task<GattCharacteristic?> GetCharacteristicAsync(Guid service, Guid characteristic) =>
            throw new InvalidOperationException("No Bluetooth LE radio");
    }

    public class GattCharacteristic
    {
        private GattCharacteristic()
        {
        }

        public event EventHandler<byte[]>? CharacteristicValueChanged;

        public Task<byte[]> ReadValueAsync() => throw new InvalidOperationException("No Bluetooth LE radio");
        public Task WriteValueWithoutResponseAsync(byte[] value) => throw new InvalidOperationException("No Bluetooth LE radio");
        public Task StartNotificationsAsync() => throw new InvalidOperationException("No Bluetooth LE radio");
    }
}
