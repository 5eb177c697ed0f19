/*
 * Reads a date's day and a time of day as local to an offset in minutes and returns that instant
 * in UTC.
 */
using System;

namespace Utility.DateTimeUtility
{
    public class DateTimeParser : IDateTimeParser
    {
        public DateTime ParseDateAndTimeToUtcForOffsetInMinutes(DateTime date, TimeSpan time, int offset)
        {
            // Days and fractions of the time are dropped; 10:30 with offset 120 gives 08:30 UTC.
            var dateTimeWithOffset = new DateTimeOffset(date.Date.Year, date.Date.Month, date.Date.Day, time.Hours,
                time.Minutes, time.Seconds, TimeSpan.FromMinutes(offset));
            return dateTimeWithOffset.UtcDateTime;
        }
    }
}
