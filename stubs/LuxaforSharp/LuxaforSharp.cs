// Stand-in for LuxaforSharp, the USB light library (not served by any registry here). Only the
// members the host calls: the enums it names and a device list whose scan finds no device, since
// this stand-in has no driver for the lights. It declares no Color type: LuxLight.cs imports it
// beside System.Windows.Media.
using System.Collections;

namespace LuxaforSharp
{
    public enum LedTarget : byte
    {
        All,
    }

    public enum PatternType : byte
    {
        TrafficLights,
        Random1,
        Random2,
        Random3,
        Random4,
        Random5,
        Police,
        Rainbow,
    }

    public enum WaveType : byte
    {
        Sine,
        Triangle,
    }

    /// <summary>What kind of USB light a device is.</summary>
    public enum DeviceKind
    {
        Flag,
        Colorblind,
        MuteButton,
        BluetoothDongle,
    }

    /// <summary>A status report of a Bluetooth dongle and the light paired with it.</summary>
    public class DongleReport : EventArgs
    {
        public bool DevicePresent { get; init; }
        public int Rssi { get; init; }
        public int BatteryLevel { get; init; }
        public bool Charging { get; init; }
        public bool Full { get; init; }
    }

    /// <summary>A connected USB light. Every command returns whether the device took it.</summary>
    public interface IDevice
    {
        DeviceKind Kind { get; }

        event EventHandler? PatternEnded;
        event EventHandler<bool>? MuteButtonChanged;
        event EventHandler<DongleReport>? DongleReportRead;
        event EventHandler? Disconnected;

        Task<bool> SetColor(LedTarget target, byte red, byte green, byte blue);
        Task<bool> Blink(LedTarget target, byte red, byte green, byte blue, byte speed, byte repeat);
        Task<bool> Wave(WaveType waveType, byte red, byte green, byte blue, byte speed, byte repeat);
        Task<bool> CarryOutPattern(PatternType pattern, byte repeat);
        Task<bool> SetDesktimeMode(bool enabled, bool persist);
    }

    /// <summary>The connected lights as of the last Scan. The stand-in has no USB driver, so a
    /// scan finds no device.</summary>
    public class DeviceList : IEnumerable<IDevice>
    {
        private readonly List<IDevice> _devices = [];

        /// <summary>Refreshes the list; a device still connected keeps its object.</summary>
        public void Scan()
        {
            _devices.Clear();
        }

        public IEnumerator<IDevice> GetEnumerator() => _devices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
