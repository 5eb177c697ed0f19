/*
 * Declares the Elapsed event and start, stop and dispose of a System.Timers timer.
 */
using System.Timers;

namespace Utility.Timers
{
    public interface ITimerWrapper
    {
        event ElapsedEventHandler Elapsed;
        void Start();
        void Stop();
        void Dispose();
    }
}
