/*
 * Keeps a local copy of the Google calendars, their events and reminders, loaded from a TOML file
 * when the object is built and written back to it. Calendars are replaced in bulk, and events one
 * calendar-month at a time, with a month index kept in memory for fast lookups. Every change calls
 * RequestSave; requests are throttled so that a burst of them gives one write, and a write happens
 * only while signed in. Authorization messages set that signed-in state, and sign-out deletes the
 * file and empties the data. Other parts are told about changes through CalendarsUpdatedMessage
 * and MonthEventsChangedMessage.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using Serilog;
using Tomlyn;

namespace PluginGoogleCalendar.Utils;

public class CombinedCache :
    ObservableRecipient,
    IRecipient<AuthorizationStateChangedMessage>
{
    private static readonly ILogger Log = 
        Serilog.Log.ForContext("Tag", "PluginGoogleCalendar:" + nameof(CombinedCache));
    
    private static readonly Lazy<CombinedCache> LazyInstance = new();
    public static CombinedCache Instance => LazyInstance.Value;
    
    /// <summary>
    /// Both read and write go to this folder under the local application data directory; Save
    /// creates the folder if it is missing.
    /// </summary>
    private static readonly string ApplicationDataPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Ralvinix\\Alvonix\\Google");
    
    private static readonly string CachePath = Path.Combine(
        ApplicationDataPath,
        "calendar-cache.toml");
    
    /// <summary>
    /// IgnoreMissingProperties lets the file load even when it has keys with no matching property,
    /// and the same options are used for writing.
    /// </summary>
    private static readonly TomlModelOptions TomlOptions = new() { IgnoreMissingProperties = true };
    
    private CacheModel CacheModel { get; }
    
    private Dictionary<string, Calendar> Calendars => CacheModel.Calendars;
    /// <summary>
    /// Changes made through this dictionary are written only when some caller then calls
    /// RequestSave, since Save runs only from that path.
    /// </summary>
    public Dictionary<string, Reminder> Reminders => CacheModel.Reminders;
    
    private readonly Subject<Unit> _saveRequestSubject = new();
    private readonly SemaphoreSlim _saveQueueSemaphore = new(1);
    
    private bool _loggedIn;
    
    /// <summary>
    /// In-memory index of event lists per calendar and month, keyed as "calendarId:year-month" with
    /// the month unpadded, e.g. "work:2024-3" for March 2024.
    /// </summary>
    private readonly Dictionary<string, List<CalendarEvent>> _monthlyEvents = new();

    public CombinedCache()
    {
        // Throttle waits for one quiet second after the last request, so ten requests in half a
        // second lead to a single Save.
        _saveRequestSubject
            .Throttle(TimeSpan.FromSeconds(1))
            .Subscribe(_ => Save());

        CacheModel = InitializeCache();
        
        // Activating the recipient registers Receive for authorization messages; without it
        // _loggedIn stays false and Save never writes.
        IsActive = true;
    }

    public ReadOnlyDictionary<string, Calendar> GetCalendars()
    {
        Log.Debug("Getting calendars");
        return new ReadOnlyDictionary<string, Calendar>(Calendars);
    }

    private void SetCalendar(Calendar calendar)
    {
        Log.Debug("Setting calendar: {@ID}", calendar.Id);
        
        // The incoming calendar keeps the user's Enabled choice and the cached events of the
        // stored one, and events coloured by their calendar take on its new ColorId.
        if (Calendars.TryGetValue(calendar.Id, out var storedCalendar) &&
            storedCalendar != null)
        {
            foreach (var calendarEvent in storedCalendar.Events.Values
                .Where(calendarEvent => calendarEvent.ColorType == ColorType.Calendar))
            {
                calendarEvent.ColorId = calendar.ColorId;
            }

            calendar.Enabled = storedCalendar.Enabled;
            calendar.Events = storedCalendar.Events;
        }
        
        lock (CacheModel) Calendars[calendar.Id] = calendar;
        RequestSave();
    }

    private void RemoveCalendar(string calendarId)
    {
        Log.Debug("Removing calendar: {@ID}", calendarId);
        
        // Drops every month entry of this calendar from the in-memory index so a later lookup
        // can't return its events.
        foreach (var key in _monthlyEvents.Keys
                     .Where(k => k.StartsWith(calendarId + ":")))
        {
            _monthlyEvents.Remove(key);
        }

        lock (CacheModel) Calendars.Remove(calendarId);
        RequestSave();
    }

    public void SetCalendars(List<Calendar> calendars)
    {
        Log.Debug("Setting calendars");
        
        // ToList matters here: Except is deferred, and Calendars.Keys changes in the loops below.
        var removedCalendarIds = Calendars.Keys
            .Except(calendars.Select(c => c.Id))
            .ToList();
        
        foreach (var calendarId in removedCalendarIds)
        {
            RemoveCalendar(calendarId);
        }
        
        
        // Computed after removals but before the SetCalendar loop adds the calendars, so it holds
        // only IDs not yet cached. With cached {A, B} and incoming {B, C}, removed is [A] and new
        // is [C].
        var newCalendarIds = calendars.Select(c => c.Id)
            .Except(Calendars.Keys)
            .ToList();
        
        foreach (var calendar in calendars)
        {
            SetCalendar(calendar);
        }
        
        RequestSave();
        
        Messenger.Send(new CalendarsUpdatedMessage(newCalendarIds, removedCalendarIds));
    }
    
    public void SetEventsByMonth(string calendarId, DateTime monthDate, List<CalendarEvent> events)
    {
        Log.Debug("Setting events: {@ID}, {DATE}, {COUNT}", calendarId, monthDate, events.Count);
        
        // Events for a calendar not in the cache are dropped, and no message is sent.
        if (!Calendars.TryGetValue(calendarId, out var calendar) || calendar == null)
        {
            Log.Debug("Calendar doesn't exist, returning");
            return;
        }
        
        var newEventIds = new HashSet<string>(
            events.Select(e => e.Id));
        
        // The month window is monthDate up to the end of its last day, as GoogleApiClient fetches
        // it; monthDate is expected to be the first of the month for the window to cover the whole
        // month.
        var lastOfMonth = monthDate.LastDayOfMonth().EndOfDay();
        // Cached events that overlap the month but are missing from the fresh list were deleted
        // remotely; an event from 28 Feb 22:00 to 1 Mar 01:00 overlaps March, one ending exactly
        // at 1 Mar 00:00 does not.
        foreach (var calendarEventId in 
                 calendar.Events.Values
                     .Where(e => e.Start < lastOfMonth && e.End > monthDate)
                     .Where(e => !newEventIds.Contains(e.Id))
                     .Select(e => e.Id))
        {
            lock (CacheModel) calendar.Events.Remove(calendarEventId);
        }
        
        foreach (var calendarEvent in events)
        {
            lock (CacheModel) calendar.Events[calendarEvent.Id] = calendarEvent;
        }

        // Only year and month go into the key, so any day in the month maps to the same entry.
        var key = $"{calendarId}:{monthDate.Year}-{monthDate.Month}";
        _monthlyEvents[key] = events;
        
        Messenger.Send(new MonthEventsChangedMessage());
        
        Log.Debug("Done setting events: {@ID}, {DATE}, {COUNT}", calendarId, monthDate, events.Count);
        
        RequestSave();
    }

    public IEnumerable<CalendarEvent> GetEventsOfEnabled()
    {
        var allEvents = new List<CalendarEvent>();

        // The events are copied into a new list under the lock, so callers enumerate a snapshot
        // and not the live dictionaries.
        lock (CacheModel)
        {
            foreach (var calendar in Calendars.Values
                         .Where(calendar => calendar.Enabled))
            {
                allEvents.AddRange(calendar.Events.Values);
            }
        }
        
        return allEvents;
    }

    public IEnumerable<CalendarEvent> GetEventsByMonth(string calendarId, DateTime monthDate)
    {
        var key = $"{calendarId}:{monthDate.Year}-{monthDate.Month}";
        // A hit returns the stored list itself; on a miss the stored events are filtered with the
        // same overlap rule as SetEventsByMonth and memoised.
        if (_monthlyEvents.TryGetValue(key, out var cachedEvents) &&
            cachedEvents != null)
        {
            return cachedEvents;
        }
        
        Log.Debug("Memory cache miss, fetching from stored cache: {@ID}, {DATE}", calendarId, monthDate);

        if (!Calendars.TryGetValue(calendarId, out var calendar) || calendar == null)
        {
            Log.Debug("Calendar doesn't exist, returning");
            // An unknown calendar gives an empty result that is not memoised.
            return [];
        }

        var lastOfMonth = monthDate.LastDayOfMonth().EndOfDay();
        var events = calendar.Events.Values
            .Where(e => e.Start < lastOfMonth && e.End > monthDate)
            .ToList();
        
        _monthlyEvents[key] = events;

        return events;
    }

    private static CacheModel InitializeCache()
    {
        if (!File.Exists(CachePath))
        {
            return new CacheModel();
        }
        
        CacheModel? model;
        try
        {
            // If parsing fails, an empty model replaces the data and is written back below,
            // overwriting the unreadable file; an exception while reading returns an empty model
            // and leaves the file as it is.
            var success = Toml.TryToModel(File.ReadAllText(CachePath), out model, 
                out var diagnostics, options: TomlOptions);
            
            if (!success || model == null)
            {
                Log.Debug("Failed to load cache: {@D}", diagnostics);
                model = new CacheModel();
            }
        }
        catch
        {
            return new CacheModel();
        }

        // Save to update with new configurations and remove obsolete ones.
        File.WriteAllText(CachePath, Toml.FromModel(model, TomlOptions));
        return model;
    }

    public void RequestSave()
    {
        Log.Debug("Requesting save");
        _saveRequestSubject.OnNext(Unit.Default);
    }

    private void Save()
    {
        // Requests made while signed out are dropped, not delayed until sign-in.
        if (!_loggedIn)
        {
            return;
        }
        
        // Throttled callbacks may run on pool threads; the semaphore keeps file writes one at a
        // time, and the lock on the model keeps the data from changing while it is serialised.
        _saveQueueSemaphore.Wait();
        try
        {
            Log.Debug("Saving");
            
            if (!Directory.Exists(ApplicationDataPath))
            {
                Directory.CreateDirectory(ApplicationDataPath);
            }
            
            lock (CacheModel) File.WriteAllText(CachePath, Toml.FromModel(CacheModel, TomlOptions));

            Log.Debug("Saved");
        }
        catch (Exception e)
        {
            // A throw here would end the process from the throttle's timer thread.
            Log.Error(e, "Failed to save cache");
        }
        finally
        {
            _saveQueueSemaphore.Release();
        }
    }

    public void Receive(AuthorizationStateChangedMessage message)
    {
        // The flag is stored before the early return, so sign-in only enables later saves and
        // keeps the loaded data.
        _loggedIn = message.LoggedIn;

        // On sign-out the cache file, if one was written yet, and the in-memory data are cleared.
        if (_loggedIn) return;
        
        Log.Debug("Clearing - user signed out");
        if (File.Exists(CachePath))
        {
            File.Delete(CachePath);
        }

        lock (CacheModel)
        {
            Calendars.Clear();
            Reminders.Clear();
        }
        _monthlyEvents.Clear();
    }
}
