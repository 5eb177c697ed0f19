/*
 * Returns the UTC clock as total milliseconds since DateTime's zero tick, fractions included.
 */
using System;

namespace Utility.TimeManagement
{
    public class TimeManager : ITimeManager
    {
        public double GetCurrentMilliseconds()
        {
            return new TimeSpan(DateTime.UtcNow.Ticks).TotalMilliseconds;
        }
    }
}
