using System.Collections.Generic;

/// <summary>
/// Pool of reusable objects built by the subclass. Get reuses a recycled object or makes a new one
/// with InstantiateObject; every object handed out goes through OnObjectInstantiate, every one
/// taken back through OnObjectRecycle. The template set by SetTemplate is what subclasses copy.
/// </summary>
public abstract class GenericObjectPool<T> where T : class
{
    protected T tmp;

    private readonly List<T> mActiveList = new List<T>();
    private readonly Stack<T> mFreeStack = new Stack<T>();

    public virtual void SetTemplate(T tmp)
    {
        this.tmp = tmp;
    }

    protected abstract T InstantiateObject();

    protected virtual void OnObjectInstantiate(T obj)
    {
    }

    protected virtual void OnObjectRecycle(T obj)
    {
    }

    protected virtual void OnObjectDispose(T obj)
    {
    }

    public T Get()
    {
        T obj = mFreeStack.Count > 0 ? mFreeStack.Pop() : InstantiateObject();
        mActiveList.Add(obj);
        OnObjectInstantiate(obj);
        return obj;
    }

    public void Recycle(T obj)
    {
        if (mActiveList.Remove(obj))
        {
            OnObjectRecycle(obj);
            mFreeStack.Push(obj);
        }
    }

    public void RecycleAll()
    {
        foreach (T obj in mActiveList)
        {
            OnObjectRecycle(obj);
            mFreeStack.Push(obj);
        }
        mActiveList.Clear();
    }

    /// <summary>
    /// Disposes the pooled objects waiting for reuse and, when includeActive is set, the ones still
    /// handed out as well.
    /// </summary>
    public void DisposeAll(bool includeActive)
    {
        if (includeActive)
        {
            foreach (T obj in mActiveList)
            {
                OnObjectDispose(obj);
            }
            mActiveList.Clear();
        }
        while (mFreeStack.Count > 0)
        {
            OnObjectDispose(mFreeStack.Pop());
        }
    }
}
