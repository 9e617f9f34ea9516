using System.Collections.Generic;

/// <summary>
/// Pool of reusable Dictionary{TKey, TValue} instances. Get hands out an empty one; Recycle clears it and keeps it for
/// the next Get. Block/Get(out ...) hand out one that is recycled when the returned handle is
/// disposed. Pools are shared by worker tasks too, so access is locked.
/// </summary>
public static class DictionaryPool<TKey, TValue>
{
    private static readonly Stack<Dictionary<TKey, TValue>> mPool = new Stack<Dictionary<TKey, TValue>>();
    private static readonly System.Action<Dictionary<TKey, TValue>> mRecycle = Recycle;

    public static Dictionary<TKey, TValue> Get()
    {
        lock (mPool)
        {
            if (mPool.Count > 0)
            {
                return mPool.Pop();
            }
        }
        return new Dictionary<TKey, TValue>();
    }

    public static PoolBlock<Dictionary<TKey, TValue>> Get(out Dictionary<TKey, TValue> collection)
    {
        collection = Get();
        return new PoolBlock<Dictionary<TKey, TValue>>(collection, mRecycle);
    }

    public static PoolBlock<Dictionary<TKey, TValue>> Block(out Dictionary<TKey, TValue> collection)
    {
        return Get(out collection);
    }

    public static void Recycle(Dictionary<TKey, TValue> collection)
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
