/*
 * Pairs a display color with an insights status to describe a light change.
 */
using QuaveBex.insights;
using Microsoft.Maui.Graphics;

namespace PluginGoogleCalendar.Messages;

public class ChangeLightMessage(Color color, InsightsStatus status)
{
    public Color Color { get; } = color;
    public InsightsStatus Status { get; } = status;
}
