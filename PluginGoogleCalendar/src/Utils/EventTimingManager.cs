/*
 * Keeps a status light in step with timed calendar events and fires reminder patterns. Messages
 * about events, reminders, selected calendars, config or plugin state call RequestRefresh, and a
 * 200 ms throttle turns bursts of these into one UpdateScheduling run. Each run cancels the
 * pending timer, picks the current and next events, sends a ChangeLightMessage for the current
 * one, and arms one delayed task for whichever comes first, the next colour change or the next
 * reminder. When that task fires, it sends its reminder if it has one and requests another
 * refresh, so the schedule moves forward one step at a time.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using LanguageExt;
using LanguageExt.UnsafeValueAccess;
using QuaveBex.insights;
using QuaveBex.Sentry;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using static LanguageExt.Prelude;
using Unit = LanguageExt.Unit;

using PluginGoogleCalendar.Messages;
using PluginGoogleCalendar.Models;
using Serilog;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics;
using Sentry;

namespace PluginGoogleCalendar.Utils
{
    public class EventTimingManager : ObservableRecipient,
        IRecipient<MonthEventsChangedMessage>,
        IRecipient<PluginStateChangedMessage>,
        IRecipient<RemindersUpdatedMessage>,
        IRecipient<SelectedCalendarsUpdatedMessage>,
        IRecipient<ConfigChangedMessage>
    {
        private static readonly ILogger Log = Serilog.Log.ForContext("Tag", "PluginGoogleCalendar:EventTimingManager");
        /// <summary>
        /// A Lazy&lt;T&gt; with no factory calls the public parameterless constructor on first
        /// access to Instance, and its default mode is thread-safe.
        /// </summary>
        private static readonly Lazy<EventTimingManager> LazyInstance = new();
        public static EventTimingManager Instance => LazyInstance.Value;

        private readonly CombinedCache _combinedCache = CombinedCache.Instance;
        private readonly PluginConfig _config = PluginConfig.Instance;

        /// <summary>
        /// Cancels the one pending scheduled task. It is replaced after each cancel because a
        /// cancelled source cannot be reused.
        /// </summary>
        private CancellationTokenSource _tokenSource = new();

        private CalendarEvent? _currentEvent;
        private CalendarEvent? _nextEvent;
        private readonly Subject<Unit> _refreshRequestSubject = new();
        /// <summary>
        /// With a count of one, only one UpdateScheduling run at a time can swap the token and
        /// rewrite the event fields.
        /// </summary>
        private readonly SemaphoreSlim _refreshQueueSemaphore = new(1);

        public EventTimingManager()
        {
            // Throttle fires only after 200 ms pass with no new request. For example, three
            // messages arriving 50 ms apart give one refresh, 200 ms after the last message.
            _refreshRequestSubject.Throttle(TimeSpan.FromMilliseconds(200)).Subscribe(_ =>
            {
                UpdateScheduling();
            });
            // Activating the recipient registers its IRecipient handlers with the Messenger.
            // Before this, no Receive method is called.
            IsActive = true;
        }

        private void RequestRefresh()
        {
            _refreshRequestSubject.OnNext(Unit.Default);
        }

        private void UpdateScheduling()
        {
            _refreshQueueSemaphore.Wait();
            try
            {
                // Cancelling first keeps at most one timer pending. The old task's Task.Delay
                // throws TaskCanceledException and exits quietly.
                _tokenSource.Cancel();
                _tokenSource = new CancellationTokenSource();

                // Order matters: the colour and both lookups below read the _currentEvent and
                // _nextEvent set here.
                UpdateEvents();
                UpdateCurrentEventColor();

                var colorChange = GetNextColorChange();
                var reminder = GetNextReminder();
                ScheduleNextEvent(colorChange, reminder);
            }
            finally
            {
                _refreshQueueSemaphore.Release();
            }
        }

        private void UpdateEvents()
        {
            _currentEvent = null;
            _nextEvent = null;

            var now = DateTime.Now;

            // Drops events that have already ended and all-day events. Sorting by start, then by
            // end, fixes which overlapping event counts as current.
            var events = _combinedCache.GetEventsOfEnabled()
                .Where(e => e.End > now && e.IsFullDays == false)
                .OrderBy(e => e.Start)
                .ThenBy(e => e.End)
                .ToList();

            if (events.Count == 0)
            {
                return;
            }

            // The current event is the latest-starting one that has begun. For example, at 10:15
            // with A from 9:00 to 11:00 and B from 10:00 to 10:30, B is current.
            _currentEvent = events.LastOrDefault(e => e.Start <= now);
            if (_currentEvent != null && events.Count == 1)
            {
                return;
            }
            // Any later event in the list must start after now, or it would have been picked as
            // current. ElementAtOrDefault gives null when the current event is last in the list.
            _nextEvent = _currentEvent == null ? events[0] : events.ElementAtOrDefault(events.IndexOf(_currentEvent) + 1);
        }

        private void ScheduleNextEvent(Option<DateTime> colorChange, Option<(DateTime when, int patternId)> reminder)
        {
            Log.Debug("Scheduling {@CHANGE} {@REMINDER}", colorChange, reminder);
            // If neither a change nor a reminder is pending, no case matches and no task is armed.
            // Nothing then runs until a message requests a refresh.
            switch (colorChange.Case, reminder.Case)
            {
                // With both a change and a reminder pending, only the earlier one is armed. A tie
                // goes to the reminder, since the refresh that follows it also makes the colour
                // change, while a reminder already past would be skipped by that refresh.
                case (DateTime change, (DateTime remind, int patternId)):
                    if (change < remind)
                    {
                        ScheduleTask(change);
                    }
                    else
                    {
                        ScheduleTask(remind, Some<Action>(() => Messenger.Send(new PlayPatternMessage(patternId))));
                    }
                    break;
                case (DateTime change, _):
                    ScheduleTask(change);
                    break;
                case (_, (DateTime remind, int patternId)):
                    {
                        ScheduleTask(remind, Some<Action>(() => Messenger.Send(new PlayPatternMessage(patternId))));
                    }
                    break;
            }
        }

        private void ScheduleTask(DateTime scheduledTime)
        {
            ScheduleTask(scheduledTime, Option<Action>.None);
        }

        /// <summary>
        /// Runs the optional action after the delay, then requests a refresh so the following step
        /// gets scheduled.
        /// </summary>
        private void ScheduleTask(DateTime scheduledTime, Option<Action> action)
        {
            Log.Debug("Scheduled task: {@TIME} HasEvent: {@ACTION}", scheduledTime, action.IsSome);
            var now = DateTime.Now;
            var delayTime = scheduledTime - now;
            // If the time has already been reached, the action runs at once with no refresh. The
            // call chain that triggered this already recomputed the state.
            if (delayTime <= TimeSpan.Zero)
            {
                action.IfSome(a => a());
                return;
            }
            // The token is captured now, so a later swap of _tokenSource does not reach this task.
            // Only cancelling this source ends it.
            var token = _tokenSource.Token;
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(delayTime, token);
                    action.IfSome(a => a());
                    RequestRefresh();
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    // This is a fire-and-forget task, so other failures are sent to Sentry as
                    // warnings instead of being lost or rethrown.
                    e.CaptureException(SentryLevel.Warning);
                }
            }, token);
        }

        private void UpdateCurrentEventColor()
        {
            // The defaults black and Available apply outside events unless the flag check below
            // overrides the colour.
            Color color = Colors.Black;
            InsightsStatus insightStatus = InsightsStatus.Available;
            if (_currentEvent == null)
            {
                // The configured outside colour is used only when both flags are false. Otherwise
                // the light stays black between events.
                if (_config.ConfigModel is { UseColorOnlyInEvent: false, UseEventColors: false })
                {
                    color = Color.FromArgb(_config.ConfigModel.OutsideOfEventColor);
                }
                Messenger.Send(new ChangeLightMessage(color, insightStatus));
                return;
            }

            insightStatus = _currentEvent.Busy ? InsightsStatus.Busy : InsightsStatus.Available;
            if (_config.ConfigModel.UseEventColors)
            {
                // Event colours come from the event's own palette or its calendar's palette.
                // Otherwise the busy or free hex colour from the config is parsed with
                // Color.FromArgb.
                color = ColorFromEvent(_currentEvent);
            }
            else
            {
                color = _currentEvent.Busy ? Color.FromArgb(_config.ConfigModel.BusyEventColor) : Color.FromArgb(_config.ConfigModel.FreeEventColor);
            }
            Messenger.Send(new ChangeLightMessage(color, insightStatus));
        }

        /// <summary>
        /// Returns the earlier of the current event's end and the next event's start. For example,
        /// if the current event runs 9:00 to 10:00 and the next starts at 9:30, the result is 9:30.
        /// A tie picks the next start, which is the same instant. MaxValue is never returned,
        /// because at least one event is set past the first check.
        /// </summary>
        private Option<DateTime> GetNextColorChange()
        {
            if (_currentEvent == null && _nextEvent == null)
            {
                return None;
            }
            DateTime changeAt = DateTime.MaxValue;
            if (_currentEvent != null)
            {
                changeAt = _currentEvent.End;
            }
            if (_nextEvent != null)
            {
                if (_currentEvent == null || _nextEvent.Start <= changeAt)
                {
                    changeAt = _nextEvent.Start;
                }
            }
            return changeAt;
        }

        /// <summary>
        /// Reminders apply only to the next event. Sorting by negated lead time puts the earliest
        /// reminder time first, and the first one not yet passed wins. For example, with the next
        /// event at 10:00, reminders of 15 and 5 minutes, and now 9:50, 9:45 has passed, so 9:55 is
        /// chosen with its pattern.
        /// </summary>
        private Option<(DateTime when, int patternId)> GetNextReminder()
        {
            if (_nextEvent == null)
            {
                return None;
            }

            var now = DateTime.Now;
            DateTime? scheduledTime = null;
            var patternId = 0;
            foreach (var reminder in _combinedCache.Reminders.Values.OrderBy(r => r.GetTimeSpan().Negate()))
            {
                var timespan = reminder.GetTimeSpan();
                var remindAt = _nextEvent.Start.Add(timespan.Negate());
                if (remindAt >= now)
                {
                    scheduledTime = remindAt;
                    patternId = reminder.PatternId;
                    break;
                }
            }
            // The result is None when there are no reminders or every reminder time has passed.
            return scheduledTime.HasValue ? (scheduledTime.Value, patternId) : None;
        }

        private static Color ColorFromEvent(CalendarEvent calendarEvent)
        {
            // Only ColorType.Event uses the event colour table. Every other type falls back to the
            // calendar colour for the same ColorId.
            return calendarEvent.ColorType switch
            {
                ColorType.Event => EventColor.FromColorId(calendarEvent.ColorId).Color,
                _ => CalendarColor.FromColorId(calendarEvent.ColorId).Color,
            };
        }

        public void Receive(MonthEventsChangedMessage message)
        {
            RequestRefresh();
        }

        public void Receive(PluginStateChangedMessage message)
        {
            // Stopping cancels the pending timer. Running again recomputes, so the light and the
            // timer are fresh after a restart.
            if (message.Running == false)
            {
                _tokenSource.Cancel();
                _tokenSource = new CancellationTokenSource();
            }
            else
            {
                RequestRefresh();
            }
        }

        public void Receive(RemindersUpdatedMessage message)
        {
            RequestRefresh();
        }

        public void Receive(SelectedCalendarsUpdatedMessage message)
        {
            RequestRefresh();
        }

        public void Receive(ConfigChangedMessage message)
        {
            RequestRefresh();
        }
    }
}
