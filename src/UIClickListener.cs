using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Relays left, right and double clicks to assignable delegates, passing this GameObject along.
/// </summary>
public class UIClickListener : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Reuses an existing listener, so repeated calls share one component per object.
    /// </summary>
    public static UIClickListener Get(GameObject go)
    {
        UIClickListener listener = go.GetComponent<UIClickListener>();
        if (listener == null) listener = go.AddComponent<UIClickListener>();
        return listener;
    }

    public delegate void VoidDelegate(GameObject go, PointerEventData eventData);
    public VoidDelegate mOnPointerClick = null;
    public VoidDelegate mOnRightClick = null;
    public VoidDelegate mOnDoublePointerClick = null;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (mOnRightClick != null) mOnRightClick(gameObject, eventData);
            return;
        }
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        // The second click of a double click goes to the double-click handler when there is one.
        if (eventData.clickCount >= 2 && mOnDoublePointerClick != null)
        {
            mOnDoublePointerClick(gameObject, eventData);
        }
        else if (mOnPointerClick != null)
        {
            mOnPointerClick(gameObject, eventData);
        }
    }
}
