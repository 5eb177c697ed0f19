namespace MELVOLIX.Libraries.Collections
{
    /// <summary>
    /// One item of an <see cref="EventQueue{T}"/>, handed to its dequeue action.
    /// </summary>
    public class QueueItem<T>
    {
        public QueueItem(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
