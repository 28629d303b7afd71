/*
 * Carries a numeric pattern id for receivers to play.
 */
namespace PluginGoogleCalendar.Messages;

public class PlayPatternMessage(int patternId)
{
    public int PatternId { get; } = patternId;
}
