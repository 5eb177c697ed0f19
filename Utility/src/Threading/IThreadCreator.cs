/*
 * Declares creation of a named thread, wrapped and not yet started.
 */
using System.Threading;

namespace Utility.Threading
{
    public interface IThreadCreator
    {
        IWrappedThread CreateThread(ThreadStart threadStart, string threadName);
    }
}
