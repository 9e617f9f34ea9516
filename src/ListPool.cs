using System.Collections.Generic;

/// <summary>
/// Pool of reusable List{T} instances. Get hands out an empty one; Recycle clears it and keeps it for
/// the next Get. Block/Get(out ...) hand out one that is recycled when the returned handle is
/// disposed. Pools are shared by worker tasks too, so access is locked.
/// </summary>
public static class ListPool<T>
{
    private static readonly Stack<List<T>> mPool = new Stack<List<T>>();
    private static readonly System.Action<List<T>> mRecycle = Recycle;

    public static List<T> Get()
    {
        lock (mPool)
        {
            if (mPool.Count > 0)
            {
                return mPool.Pop();
            }
        }
        return new List<T>();
    }

    public static PoolBlock<List<T>> Get(out List<T> collection)
    {
        collection = Get();
        return new PoolBlock<List<T>>(collection, mRecycle);
    }

    public static PoolBlock<List<T>> Block(out List<T> collection)
    {
        return Get(out collection);
    }

    public static void Recycle(List<T> collection)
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
