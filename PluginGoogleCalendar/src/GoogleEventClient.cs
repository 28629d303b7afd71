/*
 * Keeps a websocket connection to a calendar sync server open while the user is logged in and the
 * plugin is running. It turns the server's change notifications into InvalidateCalendarMessage and
 * InvalidateCalendarListMessage, which trigger refetches. Login and plugin-state messages set two
 * flags, and OnStateChange starts or stops the connection from them. Once started, the client
 * subscribes to the calendar list and to each id in _calendarsToSubscribe, pings on a timer and
 * answers auth-expiry notices with a fresh token. It subscribes again after every reconnection,
 * and CalendarsUpdatedMessage keeps the id list and the server subscriptions in step.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using LanguageExt;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PluginGoogleCalendar.Auth;
using PluginGoogleCalendar.Messages;
using Serilog;
using PluginGoogleCalendar.Models;
using PluginGoogleCalendar.Utils;
using System.Net.WebSockets;
using Newtonsoft.Json.Linq;
using Websocket.Client;
using CalendarEventDataDto = PluginGoogleCalendar.Models.CalendarEventDataDto;
using ResponseEventDataDto = PluginGoogleCalendar.Models.ResponseEventDataDto;

namespace PluginGoogleCalendar;

using System.Collections.Generic;

public class GoogleEventClient : ObservableRecipient,
	IRecipient<AuthorizationStateChangedMessage>,
	IRecipient<PluginStateChangedMessage>,
	IRecipient<CloseWebsocketMessage>,
	IRecipient<CalendarsUpdatedMessage>
{
	/// <summary>
	/// Can be overridden by an environment variable; otherwise a fixed default is used.
	/// </summary>
	private static readonly string ServerBaseUrl =
		Environment.GetEnvironmentVariable("QUAVEBEX_CALENDAR_SYNC_URL") ?? "wss://calendar-sync.example";
	private static readonly string WebsocketEndpoint = ServerBaseUrl + "/google/api/v1/ws";
	private readonly UserAuthorization _auth;
	private readonly WebsocketClient _client;
	/// <summary>
	/// Created disarmed; Start arms it and Stop disarms it again.
	/// </summary>
	private readonly Timer _keepaliveTimer;

	/// <summary>
	/// Camel-case property names are used for every command sent and every message parsed.
	/// </summary>
	private readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
	{
		ContractResolver = new CamelCasePropertyNamesContractResolver(),
	};

	private readonly JsonSerializer _serializer;
	private bool _loggedIn;
	private bool _pluginRunning;
	/// <summary>
	/// Ids the server should push changes for; they are sent again after each reconnection.
	/// </summary>
	private List<string> _calendarsToSubscribe = new();

	public GoogleEventClient(UserAuthorization auth)
	{
		_auth = auth;
		_client = CreateClient();
		_keepaliveTimer = new Timer(_ => { KeepaliveCallback(); }, new AutoResetEvent(false), Timeout.InfiniteTimeSpan,
			Timeout.InfiniteTimeSpan);
		_serializer = JsonSerializer.Create(_serializerSettings);
		IsActive = true;
	}

	private WebsocketClient CreateClient()
	{
		// Runs for every connection attempt, so each socket carries the access token current at
		// that moment. It blocks on the token task and throws when there is no token, which fails
		// that attempt.
		Func<ClientWebSocket> factory = () =>
		{
			Log.Debug("New client created");
			ClientWebSocket socket = new()
			{
				Options =
				{
					KeepAliveInterval = TimeSpan.FromSeconds(0),
				}
			};
			Log.Debug("Setting headers");
			string auth = _auth.GetAccessToken().Result.IfNone(() => throw new ArgumentNullException());
			Log.Debug("Auth token acquired");
			socket.Options.SetRequestHeader("Authorization", "Bearer " + auth);
			return socket;
		};

		// Websocket.Client reconnects after five minutes without a received message, 30 seconds
		// after an error and 5 seconds after a lost connection.
		WebsocketClient client = new(new Uri(WebsocketEndpoint), factory)
		{
			ReconnectTimeout = TimeSpan.FromMinutes(5),
			ErrorReconnectTimeout = TimeSpan.FromSeconds(30),
			LostReconnectTimeout = TimeSpan.FromSeconds(5),
		};
		client.MessageReceived.Subscribe(msg =>
		{
			if (msg is not null && msg.MessageType == WebSocketMessageType.Text && msg.Text is not null)
				ProcessMessage(msg.Text);
		});
		client.DisconnectionHappened.Subscribe(dc =>
		{
			Log.Debug($"Disconnected happened: {dc.Exception}");
		});
		// Both kinds of subscription are sent again on each reconnection, so the new connection
		// gets the same notifications.
		client.ReconnectionHappened.Subscribe(_ =>
		{
			SubscribeToCalendarList();
			SubscribeToCalendars();
		});
		return client;
	}

	private void KeepaliveCallback()
	{
		// No ping is sent while the client is not running, such as between a lost connection and
		// the next reconnect.
		if (!_client.IsRunning) return;
		Ping();
	}

	private async Task Start()
	{
		if (_client.IsStarted) return;
		// Without an access token the socket factory would throw, so the client is not started.
		if ((await _auth.GetAccessToken()).IsNone) return;
		Log.Debug("Starting client");
		try
		{
			await _client.Start();
		}
		catch
		{
			// A failed start leaves the timer off and sends no subscriptions.
			return;
		}
		
		// First ping after 5 seconds, then one every 90 seconds, well inside the five-minute
		// ReconnectTimeout.
		_keepaliveTimer.Change(TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(90));
		await SubscribeToCalendarList();
	}

	private async Task Stop()
	{
		if (!_client.IsStarted) return;
		Log.Debug("Stopping client");
		// The timer is stopped before closing, so no ping is sent to a closing socket.
		_keepaliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
		await _client.Stop(WebSocketCloseStatus.NormalClosure, string.Empty);
	}

	private void ProcessMessage(string message)
	{
		Log.Debug("Incoming message: " + message);
		ResponseMessageDto? responseMessage = JsonConvert.DeserializeObject<ResponseMessageDto>(message, _serializerSettings);
		// Pongs only answer pings and need no handling.
		if (responseMessage is null || responseMessage.Type == ResponseType.Pong) return;
		Log.Debug($"Incoming message data: {responseMessage.Data}");
		switch (responseMessage.Type.Name)
		{
			case "Ok":
			case "Error":
				return;
			case "AuthExpiring":
				// Runs off the receive path; when a token is available it is sent to the server
				// through UpdateAuth, otherwise nothing is sent.
				Task.Run(async () => await (await _auth.GetAccessToken()).Match(UpdateAuth, () => Task.CompletedTask));
				return;
			case "Event": break;
			default: return;
		}
		// type is event
		JObject? responseData = responseMessage.Data;
		if (responseData is null) return;
		Log.Debug("Incoming event data: {@DATA}", responseData.ToString());
		// Data is read twice: first as ResponseEventDataDto to learn which resource changed, then,
		// for a calendar, as CalendarEventDataDto to get its id. Any other resource name is
		// ignored.
		ResponseEventDataDto? parsedData = responseData.ToObject<ResponseEventDataDto>(_serializer);
		if (parsedData is null) return;
		switch (parsedData.Resource.Name)
		{
			case "Calendar":
				CalendarEventDataDto? calendarData = responseData.ToObject<CalendarEventDataDto>(_serializer);
				if (calendarData is null) return;
				Log.Debug("Updated events in calendar {@CAL}", calendarData.CalendarId);
				// GoogleApiClient handles this by dropping that calendar's cached months and
				// fetching its visible ones again.
				Messenger.Send(new InvalidateCalendarMessage(calendarData.CalendarId));
				break;
			case "CalendarList":
				Log.Debug("Updated calendar list");
				Messenger.Send(new InvalidateCalendarListMessage());
				break;
		}
	}

	private void Ping() => _client.Send(JsonConvert.SerializeObject(new PingCommandDto(), _serializerSettings));

	private Task UpdateAuth(string accessToken)
	{
		_client.Send(JsonConvert.SerializeObject(new UpdateAuthCommandDto(accessToken), _serializerSettings));
		return Task.CompletedTask;
	}

	private Task SubscribeToCalendars()
	{
		// A copy, taken under the list's lock, is iterated, so changes made to the list by other
		// message handlers during the loop do not disturb it.
		List<string> calendarIds;
		lock (_calendarsToSubscribe) calendarIds = _calendarsToSubscribe.ToList();
		foreach (string cId in calendarIds)
		{
			SubscribeToCalendar(cId);
		}

		return Task.CompletedTask;
	}

	private Task SubscribeToCalendar(string id)
	{
		CalendarSubscriptionDataDto data = new(id);
		_client.Send(JsonConvert.SerializeObject(new SubscribeCommandDto(data), _serializerSettings));
		return Task.CompletedTask;
	}

	private Task UnsubscribeFromCalendar(string id)
	{
		CalendarSubscriptionDataDto data = new(id);
		_client.Send(JsonConvert.SerializeObject(new UnsubscribeCommandDto(data), _serializerSettings));
		return Task.CompletedTask;
	}

	private Task SubscribeToCalendarList()
	{
		CalendarListSubscriptionDataDto data = new();
		_client.Send(JsonConvert.SerializeObject(new SubscribeCommandDto(data), _serializerSettings));
		return Task.CompletedTask;
	}

	private async Task OnStateChange()
	{
		if (_loggedIn && _pluginRunning)
		{
			await Start();
			// The list is rebuilt from the cached calendars on every start, leaving out ids that
			// end with the given suffix.
			_calendarsToSubscribe =
				CombinedCache.Instance.GetCalendars().Values.Where(c => !c.Id.EndsWith("@group.v.calendar.google.com"))
					.Select(c => c.Id).ToList();
			await SubscribeToCalendars();
		}
		else
		{
			await Stop();
		}
	}

	#region Messages

	public async void Receive(AuthorizationStateChangedMessage message)
	{
		_loggedIn = message.LoggedIn;
		// Logout forgets the subscriptions, so a later login rebuilds them from the cache.
		if (!_loggedIn) _calendarsToSubscribe = new List<string>();
		await OnStateChange();
	}

	public async void Receive(PluginStateChangedMessage message)
	{
		_pluginRunning = message.Running;
		await OnStateChange();
	}

	public async void Receive(CloseWebsocketMessage message)
	{
		await Stop();
	}

	public async void Receive(CalendarsUpdatedMessage message)
	{
		// Changes are not tracked while the plugin is stopped; the next start rebuilds the list
		// from the cache.
		if (!_pluginRunning) return;
		// Removals run before additions, so an id that appears in both lists ends up subscribed.
		foreach (string removedId in message.Removed)
		{
			lock (_calendarsToSubscribe) _calendarsToSubscribe.Remove(removedId);
			await UnsubscribeFromCalendar(removedId);
		}

		foreach (string addedId in message.Added)
		{
			lock (_calendarsToSubscribe) _calendarsToSubscribe.Add(addedId);
			await SubscribeToCalendar(addedId);
		}
	}

	#endregion
}
