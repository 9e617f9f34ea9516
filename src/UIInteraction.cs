/*
 * Reports left-button clicks on its GameObject to mOnPointerClick with the object and the event;
 * the public fields carry interaction data that this class does not read.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIInteraction : MonoBehaviour, IPointerClickHandler
{
    public delegate void VoidDelegate(GameObject go, PointerEventData eventData);
    public VoidDelegate mOnPointerClick;

    public UIInteractionType Type;
    public int GeneralInteractionID;
    public string SpecialInteractionID;
    public InquiryData Inquiry;
    public object CustomID;
    public string QuestID;
    public int QuestStage;

    public void OnPointerClick(PointerEventData eventData)
	{
        if(eventData.button == PointerEventData.InputButton.Left)
		{
            mOnPointerClick?.Invoke(gameObject, eventData);
		}
	}
}
