/*
 * Payload-free signal message telling receivers that the reminders changed.
 */
namespace PluginGoogleCalendar.Messages;

public class RemindersUpdatedMessage();
