/*
 * Request message carrying a selected calendar date, which the receiver answers with a boolean
 * reply.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using PluginGoogleCalendar.ViewModel;

namespace PluginGoogleCalendar.Messages;

public class DateSelectedMessage(CalendarDateViewModel calendarDate) : RequestMessage<bool>
{
    public CalendarDateViewModel CalendarDate { get; } = calendarDate;
}
