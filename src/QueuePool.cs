using System.Collections.Generic;

/// <summary>
/// Pool of reusable Queue{T} instances. Get hands out an empty one; Recycle clears it and keeps it for
/// the next Get. Block/Get(out ...) hand out one that is recycled when the returned handle is
/// disposed. Pools are shared by worker tasks too, so access is locked.
/// </summary>
public static class QueuePool<T>
{
    private static readonly Stack<Queue<T>> mPool = new Stack<Queue<T>>();
    private static readonly System.Action<Queue<T>> mRecycle = Recycle;

    public static Queue<T> Get()
    {
        lock (mPool)
        {
            if (mPool.Count > 0)
            {
                return mPool.Pop();
            }
        }
        return new Queue<T>();
    }

    public static PoolBlock<Queue<T>> Get(out Queue<T> collection)
    {
        collection = Get();
        return new PoolBlock<Queue<T>>(collection, mRecycle);
    }

    public static PoolBlock<Queue<T>> Block(out Queue<T> collection)
    {
        return Get(out collection);
    }

    public static void Recycle(Queue<T> collection)
    {
        if (collection == null)
        {
            return;
        }
        collection.Clear();
        lock (mPool)
        {
            mPool.Push(collection);
        }
    }
}
