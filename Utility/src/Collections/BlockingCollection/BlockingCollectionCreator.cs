/*
 * Returns a new, unbounded BlockingCollectionWrapper on each Create call, so callers never share a
 * queue.
 */
namespace Utility.Collections.BlockingCollection
{
    public class BlockingCollectionCreator<T> : IBlockingCollectionCreator<T>
    {
        public IBlockingCollectionWrapper<T> Create()
        {
            return new BlockingCollectionWrapper<T>();
        }
    }
}
