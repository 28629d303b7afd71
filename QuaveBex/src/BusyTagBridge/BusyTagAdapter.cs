using System.Threading;
using System.Windows.Media; // Color
using BusyTag.Lib;
using CommunityToolkit.Mvvm.Messaging;
using LanguageExt;
using QuaveBex.BusyTagBridge.Helpers;
using QuaveBex.BusyTagBridge.Messages;
using Serilog;

namespace QuaveBex.BusyTagBridge;

/// <summary>
/// The one BusyTag the program drives. Each scan looks for a tag while none is connected and drops
/// one that went away; a new tag is checked for a firmware update and prepared before it counts as
/// initialized.
/// </summary>
public class BusyTagAdapter : IRecipient<UpdateStateMessage>
{
    public static BusyTagAdapter Instance { get; } = new();

    private readonly BusyTagManager _manager = new();
    private readonly DeviceStateManager _deviceStateManager;
    private CancellationTokenSource _deviceCancellation = new();
    private bool _scanning;

    /// <summary>
    /// A tag the user disconnected is not taken again until it has been unplugged.
    /// </summary>
    private string? _userDisconnectedPort;

    private BusyTagAdapter()
    {
        _deviceStateManager = new DeviceStateManager(this);
        WeakReferenceMessenger.Default.Register(this);
    }

    public event Action? DeviceChanged;

    public Option<BusyTagDevice> Device { get; private set; } = Option<BusyTagDevice>.None;
    public bool DeviceInitialized { get; private set; }
    public bool UpdatingDevice { get; private set; }
    public string CurrentPort => Device.Match(d => d.PortName, "");
    public string FirmwareVersion => Device.Match(d => d.FirmwareVersion, "");

    private BusyTagDevice? Current => Device.MatchUnsafe(d => d, () => null);

    public void Receive(UpdateStateMessage message)
    {
        UpdatingDevice = message.Value;
        DeviceChanged?.Invoke();
    }

    /// <summary>
    /// Called on every device scan (LuxControl.Scan).
    /// </summary>
    public async void Scan()
    {
        if (_scanning) return;
        _scanning = true;
        try
        {
            if (Current is { } current)
            {
                if (!current.IsConnected)
                {
                    Drop();
                }
                return;
            }

            string[] ports = await _manager.FindBusyTagDevice();
            if (!ports.Contains(_userDisconnectedPort))
            {
                _userDisconnectedPort = null;
            }
            string? port = ports.FirstOrDefault(p => p != _userDisconnectedPort);
            if (port == null) return;

            var device = new BusyTagDevice(port);
            if (!await device.Connect()) return;
            _deviceCancellation = new CancellationTokenSource();
            Device = device;
            UpdatingDevice = false;
            DeviceInitialized = false;
            DeviceChanged?.Invoke();
            _ = Prepare(device, _deviceCancellation.Token);
        }
        catch (Exception e)
        {
            Log.Error(e, "BusyTag scan failed");
        }
        finally
        {
            _scanning = false;
        }
    }

    private async Task Prepare(BusyTagDevice device, CancellationToken cancellationToken)
    {
        await _deviceStateManager.CheckForUpdateAndPrepare(device, cancellationToken);
        if (cancellationToken.IsCancellationRequested) return;
        // After a firmware update the tag restarts, so it is initialized only on its next connect.
        DeviceInitialized = !UpdatingDevice;
        DeviceChanged?.Invoke();
    }

    private void Drop()
    {
        _deviceCancellation.Cancel();
        Device = Option<BusyTagDevice>.None;
        DeviceInitialized = false;
        DeviceChanged?.Invoke();
    }

    public void Disconnect()
    {
        if (Current is not { } device) return;
        _userDisconnectedPort = device.PortName;
        device.Disconnect();
        Drop();
    }

    /// <summary>
    /// Formatting erases the images, so the tag is prepared again afterwards.
    /// </summary>
    public async Task FormatDevice()
    {
        if (Current is not { } device) return;
        DeviceInitialized = false;
        DeviceChanged?.Invoke();
        try
        {
            await device.FormatDiskAsync();
        }
        catch (Exception e)
        {
            Log.Error(e, "BusyTag format failed");
        }
        await Prepare(device, _deviceCancellation.Token);
    }

    /// <summary>
    /// Shows the image for the colour and sets the LEDs to it; returns whether the tag took it.
    /// Nothing is sent while the firmware is being updated.
    /// </summary>
    public async Task<bool> SetColor(Color color)
    {
        if (Current is not { } device || UpdatingDevice) return false;
        try
        {
            // LuxLight sends the brightened, opaque colour; the image is picked from the unscaled
            // colour with its alpha code, which LuxLight keeps in CurrentColorSolid.
            Color shown = LuxLight.BrightenColor(LuxLight.CurrentColorSolid);
            Color imageColor = shown.R == color.R && shown.G == color.G && shown.B == color.B
                ? LuxLight.CurrentColorSolid
                : color;
            BusyTagImageName? imageName = BusyTagImages.GetImageNameFromColor(imageColor);
            if (imageName != null)
            {
                var gifName = imageName.Value + ".gif";
                await device.ShowPictureAsync(device.FileExistsInDeviceStorage(gifName) ? gifName : imageName.Value + ".png").ConfigureAwait(false);
            }
            await device.SendRgbColorAsync(color.R, color.G, color.B);
            return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to set the BusyTag colour");
            return false;
        }
    }
}
