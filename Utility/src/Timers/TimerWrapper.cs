using System.Timers;

namespace Utility.Timers
{
    /// <summary>
    /// Thin pass-through over a System.Timers.Timer so timer users can be tested.
    /// </summary>
    public class TimerWrapper : ITimerWrapper
    {
        private readonly Timer _timer;

        public TimerWrapper(Timer timer)
        {
            _timer = timer;
        }

        public event ElapsedEventHandler Elapsed
        {
            add => _timer.Elapsed += value;
            remove => _timer.Elapsed -= value;
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Disposing the wrapper disposes the wrapped timer, so the caller must not reuse the timer
        /// it passed in.
        /// </summary>
        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
