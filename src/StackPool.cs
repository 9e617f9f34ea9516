using System.Collections.Generic;

/// <summary>
/// Pool of reusable Stack{T} instances. Get hands out an empty one; Recycle clears it and keeps it for
/// the next Get. Block/Get(out ...) hand out one that is recycled when the returned handle is
/// disposed. Pools are shared by worker tasks too, so access is locked.
/// </summary>
public static class StackPool<T>
{
    private static readonly Stack<Stack<T>> mPool = new Stack<Stack<T>>();
    private static readonly System.Action<Stack<T>> mRecycle = Recycle;

    public static Stack<T> Get()
    {
        lock (mPool)
        {
            if (mPool.Count > 0)
            {
                return mPool.Pop();
            }
        }
        return new Stack<T>();
    }

    public static PoolBlock<Stack<T>> Get(out Stack<T> collection)
    {
        collection = Get();
        return new PoolBlock<Stack<T>>(collection, mRecycle);
    }

    public static PoolBlock<Stack<T>> Block(out Stack<T> collection)
    {
        return Get(out collection);
    }

    public static void Recycle(Stack<T> collection)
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
