/*
 * Declares conversion of a date, time of day and minute offset to UTC.
 */
using System;

namespace Utility.DateTimeUtility
{
    public interface IDateTimeParser
    {
        DateTime ParseDateAndTimeToUtcForOffsetInMinutes(DateTime date, TimeSpan time, int offset);
    }
}
