/*
 * Forwards Unity EventSystem drag events on a GameObject to delegates that can be assigned, each
 * receiving the object and the pointer data. Get returns the existing listener or adds one, and an
 * unassigned delegate makes its event do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIDragListener : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    static public UIDragListener Get(GameObject go)
    {
        UIDragListener listener = go.GetComponent<UIDragListener>();
        if (listener == null) listener = go.AddComponent<UIDragListener>();
        return listener;
    }
    public delegate void VoidDelegate(GameObject go, PointerEventData eventData);
    public VoidDelegate onBeginDrag = null;
    public VoidDelegate onEndDrag = null;
    public VoidDelegate onDrag = null;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (onBeginDrag != null) onBeginDrag(gameObject, eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (onEndDrag != null) onEndDrag(gameObject, eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (onDrag != null) onDrag(gameObject, eventData);
    }
}
