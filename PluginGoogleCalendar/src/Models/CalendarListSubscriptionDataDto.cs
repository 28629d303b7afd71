/*
 * Subscription payload whose only field is the calendar-list event type.
 */
using Newtonsoft.Json;

namespace PluginGoogleCalendar.Models;

class CalendarListSubscriptionDataDto : SubscriptionDataDto
{
    public override EventType EventType { get; } = EventType.CalendarList;
}
