/*
 * Payload-free signal message, so receivers act on its type only.
 */
namespace PluginGoogleCalendar.Messages;

public class DisplayScopeRequirementsMessage();
