/*
 * A character row that calls onClick with its ChrID on a plain left click and onRightClick when
 * Left Control is held. Drags and other buttons are ignored. ShowPanel opens the character's
 * tooltip panel and tells it which callbacks are set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIChrItem : ScrollableTooltip, IPointerClickHandler
{
    public delegate void VoidDelegate(int id);
   
    public VoidDelegate onClick;
    public VoidDelegate onRightClick;

    public int ChrID;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left || eventData.dragging)
        {
            return;
        }

        if(!Input.GetKey(KeyCode.LeftControl))
            onClick?.Invoke(ChrID);
        else
            onRightClick?.Invoke(ChrID);
    }

    public override void ShowPanel()
    {
        var chr = CharacterModel.Instance.GetChrByID(ChrID);
        if (chr != null)
        {
            var panel = UIManager.Instance.OpenUnique(mPanelEnum, chr, onClick != null, onRightClick != null);
            PanelID = panel.PanelID;
            ShowAtFixedPosition(panel);
        }
    }
}
