/*
 * Empty signal message asking receivers to invalidate the calendar list.
 */
namespace PluginGoogleCalendar.Messages;

public class InvalidateCalendarListMessage();
