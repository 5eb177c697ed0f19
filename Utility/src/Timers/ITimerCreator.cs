/*
 * Declares creation of a wrapped timer firing at an interval in milliseconds.
 */
namespace Utility.Timers
{
    public interface ITimerCreator
    {
        ITimerWrapper NewTimer(double interval);
    }
}
