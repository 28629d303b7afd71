/*
 * Subscription payload for one calendar, serialized as the calendar event type together with a
 * required calendarId that is set through the constructor.
 */
using Newtonsoft.Json;

namespace PluginGoogleCalendar.Models;

class CalendarSubscriptionDataDto : SubscriptionDataDto
{
    public CalendarSubscriptionDataDto(string calendarId)
    {
        CalendarId = calendarId;
    }

    public override EventType EventType { get; } = EventType.Calendar;

    [JsonProperty("calendarId", Required = Required.Always)]
    public string CalendarId { get; }
}
