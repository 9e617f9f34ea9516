/*
 * Fills a hover tooltip for a MapOverviewItem passed as the first Show argument. It shows the map
 * and region names, a note taken from the region's map mark, and a "Tips" element shown for every
 * region except the player's own.
 */
using UnityEngine;
using TMPro;

public class PanelMapOverviewTooltip : PanelBase
{
    [SerializeField]
    private TextMeshProUGUI m_PositionText;
    [SerializeField]
    private TextMeshProUGUI m_NoteText;

    public override void Init(params object[] args)
    {

    }

    public override void Show(params object[] args)
    {
        MapOverviewItem overviewItem = args[0] as MapOverviewItem;
        MapInfo mInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(overviewItem.MapID);
        RegionInfo rInfo = overviewItem.RegionInfo;

        string mapName = mInfo.GetName();
        string regionName;
        // Unexplored regions show the localized ConstText.Unknown text in place of their name.
        if(overviewItem.IsExplored)
        {
            regionName = rInfo.GetName();
        }
        else
        {
            regionName = Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
        }
        m_PositionText.text = Singleton<LocalizationManager>.Instance.Format("{0}，{1}", mapName, regionName);

        // The note is emptied when there is no map mark or its note is empty, so text from a
        // previous hover does not stay.
        if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapMark(overviewItem.MapID, overviewItem.RegionInfo.ID, out MapMark mapMark)
            && !string.IsNullOrEmpty(mapMark.Note))
        {
            m_NoteText.text = mapMark.Note;
        }
        else
        {
            m_NoteText.text = string.Empty;
        }

        mContainer["Tips"].Active = !SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(overviewItem.MapID, overviewItem.RegionInfo.ID);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {

    }

    public override void UnInit()
    {

    }
}
