using System;

/// <summary>
/// Handed out by the collection pools' Block(out ...) and Get(out ...): disposing it (the end of
/// a using) recycles the collection into the pool it came from.
/// </summary>
public struct PoolBlock<TCollection> : IDisposable where TCollection : class
{
    private TCollection mCollection;
    private readonly Action<TCollection> mRecycle;

    public PoolBlock(TCollection collection, Action<TCollection> recycle)
    {
        mCollection = collection;
        mRecycle = recycle;
    }

    public void Dispose()
    {
        if (mCollection != null)
        {
            mRecycle(mCollection);
            mCollection = null;
        }
    }
}
