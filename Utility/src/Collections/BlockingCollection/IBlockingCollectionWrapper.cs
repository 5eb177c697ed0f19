/*
 * Declares the queue operations BlockingCollectionWrapper forwards, with Dispose releasing the
 * underlying collection.
 */
using System;
using System.Threading;

namespace Utility.Collections.BlockingCollection
{
    public interface IBlockingCollectionWrapper<T> : IDisposable
    {
        int Count { get; }
        void Add(T item);
        T Take(CancellationToken token);
        bool TryTake(out T item);
    }
}
