/*
 * Shows a treasure map item: its name, description and a small grid sketch of the regions
 * reachable from the treasure's region within the same map. ShowMap walks breadth-first from that
 * region, placing each newly found region one grid cell away in its exit's direction and drawing a
 * connector for each link. MarkObj is then pinned to the starting region and the region list is
 * shifted to centre the used cells.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
public class PanelTreasureMap : PanelBase
{
    public ItemList LineList;
    public ItemList RegionList;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI DescText;
    public GameObject MarkObj;

    /// <summary>
    /// Cell size and gap of the map grid; a cell's position is its grid coordinate times size plus
    /// spacing.
    /// </summary>
    const int UnitWidth = 150;
    const int UnitHeight = 80;
    const int Spacing = 20;

    public override void Init(params object[] args)
    {
        RegionList.Init();
        LineList.Init();
        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
    }

    public override void Show(params object[] args)
    {
        ItemData itemData = args[0] as ItemData;
        TitleText.text = itemData.GetName();
        DescText.text = itemData.GetDesc();
        RegionList.Clear(true);
        LineList.Clear(true);
        itemData.TryGetCustomStringValue(ItemStringValueType.TreasureLocation, out var mapId);
        itemData.TryGetCustomStringValue(ItemStringValueType.TreasureRegion, out var regionId);
        ShowMap(mapId, regionId);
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

    /// <summary>
    /// Without region info the map is left empty and the mark hidden. dictRegionIn marks regions
    /// already queued, dictRegionOut regions already processed.
    /// </summary>
    private void ShowMap(string mapId, string regionId)
    {
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapId, regionId);
        if (regionInfo == null)
        {
            MarkObj.SetActive(false);
            return;
        }


        // The two queues advance together: the n-th region dequeued takes the n-th cell dequeued.
        var queueRegion = QueuePool<KeyValuePair<string, string>>.Get();
        var queueBlock = QueuePool<Vector2Int>.Get();
        var dictRegionIn = HashSetPool<string>.Get();
        var dictRegionOut = HashSetPool<string>.Get();

        var kvp = new KeyValuePair<string, string>(mapId, regionId);
        queueRegion.Enqueue(kvp);
        dictRegionIn.Add(regionId);
        queueBlock.Enqueue(Vector2Int.zero);

        //一次计算出定位和大小
        int startPosX = 0, endPosX = 0;
        int startPosY = 0, endPosY = 0;


        while (queueRegion.Count > 0)
        {
            //初始化一个node,放地图上
            var pair = queueRegion.Dequeue();
            var locationID = pair.Key;
            var regionID = pair.Value;
            var curInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(locationID, regionID);

            var block = queueBlock.Dequeue();

            var container = mContainer[RegionList.InstantiateItem()];
            // Cell (1, -1) lands at (170, -100).
            container.transform.localPosition = new Vector2(block.x * (UnitWidth + Spacing), block.y * (UnitHeight + Spacing));
            container["Name"].TextMeshProUGUI.text = curInfo.GetName();
            //记录极限大小
            if (block.x > endPosX) endPosX = block.x;
            else if (block.x < startPosX) startPosX = block.x;
            // These bounds feed the centring at the end.
            if (block.y > endPosY) endPosY = block.y;
            else if (block.y < startPosY) startPosY = block.y;

            //先在遍历子区域
            for (int locationExitID = 0; locationExitID < 8; locationExitID++)
            {
                // Each region has up to eight exit slots; slots without displayable info are
                // skipped.
                var exitInfo = curInfo.GetDisplayableExitInfo(locationExitID);
                if (exitInfo == null) continue;
                //当前是0，出口的去向是地点自己可用跳过
                if (exitInfo.LocationID.Equals(locationID) && exitInfo.RegionID.Equals(regionID)) continue;
                // Exits to other maps are not drawn, so the sketch stays on the treasure's map.
                if (exitInfo.LocationID != mapId) continue;


                // The exit's direction indexes DirectionArray to give the neighbouring cell.
                var dir = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[exitInfo.Direction];
                var neighbor = new Vector2Int(block.x + dir.x, block.y + dir.y);
                //出现坐标不是4象限了，可能绕圈了，回溯，即使是，也不算死循环，算有多个出口了
                if (Mathf.Abs(neighbor.x) > 2 || Mathf.Abs(neighbor.y) > 2) continue;
                //终点不在集合里才算
                if (!dictRegionIn.Contains(exitInfo.RegionID))
                {
                    // A region gets a cell only when first found, so later routes to it do not
                    // move it.
                    queueBlock.Enqueue(neighbor);
                    dictRegionIn.Add(exitInfo.RegionID);

                    KeyValuePair<string, string> kvpNext = new KeyValuePair<string, string>(exitInfo.LocationID, exitInfo.RegionID);
                    queueRegion.Enqueue(kvpNext);
                }
                //记录线条(只记录强提示出口)
                if (!dictRegionOut.Contains(exitInfo.RegionID))
                {
                    // A connector is drawn unless the target region is already processed, so a
                    // link between two regions is drawn once, from the region processed first. It
                    // sits half a cell from the centre and is rotated from up to the exit
                    // direction; diagonals are Spacing times the square root of 2 long.
                    var line = LineList.InstantiateItem() as RectTransform;
                    line.anchoredPosition = new Vector2(container.transform.localPosition.x + dir.x * UnitWidth * 0.5f, container.transform.localPosition.y + dir.y * UnitHeight * 0.5f);
                    line.localEulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.up, new Vector2(dir.x, dir.y)));
                    if (dir.IsStraight())
                    {
                        line.sizeDelta = new Vector2(line.sizeDelta.x, Spacing);
                    }
                    else
                    {
                        line.sizeDelta = new Vector2(line.sizeDelta.x, Spacing * Mathf.Sqrt(2f));
                    }
                }
            }

            //记录这个region被计算过，由于维护位置，只需要计算线
            dictRegionOut.Add(regionID);
        }

        // Item 0 is the starting region, the first one placed after Show cleared the list.
        MarkObj.transform.SetParent(RegionList.GetItem(0));
        (MarkObj.transform as RectTransform).anchoredPosition = new Vector2(0, 15f);
        MarkObj.SetActive(true);

        // Moves the list against the midpoint of the used cells: x cells from -1 to 2 give (2 +
        // -1) * -1 / 2 * 150 = -75.
        mContainer[RegionList.transform].rectTransform.localPosition = new Vector2((endPosX + startPosX) * -1f / 2 * UnitWidth, (endPosY + startPosY) * -1f / 2 * UnitHeight);
        HashSetPool<string>.Recycle(dictRegionOut);
        HashSetPool<string>.Recycle(dictRegionIn);
        QueuePool<KeyValuePair<string, string>>.Recycle(queueRegion);
        QueuePool<Vector2Int>.Recycle(queueBlock);
    }
}
