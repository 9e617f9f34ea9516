/*
 * Pools reusable argument bags for code that passes typed values by ContextArgType key. A Context
 * keeps separate object, int, float and ulong maps, so one key can hold a value of each type at
 * once, plus object caches keyed by int or string and pooled lists it hands out. ContextModel
 * fills a queue with 20 contexts when game data loads; GetContext takes one or makes a new one,
 * and Recycle resets it and puts it back. Lists from GetObjectList, GetIntList and GetStringList
 * go back to ListPool on reset, so callers must not keep them past Recycle.
 */
using System;
using System.Collections.Generic;

public class Context
{
    public bool Returned;
    public bool Breaked;
    public ulong CurModID;
    public bool TriggerByEvent;

    private Dictionary<int, object> ObjectArgMap = new Dictionary<int, object>();
    private Dictionary<int, int> IntArgMap = new Dictionary<int, int>();
    private Dictionary<int, float> FloatArgMap = new Dictionary<int, float>();
    private Dictionary<int, ulong> ULongArgMap = new Dictionary<int, ulong>();
    private Dictionary<int, object> mObjCache = new Dictionary<int, object>();
    private Dictionary<string, object> mObjCacheWithStringKey = new Dictionary<string, object>();

    private readonly List<List<object>> CacheList = new List<List<object>>();

    private readonly List<List<string>> CacheStringList = new List<List<string>>();

    private readonly List<List<int>> CacheIntList = new List<List<int>>();

    /// <summary>
    /// Overwrites matching keys in target but leaves its other entries in place, and object values
    /// are shared rather than cloned. Pooled lists stay with the source, and among the flags only
    /// CurModID is copied, not Returned, Breaked or TriggerByEvent.
    /// </summary>
    public void CopyTo(Context target, bool copyCache)
    {
        foreach (var pair in ObjectArgMap)
        {
            target.ObjectArgMap[pair.Key] = pair.Value;
        }
        foreach (var pair in IntArgMap)
        {
            target.IntArgMap[pair.Key] = pair.Value;
        }
        foreach (var pair in ULongArgMap)
        {
            target.ULongArgMap[pair.Key] = pair.Value;
        }
        foreach (var pair in FloatArgMap)
        {
            target.FloatArgMap[pair.Key] = pair.Value;
        }
        if (copyCache)
        {
            foreach (var pair in mObjCache)
            {
                target.mObjCache[pair.Key] = pair.Value;
            }
            foreach (var pair in mObjCacheWithStringKey)
            {
                target.mObjCacheWithStringKey[pair.Key] = pair.Value;
            }
        }
        target.CurModID = CurModID;
    }

    /// <summary>
    /// Returns true whenever the key exists, even if the stored value is not a T, in which case arg
    /// is null; a string stored under a key and read as List&lt;int&gt; gives true and null.
    /// </summary>
    public bool TryGetObjectArg<T>(ContextArgType argType, out T arg) where T : class
    {
        if (ObjectArgMap.TryGetValue((int)argType, out var _arg))
        {
            arg = _arg as T;
            return true;
        }
        else
        {
            arg = null;
            return false;
        }
    }

    /// <summary>
    /// Null covers both a missing key and a value of another type.
    /// </summary>
    public T GetObjectArg<T>(ContextArgType argType) where T : class
    {
        if (ObjectArgMap.TryGetValue((int)argType, out var arg))
        {
            return arg as T;
        }
        else
            return null;
    }

    public bool TryGetULongArg(ContextArgType argType, out ulong value)
    {
        if (ULongArgMap.TryGetValue((int)argType, out value))
        {
            return true;
        }
        else
            return false;
    }

    public bool TryGetIntArg(ContextArgType argType, out int value)
    {
        if (IntArgMap.TryGetValue((int)argType, out value))
        {
            return true;
        }
        else
            return false;
    }

    public bool TryGetFloatArg(ContextArgType argType, out float value)
    {
        if (FloatArgMap.TryGetValue((int)argType, out value))
        {
            return true;
        }
        else
            return false;
    }

    public void SetObjectArg(ContextArgType argType, object value)
    {
        ObjectArgMap[(int)argType] = value;
    }

    public void SetULongArg(ContextArgType argType, ulong value)
    {
        ULongArgMap[(int)argType] = value;
    }

    public void SetIntArg(ContextArgType argType, int value)
    {
        IntArgMap[(int)argType] = value;
    }

    public void SetFloatArg(ContextArgType argType, float value)
    {
        FloatArgMap[(int)argType] = value;
    }

    public void ClearArg()
    {
        ObjectArgMap.Clear();
        ULongArgMap.Clear();
        IntArgMap.Clear();
        FloatArgMap.Clear();
    }

    /// <summary>
    /// Returns each list handed out by the Get*List methods to ListPool and forgets the cached
    /// objects.
    /// </summary>
    public void ClearCache()
    {
        mObjCache.Clear();
        mObjCacheWithStringKey.Clear();
        foreach (var list in CacheList)
        {
            ListPool<object>.Recycle(list);
        }
        CacheList.Clear();

        foreach (var list in CacheIntList)
        {
            ListPool<int>.Recycle(list);
        }
        CacheIntList.Clear();

        foreach (var list in CacheIntList)
        {
            ListPool<int>.Recycle(list);
        }
        CacheIntList.Clear();

        foreach (var list in CacheStringList)
        {
            ListPool<string>.Recycle(list);
        }
        CacheStringList.Clear();
    }

    /// <summary>
    /// Restores the blank state that ContextModel.Recycle relies on before a context is reused.
    /// </summary>
    public void Reset()
    {
        Returned = false;
        Breaked = false;
        CurModID = 0;
        TriggerByEvent = false;
        ClearCache();
        ClearArg();
    }

    /// <summary>
    /// The list is tracked so that ClearCache can recycle it, and it stays valid only until the
    /// context is reset.
    /// </summary>
    public List<object> GetObjectList()
    {
        var list = ListPool<object>.Get();
        CacheList.Add(list);
        return list;
    }

    public List<int> GetIntList()
    {
        var list = ListPool<int>.Get();
        CacheIntList.Add(list);
        return list;
    }

    public List<string> GetStringList()
    {
        var list = ListPool<string>.Get();
        CacheStringList.Add(list);
        return list;
    }

    public void RemoveULongArg(ContextArgType argType)
    {
        ULongArgMap.Remove((int)argType);
    }

    public void RemoveIntArg(ContextArgType argType)
    {
        IntArgMap.Remove((int)argType);
    }

    public void RemoveFloatArg(ContextArgType argType)
    {
        FloatArgMap.Remove((int)argType);
    }

    public void RemoveObjectArg(ContextArgType argType)
    {
        ObjectArgMap.Remove((int)argType);
    }

    public void CacheObj(int key, object value)
    {
        mObjCache[key] = value;
    }

    /// <summary>
    /// Int and string keys use separate caches; a missing key gives null.
    /// </summary>
    public object GetObjCache(int key)
    {
        mObjCache.TryGetValue(key, out var value);
        return value;
    }

    /// <summary>
    /// Null or empty keys are ignored here and read back as null, so string-keyed caching never
    /// throws on them.
    /// </summary>
    public void CacheObj(string key, object value)
    {
        if (string.IsNullOrEmpty(key))
        {
            return;
        }
        mObjCacheWithStringKey[key] = value;
    }

    public object GetObjCache(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }
        mObjCacheWithStringKey.TryGetValue(key, out var value);
        return value;
    }
}

public class ContextModel : ModelBase<ContextModel>, IModel
{
    /// <summary>
    /// Holds idle contexts, each either reset by Recycle or newly created, so a dequeued one starts
    /// blank.
    /// </summary>
    private readonly Queue<Context> mQueue = new Queue<Context>();

    public Context GetContext()
    {
        if (mQueue.Count > 0)
        {
            return mQueue.Dequeue();
        }
        else
        {
            return new Context();
        }
    }

    /// <summary>
    /// The copy lands on a blank context, so the result holds exactly the source's arguments, its
    /// CurModID and, if copyCache is set, its cached objects.
    /// </summary>
    public Context GetContext(Context context, bool copyCache = false)
    {
        Context result;
        if (mQueue.Count > 0)
        {
            result = mQueue.Dequeue();
        }
        else
        {
            result = new Context();
        }
        context.CopyTo(result, copyCache);
        return result;
    }

    public void Recycle(Context context)
    {
        // Null is ignored. Reset runs before enqueueing so the next GetContext sees no leftover
        // arguments, flags or pooled lists.
        if (context == null)
        {
            return;
        }
        context.Reset();
        mQueue.Enqueue(context);
    }

    void IModel.LoadGameData()
    {
        // Pre-fills the pool with 20 contexts; more are created on demand when it runs empty.
        for (int i = 0; i < 20; i++)
        {
            mQueue.Enqueue(new Context());
        }
    }
    void IModel.LoadInfo()
    {
    }
    void IModel.AfterLoadGameData()
    {
    }
    void IModel.SaveGame(string path)
    {
    }
    void IModel.InitModel(ILogService logService)
    {
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
    }

    void IModel.UnloadUserData()
    {
    }

    void IModel.AfterLoadUserData()
    {
    }
    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
    }
}
