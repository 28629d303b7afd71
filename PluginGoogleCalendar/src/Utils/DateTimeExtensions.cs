/*
 * Date helpers for the calendar views: day, week and month bounds with weeks running Monday to
 * Sunday, comparisons by calendar part, date ranges, and short labels formatted relative to a
 * reference date.
 */
namespace PluginGoogleCalendar.Utils;

public static class DateTimeExtensions
{
    /// <summary>
    /// One tick before the next midnight: 5 Mar 14:00 gives 5 Mar 23:59:59.9999999.
    /// </summary>
    public static DateTime EndOfDay(this DateTime dateTime) =>
        dateTime.Date.AddDays(1).AddTicks(-1);
    
    /// <summary>
    /// Wed 6 Mar 2024 10:00 has ValueOfDay 2, so it goes back two days to Mon 4 Mar 00:00;
    /// LastDayInWeek adds 6 − 2 = 4 days to Sun 10 Mar 00:00.
    /// </summary>
    public static DateTime FirstDayInWeek(this DateTime dateTime) =>
        dateTime.AddDays(-dateTime.DayOfWeek.ValueOfDay()).Date;
    
    public static DateTime LastDayInWeek(this DateTime dateTime) =>
        dateTime.AddDays(6 - dateTime.DayOfWeek.ValueOfDay()).Date;
    
    public static DateTime FirstDayOfMonth(this DateTime dateTime) =>
        dateTime.AddDays(1 - dateTime.Day).Date;
    
    /// <summary>
    /// 10 Feb 2024 adds 29 − 10 = 19 days to give 29 Feb, with the time dropped.
    /// </summary>
    public static DateTime LastDayOfMonth(this DateTime dateTime) =>
        dateTime.AddDays(DateTime.DaysInMonth(dateTime.Year, dateTime.Month) - dateTime.Day).Date;

    public static bool EqualsWithinYear(this DateTime dateTime, DateTime referenceDateTime) =>
        dateTime.Year == referenceDateTime.Year;
    
    /// <summary>
    /// Month and day checks also require the same year, and time of day is ignored.
    /// </summary>
    public static bool EqualsWithinMonth(this DateTime dateTime, DateTime referenceDateTime) =>
        EqualsWithinYear(dateTime, referenceDateTime) 
        && dateTime.Month == referenceDateTime.Month;

    public static bool EqualsWithinDate(this DateTime dateTime, DateTime referenceDateTime) =>
        EqualsWithinMonth(dateTime, referenceDateTime) 
        && dateTime.Day == referenceDateTime.Day;

    /// <summary>
    /// Both ends are inclusive and times are dropped: 30 Jan 23:00 to 1 Feb 01:00 yields 30 Jan, 31
    /// Jan and 1 Feb. Dates are produced lazily.
    /// </summary>
    public static IEnumerable<DateTime> AllDatesBetween(this DateTime start, DateTime end)
    {
        var startDate = start.Date;
        var endDate = end.Date;

        if (startDate > endDate)
        {
            yield break;
        }
        
        var currentDate = startDate;
        while (currentDate <= endDate)
        {
            yield return currentDate;
            currentDate = currentDate.AddDays(1);
        }
    }
    
    public static string ToUserReadableTime(this DateTime dateTime, DateTime referenceDateTime)
    {
        // isEarlier is true when dateTime lies before the reference, and decides which one is
        // "sooner".
        var isEarlier = dateTime < referenceDateTime;
        var sooner = isEarlier ? dateTime : referenceDateTime;
        var later = isEarlier ? referenceDateTime : dateTime;
        
        var isSameDay = dateTime.EqualsWithinDate(referenceDateTime);
        // True only when the later value is exactly midnight of the next day: for 2 Mar 00:00
        // against 1 Mar 15:00 it gives "00:00", while 2 Mar 09:00 gives "2 Mar 09:00".
        var isNextDay = sooner.Date.AddDays(1) == later;
        if (isSameDay || isNextDay)
        {
            // The format strings use the current culture for the month names.
            return dateTime.ToString("HH:mm");
        }

        if (dateTime.EqualsWithinYear(referenceDateTime))
        {
            return dateTime.ToString("d MMM HH:mm");
        }

        return dateTime.ToString("d MMM yyyy HH:mm");
    }
    
    public static string ToUserReadableDate(this DateTime dateTime, DateTime referenceDateTime)
    {
        if (dateTime.EqualsWithinYear(referenceDateTime))
        {
            return dateTime.ToString("d MMM");
        }
        
        return dateTime.ToString("d MMM yyyy");
    }
}
