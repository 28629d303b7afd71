/*
 * Empty signal message whose type alone tells receivers the configuration changed.
 */
namespace PluginGoogleCalendar.Messages;

public class ConfigChangedMessage();
