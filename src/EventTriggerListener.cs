using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Receives the drag events of its object; subclasses override the ones they handle and the rest
/// are ignored.
/// </summary>
public class EventTriggerListener : MonoBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public virtual void OnInitializePotentialDrag(PointerEventData eventData)
    {
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
    }
}
