/*
 * Empty signal message sent when the set of selected calendars changes.
 */
namespace PluginGoogleCalendar.Messages;

public class SelectedCalendarsUpdatedMessage();
