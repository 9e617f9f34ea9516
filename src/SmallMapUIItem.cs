/*
 * Represents one region tile on the small map. A left click broadcasts "SmallMap.OnRegionClicked"
 * with the tile itself. The tile keeps its marks in a list ordered by SmallMapMarkType value and
 * lines them up leftward from the root. SetMode switches the hover colour transition on or off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SmallMapUIItem : MonoBehaviour, IPointerClickHandler
{
    public SmallMapUIItemMode Mode;

    [DisplayOnly]
    public string MapID;

    [DisplayOnly]
    public string RegionID;

    [DisplayOnly]
    public string SelectedBuildingEntityID;

    [NonSerialized]
    public Transform CustomMarkTransform;

    [SerializeField]
    private ColorTransition m_ColorTransition;

    public Transform MapMarkRoot;

    [NonSerialized]
    public List<SmallMapMark> MapMarks;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Listeners receive this tile; non-exit marks forward their clicks here as well.
            EventDispatcher.Broadcast<SmallMapUIItem>("SmallMap.OnRegionClicked", this);
        }
    }

    public void ResetData()
    {
        SelectedBuildingEntityID = null;
        // The list is only created by AddMapMark, so it may still be null here.
        MapMarks?.Clear();
    }

    public void SetMode(SmallMapUIItemMode mode)
    {
        Mode = mode;
        switch (mode)
        {
            // Disabled items turn off the hover colour transition; both other modes keep it on.
            case SmallMapUIItemMode.Disabled:
                m_ColorTransition.interactable = false;
                break;
            case SmallMapUIItemMode.Normal:
            case SmallMapUIItemMode.Selectable:
                m_ColorTransition.interactable = true;
                break;
        }
    }

    public void AddMapMark(SmallMapMark mapMark)
    {
        if (MapMarks == null)
        {
            MapMarks = new List<SmallMapMark>();
        }
        // The new mark goes before the first mark whose type is not lower. With types [1,3], a new
        // 3 lands at index 1, giving [1, new 3, 3].
        int num = 0;
        for (int i = 0; i < MapMarks.Count && mapMark.Type > MapMarks[i].Type; i++)
        {
            num++;
        }
        MapMarks.Insert(num, mapMark);
        // The mark is parented before being placed, so its anchored position is relative to
        // MapMarkRoot.
        mapMark.transform.SetParent(MapMarkRoot);
        UpdateMarksPosition();
        mapMark.Init(PanelEnum.ToolTip);
    }

    public SmallMapMark RemoveMapMark(SmallMapMarkType type)
    {
        if (MapMarks == null)
        {
            return null;
        }
        // Only the first mark of the requested type is removed and returned.
        for (int i = 0; i < MapMarks.Count; i++)
        {
            if (MapMarks[i].Type == type)
            {
                SmallMapMark result = MapMarks[i];
                MapMarks.RemoveAt(i);
                UpdateMarksPosition();
                return result;
            }
        }
        return null;
    }

    private void UpdateMarksPosition()
    {
        for (int i = 0; i < MapMarks.Count; i++)
        {
            SmallMapMark smallMapMark = MapMarks[i];
            RectTransform rectTransform = smallMapMark.transform as RectTransform;
            // The last mark sits at x = 0, and each earlier one sits 24 units further left. Three
            // marks therefore land at -48, -24 and 0.
            rectTransform.anchoredPosition = new Vector2(-24 * (MapMarks.Count - 1 - i), 0);
        }
    }
}
