/*
 * Loads the signed-in user's Google calendars and their events into the shared CombinedCache,
 * driven entirely by messenger messages. A login builds a CalendarService from the user's
 * credential and fetches the paged calendar list. It then fetches events for the month before, the
 * month of and the month after the selected date, for every cached calendar. _monthsCached records
 * which year-month keys each calendar already holds, so a date change fetches only the missing
 * months, and invalidation messages forget those keys or reload the list. Logout discards the
 * service, cancels fetches in progress through _tokenSource and forgets every cached month.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Http;
using Google.Apis.Services;
using LanguageExt;
using PluginGoogleCalendar.Auth;
using PluginGoogleCalendar.Messages;
using Serilog;
using PluginGoogleCalendar.Models;
using PluginGoogleCalendar.Utils;
using CalendarEvent = PluginGoogleCalendar.Models.CalendarEvent;

namespace PluginGoogleCalendar;

using System.Collections.Generic;

public class GoogleApiClient : ObservableRecipient,
	IRecipient<AuthorizationStateChangedMessage>,
	IRecipient<PropertyChangedMessage<DateTime>>,
	IRecipient<InvalidateCalendarListMessage>,
	IRecipient<InvalidateCalendarMessage>
{
	private const string ApplicationName = "Alvonix";
	private readonly UserAuthorization _auth;
	/// <summary>
	/// None until a login supplies a credential, and None again after logout; with None the fetch
	/// wrappers return empty lists instead of calling the API.
	/// </summary>
	private Option<CalendarService> _calendarService;
	private readonly CombinedCache _combinedCache = CombinedCache.Instance;
	/// <summary>
	/// Maps a calendar id to the "year-month" keys already fetched for it, with the month unpadded.
	/// A key is added only after its fetch succeeds, so a failed or cancelled month is fetched
	/// again on the next update.
	/// </summary>
	private readonly Dictionary<string, HashSet<string>> _monthsCached = new();
	/// <summary>
	/// Replaced on each login because logout cancels it, and a cancelled source cannot be reset;
	/// fetches read its token when they start.
	/// </summary>
	private CancellationTokenSource _tokenSource = new();
	/// <summary>
	/// Centre of the three-month window; the cache keys use only its year and month.
	/// </summary>
	private DateTime _currentDate = DateTime.Today.FirstDayOfMonth();

	public GoogleApiClient(UserAuthorization auth)
	{
		_auth = auth;
		IsActive = true;
	}

	private void InitializeService(IConfigurableHttpClientInitializer credential)
	{
		// Called on each login, so the new service replaces any earlier one.
		_calendarService = new CalendarService(new BaseClientService.Initializer()
		{
			HttpClientInitializer = credential,
			ApplicationName = ApplicationName,
			// Unset keeps the service's own address.
			BaseUri = Environment.GetEnvironmentVariable("QUAVEBEX_GOOGLE_API_URL"),
		});
	}

	private async Task UpdateCalendars()
	{
		List<Models.Calendar> newCalendarList;

		try
		{
			// Errors are logged and cancellations are ignored; in both cases the cache keeps its
			// previous calendar list rather than being emptied.
			newCalendarList = await GetAllCalendars(_tokenSource.Token);
		}
		catch (TaskCanceledException)
		{
			return;
		}
		catch (OperationCanceledException)
		{
			return;
		}
		catch (Exception e)
		{
			Log.Error(e, "Experienced error while fetching calendars");
			return;
		}

		_combinedCache.SetCalendars(newCalendarList);
	}

	private Task<List<Models.Calendar>> GetAllCalendars(CancellationToken cancellationToken)
	{
		// Bind turns the optional service into a fetch task; with no service, Match yields an
		// already completed empty list.
		Option<Task<List<Models.Calendar>>> dataTask = _calendarService.Bind<Task<List<Models.Calendar>>>(c => GetAllCalendars(c, cancellationToken));
		return dataTask.Match(
			t => t,
			() => Task.FromResult(new List<Models.Calendar>())
		);
	}

	private static async Task<List<Models.Calendar>> GetAllCalendars(CalendarService service, CancellationToken cancellationToken)
	{
		Log.Debug("Fetching calendars");
		var calendars = new List<Models.Calendar>();
		// Null for the first request; the loop ends when a response has no NextPageToken, so every
		// page is gathered.
		var pageToken = (string?)null;
		do
		{
			var request = service.CalendarList.List();
			request.PageToken = pageToken;
			var response = await request.ExecuteAsync(cancellationToken);
			pageToken = response.NextPageToken;
			// SummaryOverride, the user's own name for the calendar, wins over Summary; a missing
			// colour id becomes 0.
			calendars.AddRange(response.Items.Select(cL => new Models.Calendar()
			{
				Id = cL.Id,
				Summary = (cL.SummaryOverride ?? cL.Summary),
				Description = cL.Description,
				ColorId = cL.ColorId != null ? Convert.ToInt32(cL.ColorId) : 0,
			}));
		} while (pageToken != null);

		return calendars;
	}

	private async Task UpdateEventsOfCurrentMonthRange()
	{
		CancellationToken cancellationToken = _tokenSource.Token;
		// Calendars are updated one after another, and a cancellation between two of them stops
		// the rest.
		foreach (Models.Calendar calendar in _combinedCache.GetCalendars().Values)
		{
			if (cancellationToken.IsCancellationRequested) return;
			await UpdateEventsOfCurrentMonthRange(calendar);
		}
	}

	private async Task UpdateEventsOfCurrentMonthRange(Models.Calendar calendar)
	{
		int[] monthsToFetch = {-1, 0, 1}; // previous month, current month, next month
		CancellationToken cancellationToken = _tokenSource.Token;
		foreach (int monthOffset in monthsToFetch)
		{
			if (cancellationToken.IsCancellationRequested) return;
			// For example, a current month of January gives December of the previous year, January
			// and February, because AddMonths also moves the year.
			DateTime monthDate = _currentDate.AddMonths(monthOffset);
			string monthKey = $"{monthDate.Year}-{monthDate.Month}";
			bool success = _monthsCached.TryGetValue(calendar.Id, out HashSet<string> months);
			// Months already fetched for this calendar are skipped.
			if (success && months is not null && months.Contains(monthKey)) continue;
			List<CalendarEvent> eventList;
			try
			{
				eventList = await GetMonthlyEvents(calendar, monthDate, cancellationToken);
			}
			catch (TaskCanceledException)
			{
				return;
			}
			catch (OperationCanceledException)
			{
				return;
			}
			catch (Exception e)
			{
				Log.Error(e, "Experienced error while fetching events");
				// Any failure ends the loop for this calendar, so the later months of the window
				// are not fetched either and the failed month stays unmarked.
				return;
			}

			// The first successful month for a calendar creates its key set.
			if (!success || months is null)
			{
				months = new HashSet<string> {monthKey};
				_monthsCached[calendar.Id] = months;
			}
			else
			{
				months.Add(monthKey);
			}
			_combinedCache.SetEventsByMonth(calendar.Id, monthDate, eventList);
		}
	}

	private Task<List<CalendarEvent>> GetMonthlyEvents(Models.Calendar calendar, DateTime monthDate,
		CancellationToken cancellationToken)
	{
		// Same Option pattern as GetAllCalendars: no service means an empty event list.
		Option<Task<List<CalendarEvent>>> dataTask = _calendarService.Bind<Task<List<CalendarEvent>>>(c => GetMonthlyEvents(c, calendar, monthDate, cancellationToken));
		return dataTask.Match(
			t => t,
			() => Task.FromResult(new List<CalendarEvent>())
		);
	}

	private static async Task<List<CalendarEvent>> GetMonthlyEvents(CalendarService service,
		Models.Calendar calendar, DateTime monthDate, CancellationToken cancellationToken)
	{
		string key = $"{calendar.Id}:{monthDate.Year}-{monthDate.Month}";
		Log.Debug("Fetching monthly events: {@KEY}", key);
		EventsResource.ListRequest request = service.Events.List(calendar.Id);
		// The range runs from monthDate to the end of that month's last day, so a monthDate on the
		// first of the month covers the whole month.
		request.TimeMinDateTimeOffset = monthDate;
		request.TimeMaxDateTimeOffset = monthDate.LastDayOfMonth().EndOfDay();
		request.ShowDeleted = false;
		// SingleEvents makes the API return each occurrence of a recurring event as a separate
		// item.
		request.SingleEvents = true;
		List<CalendarEvent> eventList = new List<CalendarEvent>();
		string? pageToken = null;
		do
		{
			if (pageToken is not null) request.PageToken = pageToken;
			Events response = await request.ExecuteAsync(cancellationToken);
			pageToken = response.NextPageToken;
			// An event without its own colour takes the calendar's colour and is marked
			// ColorType.Calendar. Only "transparent" marks an event as free, so a missing
			// transparency counts as busy. All-day events carry Start.Date instead of a date-time,
			// which sets IsFullDays.
			eventList.AddRange(response.Items.Select(e => new CalendarEvent
			{
				Id = e.Id,
				Summary = e.Summary,
				Description = e.Description,
				ColorType = (e.ColorId != null ? ColorType.Event : ColorType.Calendar),
				ColorId = e.ColorId != null ? Convert.ToInt32(e.ColorId) : calendar.ColorId,
				Busy = e.Transparency != "transparent",
				IsFullDays = e.Start.Date != null,
				Start =
					e.Start.Date != null ? DateTime.Parse(e.Start.Date) : DateTime.Parse(e.Start.DateTimeRaw),
				End =
					e.End.Date != null ? DateTime.Parse(e.End.Date) : DateTime.Parse(e.End.DateTimeRaw),
			}));
		} while (pageToken is not null);

		return eventList;
	}

	#region Messages

	/// <summary>
	/// On login the calendar list must be stored before UpdateEventsOfCurrentMonthRange runs,
	/// because that method iterates the cached calendars.
	/// </summary>
	public async void Receive(AuthorizationStateChangedMessage message)
	{
		if (message.LoggedIn)
		{
			_tokenSource = new CancellationTokenSource();
			await _auth.GetCredential().IfSomeAsync(async c =>
			{
				InitializeService(c);
				await UpdateCalendars();
				await UpdateEventsOfCurrentMonthRange();
			});
		}
		else
		{
			// After this, later messages find no service and do nothing. Cancelling stops running
			// fetches, and clearing the month sets makes the next login fetch everything again.
			_calendarService = Option<CalendarService>.None;
			await _tokenSource.CancelAsync();
			_monthsCached.Clear();
		}
	}

	public async void Receive(PropertyChangedMessage<DateTime> message) 
	{
		// Only Date changes published by CalendarControlsViewModel move the window; other DateTime
		// property messages are ignored.
		if (message.Sender is not ViewModel.CalendarControlsViewModel || message.PropertyName != "Date") return;
		DateTime newDate = message.NewValue;
		if (_currentDate == newDate) return;
		_currentDate = newDate;
		// Nothing happens until a service exists; the new window reuses months that are already
		// cached.
		await _calendarService.IfSomeAsync(async _ => await UpdateEventsOfCurrentMonthRange());
	}

	/// <summary>
	/// Reloads the whole calendar list; events are not reloaded here.
	/// </summary>
	public async void Receive(InvalidateCalendarListMessage message) =>
		await _calendarService.IfSomeAsync(async _ => await UpdateCalendars());
	public async void Receive(InvalidateCalendarMessage message)
	{
		string calendarId = message.CalendarId;
		// Removed before the lookup, so even an unknown id loses its cached months; for a known
		// calendar, all three visible months are then fetched again.
		_monthsCached.Remove(calendarId); // invalidate cached months
		if (!_combinedCache.GetCalendars().TryGetValue(calendarId, out Models.Calendar calendar) || calendar is null) return;
		// update currently visible months
		await _calendarService.IfSomeAsync(async _ => await UpdateEventsOfCurrentMonthRange(calendar));
	}

	#endregion
}
