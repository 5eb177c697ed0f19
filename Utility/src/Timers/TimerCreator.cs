/*
 * Creates a System.Timers.Timer, not yet enabled, with the interval in milliseconds and wraps it
 * in TimerWrapper.
 */
using System.Timers;

namespace Utility.Timers
{
    public class TimerCreator : ITimerCreator
    {
        public ITimerWrapper NewTimer(double interval)
        {
            var timer = new Timer(interval);
            return new TimerWrapper(timer);
        }
    }
}
