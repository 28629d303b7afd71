/*
 * Data-free message, so a receiver acts on its type alone.
 */
namespace PluginSlack.Messages;

public class SlackAppAuthorized();
