/*
 * Tests the date helpers of the Google Calendar plug-in: week and month bounds, the day-by-day
 * range between two times, and the short readable forms of times and dates.
 */
using System.Globalization;
using PluginGoogleCalendar.Utils;
using Xunit;

namespace QuaveBex.Tests;

public class GoogleCalendarDateTests
{
    [Fact]
    public void Weeks_start_on_monday_and_months_end_at_their_last_day()
    {
        var sunday = new DateTime(2024, 3, 10, 15, 30, 0);
        // 10 March 2024 is a Sunday, so its week runs from Monday 4 to Sunday 10; the time of day
        // is dropped.
        Assert.Equal(new DateTime(2024, 3, 4), sunday.FirstDayInWeek());
        Assert.Equal(new DateTime(2024, 3, 10), sunday.LastDayInWeek());
        Assert.Equal(new DateTime(2024, 2, 1), new DateTime(2024, 2, 10, 8, 0, 0).FirstDayOfMonth());
        Assert.Equal(new DateTime(2024, 2, 29), new DateTime(2024, 2, 10, 8, 0, 0).LastDayOfMonth());
        // End of day is one tick before the next midnight.
        Assert.Equal(new DateTime(2024, 3, 1).AddTicks(-1), new DateTime(2024, 2, 29, 8, 0, 0).EndOfDay());
    }

    [Fact]
    public void All_dates_between_counts_both_ends_by_day_and_nothing_backwards()
    {
        var start = new DateTime(2024, 2, 28, 18, 0, 0);
        var end = new DateTime(2024, 3, 2, 1, 0, 0);

        // Days are counted by calendar date, whatever the time: 28 Feb 18:00 to 2 Mar 01:00 gives
        // four dates, and a reversed range gives none.
        Assert.Equal(new[] { 28, 29, 1, 2 }, start.AllDatesBetween(end).Select(d => d.Day));
        Assert.Empty(end.AllDatesBetween(start));
    }

    [Fact]
    public void Readable_times_leave_out_the_date_on_the_same_day_and_the_year_within_it()
    {
        var culture = CultureInfo.CurrentCulture;
        // The invariant culture fixes month names and the time format; the finally block restores
        // the culture so other tests are unaffected.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var start = new DateTime(2024, 3, 5, 23, 0, 0);
            // Same day as the reference gives the time only, another day in the same year adds day
            // and month, and another year adds the year.
            Assert.Equal("23:00", start.ToUserReadableTime(new DateTime(2024, 3, 5, 23, 30, 0)));
            Assert.Equal("00:00", new DateTime(2024, 3, 6).ToUserReadableTime(start));
            Assert.Equal("6 Mar 10:00", new DateTime(2024, 3, 6, 10, 0, 0).ToUserReadableTime(start));
            Assert.Equal("6 Mar 2025 10:00", new DateTime(2025, 3, 6, 10, 0, 0).ToUserReadableTime(start));
            Assert.Equal("5 Mar 2024", start.ToUserReadableDate(new DateTime(2025, 1, 1)));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
