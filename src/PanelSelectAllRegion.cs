/*
 * Lets the user pick map regions, either a single region or up to a maximum count, and hands the
 * chosen (map ID, region ID) pairs to a callback. Show reads the start map, the limit and the
 * callback, then UpdateLocationList builds the map list, which in turn drives UpdateRegionList and
 * ShowSmallMap for the current map. Clicks in the region list and on the small map both go through
 * OnRegionSelected. That method adds the pair to SelectedList, or, when the limit is one, returns
 * it at once. Pooled collections are taken in Show and returned in Hide, while SelectedList lives
 * from Init to UnInit.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine.Events;

public class PanelSelectAllRegion : PanelBase
{
    public ItemList LocationItemList;
    public ItemList RegionItemList;
    public ItemList SmallMapItemList;
    public ItemList LineList;
    public ItemList SelectedItemList;
    public TMP_InputField MapSearchInput;
    public TMP_InputField RegionSearchInput;

    /// <summary>
    /// Selection limit from Show. A value of 1 switches to single-pick mode, where the first pick
    /// returns at once. OnSelectAllBtn stops adding once SelectedList reaches this count.
    /// </summary>
    private int MaxCount;
    private string CurrentMapID;
    /// <summary>
    /// Regions of CurrentMapID that pass the region search, in the order RegionItemList shows them.
    /// </summary>
    private List<RegionInfo> RegionInfoList;
    /// <summary>
    /// Flat rows for LocationItemList: map-type heading strings mixed with map IDs. Rows for which
    /// GetMapInfo returns null are drawn as headings.
    /// </summary>
    private List<string> LocationIDList;
    /// <summary>
    /// Maps an item view's instance ID to the map ID it currently shows. This lets one click
    /// handler per recycled view read the latest binding.
    /// </summary>
    private Dictionary<int, string> UILocationIDMap;
    private Dictionary<int, string> UIRegionIDMap;
    private Dictionary<string, bool> MapFlags;

    /// <summary>
    /// Half the small-map item template's size, taken in Init. Connection lines start this far from
    /// a region's centre, toward the exit direction.
    /// </summary>
    private float HalfRegionWidth;
    private float HalfRegionHeight;

    Action<List<KeyValuePair<string, string>>> mCallback = null;

    /// <summary>
    /// Chosen (map ID, region ID) pairs that are passed to mCallback. The list is taken from the
    /// pool once in Init, returned in UnInit and cleared on each Show.
    /// </summary>
    List<KeyValuePair<string, string>> SelectedList;

    public override void Init(params object[] args)
    {
        SelectedList = ListPool<KeyValuePair<string, string>>.Get();
        LocationItemList.Init(InitLocationItem);
        RegionItemList.Init(InitRegionItem);
        SelectedItemList.Init(InitSelectedItem);
        SmallMapItemList.Init();
        LineList.Init();

        var template = SmallMapItemList.m_template as RectTransform;
        HalfRegionWidth = template.rect.width * 0.5f;
        HalfRegionHeight = template.rect.height * 0.5f;

        mContainer["CloseBtn"].SetButtonOnClick(OnCancel);
        mContainer["OKBtn"].SetButtonOnClick(OnConfirm);
        mContainer["ClearBtn"].SetButtonOnClick(OnClearBtn);
        mContainer["SelectAllBtn"].SetButtonOnClick(OnSelectAllBtn);

        MapSearchInput.onValueChanged.AddListener(OnMapSeachInputChanged);
        MapSearchInput.onEndEdit.AddListener((string value) =>
        {
            // When editing is cancelled, GameTempValue.CanCancel is set to false. The submitted
            // value itself is ignored.
            if (MapSearchInput.wasCanceled)
                GameTempValue.CanCancel = false;
        });

        RegionSearchInput.onValueChanged.AddListener(OnRegionSeachInputChanged);
        RegionSearchInput.onEndEdit.AddListener((string value) =>
        {
            if (RegionSearchInput.wasCanceled)
                GameTempValue.CanCancel = false;
        });
    }

    public override void UnInit()
    {
        ListPool<KeyValuePair<string, string>>.Recycle(SelectedList);
    }

    public override void Show(params object[] args)
    {
        // Both inputs are cleared before UpdateLocationList reads them. SetTextWithoutNotify keeps
        // the change listeners from rebuilding the lists before the pooled collections below
        // exist.
        SelectedList.Clear();
        MapSearchInput.SetTextWithoutNotify(string.Empty);
        RegionSearchInput.SetTextWithoutNotify(string.Empty);

        MapFlags = DictionaryPool<string, bool>.Get();
        LocationIDList = ListPool<string>.Get();
        RegionInfoList = ListPool<RegionInfo>.Get();
        UILocationIDMap = DictionaryPool<int, string>.Get();
        UIRegionIDMap = DictionaryPool<int, string>.Get();

        // Arguments are the start map ID, the selection limit and then the callback. The first two
        // are cast directly, so wrong types throw.
        CurrentMapID = (string)args[0];
        MaxCount = (int)args[1];
        mCallback = args[2] as Action<List<KeyValuePair<string, string>>>;

        UpdateLocationList();

        // With a limit of one the selected-list area is hidden, because a pick closes the panel
        // straight away.
        if (MaxCount == 1)
        {
            mContainer["SelectRoot"].Active = false;
        }
        else
        {
            mContainer["SelectRoot"].Active = true;
            UpdateSelectedList(true);
        }
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        // Item counts drop to zero before the backing collections go back to their pools.
        SelectedItemList.SetDynamicTotalCount(0, false);
        LocationItemList.SetDynamicTotalCount(0, false);
        RegionItemList.SetDynamicTotalCount(0, false);

        mCallback = null;
        ListPool<string>.Recycle(LocationIDList);
        ListPool<RegionInfo>.Recycle(RegionInfoList);
        DictionaryPool<int, string>.Recycle(UILocationIDMap);
        DictionaryPool<int, string>.Recycle(UIRegionIDMap);
        DictionaryPool<string, bool>.Recycle(MapFlags);
    }

    System.Collections.IEnumerator ScrollLocationList(int index)
    {
        // Scrolling runs at the end of the frame, rather than in the same call that changed the
        // list count.
        yield return new WaitForEndOfFrame();

        LocationItemList.LookatByIdx(index);
    }

    /// <summary>
    /// Rebuilds LocationIDList from the sorted map list, filtered by the map search (a
    /// case-insensitive substring match on the name), and chooses which map to show. A heading row
    /// is added whenever the map type changes, before filtering, so a heading stays even if none of
    /// its maps match. If CurrentMapID is not among the rows, the first matching map becomes
    /// current. For example, when the search matches only map B, B becomes current and its regions
    /// and small map are drawn. With no match nothing is redrawn and the list scrolls to row 0.
    /// </summary>
    private void UpdateLocationList()
    {
        var firstSearchItem = -1;
        LocationIDList.Clear();
        using (ListPool<MapInfo>.Block(out var tempMapInfo))
        {
            var mapTypeCache = -1;
            SingletonMonoBehaviour<MapModel>.Instance.GetSortedLocationList(tempMapInfo, 0ul);
            foreach (var mapInfo in tempMapInfo)
            {
                if ((int)mapInfo.MapType != mapTypeCache)
                {
                    mapTypeCache = (int)mapInfo.MapType;
                    LocationIDList.Add(mapInfo.MapType.ToChinese());
                }

                if (!string.IsNullOrEmpty(MapSearchInput.text) && mapInfo.GetName().IndexOf(MapSearchInput.text, StringComparison.OrdinalIgnoreCase) == -1)
                    continue;

                // Records the row index of the first map that passed the filter, used as the
                // fallback selection below.
                if (firstSearchItem == -1)
                    firstSearchItem = LocationIDList.Count;

                LocationIDList.Add(mapInfo.ID);
            }
        }

        LocationItemList.SetDynamicTotalCount(LocationIDList.Count);
        var index = LocationIDList.IndexOf(CurrentMapID);
        if (index == -1)
        {
            if (firstSearchItem >= 0)
            {
                index = firstSearchItem;
                CurrentMapID = LocationIDList[index];
                UpdateRegionList();
                ShowSmallMap();
            }
            else
            {
                index = 0;
            }
        }
        else
        {
            UpdateRegionList();
            ShowSmallMap();
        }
        StartCoroutine(ScrollLocationList(index));
    }

    /// <summary>
    /// Binds one row. Heading rows show their text; map rows show the name, the ID and a checkmark
    /// when the map is CurrentMapID. The click listener is attached only the first time a view
    /// instance is seen. Later rebinding just updates UILocationIDMap, which the listener reads at
    /// click time, so listeners do not pile up on recycled views.
    /// </summary>
    private void InitLocationItem(Transform transform, int index)
    {
        // Skips binding while the panel is closed, when the pooled collections may already have
        // been recycled.
        if (!isOpen)
            return;

        TransformContainer trans = mContainer[transform];
        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(LocationIDList[index]);
        if (mapInfo == null)
        {
            trans["TitleRoot"].Active = true;
            trans["ItemRoot"].Active = false;
            trans["TitleRoot/Title"].TextMeshProUGUI.text = LocationIDList[index];
        }
        else
        {
            trans["TitleRoot"].Active = false;
            trans["ItemRoot"].Active = true;
            trans["ItemRoot/Checkmark"].Image.enabled = (CurrentMapID == mapInfo.ID);
            trans["ItemRoot/Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", mapInfo.GetName(), mapInfo.ID);
            var instanceID = trans.transform.GetInstanceID();
            if (!UILocationIDMap.ContainsKey(instanceID))
            {
                trans["ItemRoot"].SetButtonOnClick(() =>
                {
                    if (UILocationIDMap.TryGetValue(instanceID, out var mapID))
                    {
                        CurrentMapID = mapID;
                        UpdateRegionList();
                        UpdateLocationListCheckmark();
                        ShowSmallMap();
                    }
                });
            }
            UILocationIDMap[instanceID] = mapInfo.ID;
        }
    }

    /// <summary>
    /// Updates checkmarks on the existing item views in place through the instance-ID map, without
    /// rebinding the list.
    /// </summary>
    private void UpdateLocationListCheckmark()
    {
        for (int i = 0; i < LocationItemList.Count; ++i)
        {
            var go = LocationItemList.GetItemInList(i);
            var trans = mContainer[go];
            var instanceID = trans.transform.GetInstanceID();
            if (UILocationIDMap.TryGetValue(instanceID, out var mapID))
            {
                trans["ItemRoot/Checkmark"].Image.enabled = (CurrentMapID == mapID);
            }
        }
    }

    /// <summary>
    /// Collects the regions of CurrentMapID from two sources. Regions from the map data returned by
    /// TryGetMapData come first, then MapInfo regions whose key is not already in that data. A
    /// region ID present in both therefore appears once, taken from the map data. The region search
    /// is a case-sensitive Contains, unlike the map search. The merged list is sorted with the
    /// model's numeric comparer before the count is set.
    /// </summary>
    public void UpdateRegionList()
    {
        RegionInfoList.Clear();
        if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(CurrentMapID, out var mapData))
        {
            foreach (var regionPair in mapData.RegionDataDict)
            {
                var regionName = regionPair.Value.GetName();
                if (string.IsNullOrEmpty(RegionSearchInput.text) || regionName.Contains(RegionSearchInput.text))
                    RegionInfoList.Add(regionPair.Value);
            }
        }

        var mapInfo2 = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(CurrentMapID);
        foreach (var regionPair in mapInfo2.RegionDataDict)
        {
            if (mapData != null && mapData.RegionDataDict.ContainsKey(regionPair.Key))
                continue;

            var regionName = regionPair.Value.GetName();
            if (string.IsNullOrEmpty(RegionSearchInput.text) || regionName.Contains(RegionSearchInput.text))
                RegionInfoList.Add(regionPair.Value);
        }

        RegionInfoList.Sort(SingletonMonoBehaviour<MapModel>.Instance.RegionInfoNumericComparer);
        RegionItemList.SetDynamicTotalCount(RegionInfoList.Count);
    }

    /// <summary>
    /// isExists stays true only when the pair is not yet in SelectedList, and only then is the pair
    /// added. With MaxCount 1 the callback receives the list and the panel closes; otherwise only
    /// the selected view refreshes.
    /// </summary>
    private void OnRegionSelected(string mapID, string regionID)
    {
        var isExists = true;
        foreach (var pair in SelectedList)
        {
            if (pair.Key == mapID && pair.Value == regionID)
            {
                isExists = false;
                break;
            }
        }

        if (isExists)
        {
            SelectedList.Add(new KeyValuePair<string, string>(mapID, regionID));
            if (MaxCount == 1)
            {
                mCallback.Invoke(SelectedList);
                SingletonMonoBehaviour<UIManager>.Instance.Close(this);
            }
            else
            {
                UpdateSelectedList(false);
            }
        }
    }

    /// <summary>
    /// Binds a region row to RegionInfoList[index]. As with map rows, the click handler is attached
    /// once per view and reads the region ID from UIRegionIDMap. It pairs that ID with whatever
    /// CurrentMapID is at click time.
    /// </summary>
    public void InitRegionItem(Transform trans, int index)
    {
        if (!isOpen)
            return;

        RegionInfo regionInfo = RegionInfoList[index];
        TransformContainer container = mContainer[trans];
        container["ID"].TextMeshProUGUI.text = regionInfo.ID;
        container["Name"].TextMeshProUGUI.text = regionInfo.GetName();
        var instanceID = container.transform.GetInstanceID();
        if (!UIRegionIDMap.ContainsKey(instanceID))
        {
            container.SetButtonOnClick(() =>
            {
                if (UIRegionIDMap.TryGetValue(instanceID, out var regionID))
                {
                    OnRegionSelected(CurrentMapID, regionID);
                }
            });
        }
        UIRegionIDMap[instanceID] = regionInfo.ID;
    }

    /// <summary>
    /// resetPos is passed through to the list. Show and Clear pass true; adding or selecting passes
    /// false.
    /// </summary>
    private void UpdateSelectedList(bool resetPos)
    {
        SelectedItemList.SetDynamicTotalCount(SelectedList.Count, resetPos);
    }

    public void InitSelectedItem(Transform trans, int index)
    {
        if (!isOpen)
            return;

        var pair = SelectedList[index];
        TransformContainer container = mContainer[trans];
        // Names are looked up by (map ID, region ID), so entries picked from neighbouring maps on
        // the small map also display.
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(pair.Key, pair.Value);
        container["ID"].TextMeshProUGUI.text = regionInfo.ID;
        container["Name"].TextMeshProUGUI.text = regionInfo.GetName();
        // The handler removes the entry at the index this view was bound with. The count refresh
        // that follows then rebinds the remaining rows.
        container["RemoveBtn"].SetButtonOnClick(() =>
        {
            SelectedList.RemoveAt(index);
            UpdateSelectedList(false);
        });
    }

    private void OnMapSeachInputChanged(string value)
    {
        UpdateLocationList();
    }

    private void OnRegionSeachInputChanged(string value)
    {
        UpdateRegionList();
    }

    /// <summary>
    /// Lays out a small map for CurrentMapID with a breadth-first walk from the map's centre
    /// region. The size and the centre's start position come from map data when it exists,
    /// otherwise from MapInfo. queue and queueVec advance together, so each dequeued region gets
    /// the position that was enqueued with it. Only regions of the current map are expanded: an
    /// exit into another map adds that region as a node labelled with its map ID, but its own exits
    /// are not followed. mapAndRegion records every queued region, so each region appears once.
    /// </summary>
    private void ShowSmallMap()
    {
        MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(CurrentMapID);
        RectTransform rectTrans = SmallMapItemList.GetComponent<RectTransform>();

        (int width, int height) mapSize;
        (float x, float y) centerPos;
        RegionInfo startRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(CurrentMapID, mapInfo.MapCenterID);
        if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(CurrentMapID, out var mapData))
        {
            mapSize = mapData.GetMapSize(100, 50, 20);
            centerPos = mapData.GetCenterPos(startRegionInfo, 100, 50, 20);
        }
        else
        {
            mapSize = mapInfo.GetMapSize(100, 50, 20);
            centerPos = mapInfo.GetCenterPos(startRegionInfo, 100, 50, 20);
        }

        rectTrans.sizeDelta = new Vector2(mapSize.width, mapSize.height);
        rectTrans.anchoredPosition = Vector2.zero;
        mContainer["root/bg/SmallMapRoot/Scroll View"].ScrollRect.StopMovement();
        SmallMapItemList.Clear(true);
        LineList.Clear(true);

        Queue<KeyValuePair<string, string>> queue = new Queue<KeyValuePair<string, string>>();
        Queue<Vector2> queueVec = new Queue<Vector2>();

        Dictionary<string, Dictionary<string, bool>> mapAndRegion = new Dictionary<string, Dictionary<string, bool>>();

        var startMapRegion = DictionaryPool<string, bool>.Get();
        Dictionary<int, Dictionary<int, bool>> grid = new Dictionary<int, Dictionary<int, bool>>();

        var start = new KeyValuePair<string, string>(CurrentMapID, startRegionInfo.ID);
        queue.Enqueue(start);

        var initDictionary = new Dictionary<string, bool>();
        mapAndRegion.Add(CurrentMapID, initDictionary);
        initDictionary.Add(startRegionInfo.ID, true);

        queueVec.Enqueue(new Vector2(centerPos.x, centerPos.y));

        while (queue.Count > 0)
        {
            var pair = queue.Dequeue();
            var mapID = pair.Key;
            var regionID = pair.Value;
            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mapID, regionID);
            var trans = SmallMapItemList.InstantiateItem();
            var container = mContainer[trans];
            var pos = queueVec.Dequeue();
            trans.transform.localPosition = pos;

            container["Name"].TextMeshProUGUI.text = regionInfo.GetName();
            container["Name"].TextMeshProUGUI.color = Color.white;
            container["ExploreMark"].Active = regionInfo.CheckAttributes(RegionAttributes.NeedExplore);
            // The centre region is drawn yellow and the start region green. The green check runs
            // second, so a region that is both shows green.
            if (mapID == CurrentMapID)
            {
                if (regionInfo.ID == mapInfo.MapCenterID)
                {
                    container["Name"].TextMeshProUGUI.color = Color.yellow;
                }
                if (regionInfo.ID == mapInfo.StartRegionID)
                {
                    container["Name"].TextMeshProUGUI.color = Color.green;
                }
            }
            container["ID"].TextMeshProUGUI.text = regionInfo.ID;

            if (CurrentMapID == mapID)
            {
                container["MapName"].Active = false;
            }
            else
            {
                container["MapName"].Active = true;
                container["MapName"].TextMeshProUGUI.text = mapID;
            }
            // The click passes the region's own map ID, so regions from neighbouring maps can be
            // selected too.
            container["Region"].SetButtonOnClick(() =>
            {
                OnRegionSelected(mapID, regionID);
            });

            for (var dir = 0; dir < 8; dir++)
            {
                if (CurrentMapID == mapID)
                {
                    var exitInfo = regionInfo.GetExitInfo(dir);
                    if (exitInfo == null)
                        continue;

                    // Skips exits that lead back to the same region, and targets that are missing
                    // or not shown on the map.
                    if (exitInfo.LocationID.Equals(mapID) && exitInfo.RegionID.Equals(regionID))
                        continue;

                    var exitRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID);
                    if (exitRegionInfo == null || !exitRegionInfo.IsShownOnMap)
                        continue;

                    if (!mapAndRegion.TryGetValue(exitInfo.LocationID, out var dict))
                    {
                        dict = DictionaryPool<string, bool>.Get();
                        mapAndRegion.Add(exitInfo.LocationID, dict);
                    }

                    // A neighbour reached for the first time is queued at an offset of 120 in x
                    // and 70 in y per direction unit. For example, from (0,0) a direction of
                    // (1,-1) places it at (120,-70). Later exits to the same region do not queue
                    // it again, so the first path decides its position.
                    if (!dict.ContainsKey(exitInfo.RegionID))
                    {
                        dict.Add(exitInfo.RegionID, true);
                        var exitPair = new KeyValuePair<string, string>(exitInfo.LocationID, exitInfo.RegionID);
                        queue.Enqueue(exitPair);
                        var direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[exitInfo.Direction];
                        queueVec.Enqueue(new Vector2(pos.x + direction.x * 120, pos.y + direction.y * 70));
                    }

                    // A line is drawn unless the target is a current-map region that was already
                    // dequeued. startMapRegion holds those regions, so a link whose other end was
                    // processed earlier is not drawn again from this side.
                    if (exitInfo.LocationID != mapID || !startMapRegion.ContainsKey(exitInfo.RegionID))
                    {
                        var direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[exitInfo.Direction];
                        var startRectTrans = LineList.InstantiateItem() as RectTransform;
                        // The line starts at the edge of the region box in the exit direction and
                        // is rotated from straight up to that direction. Diagonal directions get a
                        // longer length than straight ones.
                        startRectTrans.anchoredPosition = new Vector2(pos.x + direction.x * HalfRegionWidth, pos.y + direction.y * HalfRegionHeight);
                        startRectTrans.localEulerAngles = new Vector3(0f, 0f, Vector2.SignedAngle(Vector2.up, new Vector2(direction.x, direction.y)));

                        if (direction.IsStraight())
                        {
                            startRectTrans.sizeDelta = new Vector2(startRectTrans.sizeDelta.x, 20);
                        }
                        else
                        {
                            startRectTrans.sizeDelta = new Vector2(startRectTrans.sizeDelta.x, 28.2842f);
                        }
                    }
                }
            }

            // Marked only after this region's exits are handled, so the line check above sees only
            // regions processed earlier.
            if (CurrentMapID == mapID)
            {
                startMapRegion[regionInfo.ID] = true;
            }
        }
    }

    /// <summary>
    /// Only acts in multi-select mode. With MaxCount 1, clicking a region already confirms the
    /// choice.
    /// </summary>
    public override void OnConfirm()
    {
        if (MaxCount > 1)
        {
            mCallback.Invoke(SelectedList);
            SingletonMonoBehaviour<UIManager>.Instance.Close(this);
        }
    }

    private void OnClearBtn()
    {
        SelectedList.Clear();
        UpdateSelectedList(true);
    }

    /// <summary>
    /// Adds regions from the current filtered list for CurrentMapID, skipping pairs already
    /// selected, until SelectedList reaches MaxCount. For example, with MaxCount 5, two pairs
    /// already chosen and ten listed regions, the first three unchosen regions are added.
    /// </summary>
    private void OnSelectAllBtn()
    {
        foreach (var regionInfo in RegionInfoList)
        {
            if (SelectedList.Count >= MaxCount)
                break;

            var isExists = false;
            foreach (var pair in SelectedList)
            {
                if (pair.Key.Equals(CurrentMapID) && pair.Value.Equals(regionInfo.ID))
                {
                    isExists = true;
                    break;
                }
            }

            if (!isExists)
                SelectedList.Add(new KeyValuePair<string, string>(CurrentMapID, regionInfo.ID));
        }

        UpdateSelectedList(false);
    }
}
