/*
 * Signal message with no payload, so receivers react to its type alone.
 */
namespace PluginGoogleCalendar.Messages;

public class CloseWebsocketMessage();
