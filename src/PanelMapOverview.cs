/*
 * Draws a grid overview of the player's current map and keeps it in sync through EventDispatcher
 * events. Show() walks the map breadth-first from its center region along displayable exits. It
 * places one region item per reached region at 36-pixel grid steps and draws connector lines from
 * explored regions, reusing existing list items before creating new ones and trimming leftovers.
 * RegionIndexMap, filled during that walk, lets the move, current-position and region-update
 * handlers find a single item and refresh its icon and mark overlay without a rebuild. Listeners
 * are added in Show(args) and removed in Hide; left and right clicks set a temporary mark or start
 * navigation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class PanelMapOverview : PanelBase
{
    /// <summary>
    /// Pool of mark overlay items that UpdateItemSprite attaches under region items; it is cleared
    /// on each rebuild.
    /// </summary>
    [SerializeField]
    private ItemList m_MarkItemList;

    #region 组件
    public ItemList LineList;
    public ItemList RegionList;
    public ScrollRect mScrollRect;
    /// <summary>
    /// GetSprite reads fixed indices up to 24, so the array needs at least 25 entries.
    /// </summary>
    public Sprite[] Sprites;
    public RectTransform CurrentPosMark;
    #endregion

    /// <summary>
    /// One grid step is a cell plus the gap, 28 + 8 = 36 pixels, on both axes.
    /// </summary>
    private const int UnitWidth = 28;
    private const int UnitHeight = 28;
    private const int Spacing = 8;

    // 地图ID => 地区ID => ItemList索引
    private Dictionary<string, Dictionary<string, int>> RegionIndexMap = new Dictionary<string, Dictionary<string, int>>();

    /// <summary>
    /// Sizes the region template and the current-position marker to one cell, so every region item
    /// created later matches the grid step used for placement.
    /// </summary>
    public override void Init(params object[] args)
    {
        RegionList.Init(null);
        LineList.Init(null);
        m_MarkItemList.Init();

        RectTransform tmp = RegionList.m_template as RectTransform;
        tmp.sizeDelta = new Vector2(UnitWidth, UnitHeight);
        CurrentPosMark.sizeDelta = new Vector2(UnitWidth, UnitHeight);
    }

    /// <summary>
    /// Builds the grid first, then subscribes; the "MapOverview.Refresh" event reuses the
    /// parameterless Show for a full rebuild.
    /// </summary>
    public override void Show(params object[] args)
    {
        Show();

        EventDispatcher.AddListener<bool>("MapOverview.UpdateOnMoveComplete", UpdateOnMoveComplete);
        EventDispatcher.AddListener("MapOverview.UpdateCurrentPos", UpdateCurrentPos);
        EventDispatcher.AddListener("MapOverview.Refresh", Show);
        EventDispatcher.AddListener<MapOverviewItem>("MapOverview.OnRegionClicked", OnRegionClicked);
        EventDispatcher.AddListener<MapOverviewItem>("MapOverview.OnRegionRightClicked", OnRegionRightClicked);
        EventDispatcher.AddListener<string, string>("MapOverview.UpdateRegionUI", UpdateRegionUI);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        // Each removal mirrors a registration in Show(args) with the same handler and type
        // arguments.
        EventDispatcher.RemoveListener<bool>("MapOverview.UpdateOnMoveComplete", UpdateOnMoveComplete);
        EventDispatcher.RemoveListener("MapOverview.UpdateCurrentPos", UpdateCurrentPos);
        EventDispatcher.RemoveListener("MapOverview.Refresh", Show);
        EventDispatcher.RemoveListener<MapOverviewItem>("MapOverview.OnRegionClicked", OnRegionClicked);
        EventDispatcher.RemoveListener<MapOverviewItem>("MapOverview.OnRegionRightClicked", OnRegionRightClicked);
        EventDispatcher.RemoveListener<string, string>("MapOverview.UpdateRegionUI", UpdateRegionUI);
    }

    public override void UnInit()
    {
    }

    /// <summary>
    /// Picks an icon by priority: temporary mark (24), map mark (0), unexplored (2), region on a
    /// map other than the player's (4), custom icon, shop type, then entity functions. For example,
    /// an unexplored, unmarked region yields Sprites[2] even if it holds a shop.
    /// </summary>
    private Sprite GetSprite(string mapID, RegionInfo regionInfo, bool showDetail)
    {
        if(SingletonMonoBehaviour<MapModel>.Instance.IsTemporaryMarkedPosition(mapID, regionInfo.ID))
        {
            return Sprites[24];
        }

        if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapMark(mapID, regionInfo.ID, out MapMark _))
        {
            return Sprites[0];
        }

        if (!showDetail)
        {
            return Sprites[2];
        }
        else if(mapID != SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID)
        {
            return Sprites[4];
        }

        Sprite sprite = null;
        // A custom icon wins over shop and entity icons only when Custom.Util.GetSprite returns a
        // sprite; otherwise the search falls through.
        if (!string.IsNullOrEmpty(regionInfo.CustomIcon))
        {
            sprite = Custom.Util.GetSprite(regionInfo.CustomIcon);
        }

        if (sprite != null)
        {
            return sprite;
        }

        // A negative RegionShopType means no shop, and the entity scan below is used instead.
        if (regionInfo.RegionShopType >= 0)
        {
            switch ((ShopType)regionInfo.RegionShopType)
            {
                case ShopType.Custom:
                    // Entities are checked in list order, and the first with a cart driver, boat
                    // man or inn waiter function decides; a custom shop with none of them gets
                    // Sprites[23].
                    foreach (string entID in regionInfo.EntityIDList)
                    {
                        MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entID);
                        MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(entityData.InfoID);
                        if (entityInfo.HaveFunctionValue(EntityFunctionType.CartDriver))
                        {
                            return Sprites[3];
                        }
                        else if (entityInfo.HaveFunctionValue(EntityFunctionType.BoatMan))
                        {
                            return Sprites[6];
                        }
                        else if (entityInfo.HaveFunctionValue(EntityFunctionType.InnWaiter))
                        {
                            return Sprites[22];
                        }
                    }
                    return Sprites[23];
                case ShopType.Smith:
                    return Sprites[7];
                case ShopType.Medicine:
                    return Sprites[8];
                case ShopType.FoodMaterial:
                    return Sprites[9];
                case ShopType.Sundry:
                    return Sprites[10];
                case ShopType.Cloth:
                    return Sprites[11];
                case ShopType.Pawn:
                    return Sprites[12];
                case ShopType.Fan:
                    return Sprites[13];
                case ShopType.Food:
                    return Sprites[14];
                case ShopType.Tea:
                    return Sprites[15];
                case ShopType.Weapon:
                    return Sprites[16];
                case ShopType.Armor:
                    return Sprites[17];
                case ShopType.Fruit:
                    return Sprites[18];
                case ShopType.Flower:
                    return Sprites[19];
                case ShopType.Book:
                    return Sprites[20];
                case ShopType.Jewel:
                    return Sprites[21];
                default:
                    return Sprites[0];
            }
        }

        // Same function checks as for the custom shop, plus school buildings; the first entity
        // matching any branch returns, so list order decides between them.
        foreach (string entID in regionInfo.EntityIDList)
        {
            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entID);
            MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(entityData.InfoID);
            if (entityInfo.HaveFunctionValue(EntityFunctionType.CartDriver))
            {
                return Sprites[3];
            }
            else if (entityInfo.HaveFunctionValue(EntityFunctionType.BoatMan))
            {
                return Sprites[6];
            }
            else if(entityInfo.HaveFunctionValue(EntityFunctionType.InnWaiter))
            {
                return Sprites[22];
            }
            else if (entityData.HasProperty(EntityProperty.SchoolBuilding))
            {
                BuildingData buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(entID);
                if(buildingData != null)
                {
                    // Sprites[5] is used only for a finished building whose InfoID is 8 and whose
                    // house belongs to the leader. Any other school building with a building
                    // record gets Sprites[1], while one without a record lets the scan continue.
                    if (buildingData.InfoID == 8 && buildingData.BuildStatus == (int)CityBuildStatus.Finished)
                    {
                        HouseData houseData = SingletonMonoBehaviour<HouseModel>.Instance.GetHouseByBuildingID(buildingData.ID);
                        if (houseData != null)
                        {
                            if (houseData.OwnerChrID == SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader().ID)
                            {
                                return Sprites[5];
                            }
                        }
                    }

                    return Sprites[1];
                }
            }
        }
        // Fallback when no entity matches, including an empty entity list.
        return Sprites[0];
    }

    private void UpdateCurrentPos()
    {
        // The index < RegionList.Count check keeps a stale index from reaching GetItem after the
        // list shrank.
        if(RegionIndexMap.TryGetValue(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, out var indexDic)
            && indexDic.TryGetValue(SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID, out int index)
            && index < RegionList.Count)
        {
            // Parenting the marker to the region item and zeroing its local position puts it on
            // that cell. It is hidden when the player's region was not placed, such as on cart or
            // ship maps where no items are built.
            CurrentPosMark.gameObject.SetActive(true);
            CurrentPosMark.SetParent(RegionList.GetItem(index));
            CurrentPosMark.localPosition = Vector3.zero;
        }
        else
        {
            CurrentPosMark.gameObject.SetActive(false);
        }
    }

    private bool TryGetRegionIndex(string mapID, string regionID, out int index)
    {
        // Null or empty IDs, or IDs missing from RegionIndexMap, return false with index -1.
        if(string.IsNullOrEmpty(mapID) || string.IsNullOrEmpty(regionID))
        {
            index = -1;
            return false;
        }

        if(RegionIndexMap.TryGetValue(mapID, out var indexDic) && indexDic.TryGetValue(regionID, out index))
        {
            return true;
        }

        index = -1;
        return false;
    }

    private void UpdateOnMoveComplete(bool exploreNewRegion)
    {
        // A newly explored region or a change of map can change which regions are reached and
        // drawn, so those cases rebuild everything; a move within the same map only refreshes two
        // items and recenters.
        if (exploreNewRegion || SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID != SingletonMonoBehaviour<MapModel>.Instance.mUserData.LastLocationID)
        {
            Show();
            return;
        }

        // 更新地区状态
        if(TryGetRegionIndex(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LastLocationID, SingletonMonoBehaviour<MapModel>.Instance.mUserData.LastRegionID, out int lastIndex))
        {
            // Refreshes the icon and mark overlay of the region just left.
            Transform item = RegionList.GetItem(lastIndex);
            if(item != null)
            {
                MapOverviewItem overviewItem = item.GetComponent<MapOverviewItem>();
                UpdateItemSprite(mContainer[item], overviewItem);
            }
        }

        RegionInfo curRegion = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        // A region that is missing or not shown on the map has no item to center on, so a full
        // rebuild is used instead.
        if (curRegion == null || curRegion.IsShownOnMap == false)
        {
            Show();
            return;
        }
        MapInfo mInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID);
        RegionInfo mapCenterRegion = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mInfo.ID, mInfo.MapCenterID);
        MapData mData;
        SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, out mData);

        (float, float) center = mData.GetCenterPos(mapCenterRegion, UnitWidth, UnitHeight, Spacing);
        // The position comes from grid coordinates relative to the map center: with the center at
        // CoordX 1 and the player at CoordX 3, x = center.Item1 + 2 * 36 = center.Item1 + 72.
        // Negating it as the list's anchored position brings that cell to the list origin.
        Vector2 targetPos = new Vector2(
            center.Item1 + (curRegion.CoordX - mapCenterRegion.CoordX) * (UnitWidth + Spacing),
            center.Item2 + (curRegion.CoordY - mapCenterRegion.CoordY) * (UnitHeight + Spacing));
        (RegionList.transform as RectTransform).anchoredPosition = -targetPos;

        if (TryGetRegionIndex(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID, out int curIndex))
        {
            Transform item = RegionList.GetItem(curIndex);
            if (item != null)
            {
                MapOverviewItem overviewItem = item.GetComponent<MapOverviewItem>();
                UpdateItemSprite(mContainer[item], overviewItem);
            }
        }
    }

    /// <summary>
    /// Sets the icon, then keeps at most one mark overlay per item in overviewItem.MarkTrans. It is
    /// reused when present and created from m_MarkItemList at the item's center when missing. It is
    /// removed when the region has no map mark or is the temporary mark, whose icon GetSprite
    /// already shows.
    /// </summary>
    private void UpdateItemSprite(TransformContainer container, MapOverviewItem overviewItem)
    {
        container.Image.sprite = GetSprite(overviewItem.MapID, overviewItem.RegionInfo, overviewItem.IsExplored);

        if (SingletonMonoBehaviour<MapModel>.Instance.IsTemporaryMarkedPosition(overviewItem.MapID, overviewItem.RegionInfo.ID)==false
            && SingletonMonoBehaviour<MapModel>.Instance.TryGetMapMark(overviewItem.MapID, overviewItem.RegionInfo.ID, out MapMark mapMark))
        {
            if(overviewItem.MarkTrans)
            {
                mapMark.SetImage(mContainer[overviewItem.MarkTrans].Image);
            }
            else
            {
                Transform item = m_MarkItemList.InstantiateItem();
                mapMark.SetImage(mContainer[item].Image);
                item.SetParent(container.transform);
                item.localPosition = Vector3.zero;
                overviewItem.MarkTrans = item;
            }
        }
        else
        {
            if(overviewItem.MarkTrans)
            {
                m_MarkItemList.RemoveItem(overviewItem.MarkTrans);
                overviewItem.MarkTrans = null;
            }
        }
    }

    private void Show()
    {
        // Because the mark pool is emptied here, each placed item resets MarkTrans before
        // UpdateItemSprite runs.
        RegionIndexMap.Clear();
        m_MarkItemList.Clear();

        MapInfo mInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID);
        // Without map info the method returns right after clearing, and no items are rebuilt or
        // trimmed.
        if (mInfo == null)
        {
            return;
        }
        MapData mData;
        SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID, out mData);
        (int, int) tuple = mData.GetMapSize(UnitWidth, UnitHeight, Spacing);
        // The map's pixel size becomes the region list's size below.
        int mapWidth = tuple.Item1;
        int mapHeight = tuple.Item2;
        // Existing items are reused by position, region items 0 to regionOriCount-1 first, before
        // new ones are instantiated. The counters left after the walk mark where the unused items
        // begin.
        int regionOriCount = RegionList.Count;
        int lineOriCount = LineList.Count;
        int regionIdx = 0;          // 新项目在ItemList中的索引
        int lineIdx = 0;            // 新项目在ItemList中的索引

        // Cart and ship locations skip the walk entirely, so regionIdx and lineIdx stay 0 and the
        // trimming below removes every existing region and line item.
        bool IsSpecialMap()
        {
            return SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID == SingletonMonoBehaviour<MapModel>.Instance.mGameData.CartLocationID
                || SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID == SingletonMonoBehaviour<MapModel>.Instance.mGameData.ShipLocationID;
        }

        if (!IsSpecialMap())
        {
            RectTransform targetRT = RegionList.transform as RectTransform;
            targetRT.sizeDelta = new Vector2(mapWidth, mapHeight);
            // 使用广度优先遍历处理地区
            Queue<KeyValuePair<string, string>> queue = QueuePool<KeyValuePair<string, string>>.Get();     // <地图ID, 地区ID>
            Queue<Vector2> posQueue = QueuePool<Vector2>.Get();        // 地区坐标
            Dictionary<string, Dictionary<string, bool>> tempMap = DictionaryPool<string, Dictionary<string, bool>>.Get();// <地图ID, <地区ID, 状态>>
            Dictionary<string, bool> alreadySignMap = DictionaryPool<string, bool>.Get();        // 记录线段放置存盘，防止重复放置线段
            // 当前地点放入待遍历队列
            string curMapID = SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID;
            // The walk starts at the map's center region, not at the player's region.
            RegionInfo curRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(curMapID, mInfo.MapCenterID);
            KeyValuePair<string, string> current = new KeyValuePair<string, string>(curMapID, curRegionInfo.ID);
            queue.Enqueue(current);
            // tempMap records every region ever enqueued, keyed by map then region, so each is
            // placed once even when several exits lead to it.
            tempMap.Add(curMapID, DictionaryPool<string, bool>.Get());
            tempMap[curMapID][curRegionInfo.ID] = true;
            (float, float) tuple2 = mData.GetCenterPos(curRegionInfo, UnitWidth, UnitHeight, Spacing);
            // posQueue runs in step with queue: every enqueue into one is paired with an enqueue
            // into the other, so each dequeue yields a region and its pixel position.
            posQueue.Enqueue(new Vector2(tuple2.Item1, tuple2.Item2));

            while (queue.Count > 0)
            {
                // 处理本地点数据
                KeyValuePair<string, string> item = queue.Dequeue();
                string mapID = item.Key;
                string regionID = item.Value;
                RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
                Vector2 itemPos = posQueue.Dequeue();
                // A region counts as explored when it lacks the NeedExplore attribute or MapModel
                // reports it explored.
                bool isExplored = !regionInfo.CheckAttributes(RegionAttributes.NeedExplore) || SingletonMonoBehaviour<MapModel>.Instance.IsRegionExplored(mapID, regionID);

                TransformContainer cont;
                int regionIndex;
                if (regionIdx < regionOriCount)
                {
                    cont = mContainer[RegionList.GetItem(regionIdx)];
                    regionIndex = regionIdx;
                    ++regionIdx;
                }
                else
                {
                    cont = mContainer[RegionList.InstantiateItem()];
                    // A new item takes the last index, treating InstantiateItem as appending to
                    // the list.
                    regionIndex = RegionList.Count - 1;
                }
                cont.transform.localPosition = itemPos;

                MapOverviewItem overviewItem = cont.GetComponent<MapOverviewItem>();
                overviewItem.MapID = mapID;
                overviewItem.RegionInfo = regionInfo;
                overviewItem.IsExplored = isExplored;
                overviewItem.MarkTrans = null;

                if(mapID == SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID
                    && regionInfo.ID == SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID)
                {
                    // Shifts the list so the player's region sits at its origin, matching the
                    // recentering in UpdateOnMoveComplete.
                    targetRT.anchoredPosition = new Vector2(-itemPos.x, -itemPos.y);
                }

                // 更新图标
                UpdateItemSprite(cont, overviewItem);

                // 更新信息
                if (RegionIndexMap.TryGetValue(mapID, out var tempDic) == false)
                {
                    tempDic = new Dictionary<string, int>();
                    RegionIndexMap[mapID] = tempDic;
                }
                // With the visited check, each region is written here once per rebuild.
                tempDic[regionID] = regionIndex;

                // Exits are followed only from regions on the current map. Regions on other maps
                // reached through an exit are placed and indexed, but their own exits are not
                // expanded.
                if (curMapID == mapID)
                {
                    // 获取 8 个方向连接的节点
                    for (int j = 0; j < 8; ++j)
                    {
                        ExitInfo exitInfo = regionInfo.GetDisplayableExitInfo(j);
                        if (exitInfo == null)
                        {
                            continue;
                        }
                        // An exit leading back to the same region is skipped.
                        if (exitInfo.LocationID.Equals(mapID) && exitInfo.RegionID.Equals(regionID))
                        {
                            continue;
                        }
                        // 记录遍历状态
                        if (tempMap.TryGetValue(exitInfo.LocationID, out var nextDic) == false)
                        {
                            nextDic = DictionaryPool<string, bool>.Get();
                            tempMap.Add(exitInfo.LocationID, nextDic);
                        }
                        // A new neighbor's position is the parent's position plus the exit
                        // direction times one grid step: from (0, 0) with direction (1, -1) it
                        // lands at (36, -36).
                        if (nextDic.ContainsKey(exitInfo.RegionID) == false)
                        {
                            nextDic.Add(exitInfo.RegionID, true);
                            // 更新要进行的目标节点
                            KeyValuePair<string, string> next = new KeyValuePair<string, string>(exitInfo.LocationID, exitInfo.RegionID);
                            queue.Enqueue(next);
                            Direction temp = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[exitInfo.Direction];
                            posQueue.Enqueue(new Vector2(itemPos.x + temp.x * (UnitWidth + Spacing), itemPos.y + temp.y * (UnitHeight + Spacing)));
                        }

                        // Lines are drawn only from explored regions. A same-map exit is skipped
                        // when its target region ID is already in alreadySignMap, meaning an
                        // explored region processed earlier already drew that connector. Exits to
                        // other maps always draw. alreadySignMap is keyed by region ID alone.
                        if (isExplored
                            && (exitInfo.LocationID != mapID || alreadySignMap.TryGetValue(exitInfo.RegionID, out bool _) == false))
                        {
                            Direction direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[exitInfo.Direction];
                            RectTransform line;
                            // Line items are reused by position in the same way as region items.
                            if (lineIdx < lineOriCount)
                            {
                                line = LineList.GetItem(lineIdx) as RectTransform;
                                ++lineIdx;
                            }
                            else
                            {
                                line = LineList.InstantiateItem() as RectTransform;
                            }
                            // The line starts at the cell edge, half a cell along the direction:
                            // direction (1, 0) from x = 0 gives x = 14, and SignedAngle from up to
                            // (1, 0) gives a -90 degree rotation.
                            line.anchoredPosition = new Vector2(itemPos.x + direction.x * UnitWidth * 0.5f, itemPos.y + direction.y * UnitHeight * 0.5f);
                            line.localEulerAngles = new Vector3(0, 0, Vector2.SignedAngle(Vector2.up, new Vector2(direction.x, direction.y)));
                            // Straight exits span the 8-pixel gap; diagonal exits use a fixed
                            // longer length.
                            if (direction.IsStraight())
                            {
                                line.sizeDelta = new Vector2(line.sizeDelta.x, Spacing);
                            }
                            else
                            {
                                line.sizeDelta = new Vector2(line.sizeDelta.x, 11.3137f);
                            }
                        }
                    }

                    // A region is recorded only after all its exits are handled, so its own lines
                    // are drawn first and regions processed later skip the connectors back to it.
                    if (isExplored)
                    {
                        alreadySignMap[regionInfo.ID] = true;
                    }
                }
            }

            // The inner visited dictionaries are recycled before the outer pooled containers.
            DictionaryPool<string, bool>.Recycle(alreadySignMap);
            foreach (var pair in tempMap)
            {
                DictionaryPool<string, bool>.Recycle(pair.Value);
            }
            DictionaryPool<string, Dictionary<string, bool>>.Recycle(tempMap);
            QueuePool<KeyValuePair<string, string>>.Recycle(queue);
            QueuePool<Vector2>.Recycle(posQueue);
        }

        // 多余的条目从ItemList移除
        if (regionIdx < regionOriCount)
        {
            // Removal runs from the highest index down, so the indices of items not yet removed
            // stay valid.
            for (int i=regionOriCount-1; i>=regionIdx; --i)
            {
                RegionList.RemoveItem(i);
            }
        }
        if (lineIdx < lineOriCount)
        {
            for(int i=lineOriCount-1; i>=lineIdx; --i)
            {
                LineList.RemoveItem(i);
            }
        }
    }

    /// <summary>
    /// Toggles the single temporary mark: clicking the marked region clears it, clicking another
    /// region moves the mark there, and the player's own region is ignored.
    /// </summary>
    private void OnRegionClicked(MapOverviewItem item)
    {
        RegionInfo region = item.RegionInfo;
        if(SingletonMonoBehaviour<MapModel>.Instance.IsTemporaryMarkedPosition(item.MapID, region.ID))
        {
            // 取消
            SingletonMonoBehaviour<MapModel>.Instance.SetTemporaryMarkedPosition(null, null);
        }
        else if(SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(item.MapID, region.ID) == false)
        {
            // 标记
            SingletonMonoBehaviour<MapModel>.Instance.SetTemporaryMarkedPosition(item.MapID, region.ID);
        }
    }

    /// <summary>
    /// Starts navigation to any region other than the player's that either lacks NeedExplore or is
    /// explored. When PlayerTimeScale is 0 it first broadcasts "Main.X1KeyDown". An unexplored
    /// NeedExplore region gets a localized floating text instead.
    /// </summary>
    private void OnRegionRightClicked(MapOverviewItem item)
    {
        RegionInfo region = item.RegionInfo;
        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(item.MapID, region.ID) == false)
        {
            // 未探索的未开发地区不允许设置目标
            if (region.CheckAttributes(RegionAttributes.NeedExplore) == false || SingletonMonoBehaviour<MapModel>.Instance.IsRegionExplored(item.MapID, region.ID))
            {
                if (SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale == 0)
                {
                    EventDispatcher.Broadcast("Main.X1KeyDown");
                }
                SingletonMonoBehaviour<MapModel>.Instance.StartNavigation(item.MapID, region.ID);
            }
            else
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("1372"));
            }
        }
    }

    /// <summary>
    /// Refreshes one item's icon and mark overlay; regions absent from RegionIndexMap are ignored.
    /// </summary>
    private void UpdateRegionUI(string mapId, string regionID)
    {
        if(TryGetRegionIndex(mapId, regionID, out int index))
        {
            Transform target = RegionList.GetItem(index);
            if (target)
            {
                MapOverviewItem itemCtrl = target.GetComponent<MapOverviewItem>();
                UpdateItemSprite(mContainer[target], itemCtrl);
            }
        }
    }
}
