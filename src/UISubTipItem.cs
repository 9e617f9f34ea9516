/*
 * Forwards left clicks on a tip's sub-row to a delegate and stores the tip type, sub-item type and
 * SubData index the row shows.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class UISubTipItem : MonoBehaviour, IPointerClickHandler
{
    public delegate void VoidDelegate(GameObject go, PointerEventData eventData);

    public VoidDelegate mOnPointerClick;

    public int TipsType;
    public TipSubItemType SubType;
    public int Index;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            mOnPointerClick?.Invoke(gameObject, eventData);
        }
    }
}
