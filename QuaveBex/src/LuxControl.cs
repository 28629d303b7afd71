/*
 * Fans each colour, pattern, blink and wave command out to every USB light from the last scan, the
 * Bluetooth manager, the Signal adapter once it exists and its control is enabled in config, and
 * the BusyTag adapter, starting all sends together and combining their results. Scan keeps
 * ConnectedDevices in step with the DeviceList, subscribing to a light's events when it appears
 * and unsubscribing when it goes, and the handlers re-raise them as this class's events. Every
 * send goes through Send, which turns an exception into false, and the pattern commands clear
 * IsPlayingPattern through Taken when no device took them.
 */
using System.Threading;
using System.Windows.Media; // Color
using BusyTag.Lib.Util;
using LuxaforSharp;
using QuaveBex.bluetooth;
using QuaveBex.BusyTagBridge;
using QuaveBex.BusyTagBridge.Helpers;
using QuaveBex.Devices.SignalBridge;
using QuaveBex.utils;
using Serilog;

namespace QuaveBex;

/// <summary>
/// Sends colours and patterns to every kind of connected device: the USB lights, the Bluetooth
/// lights, the Signal devices while Signal control is on, and the BusyTag where the caller asks
/// for it. Each command returns whether any device took it.
/// </summary>
public class LuxControl
{
    public static LuxControl Instance { get; } = new();

    private readonly DeviceList _deviceList = new();
    private readonly BusyTagPatternUpdater _busyTagPatternUpdater = new();
    /// <summary>
    /// UTC deadline before which pattern-ended reports are dropped; MinValue means none are
    /// dropped.
    /// </summary>
    private DateTime _ignorePatternEndedUntil = DateTime.MinValue;
    /// <summary>
    /// Last mute state reported by any USB light, returned by GetCachedMuteButtonDown.
    /// </summary>
    private bool _muteButtonDown;

    public event Action? DeviceChanged;
    public event Action? DeviceDisconnected;
    public event Action? PatternEnded;
    public event Action? MuteRead;
    public event EventHandler<DongleDataChangedArgs>? DongleDataChanged;

    /// <summary>
    /// The USB lights found by the last scan.
    /// </summary>
    public List<IDevice> ConnectedDevices { get; private set; } = [];

    /// <summary>
    /// Cleared here when a light reports a pattern end outside the ignore window, or when no device
    /// took a pattern.
    /// </summary>
    public bool IsPlayingPattern { get; set; }

    /// <summary>
    /// Null until the SignalAdapter has been created, so early calls skip Signal without waiting
    /// for it.
    /// </summary>
    private static SignalAdapter? Signal =>
        SignalAdapter.InstanceAsync.IsCompletedSuccessfully ? SignalAdapter.InstanceAsync.Result : null;

    /// <summary>
    /// Scans the USB lights, raising DeviceChanged when the set changed and sending the current
    /// light when lights were added, and lets the BusyTag adapter look for its tag.
    /// </summary>
    public void Scan()
    {
        BusyTagAdapter.Instance.Scan();
        _deviceList.Scan();
        List<IDevice> found = _deviceList.ToList();
        // SequenceEqual compares order too, so the same lights in a new order still count as a
        // change: nothing is subscribed or unsubscribed, but DeviceChanged fires.
        if (found.SequenceEqual(ConnectedDevices)) return;
        // Worked out before ConnectedDevices is replaced, since after that the difference would be
        // empty.
        bool added = found.Except(ConnectedDevices).Any();
        foreach (IDevice device in found.Except(ConnectedDevices))
        {
            device.PatternEnded += OnDevicePatternEnded;
            device.MuteButtonChanged += OnMuteButtonChanged;
            device.DongleReportRead += OnDongleReport;
            device.Disconnected += OnDeviceDisconnected;
        }
        // Lights that went away are unsubscribed so their late events no longer reach this
        // instance.
        foreach (IDevice device in ConnectedDevices.Except(found))
        {
            device.PatternEnded -= OnDevicePatternEnded;
            device.MuteButtonChanged -= OnMuteButtonChanged;
            device.DongleReportRead -= OnDongleReport;
            device.Disconnected -= OnDeviceDisconnected;
        }
        ConnectedDevices = found;
        DeviceChanged?.Invoke();
        if (added)
        {
            // A light found after the colour was set gets the current light.
            LuxLight.LightToDevice(affectBusyTag: false);
        }
    }

    private void OnDevicePatternEnded(object? sender, EventArgs e)
    {
        if (DateTime.UtcNow < _ignorePatternEndedUntil) return;
        IsPlayingPattern = false;
        PatternEnded?.Invoke();
    }

    private void OnMuteButtonChanged(object? sender, bool down)
    {
        _muteButtonDown = down;
        MuteRead?.Invoke();
    }

    private void OnDongleReport(object? sender, DongleReport report)
    {
        // Full is checked first, so a report with both Full and Charging set counts as Full.
        BatteryStatus status = report.Full ? BatteryStatus.Full
            : report.Charging ? BatteryStatus.Charging
            : BatteryStatus.Discharging;
        DongleDataChanged?.Invoke(this,
            new DongleDataChangedArgs(report.DevicePresent, report.Rssi, report.BatteryLevel, status));
    }

    private void OnDeviceDisconnected(object? sender, EventArgs e)
    {
        DeviceDisconnected?.Invoke();
    }

    /// <summary>
    /// True for every device kind the status bar counts.
    /// </summary>
    public bool DeviceFound() => ConnectedDevices.Count > 0 || HasPureBluetooth() || HasBusyTag() || HasSignal();

    /// <summary>
    /// Counts Bluetooth dongles among the USB lights, while HasPureBluetooth counts the devices
    /// held by the Bluetooth manager.
    /// </summary>
    public bool HasBluetooth() => ConnectedDevices.Any(d => d.Kind == DeviceKind.BluetoothDongle);

    public bool HasPureBluetooth() => BluetoothManager.Instance.ConnectedDevices.Count > 0;

    public bool HasColorblind() => ConnectedDevices.Any(d => d.Kind == DeviceKind.Colorblind);

    public bool HasMute() => ConnectedDevices.Any(d => d.Kind == DeviceKind.MuteButton);

    public bool HasBusyTag() => BusyTagAdapter.Instance.Device.IsSome;

    public bool HasSignal() => Signal?.Devices.Exists(d => d.Connected) ?? false;

    public bool GetCachedMuteButtonDown() => _muteButtonDown;

    /// <summary>
    /// Pattern-ended reports arriving within the next ms milliseconds are dropped.
    /// </summary>
    public void IgnoreAllPatternEndedSignals(int ms)
    {
        // Example: called at time t with ms = 500, reports arriving before t + 500 ms are dropped;
        // a later call replaces the deadline.
        _ignorePatternEndedUntil = DateTime.UtcNow.AddMilliseconds(ms);
    }

    public void SetColor(LedTarget target, Color color, bool affectBusyTag)
    {
        // The result is discarded; Send already turns each device's failure into false.
        _ = SetColorTask(target, color, affectBusyTag);
    }

    public async Task<bool> SetColorTask(LedTarget target, Color color, bool affectBusyTag)
    {
        // ToList runs each Send at once, so all USB lights are sent to together and Task.WhenAll
        // below waits for them all.
        List<Task<bool>> sends = ConnectedDevices
            .Select(d => Send(() => d.SetColor(target, color.R, color.G, color.B))).ToList();
        sends.Add(Send(() => BluetoothManager.Instance.SetColor(color)));
        // Signal gets the colour only after its adapter exists and the config turns Signal control
        // on.
        if (Signal is { } signal && ConfigManager.Instance.ConfigModel.Signal.ControlEnabled)
        {
            sends.Add(Send(() => signal.SetColor(color)));
        }
        if (affectBusyTag)
        {
            sends.Add(SetBusyTagColorTask(color));
        }
        // True when at least one device took the colour; unlike the pattern methods,
        // IsPlayingPattern is left as it is.
        return (await Task.WhenAll(sends)).Any(taken => taken);
    }

    public Task<bool> SetBusyTagColorTask(Color color) => Send(() => BusyTagAdapter.Instance.SetColor(color));

    public async Task<bool> PlayPatternTask(PatternType pattern, byte times)
    {
        List<Task<bool>> sends = ConnectedDevices.Select(d => Send(() => d.CarryOutPattern(pattern, times))).ToList();
        sends.Add(Send(() => BluetoothManager.Instance.PlayPattern(pattern, times)));
        List<PatternLine>? lines = BusyTagPatterns.GetPatternByPatternType(pattern)?.PatternLines;
        // For Random1 to Random5 with no fixed BusyTag lines, a random pattern is built from the
        // brightened last solid colour.
        if (lines == null && pattern is >= PatternType.Random1 and <= PatternType.Random5)
        {
            lines = BusyTagPatterns.GetRandomPattern(ToHex(LuxLight.BrightenColor(LuxLight.LastColorSolid)));
        }
        // The repeat counts multiply: a BusyTag repeat count of 3 played with times = 2 repeats 6
        // times; null lines give false.
        sends.Add(PlayOnBusyTag(lines, BusyTagPatterns.GetRepeatCountByPatternType(pattern) * times));
        return Taken(await Task.WhenAll(sends));
    }

    public async Task<bool> PlayBlinkTask(Color color, byte speed, byte times, bool busyTagFlashes)
    {
        List<Task<bool>> sends = ConnectedDevices
            .Select(d => Send(() => d.Blink(LedTarget.All, color.R, color.G, color.B, speed, times))).ToList();
        sends.Add(Send(() => BluetoothManager.Instance.Blink(color, speed, times)));
        // With busyTagFlashes a flash pattern is built from the exact colour and speed; otherwise
        // a stored flash pattern matched to the colour is used, which may be null.
        List<PatternLine>? lines = busyTagFlashes
            ? BusyTagPatterns.GenerateFlashPattern(ToHex(color), speed)
            : BusyTagPatterns.GetFlashPatternByColor(color)?.PatternLines;
        sends.Add(PlayOnBusyTag(lines, times));
        return Taken(await Task.WhenAll(sends));
    }

    public async Task<bool> PlayWaveTask(WaveType waveType, Color color, byte speed, byte times)
    {
        List<Task<bool>> sends = ConnectedDevices
            .Select(d => Send(() => d.Wave(waveType, color.R, color.G, color.B, speed, times))).ToList();
        sends.Add(Send(() => BluetoothManager.Instance.Wave(waveType, color, speed, times)));
        sends.Add(PlayOnBusyTag(BusyTagPatterns.GetWavePatternByColor(color)?.PatternLines, times));
        return Taken(await Task.WhenAll(sends));
    }

    public void ChangeDesktimeEnabled(bool enabled, bool persist)
    {
        foreach (IDevice device in ConnectedDevices)
        {
            // Each light is sent to on its own and the results are dropped.
            _ = Send(() => device.SetDesktimeMode(enabled, persist));
        }
    }

    /// <summary>
    /// Queues the pattern on an initialized BusyTag; false when there is no tag or no pattern.
    /// </summary>
    private Task<bool> PlayOnBusyTag(List<PatternLine>? lines, int repeatCount)
    {
        BusyTagAdapter adapter = BusyTagAdapter.Instance;
        // Missing lines, a tag still being prepared or a firmware update in progress give false
        // without touching the tag.
        if (lines == null || !adapter.DeviceInitialized || adapter.UpdatingDevice) return Task.FromResult(false);
        // The None branch covers a tag dropped after the checks above and gives false.
        return Send(() => adapter.Device.MatchAsync(
            async device =>
            {
                // The pattern is given CancellationToken.None, so it is not cancelled through this
                // call.
                await _busyTagPatternUpdater.UpdatePattern(device, lines, repeatCount, CancellationToken.None);
                return true;
            },
            () => Task.FromResult(false)));
    }

    /// <summary>
    /// A pattern no device took will never report its end, so it stops counting as playing.
    /// </summary>
    private bool Taken(bool[] results)
    {
        if (results.Any(taken => taken)) return true;
        IsPlayingPattern = false;
        return false;
    }

    private static async Task<bool> Send(Func<Task<bool>> send)
    {
        try
        {
            return await send();
        }
        catch (Exception e)
        {
            // Logged and turned into false, so one failing device never fails the combined
            // command.
            Log.Error(e, "Failed to send to a device");
            return false;
        }
    }

    /// <summary>
    /// Example: R = 255, G = 128, B = 0 gives FF8000, with no leading hash sign.
    /// </summary>
    private static string ToHex(Color color) => $"{color.R:X2}{color.G:X2}{color.B:X2}";
}
