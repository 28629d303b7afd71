/*
 * Sends two kinds of HTTP POST. The first is a one-off email subscription that returns a success
 * flag and an error message as a tuple. The second is an outgoing webhook that carries the current
 * color and active tab to a configured URL. Webhook calls share a static flag and a one-slot
 * queue. While a send loop runs, a new call only replaces the queued body, and the loop picks it
 * up after its current send. Updates in between are dropped, and only the newest body is sent.
 */
using LuxaforSharp;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace QuaveBex
{
	public static class LuxWebApi
    {
        /// <summary>
        /// An empty string returns (false, "") without sending a request.
        /// </summary>
        public static async Task<Tuple<bool, string>> SubscribeEmail(string email)
        {
            if (email == "")
            {
                return new Tuple<bool, string>(false, "");
            }

            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    var jsonSub = new JsonSubscriber
                    {
                        email = email,
                    };

                    string serializedParam = JsonConvert.SerializeObject(jsonSub);
                    var content = new StringContent(serializedParam, Encoding.UTF8, "application/json");
                    // The status code isn't checked; the parsed body alone decides success.
                    string result = await (await httpClient.PostAsync("https://www.vendor.example/subscriber", content)).Content.ReadAsStringAsync();

                    // A body that isn't JSON, or lacks the expected fields, throws here and lands
                    // in the catch, which returns the generic message.
                    dynamic js = JsonConvert.DeserializeObject(result);
                    if (js["success"] == true)
                    {
                        return new Tuple<bool, string>(true, "");
                    }
                    else
                    {
                        var err = "Error while subscribing. Please try again later or contact our support at support@vendor.example";
                        // The first error's title replaces the generic text only when "errors" is
                        // a JSON array with at least one entry.
                        bool hasErrors = js["errors"] is Newtonsoft.Json.Linq.JArray;
                        if (hasErrors && js["errors"].Count > 0)
                        {
                            err = js["errors"][0]["title"];
                        }

                        return new Tuple<bool, string>(false, err);
                    }
                }
            }
            catch
            {
                return new Tuple<bool, string>(false, "Error while subscribing. Please try again later or contact our support at support@vendor.example");
            }
        }

        /// <summary>
        /// One factory is shared by all calls and built from a minimal service container, so the
        /// clients it creates reuse pooled handlers.
        /// </summary>
        static readonly IHttpClientFactory HttpClientFactory = new ServiceCollection()
            .AddHttpClient()
            .BuildServiceProvider()
            .GetRequiredService<IHttpClientFactory>();

        /// <summary>
        /// Shared by every CallOutboundApi call: the flag marks a running send loop, and the slot
        /// holds at most one pending body, the newest.
        /// </summary>
        private static bool _outboundWebhookInProgress = false;
        private static JsonWebhookData _queuedWebhookData = null;

        public static async Task CallOutboundApi(string color, string activeTab, Dictionary<string, string> extraParams = null)
        {
            // With no URL configured, nothing is built or sent.
            if (string.IsNullOrWhiteSpace(LuxSettings.OutgoingWebhookUrl))
            {
                return;
            }

            var webhookBody = new JsonWebhookData()
            {
                CallerID = LuxSettings.OutgoingWebhookCallerId,
                ActiveTab = activeTab,
                Color = color,
            };

            // An empty or missing dictionary leaves TabData null, so the JSON leaves that property
            // out.
            if (extraParams != null && extraParams.Count > 0)
            {
                webhookBody.TabData = extraParams;
            }

            // A call that arrives during a send overwrites any earlier queued body and returns at
            // once; if three calls arrive during one send, only the third is sent afterward.
            if (_outboundWebhookInProgress)
            {
                _queuedWebhookData = webhookBody;
                return;
            }

            _outboundWebhookInProgress = true;

            using var httpClient = HttpClientFactory.CreateClient();
            httpClient.Timeout = TimeSpan.FromSeconds(30);

            // Drains the slot: after each send it takes the queued body, clears the slot and
            // repeats until nothing is queued, then clears the flag.
            do
            {
                try
                {
                    // Sets the process-wide allowed TLS versions before each send.
                    System.Net.ServicePointManager.SecurityProtocol =
                        System.Net.SecurityProtocolType.Tls |
                        System.Net.SecurityProtocolType.Tls11 |
                        System.Net.SecurityProtocolType.Tls12;

                    await SendWebhookData(webhookBody, httpClient);
                }
                catch (Exception e)
                {
                    // A failure is only logged, and the loop still goes on to the queued body.
                    Log.Error(e, "Failed to send request");
                }

                webhookBody = _queuedWebhookData;
                _queuedWebhookData = null;
            } while (webhookBody != null);

            _outboundWebhookInProgress = false;
        }

        /// <summary>
        /// The URL is read again at send time, so a queued body goes to whatever URL is configured
        /// when it is actually sent. The response isn't inspected.
        /// </summary>
        static async Task SendWebhookData(JsonWebhookData outgoingBody, HttpClient httpClient)
        {
            StringContent content = new StringContent(JsonConvert.SerializeObject(outgoingBody), Encoding.UTF8, "application/json");
            var request = new HttpRequestMessage()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(LuxSettings.OutgoingWebhookUrl),
                Content = content
            };

            await httpClient.SendAsync(request);
        }
    }

    /// <summary>
    /// Webhook payload; with Required.Always, Json.NET throws when serializing a null value for
    /// that property.
    /// </summary>
    public class JsonWebhookData
    {
        [JsonProperty(Required = Required.Always)]
        public required string CallerID { get; set; }

        [JsonProperty(Required = Required.Always)]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// A null active tab makes serialization throw, and that send only ends up in the log.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string ActiveTab { get; set; }

        public string Color { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> TabData { get; set; }
    }
    /// <summary>
    /// The property name is serialized as is, which gives the lowercase "email" key.
    /// </summary>
    public class JsonSubscriber
    {
        public string email { get; set; }
    }

    public class JsonVersion
    {
        public string current_version { get; set; }
    }
}
