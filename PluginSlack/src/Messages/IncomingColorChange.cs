/*
 * Immutable message carrying a single Maui colour, fixed at construction.
 */
using Microsoft.Maui.Graphics;

namespace PluginSlack.Messages;

public class IncomingColorChange(Color color)
{
    public Color Color { get; } = color;
}
