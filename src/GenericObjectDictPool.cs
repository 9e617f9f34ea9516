using System.Collections.Generic;

/// <summary>
/// Pool of reusable objects, each handed out for one key. Get(key) returns the object already held
/// for the key, or reuses a recycled one (or makes one with InstantiateObject) and binds it to the
/// key through OnObjectInstantiate. Recycle(key) unbinds it through OnObjectRecycle.
/// </summary>
public abstract class GenericObjectDictPool<TKey, TValue> where TValue : class
{
    protected TValue tmp;

    private readonly Dictionary<TKey, TValue> mActiveMap = new Dictionary<TKey, TValue>();
    private readonly Stack<TValue> mFreeStack = new Stack<TValue>();

    public virtual void SetTemplate(TValue tmp)
    {
        this.tmp = tmp;
    }

    protected abstract TValue InstantiateObject();

    protected virtual void OnObjectInstantiate(TKey key, TValue obj)
    {
    }

    protected virtual void OnObjectRecycle(TKey key, TValue obj)
    {
    }

    protected virtual void OnObjectDispose(TValue obj)
    {
    }

    public TValue Get(TKey key)
    {
        if (mActiveMap.TryGetValue(key, out TValue obj))
        {
            return obj;
        }
        obj = mFreeStack.Count > 0 ? mFreeStack.Pop() : InstantiateObject();
        mActiveMap[key] = obj;
        OnObjectInstantiate(key, obj);
        return obj;
    }

    public bool TryGetValue(TKey key, out TValue obj)
    {
        return mActiveMap.TryGetValue(key, out obj);
    }

    public void Recycle(TKey key)
    {
        if (mActiveMap.Remove(key, out TValue obj))
        {
            OnObjectRecycle(key, obj);
            mFreeStack.Push(obj);
        }
    }

    public void RecycleAll()
    {
        foreach (KeyValuePair<TKey, TValue> pair in mActiveMap)
        {
            OnObjectRecycle(pair.Key, pair.Value);
            mFreeStack.Push(pair.Value);
        }
        mActiveMap.Clear();
    }

    /// <summary>
    /// Disposes the pooled objects waiting for reuse and, when includeActive is set, the ones still
    /// bound to keys as well.
    /// </summary>
    public void DisposeAll(bool includeActive)
    {
        if (includeActive)
        {
            foreach (TValue obj in mActiveMap.Values)
            {
                OnObjectDispose(obj);
            }
            mActiveMap.Clear();
        }
        while (mFreeStack.Count > 0)
        {
            OnObjectDispose(mFreeStack.Pop());
        }
    }
}
