using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;

namespace QuaveBex.analytics
{
    /// <summary>
    /// Posts usage events as JSON to the address in QUAVEBEX_ANALYTICS_URL; nothing is sent when
    /// it is unset. A failed send is logged and never reaches the caller.
    /// </summary>
    public class AnalyticsClient
    {
        public const string UrlVariable = "QUAVEBEX_ANALYTICS_URL";

        private static readonly Lazy<AnalyticsClient> LazyInstance = new(() => new AnalyticsClient());

        public static AnalyticsClient Instance => LazyInstance.Value;

        // Short, so App exit, which waits on the last sends, cannot hang on a dead server.
        private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(3) };

        private readonly JsonSerializerSettings _serializerSettings = new()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public Task SendEvent(string route, string name, object? properties = null)
        {
            return Post(new { type = "event", route, name, properties });
        }

        public Task SendProperty(string route, object properties)
        {
            return Post(new { type = "property", route, properties });
        }

        public Task VisitRoute(string route)
        {
            return Post(new { type = "visit", route });
        }

        public void FireAndForgetSendEvent(string route, string name, object? properties = null)
        {
            _ = SendEvent(route, name, properties);
        }

        public void FireAndForgetSendProperty(string route, object properties)
        {
            _ = SendProperty(route, properties);
        }

        private async Task Post(object payload)
        {
            var url = Environment.GetEnvironmentVariable(UrlVariable);
            if (string.IsNullOrWhiteSpace(url)) return;
            try
            {
                var json = JsonConvert.SerializeObject(payload, _serializerSettings);
                using var content = new StringContent(json, Encoding.UTF8, "application/json");
                using var response = await _httpClient.PostAsync(url, content).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "Analytics send failed");
            }
        }
    }
}
