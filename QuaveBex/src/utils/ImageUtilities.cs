/*
 * Downloads images into frozen bitmaps and runs a local HTTP listener that turns authorized JSON
 * POST requests into light changes. DownloadImage reports every failure as an ImageDownloadError
 * instead of throwing. IncomingWebhooks is a lazily created singleton: Start binds the configured
 * port on both loopback names, and Callback handles one request, answers it and then re-arms the
 * accept. Each route handler reads a small DTO from the body, validates it and applies the change
 * through the UI dispatcher.
 */
using QuaveBex.errors.utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using OneOf;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QuaveBex.utils;

public static class ImageUtilities
{
    /// <summary>
    /// A service provider is built once only to obtain the default IHttpClientFactory, which every
    /// download then shares.
    /// </summary>
    private static readonly IHttpClientFactory HttpClientFactory = new ServiceCollection()
        .AddHttpClient()
        .BuildServiceProvider()
        .GetRequiredService<IHttpClientFactory>();


    /// <summary>
    /// Network errors, non-success HTTP statuses and decode failures all end in the catch and come
    /// back as an ImageDownloadError.
    /// </summary>
    public static async Task<OneOf<BitmapImage, ImageDownloadError>> DownloadImage(Uri uri)
    {
        try
        {
            var httpClient = HttpClientFactory.CreateClient();
            await using var stream = await httpClient.GetStreamAsync(uri);

            // The body is buffered in memory and read from its start. CacheOption OnLoad decodes
            // everything during EndInit, so the stream can be disposed on return.
            using var fullStream = new MemoryStream();
            await stream.CopyToAsync(fullStream);
            fullStream.Position = 0;
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = fullStream;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            // Freezing lets the bitmap be used from threads other than the one that decoded it,
            // such as the UI thread after the await.
            image.Freeze();
            return image;
        }
        catch
        {
            return new ImageDownloadError();
        }
    }
}

/// <summary>
/// Request bodies for the webhook routes. Required.Always makes deserialization throw when the
/// property is absent or null, and the handlers turn that into a 400.
/// </summary>
internal class SetColorBodyDto
{
    [JsonProperty("color", Required = Required.Always)]
    public string? Color { get; set; }
}

internal class SetBrightnessBodyDto
{
    [JsonProperty("brightness", Required = Required.Always)]
    public int? Brightness { get; set; }
}

internal class ChangeBrightnessBodyDto
{
    [JsonProperty("step", Required = Required.Always)]
    public int? Step { get; set; }
}

internal class PlayPatternBodyDto
{
    [JsonProperty("id", Required = Required.Always)]
    public int? Id { get; set; }
}

public class IncomingWebhooks
{
    /// <summary>
    /// Lazy&lt;T&gt; creates the single instance on first access to Instance, with thread-safe
    /// initialization by default.
    /// </summary>
    private static readonly Lazy<IncomingWebhooks> LazyInstance = new();

    private readonly JsonSerializerSettings _serializerSettings = new()
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver()
    };

    private readonly LuxPatterns _luxPatterns = new();
    /// <summary>
    /// Null whenever the server is not running; Start and Stop use it as the running flag.
    /// </summary>
    private HttpListener? _listener;
    /// <summary>
    /// Floor applied by the set and decrease brightness routes.
    /// </summary>
    private const double MinBrightnessThreshold = 0.06;

    public static IncomingWebhooks Instance => LazyInstance.Value;

    /// <summary>
    /// Raised on the UI thread with the new brightness, before the setting and the light are
    /// updated.
    /// </summary>
    public event EventHandler<double>? BrightnessChanged;

    /// <summary>
    /// Returns at once if a listener already exists. If creating or starting it throws (for
    /// example, the port is taken), the listener is discarded and the server stays stopped without
    /// reporting an error.
    /// </summary>
    public void Start()
    {
        if (_listener != null)
        {
            return;
        }

        try
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + LuxSettings.IncomingWebhookPort + "/");
            _listener.Prefixes.Add("http://localhost:" + LuxSettings.IncomingWebhookPort + "/");
            _listener.Start();
        }
        catch
        {
            _listener?.Close();
            _listener = null;
            return;
        }

        // Starts the first asynchronous accept, which Callback renews after each request.
        ReceiveRequests(_listener);
    }

    public void Stop()
    {
        // Returns without effect when the server was never started or is already stopped.
        if (_listener is not { IsListening: true })
        {
            return;
        }

        // Callback checks IsListening first, so a callback arriving after Close returns without
        // calling EndGetContext or re-arming.
        _listener.Close();
        _listener = null;
    }

    private void ReceiveRequests(HttpListener listener)
    {
        // Passing the listener as state lets Callback use the instance that issued the accept,
        // even after _listener has been cleared.
        listener.BeginGetContext(Callback, listener);
    }

    /// <summary>
    /// Checks the method, then the content type, then the bearer token, answering 404, 400 or 401
    /// on the first failure, and then dispatches on the path. Every branch closes the response and
    /// calls ReceiveRequests once, so the next request is accepted.
    /// </summary>
    private void Callback(IAsyncResult result)
    {
        var listener = (HttpListener)result.AsyncState!;
        if (!listener.IsListening)
        {
            return;
        }

        var context = listener.EndGetContext(result);
        var request = context.Request;
        var response = context.Response;

        if (request.HttpMethod != "POST")
        {
            response.StatusCode = 404;
            response.Close();
            ReceiveRequests(listener);
            return;
        }

        // The header must equal application/json exactly, so a value such as "application/json;
        // charset=utf-8" gets a 400.
        if (request.Headers["Content-Type"] != "application/json")
        {
            response.StatusCode = 400;
            response.Close();
            ReceiveRequests(listener);
            return;
        }

        // The expected value is "Bearer " followed by the configured token, compared as an exact
        // string.
        if (request.Headers["Authorization"] != "Bearer " + LuxSettings.IncomingWebhookToken)
        {
            response.StatusCode = 401;
            response.Close();
            ReceiveRequests(listener);
            return;
        }

        bool success;
        // Paths match exactly and case-sensitively, so "/color/" or "/Color" gets a 404.
        switch (request.Url!.AbsolutePath)
        {
            case "/color":
                success = HandleSetColor(request, response);
                break;
            case "/brightness":
                success = HandleSetBrightness(request, response);
                break;
            case "/brightness/increase":
                success = HandleIncreaseBrightness(request, response);
                break;
            case "/brightness/decrease":
                success = HandleDecreaseBrightness(request, response);
                break;
            case "/pattern/play":
                success = HandlePlayPattern(request, response);
                break;
            default:
                response.StatusCode = 404;
                response.Close();
                ReceiveRequests(listener);
                return;
        }

        response.StatusCode = success ? 200 : 400;
        response.Close();
        ReceiveRequests(listener);
    }


    /// <summary>
    /// Accepts any string that WPF's ColorConverter understands, such as a named color or #RRGGBB.
    /// An unreadable body, a missing color or an unparsable value returns false, which becomes a
    /// 400.
    /// </summary>
    private bool HandleSetColor(HttpListenerRequest request, HttpListenerResponse response)
    {
        SetColorBodyDto? bodyDto;
        try
        {
            using var streamReader = new StreamReader(request.InputStream);
            bodyDto = JsonConvert.DeserializeObject<SetColorBodyDto>(streamReader.ReadToEnd(), _serializerSettings);
        }
        catch
        {
            return false;
        }

        if (bodyDto?.Color == null)
        {
            return false;
        }

        Color color;
        try
        {
            // ReSharper disable once PossibleNullReferenceException
            color = (Color)ColorConverter.ConvertFromString(bodyDto.Color)!;
        }
        catch
        {
            return false;
        }

        // Invoke blocks the listener thread until the UI thread has applied the color, so the 200
        // is only sent afterwards.
        Application.Current.Dispatcher.Invoke(delegate { LuxLight.SetSolidColor(color); });
        return true;
    }

    private bool HandleSetBrightness(HttpListenerRequest request, HttpListenerResponse response)
    {
        SetBrightnessBodyDto? bodyDto;
        try
        {
            using var streamReader = new StreamReader(request.InputStream);
            bodyDto = JsonConvert.DeserializeObject<SetBrightnessBodyDto>(streamReader.ReadToEnd(), _serializerSettings);
        }
        catch
        {
            return false;
        }

        if (bodyDto is not { Brightness: not null })
        {
            return false;
        }

        // Maps 0–100 onto 0.06–1.0: 0 gives 0.06, 50 gives 0.53 and 100 gives 1.0. Values outside
        // 0–100 are clamped to it first.
        var brightness = Math.Clamp(bodyDto.Brightness.Value, 0, 100) / 100d * 0.94 + MinBrightnessThreshold;
        // The event, the stored setting and the live light are updated in one dispatcher call, and
        // the current solid color is reapplied so the new brightness takes effect.
        Application.Current.Dispatcher.Invoke(delegate
        {
            BrightnessChanged?.Invoke(this, brightness);
            LuxSettings.Brightness = brightness;
            LuxLight.Brightness = brightness;
            LuxLight.SetSolidColor(LuxLight.CurrentColorSolid, true, true);
        });
        return true;
    }

    private bool HandleIncreaseBrightness(HttpListenerRequest request, HttpListenerResponse response)
    {
        ChangeBrightnessBodyDto? bodyDto;
        try
        {
            using var streamReader = new StreamReader(request.InputStream);
            bodyDto =
                JsonConvert.DeserializeObject<ChangeBrightnessBodyDto>(streamReader.ReadToEnd(), _serializerSettings);
        }
        catch
        {
            return false;
        }

        if (bodyDto is not { Step: not null })
        {
            return false;
        }

        // Step is a percentage of full brightness: at 0.5 with a step of 10 the result is 0.6, and
        // the sum is capped at 1.0.
        var brightness = Math.Min(LuxLight.Brightness + bodyDto.Step.Value / 100d, 1);
        Application.Current.Dispatcher.Invoke(delegate
        {
            BrightnessChanged?.Invoke(this, brightness);
            LuxSettings.Brightness = brightness;
            LuxLight.Brightness = brightness;
            LuxLight.SetSolidColor(LuxLight.CurrentColorSolid, true, true);
        });
        return true;
    }

    private bool HandleDecreaseBrightness(HttpListenerRequest request, HttpListenerResponse response)
    {
        ChangeBrightnessBodyDto? bodyDto;
        try
        {
            using var streamReader = new StreamReader(request.InputStream);
            bodyDto =
                JsonConvert.DeserializeObject<ChangeBrightnessBodyDto>(streamReader.ReadToEnd(), _serializerSettings);
        }
        catch
        {
            return false;
        }

        if (bodyDto is not { Step: not null })
        {
            return false;
        }

        // Example: at 0.1 with a step of 10, the result 0.1 − 0.1 = 0 is raised to the 0.06 floor.
        var brightness = Math.Max(LuxLight.Brightness - bodyDto.Step.Value / 100d, MinBrightnessThreshold);
        Application.Current.Dispatcher.Invoke(delegate
        {
            BrightnessChanged?.Invoke(this, brightness);
            LuxSettings.Brightness = brightness;
            LuxLight.Brightness = brightness;
            LuxLight.SetSolidColor(LuxLight.CurrentColorSolid, true, true);
        });
        return true;
    }

    private bool HandlePlayPattern(HttpListenerRequest request, HttpListenerResponse response)
    {
        PlayPatternBodyDto? bodyDto;
        try
        {
            using var streamReader = new StreamReader(request.InputStream);
            bodyDto = JsonConvert.DeserializeObject<PlayPatternBodyDto>(streamReader.ReadToEnd(), _serializerSettings);
        }
        catch
        {
            return false;
        }

        if (bodyDto is not { Id: not null })
        {
            return false;
        }

        var pattern = _luxPatterns.GetPatternById(bodyDto.Id.Value);
        if (pattern == null)
        {
            return false;
        }

        // The pattern runs in the background, so the request is answered 200 without waiting for
        // the pattern to finish.
        Task.Run(async () => await LuxLight.PlayPattern(pattern, 0));
        return true;
    }
}
