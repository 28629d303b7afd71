using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media; // Color
using InTheHand.Bluetooth;
using LuxaforSharp;
using QuaveBex.utils;
using Serilog;

namespace QuaveBex.bluetooth;

/// <summary>
/// The Bluetooth lights: those picked by the user are kept in the config's known devices and
/// connected again at start. Commands go to every connected light.
/// </summary>
public class BluetoothManager
{
    // The standard GATT battery service and its level characteristic (0 to 100).
    private static readonly Guid BatteryService = new("0000180f-0000-1000-8000-00805f9b34fb");
    private static readonly Guid BatteryLevelCharacteristic = new("00002a19-0000-1000-8000-00805f9b34fb");

    // The light's command service and characteristic. The code names no value for them: these are
    // placeholders, like the code's other vendor values.
    private static readonly Guid LightService = new("6c757801-0000-4000-8000-000000000000");
    private static readonly Guid LightCharacteristic = new("6c757802-0000-4000-8000-000000000000");

    // First byte of each command written to the light: a placeholder layout, since the code names
    // no protocol for the light.
    private const byte CommandColor = 1;
    private const byte CommandBlink = 2;
    private const byte CommandWave = 3;
    private const byte CommandPattern = 4;

    private static readonly Lazy<BluetoothManager> LazyInstance = new(() => new BluetoothManager());

    public static BluetoothManager Instance => LazyInstance.Value;

    public event Action? DevicesChanged;
    public event EventHandler<BatteryChangedArgs>? BatteryChanged;

    public ObservableCollection<BluetoothLuxaforDevice> ConnectedDevices { get; } = [];
    public ObservableCollection<BluetoothLuxaforDevice> PendingDevices { get; } = [];

    /// <summary>
    /// A copy of the config's known devices; whoever changes one changes the other.
    /// </summary>
    public List<KnownDevicePair> KnownDevices { get; }

    private BluetoothManager()
    {
        KnownDevices = new List<KnownDevicePair>(ConfigManager.Instance.ConfigModel.Bluetooth.KnownDevices);
        foreach (KnownDevicePair known in KnownDevices)
        {
            _ = Reconnect(known.Id);
        }
    }

    private async Task Reconnect(string id)
    {
        BluetoothDevice? device = await BluetoothDevice.FromIdAsync(id);
        if (device != null)
        {
            await Connect(device);
        }
    }

    /// <summary>
    /// Lets the user pick a light, remembers it and connects it.
    /// </summary>
    public async void SelectDevice()
    {
        try
        {
            BluetoothDevice? device = await Bluetooth.RequestDeviceAsync(LightService);
            if (device == null) return;
            if (KnownDevices.All(k => k.Id != device.Id))
            {
                var known = new KnownDevicePair { Id = device.Id, Name = device.Name };
                KnownDevices.Add(known);
                ConfigManager.Instance.ConfigModel.Bluetooth.KnownDevices.Add(known);
                ConfigManager.Instance.SaveConfig();
            }
            await Connect(device);
        }
        catch (Exception e)
        {
            Log.Error(e, "Bluetooth device selection failed");
        }
    }

    private async Task Connect(BluetoothDevice device)
    {
        var item = new BluetoothLuxaforDevice(device);
        OnUiThread(() => PendingDevices.Add(item));
        try
        {
            await device.Gatt.ConnectAsync();
            item.Light = await device.Gatt.GetCharacteristicAsync(LightService, LightCharacteristic);
            device.GattServerDisconnected += (_, _) => OnUiThread(() => ConnectedDevices.Remove(item));
            OnUiThread(() => ConnectedDevices.Add(item));
            LuxLight.LightToDevice(affectBusyTag: false);

            GattCharacteristic? battery = await device.Gatt.GetCharacteristicAsync(BatteryService, BatteryLevelCharacteristic);
            if (battery != null)
            {
                battery.CharacteristicValueChanged += (_, value) => OnBatteryLevel(value);
                OnBatteryLevel(await battery.ReadValueAsync());
                await battery.StartNotificationsAsync();
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Bluetooth device {Name} failed to connect", device.Name);
        }
        finally
        {
            OnUiThread(() => PendingDevices.Remove(item));
        }
    }

    /// <summary>
    /// The lists are bound in the settings page, so they change on the UI thread; every change is
    /// reported through DevicesChanged.
    /// </summary>
    private void OnUiThread(Action change)
    {
        if (Application.Current != null)
        {
            Application.Current.Dispatcher.Invoke(change);
        }
        else
        {
            change();
        }
        DevicesChanged?.Invoke();
    }

    private void OnBatteryLevel(byte[] value)
    {
        if (value.Length == 0) return;
        int level = Math.Min((int)value[0], 100);
        BatteryChanged?.Invoke(this, new BatteryChangedArgs(level, level == 100 ? BatteryStatus.Full : BatteryStatus.Discharging));
    }

    public Task<bool> SetColor(Color color) => Send(CommandColor, color.R, color.G, color.B);

    public Task<bool> Blink(Color color, byte speed, byte times) =>
        Send(CommandBlink, color.R, color.G, color.B, speed, times);

    public Task<bool> Wave(WaveType waveType, Color color, byte speed, byte times) =>
        Send(CommandWave, (byte)waveType, color.R, color.G, color.B, speed, times);

    public Task<bool> PlayPattern(PatternType pattern, byte times) => Send(CommandPattern, (byte)pattern, times);

    /// <summary>
    /// Writes the command to every connected light; returns whether any took it.
    /// </summary>
    private async Task<bool> Send(params byte[] command)
    {
        var taken = false;
        foreach (BluetoothLuxaforDevice device in ConnectedDevices.ToList())
        {
            if (device.Light == null) continue;
            try
            {
                await device.Light.WriteValueWithoutResponseAsync(command).ConfigureAwait(false);
                taken = true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to write to Bluetooth device {Name}", device.BluetoothDevice.Name);
            }
        }
        return taken;
    }
}
