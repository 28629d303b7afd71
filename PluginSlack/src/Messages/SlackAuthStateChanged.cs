/*
 * Immutable message carrying one authenticated flag, fixed at construction.
 */
namespace PluginSlack.Messages;

public class SlackAuthStateChanged(bool authenticated)
{
    public bool Authenticated { get; } = authenticated;
}
