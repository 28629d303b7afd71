/*
 * Maps a DayOfWeek to its place in a Monday-first week, 0 for Monday to 6 for Sunday, unlike the
 * enum's own Sunday-first numbering.
 */
namespace PluginGoogleCalendar.Utils;

public static class DayOfWeekExtensions
{
    public static int ValueOfDay(this DayOfWeek dayOfWeek) =>
        dayOfWeek switch
        {
            DayOfWeek.Monday => 0,
            DayOfWeek.Tuesday => 1,
            DayOfWeek.Wednesday => 2,
            DayOfWeek.Thursday => 3,
            DayOfWeek.Friday => 4,
            DayOfWeek.Saturday => 5,
            DayOfWeek.Sunday => 6,
            _ => throw new ArgumentOutOfRangeException(nameof(dayOfWeek), dayOfWeek, null)
        };
}
