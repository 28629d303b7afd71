/*
 * Looks up the newest firmware version on a versioning server and downloads that version's binary
 * into a per-user application-data folder. GetLatestFirmwareVersion reads the latest endpoint,
 * parses camel-cased JSON and yields a Version or null. DownloadFirmware puts the given version
 * into the download URL and writes the response body to DownloadPath. Both methods share one
 * static client factory, rethrow cancellation, and turn other failures into null or false.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using QuaveBex.BusyTagBridge.Models;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;

namespace QuaveBex.BusyTagBridge.Helpers;

public static class FirmwareVersionClient
{
    private static readonly string ApplicationDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ralvinix\\Luxafor\\BusyTag");
    // DeviceStateManager uploads the firmware from here.
    public static readonly string DownloadPath = Path.Combine(ApplicationDataPath, BinaryName);
    private const string BinaryName = "file_server.bin";
    
    /// <summary>
    /// Read once when the class initialises, so changing the variable later has no effect in a
    /// running process.
    /// </summary>
    private static readonly string ServerBaseUrl =
        Environment.GetEnvironmentVariable("QUAVEBEX_FIRMWARE_API_URL") ?? "https://updates.example/versioning";
    private const string ProductId = "YOUR_PRODUCT_ID";
    private static readonly string LatestEndpoint = $"{ServerBaseUrl}/api/{ProductId}/latest";
    private static readonly string DownloadEndpoint = $"{ServerBaseUrl}/download/{ProductId}";

    /// <summary>
    /// This static class has no injected services, so it builds a private service collection just
    /// to obtain a factory.
    /// </summary>
    private static readonly IHttpClientFactory HttpClientFactory = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
    private static readonly JsonSerializerSettings SerializerSettings = new() { ContractResolver = new CamelCasePropertyNamesContractResolver() };

    public static async Task<Version?> GetLatestFirmwareVersion(CancellationToken cancellationToken)
    {
        var client = HttpClientFactory.CreateClient();
        var request = new HttpRequestMessage
        {
            Method = HttpMethod.Get,
            RequestUri = new Uri(LatestEndpoint),
        };

        try
        {
            var response = await client.SendAsync(request, cancellationToken);
            // Only 200 counts here, so any other 2xx status also yields null.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                return null;
            }

            var content = await response.Content.ReadAsStringAsync(cancellationToken);
            var versionDto = JsonConvert.DeserializeObject<VersionResponseDto>(content, SerializerSettings);

            if (versionDto == null)
            {
                return null;
            }

            // The message must match this exact text, or the version field is ignored.
            if (versionDto.Message != "Successfully got latest version")
            {
                return null;
            }

            // A malformed string such as "1.2.x" throws, and the general catch below turns that
            // into null.
            return new Version(versionDto.Version);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            return null;
        }
    }
    
    public static async Task<bool> DownloadFirmware(Version version, CancellationToken cancellationToken)
    {
        Log.Debug("Downloading latest firmware");
        Directory.CreateDirectory(ApplicationDataPath);

        var client = HttpClientFactory.CreateClient();
        // For version 2.1.0 the URL ends in "/2.1.0/file_server.bin".
        var request = new HttpRequestMessage
        {
            Method = HttpMethod.Get,
            RequestUri = new Uri($"{DownloadEndpoint}/{version}/{BinaryName}"),
        };
        
        try
        {
            var response = await client.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            // FileMode.Create replaces any earlier download, and a failed copy leaves a partial
            // file at DownloadPath.
            await using var fs = new FileStream(DownloadPath, FileMode.Create);
            fs.SetLength(0);
            await response.Content.CopyToAsync(fs, cancellationToken);
            fs.Close();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }
}
