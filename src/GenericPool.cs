using System.Collections.Generic;

/// <summary>
/// Pool of reusable plain objects: Get reuses a recycled one or makes a new one; the caller sets
/// every field it needs, since a recycled object keeps its old values. Shared by worker tasks too,
/// so access is locked.
/// </summary>
public static class GenericPool<T> where T : class, new()
{
    private static readonly Stack<T> mPool = new Stack<T>();

    public static T Get()
    {
        lock (mPool)
        {
            if (mPool.Count > 0)
            {
                return mPool.Pop();
            }
        }
        return new T();
    }

    public static void Recycle(T obj)
    {
        if (obj == null)
        {
            return;
        }
        lock (mPool)
        {
            mPool.Push(obj);
        }
    }
}
