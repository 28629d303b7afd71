/*
 * Immutable message carrying the SlackStatus given at construction.
 */
using PluginSlack.Models;

namespace PluginSlack.Messages;

public class CurrentStatusChanged(SlackStatus status)
{
    public SlackStatus Status { get; } = status;
}
