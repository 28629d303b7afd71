/*
 * Immutable message pairing an InsightsStatus presence with a Maui colour, both fixed at
 * construction.
 */
using QuaveBex.insights;
using Microsoft.Maui.Graphics;

namespace PluginSlack.Messages;

public class IncomingPresenceChange(InsightsStatus presence, Color color)
{
    public InsightsStatus Presence { get; } = presence;
    public Color Color { get; } = color;
}
