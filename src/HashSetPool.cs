using System.Collections.Generic;

/// <summary>
/// Pool of reusable HashSet{T} instances. Get hands out an empty one; Recycle clears it and keeps it for
/// the next Get. Block/Get(out ...) hand out one that is recycled when the returned handle is
/// disposed. Pools are shared by worker tasks too, so access is locked.
/// </summary>
public static class HashSetPool<T>
{
    private static readonly Stack<HashSet<T>> mPool = new Stack<HashSet<T>>();
    private static readonly System.Action<HashSet<T>> mRecycle = Recycle;

    public static HashSet<T> Get()
    {
        lock (mPool)
        {
            if (mPool.Count > 0)
            {
                return mPool.Pop();
            }
        }
        return new HashSet<T>();
    }

    public static PoolBlock<HashSet<T>> Get(out HashSet<T> collection)
    {
        collection = Get();
        return new PoolBlock<HashSet<T>>(collection, mRecycle);
    }

    public static PoolBlock<HashSet<T>> Block(out HashSet<T> collection)
    {
        return Get(out collection);
    }

    public static void Recycle(HashSet<T> collection)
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
