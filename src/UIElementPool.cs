/*
 * Two pools of UI transforms, one plain and one keyed, share the same lifecycle. The template is
 * hidden when it is set. Clones are shown and moved under Parent when handed out, hidden when
 * recycled and destroyed on dispose.
 */
using UnityEngine;

/// <summary>
/// 该类为UI物体池
/// 用于特定Panel中针对物体的对象池
/// 可以通过设置模板来完成对应UI物体的创建
/// 注意设定的模板要在实例化之前才能生效
/// </summary>
public class UIElementPool : GenericObjectPool<Transform>
{
    public Transform Parent;

    public UIElementPool(Transform Parent)
    {
        this.Parent = Parent;
    }


    public override void SetTemplate(Transform tmp)
    {
        base.SetTemplate(tmp);
        // The template is deactivated so it stays hidden. Clones made from it start inactive until
        // OnObjectInstantiate shows them.
        tmp.gameObject.SetActive(false);
    }
    protected override Transform InstantiateObject()
    {
        return GameObject.Instantiate(tmp);
    }
    protected override void OnObjectInstantiate(Transform obj)
    {
        obj.gameObject.SetActive(true);
        // Both Parent and obj must be RectTransforms; any other transform becomes null in these
        // casts.
        PanelUtil.SetParentAndKeepSize(Parent as RectTransform, obj as RectTransform);
    }
    protected override void OnObjectRecycle(Transform obj)
    {
        obj.gameObject.SetActive(false);
    }
    protected override void OnObjectDispose(Transform obj)
    {
        GameObject.Destroy(obj.gameObject);
    }

    public void Dispose()
    {
        base.DisposeAll(true);
    }
}

public class UIElementDictPool<TKey> : GenericObjectDictPool<TKey, Transform>
{
    public Transform Parent;

    public UIElementDictPool(Transform Parent)
    {
        this.Parent = Parent;
    }

    public override void SetTemplate(Transform tmp)
    {
        base.SetTemplate(tmp);
        tmp.gameObject.SetActive(false);
    }
    protected override Transform InstantiateObject()
    {
        return GameObject.Instantiate(tmp);
    }
    protected override void OnObjectInstantiate(TKey key, Transform obj)
    {
        obj.gameObject.SetActive(true);
        // This matches the unkeyed pool: the key plays no part in showing or placing the clone.
        PanelUtil.SetParentAndKeepSize(Parent as RectTransform, obj as RectTransform);
    }
    protected override void OnObjectRecycle(TKey key, Transform obj)
    {
        obj.gameObject.SetActive(false);
    }
    protected override void OnObjectDispose(Transform obj)
    {
        GameObject.Destroy(obj.gameObject);
    }

    public void Dispose()
    {
        base.DisposeAll(true);
    }
}
