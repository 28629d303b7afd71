/*
 * Message with no data, so only its type tells a receiver what happened.
 */
namespace PluginSlack.Messages;

public class RequestClearStatus();
