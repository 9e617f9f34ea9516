using UnityEngine;

/// <summary>
/// Pool of scene objects made from the built-in prefab "{T}.prefab" and handed out as their T
/// component: active while handed out, inactive while waiting for reuse, kept across scene loads.
/// </summary>
public class PrefabComponentPool<T> : GenericObjectPool<T> where T : Component
{
    protected override T InstantiateObject()
    {
        GameObject go = Singleton<ResourcesManager>.Instance.GetInstance(typeof(T).Name + ".prefab", string.Empty) as GameObject;
        if (go == null)
        {
            return null;
        }
        Object.DontDestroyOnLoad(go);
        return go.GetComponentInChildren<T>(true);
    }

    protected override void OnObjectInstantiate(T obj)
    {
        obj.gameObject.SetActive(true);
    }

    protected override void OnObjectRecycle(T obj)
    {
        obj.gameObject.SetActive(false);
    }

    protected override void OnObjectDispose(T obj)
    {
        Object.Destroy(obj.gameObject);
    }
}
