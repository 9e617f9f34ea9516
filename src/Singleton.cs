/// <summary>
/// Plain (non-component) singleton: the first read of Instance creates the one T with new T().
/// Model loading runs on worker tasks as well, so the creation is locked.
/// </summary>
public class Singleton<T> where T : new()
{
    private static T mInstance;
    private static readonly object mLock = new object();

    public static T Instance
    {
        get
        {
            if (mInstance == null)
            {
                lock (mLock)
                {
                    if (mInstance == null)
                    {
                        mInstance = new T();
                    }
                }
            }
            return mInstance;
        }
    }
}
