/*
 * ThreadCreator builds a named thread around the delegate without starting it and wraps it in
 * WrappedThread, which forwards start, join and liveness to that thread. Start may be called once;
 * a second call throws ThreadStateException.
 */
using System.Threading;

namespace Utility.Threading
{
    public class ThreadCreator : IThreadCreator
    {
        public IWrappedThread CreateThread(ThreadStart threadStart, string threadName)
        {
            var innerThread = new Thread(threadStart) {Name = threadName};
            return new WrappedThread(innerThread);
        }
    }

    public class WrappedThread : IWrappedThread
    {
        private readonly Thread _thread;
        public WrappedThread(Thread thread)
        {
            _thread = thread;
        }

        public bool IsAlive  => _thread.IsAlive;

        /// <summary>
        /// Returns false if the thread has not ended within the timeout.
        /// </summary>
        public bool Join(int millisecondsTimeout)
        {
            return _thread.Join(millisecondsTimeout);
        }

        public void Join()
        {
            _thread.Join();
        }

        public void Start()
        {
            _thread.Start();
        }
    }
}
