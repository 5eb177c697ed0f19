/*
 * Creates a System.Threading.Timer that starts counting at once and wraps it so it can be
 * rescheduled or disposed. The callback runs on a thread pool thread after dueTime milliseconds,
 * then every period; a period of Timeout.Infinite fires it once.
 */
using System;
using System.Threading;

namespace Utility.Threading.Timers
{
    public class ThreadTimerCreator : IThreadTimerCreator
    {
        public IThreadTimerWrapper CreateTimer(TimerCallback callback, object state, int dueTime, int period)
        {
            var timer = new Timer(callback, state, dueTime, period);
            return new ThreadTimerWrapper(timer);
        }
    }

    public class ThreadTimerWrapper : IThreadTimerWrapper
    {
        private readonly Timer _timer;

        public ThreadTimerWrapper(Timer timer)
        {
            _timer = timer;
        }

        /// <summary>
        /// Returns whether the timer was updated.
        /// </summary>
        public bool Change(TimeSpan dueTime, TimeSpan period)
        {
            return _timer.Change(dueTime, period);
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
