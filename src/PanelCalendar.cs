/*
 * Lists every festival from the festival model as one item with three lines: the name in cyan, its
 * date, and its map and region.
 */
using System.Text;
using Custom;
using UnityEngine;

public class PanelCalendar : PanelBase
{
    public ItemList ItemList;

    public override void Init( params object[] args )
    {
        ItemList.Init();
        mContainer["CloseBtn"].SetButtonOnClick( OnCancel );
    }

    public override void Show( params object[] args )
    {
        ItemList.Clear();
        // One pooled builder serves all items; it is cleared after each item and recycled at the
        // end.
        StringBuilder sb = Util.GetStringBuilder();

        foreach( var pair  in FestivalModel.Instance.mGameData.FestivalInfoMap )
        {
            FestivalInfo info = pair.Value;
            sb.AppendLine( LocalizationManager.Instance.Format("·<color=#00ffff>{0}</color>", info.GetName()));
            sb.AppendLine(  LocalizationManager.Instance.FormatTextID("1381",TimeModel.Instance.GetFestivalDate(info.StartTime,info.Duration)));

            MapInfo mapInfo = MapModel.Instance.GetMapInfo( info.MapID );
            RegionInfo regionInfo =  MapModel.Instance.GetRegionInfo(info.MapID, info.RegionID ) ;
            // The null-conditional calls pass null names when the map or region info is not found.
            sb.AppendLine( LocalizationManager.Instance.FormatTextID("1247",mapInfo?.GetName(), regionInfo?.GetName()));

            TransformContainer container = mContainer[ItemList.InstantiateItem()];
            container.TextMeshProUGUI.text =sb.ToString();
            sb.Clear();
        }

        // After recycling, the list's anchored position is reset to zero so each opening starts
        // from the same spot.
        Util.RecycleStringBuiler( sb );
        ( ItemList.transform as RectTransform ).anchoredPosition = Vector2.zero;

    }




    public override void Refresh( params object[] args )
    {

    }
    public override void Hide()
    {

    }

    public override void UnInit()
    {
    }



}
