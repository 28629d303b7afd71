/*
 * Carries the plugin's new running state as a single flag.
 */
namespace PluginGoogleCalendar.Messages;

public class PluginStateChangedMessage(bool running)
{
    public bool Running { get; } = running;
}
