/*
 * Declares the factory that gives out new blocking collection wrappers of T.
 */
namespace Utility.Collections.BlockingCollection
{
    public interface IBlockingCollectionCreator<T>
    {
        IBlockingCollectionWrapper<T> Create();
    }
}
