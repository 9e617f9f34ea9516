/*
 * Forwards left clicks on a tip row to a delegate. The row stores its tip type and whether its
 * sub-list is expanded.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class UITipItem : MonoBehaviour, IPointerClickHandler
{
    //统一触发
    public delegate void VoidDelegate(GameObject go, PointerEventData eventData);

    public VoidDelegate mOnPointerClick;

    public int TipType;

    public bool Switch = false;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            mOnPointerClick?.Invoke(gameObject, eventData);
        }
    }
}
