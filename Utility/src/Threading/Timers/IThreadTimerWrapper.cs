/*
 * Declares rescheduling and disposal of a timer made by IThreadTimerCreator.
 */
using System;

namespace Utility.Threading.Timers
{
    public interface IThreadTimerWrapper
    {
        bool Change(TimeSpan dueTime, TimeSpan period);
        void Dispose();
    }
}
