/*
 * Declares a current time reading in milliseconds, implemented from the UTC clock.
 */
namespace Utility.TimeManagement
{
    public interface ITimeManager
    {
        double GetCurrentMilliseconds();
    }
}
