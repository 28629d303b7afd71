/*
 * Keeps a websocket connection to the Slack gateway and bridges it to the messenger. Auth and
 * plugin-state messages set two flags. OnStateChange starts the connection only while both flags
 * are true and stops it otherwise. Incoming binary frames are parsed in ProcessMessage as protobuf
 * WebSocketMessage payloads and re-sent as messenger messages, while status requests from the
 * messenger are encoded as ClientMessage frames and sent. A timer sends application pings while
 * the connection runs, and a disconnection caused by an exception asks for reauthentication.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Google.Protobuf;
using LanguageExt;
using QuaveBex.analytics;
using QuaveBex.insights;
using QuaveBex.utils;
using PluginSlack.Auth;
using PluginSlack.Generated;
using PluginSlack.Messages;
using PluginSlack.Models;
using PluginSlack.Resources;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Websocket.Client;

namespace PluginSlack.Utils;

public class SlackEventClient : ObservableRecipient,
    IRecipient<SlackAuthStateChanged>,
    IRecipient<PluginStateChanged>,
    IRecipient<RequestSendStatus>,
    IRecipient<RequestClearStatus>,
    IRecipient<RequestStatusRemoval>
{
    private static readonly ILogger Log = Serilog.Log.ForContext("Tag", "SlackEventClient");

    private static readonly string ServerBaseUrl = $"wss://{Variables.ServerHost}";
    /// <summary>
    /// Every connection, including automatic reconnects, goes to this endpoint built from the
    /// configured server host.
    /// </summary>
    private static readonly string WebsocketEndpoint = $"{ServerBaseUrl}/slack/gateway/v1/ws";

    private readonly SlackTokenCache _tokenCache;
    private readonly WebsocketClient _client;
    private readonly Timer _keepaliveTimer;

    /// <summary>
    /// Both flags are written by the Receive handlers and read by OnStateChange; the connection
    /// runs only when both are true.
    /// </summary>
    private bool _authenticated;
    private bool _pluginRunning;

    public SlackEventClient(SlackTokenCache tokenCache)
    {
        _tokenCache = tokenCache;
        _client = CreateClient();

        // The timer starts disarmed, with infinite due time and period; Start arms it and Stop
        // disarms it again.
        _keepaliveTimer = new Timer(_ => KeepaliveCallback(), new AutoResetEvent(false), Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        // Activating the recipient registers all the Receive handlers below with the messenger.
        IsActive = true;
    }

    private WebsocketClient CreateClient()
    {
        // The factory runs for every new connection, including reconnects, so each connection
        // reads the access token that is current in the cache rather than one captured at
        // construction. With no cached token it throws instead of connecting without credentials.
        Func<System.Net.WebSockets.ClientWebSocket> webSocketFactory = () =>
        {
            Log.Debug("New client created");

            // A zero interval turns off the socket's built-in protocol keepalive; the timer-driven
            // Ping messages take its place.
            var client = new System.Net.WebSockets.ClientWebSocket
            {
                Options = { KeepAliveInterval = TimeSpan.Zero }
            };

            Log.Debug("Setting headers");

            var accessToken = _tokenCache.GetAccessToken()
                .IfNone(() => throw new ArgumentNullException());
            Log.Debug("Auth token acquired");

            client.Options.SetRequestHeader("Authorization", $"Bearer {accessToken}");

            return client;
        };

        // The client reconnects when no message arrives for 5 minutes; it waits 30 seconds before
        // retrying after a failed reconnection and 5 seconds after a lost connection.
        var client = new WebsocketClient(new Uri(WebsocketEndpoint), webSocketFactory)
        {
            ReconnectTimeout = TimeSpan.FromMinutes(5),
            ErrorReconnectTimeout = TimeSpan.FromSeconds(30),
            LostReconnectTimeout = TimeSpan.FromSeconds(5)
        };
        
        // Only binary frames carry protobuf payloads; text frames and frames without binary
        // content are ignored.
        client.MessageReceived.Subscribe(msg =>
        {
            if (msg is { MessageType: System.Net.WebSockets.WebSocketMessageType.Binary, Binary: not null })
            {
                ProcessMessage(msg.Binary);
            }
        });
        
        // Disconnections without an exception, such as the one caused by Stop, are ignored; ones
        // caused by an exception ask the plugin to reauthenticate.
        client.DisconnectionHappened.Subscribe(dc =>
        {
            if (dc.Exception == null)
            {
                return;
            }
            Log.Debug(dc.Exception, "Disconnected happened");
            Messenger.Send(new RequestReauthentication());
        });

        return client;
    }
    
    /// <summary>
    /// The ping is skipped while the client is not running, for example between a lost connection
    /// and its reconnect.
    /// </summary>
    private void KeepaliveCallback()
    {
        if (!_client.IsRunning)
        {
            return;
        }

        Ping();
    }

    /// <summary>
    /// Start does nothing if the client has already started or no access token is cached; the token
    /// check keeps the socket factory from being asked to connect without one.
    /// </summary>
    private async Task Start()
    {
        if (_client.IsStarted)
        {
            return;
        }
        
        if (_tokenCache.GetAccessToken().IsNone)
        {
            return;
        }
        
        Log.Debug("Starting client");

        try
        {
            await _client.Start();
        }
        catch
        {
            // A failed start returns here, before the keepalive timer is armed.
            return;
        }

        // The first ping goes out 5 seconds after start, then one every 90 seconds. Started at
        // t=0, pings go out at 5, 95 and 185 s, well inside the 5-minute no-message reconnect
        // timeout.
        _keepaliveTimer.Change(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(90));
    }

    private async Task Stop()
    {
        if (!_client.IsStarted)
        {
            return;
        }
        
        Log.Debug("Stopping client");

        // Pings stop before the socket is closed.
        _keepaliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
        await _client.Stop(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, string.Empty);
    }
    
    /// <summary>
    /// Decodes one binary frame and turns each payload kind into the matching messenger message.
    /// Colour, presence and status payloads also send a fire-and-forget analytics event.
    /// </summary>
    private void ProcessMessage(byte[] data)
    {
        var message = WebSocketMessage.Parser
            .ParseFrom(data);

        if (message is null)
        {
            return;
        }
        
        Log.Debug("Received message: {@MESSAGE}", message.PayloadCase.ToString());
        switch (message.PayloadCase)
        {
            case WebSocketMessage.PayloadOneofCase.PingResponse:
                Log.Debug("PingResponse");
                break;

            case WebSocketMessage.PayloadOneofCase.ColorRequest:
                var colorRequest = message.ColorRequest;
                Log.Debug("ColorRequest: {@COLOR}", colorRequest.Color);

                // MAUI's Color.FromArgb parses the colour string, which is a hex form such as
                // "#RRGGBB".
                Messenger.Send(new IncomingColorChange(Microsoft.Maui.Graphics.Color.FromArgb(colorRequest.Color)));
                
                AnalyticsClient.Instance
                    .SendEvent("/", "slack-color-request")
                    .Forget();
                
                break;

            case WebSocketMessage.PayloadOneofCase.PresenceRequest:
                var presenceRequest = message.PresenceRequest;
                Log.Debug("PresenceRequest: {@PRESENCE} {@COLOR}", presenceRequest.Presence, presenceRequest.Color);

                // The presence enum is matched to an InsightsStatus by name. A name with no match
                // leaves insightsStatus null, and the message is dropped.
                InsightsStatus.TryFromName(presenceRequest.Presence.ToString(), out var insightsStatus);
                if (insightsStatus == null)
                {
                    return;
                }
                
                var colorString = presenceRequest.Color;
                // An empty colour in the request falls back to the default colour of the matched
                // status.
                var color = string.IsNullOrEmpty(colorString)
                    ? insightsStatus.Color
                    : Microsoft.Maui.Graphics.Color.FromArgb(colorString);
                
                Messenger.Send(new IncomingPresenceChange(insightsStatus, color));
                
                AnalyticsClient.Instance
                    .SendEvent("/", "slack-presence-request")
                    .Forget();
                
                break;

            case WebSocketMessage.PayloadOneofCase.StatusNotification:
                var statusNotification = message.StatusNotification;
                Log.Debug("StatusNotification: {@STATUS} {@EMOJI}", statusNotification.Text,
                    statusNotification.CodepointEmoji);
                
                Messenger.Send(new IncomingStatusChange(statusNotification.Text, statusNotification.CodepointEmoji));

                AnalyticsClient.Instance
                    .SendEvent("/", "slack-status-notification")
                    .Forget();
                
                break;

            case WebSocketMessage.PayloadOneofCase.RecentNotifications:
                var recentNotifications = message.RecentNotifications;
                Log.Debug("RecentNotifications");
                
                // The repeated protobuf field is copied into a list before it is handed to
                // subscribers.
                Messenger.Send(new IncomingRecentNotifications(recentNotifications.Notifications.ToList()));
                
                break;
            
            case WebSocketMessage.PayloadOneofCase.AppAuthorizationNotification:
                var appAuthorizationNotification = message.AppAuthorizationNotification;
                Log.Debug("AppAuthorizationNotification: {@AUTHORIZED}", appAuthorizationNotification.Authorized);

                // An unauthorized result asks for reauthentication; an authorized one announces
                // that the Slack app is authorized.
                if (!appAuthorizationNotification.Authorized)
                {
                    Messenger.Send(new RequestReauthentication());
                }
                else
                {
                    Messenger.Send(new SlackAppAuthorized());
                }

                break;
            
            // A frame with no payload set, or with a payload kind this switch does not handle,
            // throws.
            case WebSocketMessage.PayloadOneofCase.None:
            default:
                throw new ArgumentOutOfRangeException(nameof(message.PayloadCase), message.PayloadCase, null);
        }
    }

    private void Ping()
    {
        // Pings are ClientMessage frames with an empty Ping payload; ProcessMessage only logs the
        // PingResponse frames it receives.
        var bytes = new ClientMessage
        {
            Ping = new Ping()
        }.ToByteArray();

        _client.Send(bytes);
    }
    
    /// <summary>
    /// Encodes the text and emoji as a StatusRequest; RequestClearStatus sends it with both fields
    /// empty.
    /// </summary>
    private void SendStatus(string text, string codepointEmoji)
    {
        Log.Debug("Sending status: {@TEXT} {@EMOJI}", text, codepointEmoji);

        var bytes = new ClientMessage
        {
            StatusRequest = new StatusMessage
            {
                Text = text,
                CodepointEmoji = codepointEmoji
            }
        }.ToByteArray();

        _client.Send(bytes);
    }
    
    /// <summary>
    /// Uses the same encoding as SendStatus but in the RemoveStatusRequest field.
    /// </summary>
    private void SendStatusRemoval(string text, string codepointEmoji)
    {
        Log.Debug("Sending status removal: {@TEXT} {@EMOJI}", text, codepointEmoji);

        var bytes = new ClientMessage
        {
            RemoveStatusRequest = new StatusMessage
            {
                Text = text,
                CodepointEmoji = codepointEmoji
            }
        }.ToByteArray();

        _client.Send(bytes);
    }

    /// <summary>
    /// Start and Stop each return early when the client is already in the target state, so repeated
    /// state messages do nothing extra.
    /// </summary>
    private async Task OnStateChange()
    {
        if (_authenticated && _pluginRunning)
        {
            await Start();
        }
        else
        {
            await Stop();
        }
    }

    public void Receive(SlackAuthStateChanged message)
    {
        _authenticated = message.Authenticated;
        // Runs on the thread pool without being awaited, so the messenger call returns at once;
        // the flag is set before the task reads it.
        _ = Task.Run(OnStateChange);
    }

    public void Receive(PluginStateChanged message)
    {
        _pluginRunning = message.Running;
        _ = Task.Run(OnStateChange);
    }

    public void Receive(RequestSendStatus message)
    {
        SendStatus(message.Text, message.EmojiUnicode);
    }

    public void Receive(RequestClearStatus message)
    {
        SendStatus(string.Empty, string.Empty);
    }

    public void Receive(RequestStatusRemoval message)
    {
        SendStatusRemoval(message.Text, message.EmojiUnicode);
    }
}
