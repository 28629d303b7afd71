/*
 * Keeps a list of Signal devices read from the Signal service client and sends colours to the ones
 * marked connected. The constructor publishes the instance through a static TaskCompletionSource
 * and starts a first refresh without awaiting it. Removing a device or importing a share code
 * refreshes the list again only when the service reports success. DeviceChanged fires after each
 * successful refresh, and failures are logged, not thrown.
 */
using System.Net.Http;
using System.Windows.Media; // Color
using LanguageExt;
using Microsoft.Extensions.Logging;
using QuaveBex.Devices.SignalBridge.Models;
using SignalService;

namespace QuaveBex.Devices.SignalBridge;

/// <summary>
/// The Signal devices linked through the Signal service. MainWindow creates the one adapter;
/// InstanceAsync completes with it once it exists.
/// </summary>
public class SignalAdapter
{
    /// <summary>
    /// RunContinuationsAsynchronously stops code awaiting InstanceAsync from running inline inside
    /// the constructor's TrySetResult call.
    /// </summary>
    private static readonly TaskCompletionSource<SignalAdapter> Created =
        new(TaskCreationOptions.RunContinuationsAsynchronously);

    public static Task<SignalAdapter> InstanceAsync => Created.Task;

    private readonly SignalServiceClient _client;
    private readonly ILogger<SignalAdapter> _logger;

    public event Action? DeviceChanged;

    public Seq<SignalDevice> Devices { get; private set; } = Seq<SignalDevice>.Empty;

    public SignalAdapter(IHttpClientFactory httpClientFactory, ILogger<SignalAdapter> logger)
    {
        _client = new SignalServiceClient(httpClientFactory.CreateClient());
        _logger = logger;
        // TrySetResult ignores later attempts, so if a second adapter is built, InstanceAsync
        // still gives the first.
        Created.TrySetResult(this);
        // Not awaited: the constructor returns at once and Devices stays empty until this refresh
        // completes.
        _ = RefreshDevices();
    }

    private async Task RefreshDevices()
    {
        try
        {
            var devices = await _client.GetDevicesAsync();
            Devices = devices.Select(d => new SignalDevice(d.Id, d.Connected)).ToSeq();
            DeviceChanged?.Invoke();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to read the Signal devices");
        }
    }

    public async Task RemoveDevice(string id)
    {
        if (await _client.RemoveDeviceAsync(id))
        {
            await RefreshDevices();
        }
        else
        {
            _logger.LogWarning("The Signal service did not remove device {Id}", id);
        }
    }

    public async Task ImportShareCode(string code)
    {
        if (await _client.ImportShareCodeAsync(code))
        {
            await RefreshDevices();
        }
        else
        {
            _logger.LogWarning("The Signal service did not accept the share code");
        }
    }

    /// <summary>
    /// Sends the colour to every connected device; returns whether any took it.
    /// </summary>
    public async Task<bool> SetColor(Color color)
    {
        var taken = false;
        foreach (SignalDevice device in Devices.Filter(d => d.Connected))
        {
            try
            {
                // The |= keeps taken true once any device succeeds; an exception from one device
                // is logged and the loop moves on to the rest.
                taken |= await _client.SetColorAsync(device.Id, color.R, color.G, color.B).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to set the colour of Signal device {Id}", device.Id);
            }
        }
        return taken;
    }
}
