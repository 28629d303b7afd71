/*
 * Immutable message carrying one running flag, fixed at construction.
 */
namespace PluginSlack.Messages;

public class PluginStateChanged(bool running)
{
    public bool Running { get; } = running;
}
