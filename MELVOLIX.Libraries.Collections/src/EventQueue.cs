/*
 * Buffers items in a concurrent queue and hands each one to a caller-supplied callback on a single
 * dedicated thread. Start launches that thread, Stop clears the flag its loop checks, and Dispose
 * stops the loop and then waits a bounded time for it to end. Exceptions thrown by the callback
 * are swallowed, so a failing item does not end processing.
 */
using System;
using System.Threading;
using System.Collections.Concurrent;

namespace MELVOLIX.Libraries.Collections
{
    public class EventQueue<T> : IDisposable
    {
        private const string DefaultDequeueThreadName = "Event Queue";

        protected volatile bool Disposed;

        private readonly TimeSpan _disposeQueueWaitTime = new TimeSpan(0, 0, 1);

        private readonly Thread _dequeueThread;

        private volatile bool _isRunning;

        private readonly Action<QueueItem<T>> _itemDequeueAction;

        private volatile bool _keepProcessing;

        private readonly ConcurrentQueue<QueueItem<T>> _queue = new ConcurrentQueue<QueueItem<T>>();

        protected object LockObj = new object();

        public EventQueue(Action<QueueItem<T>> itemDequeueAction, string dequeueThreadName = DefaultDequeueThreadName, TimeSpan? disposeQueueWaitTime = default)
        {
            dequeueThreadName = dequeueThreadName ?? DefaultDequeueThreadName;

            if (disposeQueueWaitTime.HasValue)
            {
                _disposeQueueWaitTime = disposeQueueWaitTime.Value;
            }

            _itemDequeueAction = itemDequeueAction;

            // The thread is created here but not started, so items enqueued before Start wait in
            // the queue. When the default name is used, a Guid is appended so that threads from
            // several queues can be told apart.
            _dequeueThread = new Thread(DequeueItem)
            {
                Name = dequeueThreadName.Equals(DefaultDequeueThreadName, StringComparison.Ordinal) ? $"{dequeueThreadName} {Guid.NewGuid()}" : dequeueThreadName
            };
        }

        public bool Enqueue(QueueItem<T> queueItem)
        {

            if (_queue == null)
            {
                return false;
            }

            // This works before Start and after Stop too, but items added then are only processed
            // once the loop is running.
            _queue.Enqueue(queueItem);
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Start()
        {
            if (_dequeueThread == null) 
                return;

            _keepProcessing = true;
            // Thread.Start throws if it is called a second time, so a queue can only be started
            // once.
            _dequeueThread.Start();
        }

        /// <summary>
        ///     This method will tell the dequeue thread to wind down and stop reading off the queue.  
        ///     The thread in question should finish the item it's working on and then terminate.  
        ///     This method also will NOT guarantee that the thread will be complete by the time this method returns.
        /// </summary>
        public void Stop()
        {
            _keepProcessing = false;
        }

        protected virtual void DisposeManaged()
        {
            try
            {
                if (_dequeueThread != null && _isRunning)
                {
                    // Join returns after at most the wait time (one second by default), even if
                    // the loop is still running.
                    _dequeueThread.Join(_disposeQueueWaitTime);
                }
            }
            catch
            {
                // ignored
            }
        }

        private void DequeueItem()
        {
            _isRunning = true;
            while (_keepProcessing)
            {
                try
                {
                    QueueItem<T> queueItem;
                    // The flag is checked before each item, so after Stop the current item
                    // finishes and the rest stay queued.
                    while (_keepProcessing && _queue.TryDequeue(out queueItem))
                    {
                        try
                        {
                            _itemDequeueAction?.Invoke(queueItem);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                    // Pausing between drains keeps an empty queue from spinning the CPU.
                    Thread.Sleep(1);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            _isRunning = false;
        }

        private void Dispose(bool disposing)
        {
            if (Disposed)
            {
                return;
            }

            // ensure two threads don't get in here
            lock (LockObj)
            {
                // Stopping first lets the loop exit, so the Join in DisposeManaged can return
                // early instead of always waiting out its full timeout.
                Stop();

                if (disposing)
                {
                    DisposeManaged();
                }

                Disposed = true;
            }
        }

        public bool IsRunning => _isRunning;
    }
}
