/*
 * Declares the thread operations WrappedThread forwards: start, liveness and join.
 */
using System;

namespace Utility.Threading
{
    public interface IWrappedThread
    {
        bool IsAlive { get; }
        void Start();
        bool Join(Int32 millisecondsTimeout);
        void Join();
    }
}
