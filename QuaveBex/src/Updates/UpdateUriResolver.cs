/*
 * Finds the download and appcast addresses of the newest release by asking a versioning server for
 * the latest version number. GetLatestAppCastUri builds on GetLatestUri, which builds on
 * GetLatestVersion. The version is cached in _latestVersion after the first successful fetch, so
 * later calls make no request. A network error, a failed status, an unexpected message or a
 * version that cannot be parsed is logged and becomes None. Callers therefore receive None instead
 * of an exception, and the next call fetches again.
 */
using System.Net.Http;
using LanguageExt;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;

namespace QuaveBex.Updates;

public class GetLatestVersionDto
{
    [JsonProperty("message")] 
    public string Message { get; set; } = null!;

    [JsonProperty("version")] 
    public string Version { get; set; } = null!;
}

public class UpdateUriResolver
{
    /// <summary>
    /// The JsonProperty attributes on the DTO fix its property names regardless of the camel-case
    /// resolver.
    /// </summary>
    private readonly JsonSerializerSettings _serializerSettings = new()
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        NullValueHandling = NullValueHandling.Ignore
    };

    /// <summary>
    /// This stays None until a fetch succeeds.
    /// </summary>
    private Option<Version> _latestVersion;

    /// <summary>
    /// A private service collection is built only to obtain an IHttpClientFactory.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory = new ServiceCollection()
        .AddHttpClient()
        .BuildServiceProvider()
        .GetRequiredService<IHttpClientFactory>();

    /// <summary>
    /// The versioning server, from the setting QUAVEBEX_UPDATE_API_URL; read when the resolver is
    /// created.
    /// </summary>
    private readonly string _serverUrl = Environment.GetEnvironmentVariable("QUAVEBEX_UPDATE_API_URL") ?? "https://api.devicevendor.example";
    private string ApiBaseUrl => $"{_serverUrl}/versioning/api/YOUR_APP_ID";
    private string DownloadBaseUrl => $"{_serverUrl}/versioning/download/YOUR_APP_ID";
    private string LatestEndpoint => $"{_serverUrl}/versioning/api/YOUR_APP_ID/latest";
    /// <summary>
    /// This is appended to the version's download address.
    /// </summary>
    private const string AppCastEndpoint = "/appcast.xml";

    /// <summary>
    /// The delegate runs only when matched, and its thrown exceptions are caught by TryAsync
    /// instead of escaping.
    /// </summary>
    private TryAsync<Version> FetchLatestVersion() => async () =>
    {
        var client = _httpClientFactory.CreateClient();

        var request = new HttpRequestMessage
        {
            Method = HttpMethod.Get,
            RequestUri = new Uri(LatestEndpoint)
        };

        HttpResponseMessage response;
        try
        {
            response = await client.SendAsync(request);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to get latest version");
            throw;
        }

        if (!response.IsSuccessStatusCode)
        {
            Log.Error("Failed to get latest version: Request not successful");
            throw new HttpRequestException("Request not successful");
        }

        var responseString = await response.Content.ReadAsStringAsync();

        var responseObj = JsonConvert.DeserializeObject<GetLatestVersionDto>(responseString, _serializerSettings);
        // A null response or any message other than this exact text counts as malformed.
        if (responseObj is not {Message: "Successfully got latest version"})
        {
            Log.Error("Failed to get latest version: Response malformed");
            throw new HttpRequestException("Response malformed");
        }

        Version version;
        try
        {
            // For example, "1.2.3" parses to 1.2.3, while "1.x" throws and clears the cache.
            version = new Version(responseObj.Version);
        }
        catch (Exception e)
        {
            _latestVersion = Option<Version>.None;
            Log.Error(e, "Failed to get latest version");
            throw;
        }

        _latestVersion = version;
        return version;
    };

    private Task<Option<Version>> GetLatestVersion()
    {
        if (_latestVersion.IsSome)
        {
            return Task.FromResult(_latestVersion);
        }

        // With nothing cached, each call sends a new request.
        return FetchLatestVersion().Match(
            version => version,
            _ => Option<Version>.None
        );
    }

    public Task<Option<Uri>> GetLatestUri()
    {
        // For example, version 1.2.3 gives DownloadBaseUrl followed by "/1.2.3".
        return GetLatestVersion().MatchAsync(
            v => new Uri(@$"{DownloadBaseUrl}/{v}"),
            () => Task.FromResult(Option<Uri>.None)
        );
    }

    public Task<Option<Uri>> GetLatestAppCastUri()
    {
        return GetLatestUri().MatchAsync(
            uri => new Uri(uri + AppCastEndpoint),
            () => Task.FromResult(Option<Uri>.None)
        );
    }
}
