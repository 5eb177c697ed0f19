/*
 * Declares creation of a wrapped timer from a callback, state, due time and period.
 */
using System.Threading;

namespace Utility.Threading.Timers
{
    public interface IThreadTimerCreator
    {
        IThreadTimerWrapper CreateTimer(TimerCallback callback, object state, int dueTime, int period);
    }
}
