using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Passes the scroll-wheel events over its object on to ScrollEvent's listeners.
/// </summary>
public class ScrollListener : MonoBehaviour, IScrollHandler
{
    public class ScrollEventType : UnityEvent<PointerEventData> { }

    public ScrollEventType ScrollEvent = new ScrollEventType();

    public void OnScroll(PointerEventData eventData)
    {
        ScrollEvent.Invoke(eventData);
    }
}
