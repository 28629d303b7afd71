/*
 * Empty signal message telling receivers that the month's events changed.
 */
namespace PluginGoogleCalendar.Messages;

public class MonthEventsChangedMessage();
