/*
 * A direction button for the current region. A left click calls mOnPointerClick with the button's
 * GameObject. On hover, it previews the neighbouring region reached through the passable exit in
 * Direction, but only when that region may be shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIRegionItem : ToolTip, IPointerClickHandler
{
    public delegate void VoidDelegate(GameObject go, PointerEventData eventData);

    public VoidDelegate mOnPointerClick;

    public int Direction;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // mOnPointerClick must be assigned before the first left click, or this call throws.
            mOnPointerClick(base.gameObject, eventData);
        }
    }

    public override void ShowPanel()
    {
        int direction = Direction;
        // A Direction of -1 means no neighbour, so no tooltip is shown.
        if (direction == -1)
        {
            return;
        }
        RegionInfo curRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        // With no current region, or no passable exit that way, exitInfo is null and nothing
        // opens.
        ExitInfo exitInfo = curRegionInfo?.GetPassableExitInfo(direction, null);
        if (exitInfo != null)
        {
            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID);
            // A preview is shown only if the target needs no exploring, always allows a preview,
            // or has already been explored.
            if (!regionInfo.CheckAttributes(RegionAttributes.NeedExplore) || regionInfo.CheckAttributes(RegionAttributes.AlwaysShowPreview) || SingletonMonoBehaviour<MapModel>.Instance.IsRegionExplored(exitInfo.LocationID, exitInfo.RegionID))
            {
                PanelBase panelBase = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.RegionPreview, exitInfo.LocationID, exitInfo.RegionID);
                base.PanelID = panelBase.PanelID;
                ShowAtFixedPosition(panelBase);
            }
        }
    }
}
