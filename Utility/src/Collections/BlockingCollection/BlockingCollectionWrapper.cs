/*
 * Forwards each call to one BlockingCollection made by the constructor, which without arguments is
 * unbounded and backed by a ConcurrentQueue, so items come out in the order they were added.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace Utility.Collections.BlockingCollection
{
    public class BlockingCollectionWrapper<T> : IBlockingCollectionWrapper<T>
    {
        private readonly BlockingCollection<T> _wrappedBlockingCollection;

        public BlockingCollectionWrapper()
        {
            _wrappedBlockingCollection = new BlockingCollection<T>();
        }

        public void Add(T item)
        {
            _wrappedBlockingCollection.Add(item);
        }

        /// <summary>
        /// Blocks until an item arrives; a cancelled token throws OperationCanceledException.
        /// </summary>
        public T Take(CancellationToken token)
        {
            return _wrappedBlockingCollection.Take(token);
        }

        public int Count => _wrappedBlockingCollection.Count;

        /// <summary>
        /// Returns false at once, without waiting, when the collection is empty.
        /// </summary>
        public bool TryTake(out T item)
        {
            return _wrappedBlockingCollection.TryTake(out item);
        }

        /// <summary>
        /// Afterwards, Add, Take and TryTake throw ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            _wrappedBlockingCollection.Dispose();
        }
    }
}
