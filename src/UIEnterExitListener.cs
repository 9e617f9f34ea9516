/*
 * Lets code subscribe to pointer enter and exit on a UI object through plain delegates.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class UIEnterExitListener : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
{
    /// <summary>
    /// Reuses an existing listener on the GameObject or adds one, so repeated calls return the same
    /// component.
    /// </summary>
    public static UIEnterExitListener Get(GameObject go)
    {
        UIEnterExitListener l = go.GetComponent<UIEnterExitListener>();
        if (l == null) l = go.AddComponent<UIEnterExitListener>();
        return l;
    }

    public delegate void VoidDelegate(GameObject go, PointerEventData eventData);
    /// <summary>
    /// These are plain delegate fields: assigning with = replaces earlier handlers, and a null
    /// handler makes the event do nothing.
    /// </summary>
    public VoidDelegate onPointerEnter = null;
    public VoidDelegate onPointerExit = null;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (onPointerEnter != null)
            onPointerEnter(gameObject, eventData);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (onPointerExit != null)
            onPointerExit(gameObject, eventData);
    }
}
