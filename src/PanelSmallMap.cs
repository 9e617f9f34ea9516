/*
 * Draws a scrollable region map for one map as a UI panel, and can switch to an overview of all
 * maps. ShowMap walks regions breadth-first from the map's centre and places pooled region items,
 * connecting lines and marks, then colours and enables each item according to the mode. The static
 * Args, set through SetArgs before opening, holds the map, the target region and the mode; ShowMap
 * rewrites it when the map is unknown, and the overview clears it. Show takes pooled dictionaries
 * and adds event listeners that Hide gives back and removes, so ShowMap needs a Show before it and
 * each Show needs a matching Hide. Region clicks arrive as a dispatcher event and drive a two-step
 * building move, custom mark placement, a temporary Alt marker or a pop-up menu, while Update
 * moves the mark cursor and handles the R and H shortcuts.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Custom;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class PanelSmallMap : PanelBase
{
    /// <summary>
    /// Arguments for the next showing of the panel. They live in the static Args so a caller can
    /// fill them through SetArgs before the panel opens.
    /// </summary>
    public class UIArgs
    {
        /// <summary>
        /// Map to draw. RegionID names the target region, whose name blinks and which can be
        /// centred.
        /// </summary>
        public string MapID;
        public string RegionID;

        /// <summary>
        /// Show displays the map. MoveBuilding makes ShowMap run the two-step building relocation,
        /// in which items become Selectable or Disabled.
        /// </summary>
        public SmallMapMode Mode;
        /// <summary>
        /// When true, ShowMap moves the content back to the origin and centres it on the target
        /// region if that region is found.
        /// </summary>
        public bool ResetMap;

        /// <summary>
        /// Mode is left untouched here because SetArgs overwrites it right after.
        /// </summary>
        public void Reset()
        {
            MapID = null;
            RegionID = null;
            ResetMap = false;
        }
    }

    /// <summary>
    /// Shared by every instance. Show, Refresh and ShowMap read it without a null check, so SetArgs
    /// must have run at least once before the panel shows.
    /// </summary>
    private static UIArgs Args;

    /// <summary>
    /// Holds the overview buttons, one for each map with IsShow set. OnMapOverviewBtn fills it.
    /// </summary>
    public ItemList mLocationList;
    /// <summary>
    /// Line pools indexed by orientation. ShowMap picks an index from 0 to 3, so the array needs at
    /// least four entries.
    /// </summary>
    public ItemList[] LineLists;
    /// <summary>
    /// Its transform is the scrolled content: ShowMap sets its size and anchoredPosition, and
    /// GetRegionItem reuses its items by index.
    /// </summary>
    public ItemList RegionList;
    /// <summary>
    /// Holds every mark made by AddMapMark. ShowMap clears it on each pass, and temporary marks are
    /// removed from it one at a time.
    /// </summary>
    public ItemList MapMarkList;
    /// <summary>
    /// Pool for custom note marks. UpdateMark reparents them under region items, so they sit
    /// outside this list's own layout.
    /// </summary>
    [SerializeField] private ItemList m_CustomMarkList;

    /// <summary>
    /// Reparented into the chosen source region in move mode, so it moves with that item.
    /// </summary>
    public Transform SelectFrame;

    /// <summary>
    /// The sprite name of each toggle, plus ".png", is what SetMapMark stores for a placed custom
    /// mark.
    /// </summary>
    [SerializeField] private Toggle[] m_MapMarkToggles;
    /// <summary>
    /// Shown while a mark is armed. Update moves it to the mouse.
    /// </summary>
    [SerializeField] private GameObject m_MarkCursor;
    /// <summary>
    /// Index into m_MapMarkToggles of the armed mark, or -1 when no mark is armed. UpdateDynamicUI,
    /// the click handler and the cancel logic all test whether it is negative.
    /// </summary>
    private int m_SelectedMarkIdx;

    /// <summary>
    /// Indexed by the numeric SmallMapMarkType value in AddMapMark.
    /// </summary>
    [SerializeField] Sprite[] m_MarkSprites;

    /// <summary>
    /// Each edit redraws the map, and its text is read as the search filter.
    /// </summary>
    public TMP_InputField InputField;
    public ScrollRect mScrollRect;

    /// <summary>
    /// Half the region template size, measured once in Init. It places the start of each line just
    /// outside a region box.
    /// </summary>
    private float HalfRegionWidth;

    private float HalfRegionHeight;

    /// <summary>
    /// Drives the blinking target name. It is killed on Hide and before each redraw, so it never
    /// keeps animating a reused item.
    /// </summary>
    private DG.Tweening.Tweener mTweener;

    /// <summary>
    /// Dim grey for regions that don't match the search or can't be chosen while a building is
    /// moved.
    /// </summary>
    private Color SearchDisableColor = new Color(0.3f, 0.3f, 0.3f, 1);

    /// <summary>
    /// Maps a region ID to quest IDs for the shown map. The inner lists go back to ListPool on the
    /// next ShowMap or Hide, and quest marks hold references to them until then.
    /// </summary>
    private Dictionary<string, List<string>> QuestMap;

    /// <summary>
    /// Same keying, holding random-quest indices, and recycled the same way.
    /// </summary>
    private Dictionary<string, List<int>> RandomQuestMap;

    /// <summary>
    /// Maps a region ID to bounty entries for the shown map, recycled together with the other two
    /// maps.
    /// </summary>
    private Dictionary<string, List<BountyData>> BountyMap;

    /// <summary>
    /// Source region of a building move. OnCancel sets it to null and other paths set it to empty,
    /// and both count as unset through IsNullOrEmpty.
    /// </summary>
    private string mSelectedRegionID;

    /// <summary>
    /// Entity of the building found in the source region. It is captured on the first click and
    /// passed to MoveBuilding on the second.
    /// </summary>
    private string mSelectedBuildingEntityID;

    /// <summary>
    /// True while the all-maps overview replaces the region map. Update ignores keys then.
    /// </summary>
    private bool ShowingMapOverview;

    /// <summary>
    /// Region item that currently shows the temporary mark, so an Alt-click on another region can
    /// remove the old mark without a redraw. ShowMap clears it and sets it again only if the marked
    /// region is laid out.
    /// </summary>
    private SmallMapUIItem m_TemporaryMarkedItem;

    /// <summary>
    /// Creates the shared arguments on first use and overwrites every field. Because reset defaults
    /// to true, the view is centred on the target unless the caller passes false.
    /// </summary>
    public static void SetArgs(SmallMapMode mode, string mapID, string regionID = null, bool reset = true)
    {
        if (Args == null)
        {
            Args = new UIArgs();
        }

        Args.Reset();
        Args.MapID = mapID;
        Args.RegionID = regionID;
        Args.Mode = mode;
        Args.ResetMap = reset;
    }

    /// <summary>
    /// Initialises every item list, hooks the search box and mark toggles, and caches half the
    /// region size. Neither Hide nor UnInit removes the listeners added here, so a second Init on
    /// the same instance would add them again.
    /// </summary>
    public override void Init(params object[] args)
    {
        mLocationList.Init();
        RegionList.Init();
        MapMarkList.Init();
        m_CustomMarkList.Init();
        foreach (var item in LineLists)
        {
            item.Init();
        }
        // Each change to the search text redraws without resetting the scroll, so the dimmed
        // regions follow what is typed.
        InputField.onValueChanged.AddListener(value =>
        {
            ShowMap(false);
        });
        // Only a cancelled edit touches the flag. Confirming the text leaves it as it was.
        InputField.onEndEdit.AddListener(value =>
        {
            if (InputField.wasCanceled)
            {
                GameTempValue.CanCancel = false;
            }
        });
        // Mark toggles and the colour button are wired once, together with the other Init
        // listeners.
        InitMarks();
        mContainer["MapOverviewBtn"].SetButtonOnClick(OnMapOverviewBtn);
        // Half of the region template's size sets where connecting lines start, so the template
        // must be a RectTransform with its final size when Init runs.
        var rectTransform = RegionList.m_template as RectTransform;
        // The template rect is read only here, so resizing the template later does not move the
        // line starts.
        HalfRegionWidth = rectTransform.rect.width * 0.5f;
        HalfRegionHeight = rectTransform.rect.height * 0.5f;
    }

    /// <summary>
    /// Takes fresh pooled maps, resets the mark toggles to the current mark colour and to off,
    /// draws with the stored reset flag and then registers the three event handlers.
    /// </summary>
    public override void Show(params object[] args)
    {
        // These pooled dictionaries are taken in Show and returned in Hide. ShowMap only empties
        // them, so ShowMap must not run before Show or after Hide.
        QuestMap = DictionaryPool<string, List<string>>.Get();
        RandomQuestMap = DictionaryPool<string, List<int>>.Get();
        BountyMap = DictionaryPool<string, List<BountyData>>.Get();

        foreach (var toggle in m_MapMarkToggles)
        {
            toggle.image.color = SingletonMonoBehaviour<MapModel>.Instance.CurrentMarkColor;
            // Clearing without notify keeps the toggle listener from arming a mark while the old
            // state is reset.
            toggle.SetIsOnWithoutNotify(false);
        }
        // The mark tools stay hidden during the overture.
        mContainer["MarkToolRoot"].Active = !GameTempValue.IsOverture;
        // Disarms any mark left from an earlier showing before ShowMap builds the labels from this
        // index.
        m_SelectedMarkIdx = -1;
        ShowingMapOverview = false;
        ShowMap(Args.ResetMap);
        // Each registration here is paired with a removal in Hide.
        EventDispatcher.AddListener("SmallMap.UpdateAfterMoveBuilding", UpdateAfterMoveBuilding);
        EventDispatcher.AddListener<SmallMapUIItem>("SmallMap.UpdateMark", UpdateMark);
        EventDispatcher.AddListener<SmallMapUIItem>("SmallMap.OnRegionClicked", OnRegionClick);
    }

    /// <summary>
    /// Leaves the overview and redraws with the stored reset flag. The pooled maps from Show must
    /// still be held.
    /// </summary>
    public override void Refresh(params object[] args)
    {
        ShowingMapOverview = false;
        ShowMap(Args.ResetMap);
    }

    /// <summary>
    /// Undoes Show: hides the cursor, stops the tweener, returns each inner list and then each
    /// dictionary to its pool, closes the helper panels and unregisters the events. The fields
    /// still point at the recycled dictionaries afterwards, so ShowMap must not run before the next
    /// Show.
    /// </summary>
    public override void Hide()
    {
        m_MarkCursor.SetActive(false);
        mTweener?.Kill(true);
        foreach (var pair in QuestMap)
        {
            ListPool<string>.Recycle(pair.Value);
        }
        DictionaryPool<string, List<string>>.Recycle(QuestMap);
        foreach (var pair in RandomQuestMap)
        {
            ListPool<int>.Recycle(pair.Value);
        }
        DictionaryPool<string, List<int>>.Recycle(RandomQuestMap);
        foreach (var pair in BountyMap)
        {
            ListPool<BountyData>.Recycle(pair.Value);
        }
        DictionaryPool<string, List<BountyData>>.Recycle(BountyMap);
        // Closes the building selection and map pop-up panels so neither stays open after the map
        // is gone.
        UIManager.Instance.CloseUnique(PanelEnum.SelectBuilding);
        UIManager.Instance.CloseUnique(PanelEnum.MapPopMenu);

        EventDispatcher.RemoveListener("SmallMap.UpdateAfterMoveBuilding", UpdateAfterMoveBuilding);
        EventDispatcher.RemoveListener<SmallMapUIItem>("SmallMap.UpdateMark", UpdateMark);
        EventDispatcher.RemoveListener<SmallMapUIItem>("SmallMap.OnRegionClicked", OnRegionClick);
    }

    /// <summary>
    /// Nothing is released here, and the listeners added in Init stay on their components.
    /// </summary>
    public override void UnInit()
    {
    }

    #region private function
    /// <summary>
    /// Gives each toggle a listener that arms its own mark, then binds the colour button.
    /// </summary>
    private void InitMarks()
    {
        // The index is copied into a local so that each listener captures its own value instead of
        // the shared loop variable.
        for(var i = 0; i < m_MapMarkToggles.Length; ++i)
        {
            int index = i;
            var toggle = m_MapMarkToggles[i];
            toggle.onValueChanged.AddListener(isOn =>
            {
                //确保关闭之前Mark时不被调用一次
                if (!isOn)
                {
                    return;
                }

                // Ignore a new toggle while a mark is already armed. The selection is cleared only
                // by placing the mark or by OnCancel.
                if(m_SelectedMarkIdx >= 0)
                {
                    return;
                }
                // Arming shows the cursor with this toggle's sprite, then hides the hint labels
                // and disables the tools through OnSelectedMarkChanged.
                m_SelectedMarkIdx = index;
                OnSelectedMarkChanged();
            });
        }
        mContainer["ColorBtn"].SetButtonOnClick(OnMarkColorBtn);
    }

    /// <summary>
    /// Handles SmallMap.UpdateAfterMoveBuilding. It clears the source and redraws but keeps the
    /// MoveBuilding mode, so the player can pick another building at once.
    /// </summary>
    private void UpdateAfterMoveBuilding()
    {
        mSelectedRegionID = string.Empty;
        ShowMap(false);
    }

    /// <summary>
    /// Reuse an existing list item at this index, or create a new one once the index is past the
    /// current count.
    /// </summary>
    private TransformContainer GetRegionItem(int index)
    {
        // Indices must come in order from 0. A gap would still append just one item, and positions
        // would no longer match indices.
        if(RegionList.Count > index)
        {
            return mContainer[RegionList.GetItem(index)];
        }
        else
        {
            return mContainer[RegionList.InstantiateItem(-1, true)];
        }
    }

    /// <summary>
    /// Takes a mark from the pool, sets its sprite and colour by type, and registers it on the
    /// region item. Types missing from the switch, such as House, keep the image's current colour
    /// unless the caller sets one.
    /// </summary>
    private SmallMapMark AddMapMark(SmallMapMarkType type, SmallMapUIItem item)
    {
        var markContainer = mContainer[MapMarkList.InstantiateItem(-1, true)];
        var mark = markContainer.GetComponent<SmallMapMark>();
        mark.Type = type;
        // The sprite index is the numeric value of the mark type, so m_MarkSprites must follow the
        // enum's order.
        markContainer.Image.sprite = m_MarkSprites[(int)type];
        // Most cases set white, and only Temporary and Exit get a fixed tint of their own.
        switch (type)
        {
            case SmallMapMarkType.PlayerPosition:
                markContainer.Image.color = Color.white;
                break;
            case SmallMapMarkType.Temporary:
                markContainer.Image.color = new Color(174f / 255f, 98f / 255f, 70f / 255f);
                break;
            case SmallMapMarkType.Clearing:
            case SmallMapMarkType.Abuilding:
                markContainer.Image.color = Color.white;
                break;
            case SmallMapMarkType.Harbour:
                markContainer.Image.color = Color.white;
                break;
            case SmallMapMarkType.Bounty:
                markContainer.Image.color = Color.white;
                break;
            case SmallMapMarkType.RandomQuest:
                markContainer.Image.color = Color.white;
                break;
            case SmallMapMarkType.Quest:
                markContainer.Image.color = Color.white;
                break;
            case SmallMapMarkType.Exit:
                markContainer.Image.color = new Color(198f / 255f, 158f / 255f, 99f / 255f);
                break;
        }
        // The mark is registered on the region item, so RemoveMapMark on the item can later return
        // it for removal from MapMarkList.
        item.AddMapMark(mark);
        // The mark is returned so callers can attach quest, bounty or house data to it.
        return mark;
    }

    /// <summary>
    /// Rebuilds the region map for Args. It empties the pooled maps, repairs Args when the map or
    /// region is unknown, refills the maps from the models, then lays regions out breadth-first
    /// from the centre. Each region gets a position, a name, marks, a colour and a mode, and its
    /// exits add lines and queue neighbours. Unused region items are trimmed at the end.
    /// </summary>
    private void ShowMap(bool reset)
    {
        // Stops scroll inertia so the content doesn't drift away from any position set below.
        mScrollRect.StopMovement();
        // Content goes back to the origin before layout. If the target region is found, the walk
        // may move it again to centre that region.
        if (reset)
        {
            ((RegionList.transform) as RectTransform).anchoredPosition = Vector2.zero;
        }
        // Kills the blink before any region item is reused for another region.
        mTweener?.Kill(true);
        // The inner lists are returned to their pools before Clear. Clearing first would lose the
        // references without recycling them.
        foreach (var pair in QuestMap)
        {
            ListPool<string>.Recycle(pair.Value);
        }
        foreach (var pair in RandomQuestMap)
        {
            ListPool<int>.Recycle(pair.Value);
        }
        foreach (var pair in BountyMap)
        {
            ListPool<BountyData>.Recycle(pair.Value);
        }
        QuestMap.Clear();
        RandomQuestMap.Clear();
        BountyMap.Clear();
        // Cleared because items may now hold other regions. It is set again only if the
        // temporarily marked region is laid out.
        m_TemporaryMarkedItem = null;

        var mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(Args.MapID);
        var regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(Args.MapID, Args.RegionID);
        //防止传入的map或者region信息不正确
        if(mapInfo == null)
        {
            // An unknown map falls back to the player's current location and region. This rewrites
            // the shared Args, so later Refresh calls show that location too.
            Args.MapID = SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID;
            Args.RegionID = SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID;
            mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(Args.MapID);
        }
        else if(regionInfo == null)
        {
            // An unknown region is repaired only when the player's own map is shown in Show mode.
            // Otherwise no region is targeted, so nothing blinks.
            if(Args.Mode == SmallMapMode.Show && Args.MapID == SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID)
            {
                Args.RegionID = SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID;
            }
        }
        // Labels and the content switch are updated after Args is repaired, since both read
        // Args.MapID.
        UpdateDynamicUI();
        OnContentSwitched();
        var questModel = SingletonMonoBehaviour<QuestModel>.Instance;
        // Each model fills its emptied map for the shown map, and the results are looked up per
        // region below.
        questModel.GetQuestMapInLocation(Args.MapID, QuestMap);
        var randomQuestModel = SingletonMonoBehaviour<RandomQuestModel>.Instance;
        randomQuestModel.GetQuestMapInLocation(Args.MapID, RandomQuestMap);
        var bountyModel = SingletonMonoBehaviour<BountyModel>.Instance;
        bountyModel.GetBountyDatasByMapId(Args.MapID, BountyMap);
        if (reset)
        {
            ((RegionList.transform) as RectTransform).anchoredPosition = Vector2.zero;
        }

        // The return value isn't checked, so every map reaching this point needs map data, both
        // for the size here and for the centre position below.
        SingletonMonoBehaviour<MapModel>.Instance.TryGetMapData(Args.MapID, out var mapData);
        (int w, int h) = mapData.GetMapSize(100, 50, 20);
        // Read once, so every region in this pass is filtered against the same text.
        string searchText = InputField.text;
        mContainer["SmalMapTitleText"].TextMeshProUGUI.text = mapInfo.GetName();
        // Lines and marks are rebuilt from scratch on every pass, while region items are reused by
        // index.
        foreach (var lineList in LineLists)
        {
            lineList.Clear();
        }
        // Custom note marks live in m_CustomMarkList and are not cleared here. UpdateMark keeps or
        // removes them per region.
        MapMarkList.Clear();
        // Becomes true only when the move source region is laid out.
        bool showSelectFrame = false;
        // Counts the region items placed and becomes the number TrimItem keeps. For the cart and
        // ship maps it stays at 0, so every region item is removed.
        int regionCount = 0;

        //船和推车不显示地图信息
        if (Args.MapID != SingletonMonoBehaviour<MapModel>.Instance.mGameData.CartLocationID && 
            Args.MapID != SingletonMonoBehaviour<MapModel>.Instance.mGameData.ShipLocationID)
        {
            RectTransform content = RegionList.transform as RectTransform;
            content.sizeDelta = new Vector2(w, h);
            // Each pooled structure taken in this block goes back to its pool after the walk.
            Queue<KeyValuePair<string, string>> queue = QueuePool<KeyValuePair<string, string>>.Get();
            Queue<Vector2> queuePos = QueuePool<Vector2>.Get();
            
            // dic records every region ever queued, per location. visitDic records the explored
            // regions of the shown location that are already processed, so that two such regions
            // are joined by a single line.
            Dictionary<string, Dictionary<string, bool>> dic = DictionaryPool<string, Dictionary<string, bool>>.Get();
            Dictionary<string, bool> visitDic = DictionaryPool<string, bool>.Get();
            var locationID = Args.MapID;
            // The walk starts from the map's centre region, not from Args.RegionID. MapCenterID
            // must name a region of this map because its info is used without a check.
            var anotherRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(locationID, mapInfo.MapCenterID);
            // The centre region is seeded as already seen, so a later exit pointing back to it is
            // never enqueued again.
            var temp = new KeyValuePair<string, string>(locationID, anotherRegionInfo.ID);
            queue.Enqueue(temp);
            // dic is keyed by location and then by region, so a region ID is only treated as a
            // duplicate within its own location. Neighbouring locations may reuse the same region
            // IDs.
            dic.Add(locationID, DictionaryPool<string, bool>.Get());
            dic[locationID][anotherRegionInfo.ID] = true;
            (float xpos, float ypos) pair = mapData.GetCenterPos(anotherRegionInfo, 100, 50, 20);
            // Each later position is offset from this one, so the centre region anchors the whole
            // layout.
            queuePos.Enqueue(new Vector2(pair.xpos, pair.ypos));
            // Breadth-first walk from the map centre. queue and queuePos are always enqueued and
            // dequeued together, so the n-th position belongs to the n-th region pair. Enqueuing
            // one without the other would misplace every region that follows.
            while (queue.Count > 0)
            {
                // queuePos is dequeued right after, in the same order, so this pair and its
                // position belong together.
                var temp2 = queue.Dequeue();
                var locationID2 = temp2.Key;
                var anotherRegionID2 = temp2.Value;
                var anotherRegionInfo2 = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(locationID2, anotherRegionID2);
                Vector2 pos = queuePos.Dequeue();
                // Regions without NeedExplore always count as explored. Others count only once the
                // model reports them explored.
                bool isExplored = !anotherRegionInfo2.CheckAttributes(RegionAttributes.NeedExplore) || SingletonMonoBehaviour<MapModel>.Instance.
                    IsRegionExplored(locationID2, anotherRegionID2);

                //实例化RegionItem
                var regionTransform = GetRegionItem(regionCount++);
                // Positions are in the content's local space, which is why centring moves the
                // content by the negated position.
                regionTransform.transform.localPosition = pos;
                var regionItem = regionTransform.GetComponent<SmallMapUIItem>();
                // Items are reused, so ResetData drops the previous region's state before the new
                // IDs are written.
                regionItem.ResetData();
                // These IDs are what OnRegionClick, UpdateMark and the mark tooltips read back
                // from the item.
                regionItem.MapID = locationID2;
                regionItem.RegionID = anotherRegionID2;
                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(locationID2, anotherRegionID2))
                {
                    AddMapMark(SmallMapMarkType.PlayerPosition, regionItem);
                }
                // The item is remembered so that OnRegionClick can later move the temporary mark
                // away from it.
                if (SingletonMonoBehaviour<MapModel>.Instance.IsTemporaryMarkedPosition(locationID2, anotherRegionID2))
                {
                    m_TemporaryMarkedItem = regionItem;
                    AddMapMark(SmallMapMarkType.Temporary, regionItem);
                }
                // Regions of the shown map get quest, random-quest and bounty marks. Regions
                // reached through an exit show their map name and an exit mark instead.
                if (locationID2 == Args.MapID)
                {
                    //目标节点
                    if (anotherRegionInfo2.ID == Args.RegionID)
                    {
                        mTweener?.Kill(true);
                        // The name of the target region blinks endlessly through a yoyo fade. Any
                        // earlier tweener is killed first so that only one keeps running.
                        mTweener = regionTransform["Name"].TextMeshProUGUI.DOFade(0, 0.6f).SetLoops(-1, LoopType.Yoyo);
                        // With reset, centring on the target replaces the origin set earlier.
                        // Without it, the user's scroll position is kept.
                        if (reset)
                        {
                            // Centre the view on the target by moving the content opposite to the
                            // region's position.
                            content.anchoredPosition = new Vector2(-pos.x, -pos.y);
                        }
                    }
                    // The map name shows only on exit regions that belong to other maps.
                    regionTransform["MapName"].Active = false;

                    // Each of the three kinds of mark is added only when the region has entries.
                    // The mark keeps a reference to the pooled list.
                    if (QuestMap.TryGetValue(anotherRegionInfo2.ID, out var questIds))
                    {
                        var questMark = AddMapMark(SmallMapMarkType.Quest, regionItem);
                        questMark.QuestIds = questIds;
                    }

                    if (RandomQuestMap.TryGetValue(anotherRegionInfo2.ID, out var randomQuestIds))
                    {
                        var randomQuestMark = AddMapMark(SmallMapMarkType.RandomQuest, regionItem);
                        randomQuestMark.RandomQuestIds = randomQuestIds;
                    }

                    if (BountyMap.TryGetValue(anotherRegionInfo2.ID, out var bountyData))
                    {
                        var bountyMark = AddMapMark(SmallMapMarkType.Bounty, regionItem);
                        bountyMark.BountyDatas = bountyData;
                    }
                }
                else
                {
                    //并非目标节点
                    regionTransform["MapName"].Active = true;
                    var locationInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(locationID2);
                    regionTransform["MapName"].TextMeshProUGUI.text = locationInfo.GetName();

                    AddMapMark(SmallMapMarkType.Exit, regionItem);
                }
                //更新regionName的显示
                if (isExplored)
                {
                    regionTransform["Name"].TextMeshProUGUI.text = anotherRegionInfo2.GetName();
                    regionTransform["Name"].TextMeshProUGUI.color = anotherRegionInfo2.GetRegionColor();
                }
                else
                {
                    regionTransform["Name"].TextMeshProUGUI.text = "未知区域";
                    regionTransform["Name"].TextMeshProUGUI.color = anotherRegionInfo2.GetRegionColor();
                }
                //更新Item的颜色以及绑定不同按键的事件
                if (Args.Mode == SmallMapMode.MoveBuilding)
                {
                    // Move-building step one applies while no source is chosen. A region can be
                    // selected only if it holds a finished building (status 1) that is not
                    // ForbidMove, and the first such entity found is the one that moves.
                    if (string.IsNullOrEmpty(mSelectedRegionID))
                    {
                        bool isAllow = false;
                        string entity = string.Empty;
                        if (anotherRegionInfo2.CheckAttributes(RegionAttributes.BuildingRegion))
                        {
                            for (int i = 0; i < anotherRegionInfo2.EntityIDList.Count; i++)
                            {
                                var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(anotherRegionInfo2.EntityIDList[i]);
                                if (entityData.HasProperty(EntityProperty.SchoolBuilding))
                                {
                                    var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(anotherRegionInfo2.EntityIDList[i]);
                                    // A missing building record or any status other than 1 makes
                                    // this entity unusable as a source, and the loop moves on to
                                    // the next entity.
                                    if (building != null && building.BuildStatus == 1)
                                    {
                                        var buildingInfo = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(building.InfoID);
                                        if (!buildingInfo.ForbidMove)
                                        {
                                            isAllow = true;
                                            entity = anotherRegionInfo2.EntityIDList[i];
                                            break;
                                        }
                                    }  
                                }                              
                            }
                        }
                        // The chosen entity is stored on the item, and the first click copies it
                        // into mSelectedBuildingEntityID.
                        if (isAllow)
                        {
                            regionTransform.Image.color = Color.white;
                            regionItem.SetMode(SmallMapUIItemMode.Selectable);
                            regionItem.SelectedBuildingEntityID = entity;
                        }
                        else
                        {
                            regionTransform.Image.color = SearchDisableColor;
                            regionItem.SetMode(SmallMapUIItemMode.Disabled);
                        }
                    }
                    else
                    {
                        // Step two applies once a source is chosen. The source itself is framed
                        // and disabled. A destination must be a building region with no obstacle
                        // and no ForbidMove building.
                        if (anotherRegionID2 == mSelectedRegionID)
                        {
                            showSelectFrame = true;
                            // As a child of the source item, the frame moves with it. It is hidden
                            // after the walk if no item claimed it on this pass.
                            SelectFrame.SetParent(regionTransform.transform);
                            SelectFrame.localPosition = Vector3.zero;
                            regionTransform.Image.color = SearchDisableColor;
                            regionItem.SetMode(SmallMapUIItemMode.Disabled);
                        }
                        else
                        {
                            bool isAllow = false;
                            // Non-building regions stay disabled. Building regions start as
                            // allowed and lose that on the first obstacle or ForbidMove building.
                            if (anotherRegionInfo2.CheckAttributes(RegionAttributes.BuildingRegion))
                            {
                                isAllow = true;
                                for (int i = 0; i < anotherRegionInfo2.EntityIDList.Count; i++)
                                {
                                    var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(anotherRegionInfo2.EntityIDList[i]);
                                    if (entityData.HasProperty(EntityProperty.Obstacle))
                                    {
                                        isAllow = false;
                                        break;
                                    }
                                    else if(entityData.HasProperty(EntityProperty.SchoolBuilding))
                                    {
                                        //NOTE:禁止迁移功能性建筑
                                        var building = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(anotherRegionInfo2.EntityIDList[i]);
                                        // A SchoolBuilding entity without a building record
                                        // doesn't block the destination.
                                        if (building != null)
                                        {
                                            var buildingInfo = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(building.InfoID);
                                            if (buildingInfo.ForbidMove)
                                            {
                                                isAllow = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            // Unlike step one, build status isn't checked here, so a region
                            // holding an unfinished, movable building can still be a destination.
                            if (isAllow)
                            {
                                regionTransform.Image.color = Color.white;
                                regionItem.SetMode(SmallMapUIItemMode.Selectable);
                            }
                            else
                            {
                                regionTransform.Image.color = SearchDisableColor;
                                regionItem.SetMode(SmallMapUIItemMode.Disabled);
                            }
                        }
                    }
                }
                else
                {
                    // In Show mode every region is Normal, so a click opens the menu or places a
                    // mark. The search text only dims or brightens the region.
                    Color itemColor;
                    if (string.IsNullOrEmpty(searchText))
                    {
                        itemColor = Color.white;
                    }
                    else
                    {
                        // The search text is split on '|', so a name that matches any one keyword
                        // stays bright.
                        string[] keywords = searchText.Split('|');
                        // Split keeps empty entries, so text ending in '|' passes an empty keyword
                        // to ContainsAnyFilter as well.
                        if (anotherRegionInfo2.GetName().ContainsAnyFilter(keywords))
                        {
                            itemColor = Color.white;
                        }
                        else
                        {
                            itemColor = SearchDisableColor;
                        }
                    }
                    regionTransform.Image.color = itemColor;
                    // The mode is Normal even for dimmed regions, so the search never blocks
                    // clicks.
                    regionItem.SetMode(SmallMapUIItemMode.Normal);

                    if (anotherRegionInfo2.CheckAttributes(RegionAttributes.BuildingRegion))
                    {
                        // At most one building-related mark is added per region, because each
                        // branch that adds a mark then breaks. An unfinished building wins over a
                        // house or a clearing that appears later in the list.
                        for (int i = 0; i < anotherRegionInfo2.EntityIDList.Count; i++)
                        {
                            var item = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(anotherRegionInfo2.EntityIDList[i]);
                            // Entities without data are skipped and never produce a mark.
                            if (item == null)
                            {
                                continue;
                            }

                            if (item.HasProperty(EntityProperty.SchoolBuilding))
                            {
                                // A status of 1 counts as finished, as in the move checks. Any
                                // other status gets the under-construction mark.
                                var theBuildingStatu = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingByEntityID(anotherRegionInfo2.EntityIDList[i]);
                                if (theBuildingStatu != null)
                                {
                                    if (theBuildingStatu.BuildStatus != 1)
                                    {
                                        AddMapMark(SmallMapMarkType.Abuilding, regionItem);
                                        break;
                                    }
                                    else if (theBuildingStatu.InfoID == 8)
                                    {
                                        // Only finished buildings with InfoID 8 are looked up in
                                        // HouseModel. If no house is found, the loop goes on to
                                        // the next entity.
                                        var house = SingletonMonoBehaviour<HouseModel>.Instance.GetHouseByBuildingID(theBuildingStatu.ID);
                                        if (house != null)
                                        {
                                            var houseMark = AddMapMark(SmallMapMarkType.House, regionItem);
                                            houseMark.HouseId = house.ID;
                                            // AddMapMark sets no colour for House, so the tint is
                                            // applied here: one tint for a house owned by the
                                            // current leader and another for any other owner.
                                            if (house.OwnerChrID == SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader().ID)
                                            {
                                                mContainer[houseMark.transform].Image.color = new Color(150f/255f, 210f/255f, 100f/255f);
                                            }
                                            else
                                            {
                                                mContainer[houseMark.transform].Image.color = new Color(200f / 255f, 160f / 255f, 100f / 255f);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            // This check also runs after a SchoolBuilding branch that added
                            // nothing, so the same entity can still produce a clearing mark.
                            if (item.HasProperty(EntityProperty.Obstacle))
                            {
                                var obstacle = SingletonMonoBehaviour<ObstacleModel>.Instance.GetObstacleData(anotherRegionInfo2.EntityIDList[i]);
                                // Only obstacles flagged NeedClear are marked.
                                if (obstacle != null && obstacle.NeedClear)
                                {
                                    AddMapMark(SmallMapMarkType.Clearing, regionItem);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-building regions look only for the boat-man function and get one
                        // harbour mark at most.
                        for (int i = 0; i < anotherRegionInfo2.EntityIDList.Count; i++)
                        {
                            var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(anotherRegionInfo2.EntityIDList[i]);
                            // The null-conditional avoids reading InfoID from missing entity data.
                            // The entity counts only when a non-null info with the boat-man
                            // function comes back.
                            MapEntityInfo entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityInfo(entityData?.InfoID);
                            if (entityInfo != null && entityInfo.HaveFunctionValue(EntityFunctionType.BoatMan))
                            {
                                AddMapMark(SmallMapMarkType.Harbour, regionItem);
                                break;
                            }
                        }
                    }
                }
                // The custom mark is refreshed after the layout, because region items are reused
                // and may still carry the previous map's mark.
                UpdateMark(regionItem);
                //显示相邻节点及连接线，并将相邻节点放入队列
                if (locationID == locationID2)
                {
                    // Only regions of the shown location expand their exits. Neighbouring
                    // locations show just their entry region as an exit node, which keeps the walk
                    // from spreading across the whole world.
                    for (int i = 0; i < 8; ++i)
                    {
                        // Exit slots 0 through 7 are queried, and empty slots are skipped.
                        var anotherExit = anotherRegionInfo2.GetDisplayableExitInfo(i);
                        if (anotherExit == null)
                        {
                            continue;
                        }

                        //displayable的节点中存在预约房间，两个Key相同会导致判断固定相机时出错，这里对重复预约的房间进行过滤
                        if (anotherExit.LocationID.Equals(locationID) && anotherExit.RegionID.Equals(anotherRegionID2))
                        {
                            continue;
                        }

                        // A location first seen through an exit gets its own pooled set, which is
                        // recycled along with dic after the walk.
                        if(!dic.TryGetValue(anotherExit.LocationID, out var tempDic))
                        {
                            tempDic = DictionaryPool<string, bool>.Get();
                            dic.Add(anotherExit.LocationID, tempDic);
                        }
                        //检查是否有重复的节点
                        if (!tempDic.ContainsKey(anotherExit.RegionID))
                        {
                            // Marking a region before it is queued means a region reachable from
                            // two neighbours is placed once, at the offset from whichever
                            // neighbour was dequeued first.
                            tempDic.Add(anotherExit.RegionID, true);
                            var temp3 = new KeyValuePair<string, string>(anotherExit.LocationID, anotherExit.RegionID);
                            queue.Enqueue(temp3);
                            var direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[anotherExit.Direction];
                            // Each step to a neighbour moves 120 units horizontally and 70 units
                            // vertically per unit of direction. For example, a direction of (1,-1)
                            // from (0,0) places the neighbour at (120,-70).
                            queuePos.Enqueue(new Vector2(pos.x + direction.x * 120, pos.y + direction.y * 70));
                        }

                        //NOTE:已探索的节点之间的连线没有按箭头方向
                        //当前节点以及相邻节点是否已被发现，确定是否连接节点，一个节点可以有多条连出去的连线
                        //当图中某一区域（共轭图）中的节点没有和外界连接时，不会显示该部分
                        //箭头指向是正确的
                        if (isExplored && (anotherExit.LocationID != locationID ||
                            !visitDic.ContainsKey(anotherExit.RegionID)))
                        {
                            // Only explored regions draw lines. Within the shown location, a line
                            // to a region already in visitDic is skipped because that region drew
                            // one toward this region earlier, and exits into other locations
                            // always get a line.
                            var direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[anotherExit.Direction];
                            // Example: direction (1,1) has a non-zero x and y whose sum is 2, so
                            // it gets index 3, while (1,-1) sums to 0 and gets index 2.
                            int index = 0;
                            // Choose the line sprite by orientation. Index 0 is vertical (x is 0),
                            // 1 is horizontal (y is 0), 2 is the diagonal where x = -y, and 3 is
                            // the other diagonal.
                            if (direction.x == 0)
                            {
                                index = 0;
                            }
                            else if (direction.y == 0)
                            {
                                index = 1;
                            }
                            else if (direction.x + direction.y == 0)
                            {
                                index = 2;
                            }
                            else
                            {
                                index = 3;
                            }
                            // Only the position is set, so the sprite and rotation come from the
                            // template of the pool for that orientation.
                            var temp4 = LineLists[index].InstantiateItem(-1, true) as RectTransform;
                            // The line is offset from the region centre by half the region size
                            // plus 10, so it starts just outside the box. That size comes from the
                            // template rect in Init.
                            temp4.anchoredPosition = new Vector2(pos.x + direction.x * (HalfRegionWidth + 10f), pos.y + direction.y * (HalfRegionHeight + 10f));
                        }
                    }
                    //标记当前节点已经被访问过
                    if (isExplored)
                    {
                        // Only explored regions are recorded, so each explored neighbour still
                        // draws its own line toward an unexplored region.
                        visitDic[anotherRegionInfo2.ID] = true;
                    }
                }
            }
            // The select frame is reparented into a region item. It is shown only while a source
            // region is selected in move mode.
            SelectFrame.gameObject.SetActive(showSelectFrame);
            // The walk's pooled structures go back here, including every per-location set added
            // during the walk.
            DictionaryPool<string, bool>.Recycle(visitDic);
            foreach (var key in dic.Keys)
            {
                DictionaryPool<string, bool>.Recycle(dic[key]);
            }
            DictionaryPool<string, Dictionary<string, bool>>.Recycle(dic);
            QueuePool<KeyValuePair<string, string>>.Recycle(queue);
            QueuePool<Vector2>.Recycle(queuePos);
        }
        //多余的格子直接回收
        RegionList.TrimItem(regionCount);
    }

    /// <summary>
    /// Enters building-move mode with no source chosen and redraws, which turns regions into
    /// Selectable or Disabled items. The R shortcut reaches it.
    /// </summary>
    private void OnMoveBtnClick()
    {
        Args.Mode = SmallMapMode.MoveBuilding;
        mSelectedRegionID = string.Empty;
        ShowMap(false);
    }

    /// <summary>
    /// Switches between the region map and the overview by ShowingMapOverview. The overview button
    /// is disabled while the overview shows and during the overture.
    /// </summary>
    private void OnContentSwitched()
    {
        mContainer["SmallMap"].Active = !ShowingMapOverview;
        mContainer["InfoBar"].Active = !ShowingMapOverview;
        mContainer["MapOverview"].Active = ShowingMapOverview;
        mContainer["MapOverviewBtn"].Button.interactable = !ShowingMapOverview && !GameTempValue.IsOverture;
        mContainer["TitleRoot"].Active = !ShowingMapOverview;
    }

    /// <summary>
    /// Recomputes the hint labels and tool availability from the mode, the chosen source, the armed
    /// mark, the shown map and the overture flag. Update reads MoveBuildingLabel and HomeLabel back
    /// as shortcut permissions, so changing a condition here also changes the R and H keys.
    /// </summary>
    private void UpdateDynamicUI()
    {
        // The move hint shows only on the home map, in Show mode, with no mark armed.
        mContainer["MoveBuildingLabel"].Active = Args.Mode == SmallMapMode.Show && Args.MapID == SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID && m_SelectedMarkIdx < 0;
        // During step one this label and SelectBuildingLabel show together. During step two
        // DeselectBuildingLabel and SelectPositionLabel show instead.
        mContainer["MoveBuildingOverLabel"].Active = Args.Mode == SmallMapMode.MoveBuilding && string.IsNullOrEmpty(mSelectedRegionID);
        mContainer["DeselectBuildingLabel"].Active = Args.Mode == SmallMapMode.MoveBuilding && !string.IsNullOrEmpty(mSelectedRegionID);
        mContainer["SelectBuildingLabel"].Active = Args.Mode == SmallMapMode.MoveBuilding && string.IsNullOrEmpty(mSelectedRegionID);
        mContainer["SelectPositionLabel"].Active = Args.Mode == SmallMapMode.MoveBuilding &&!string.IsNullOrEmpty(mSelectedRegionID);

        mContainer["MenuLabel"].Active = Args.Mode == SmallMapMode.Show && m_SelectedMarkIdx < 0;
        mContainer["CloseLabel"].Active = Args.Mode == SmallMapMode.Show && m_SelectedMarkIdx < 0;
        // The home hint is hidden when the home map is already shown.
        mContainer["HomeLabel"].Active = Args.Mode == SmallMapMode.Show && m_SelectedMarkIdx < 0 && Args.MapID != SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID && !GameTempValue.IsOverture;
        mContainer["MarkLabel"].Active = Args.Mode == SmallMapMode.Show && m_SelectedMarkIdx < 0;

        mContainer["SearchBox"].Active = Args.Mode == SmallMapMode.Show && !ShowingMapOverview && m_SelectedMarkIdx < 0;

        // The tools are made non-interactable rather than hidden, so they stay visible while a
        // mark is armed.
        mContainer["MarkToolRoot"].CanvasGroup.interactable = Args.Mode == SmallMapMode.Show && m_SelectedMarkIdx < 0 && !GameTempValue.IsOverture;
    }

    #endregion

    #region UI事件

    /// <summary>
    /// Builds the overview: one button for each map with IsShow, placed at that map's Posx and
    /// Posy. Clicking a button goes back to the region map of that map with a reset view. The whole
    /// overview is ignored while a mark is armed.
    /// </summary>
    private void OnMapOverviewBtn()
    {
        if(m_SelectedMarkIdx >= 0)
        {
            return;
        }
        //切换内容
        mLocationList.Clear(false);
        // The buttons are built again each time the overview opens, because the list was cleared
        // just before.
        var mapInfos = SingletonMonoBehaviour<MapModel>.Instance.GetAllMapInfos();
        foreach (var item in mapInfos)
        {
            var mapInfo = item.Value;
            //如果节点显示信息未开启，则不进行显示
            if (!mapInfo.IsShow)
            {
                continue;
            }
            var markTransform = mLocationList.InstantiateItem(-1, true);
            // Overview positions come straight from the map info, not from the breadth-first
            // layout.
            markTransform.localPosition = new Vector3(mapInfo.Posx, mapInfo.Posy, 0);
            var markContatier = mContainer[markTransform];
            // mapInfo is declared inside the loop body, so each button's closure keeps its own
            // map.
            markContatier.SetButtonOnClick(() =>
            {
                Args.Mode = SmallMapMode.Show;
                Args.MapID = mapInfo.ID;
                // A null RegionID makes ShowMap find no target region, so nothing blinks or gets
                // centred except through the reset.
                Args.RegionID = null;
                ShowingMapOverview = false;
                ShowMap(true);
            });
            // The star shows only on city maps.
            markContatier["star"].Active = (mapInfo.MapType == MapInfoType.City);
            if (mapInfo.ID == SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID)
            {
                markContatier.Image.color = Color.red;
            }
            else
            {
                markContatier.Image.color = Color.white;
            }
            // Overview buttons display only the first character of the map name. An empty name
            // would make Substring throw.
            markContatier["LocationName"].TextMeshProUGUI.text = mapInfo.GetName().Substring(0, 1);

            // Tooltip text: the map name, a blank line and, when the stable info has costs, a
            // heading followed by the name of each key map in CostMap.
            var sb = Util.GetStringBuilder();
            sb.AppendLine(Singleton<LocalizationManager>.Instance.Format("<color=#C8A064>{0}</color>", mapInfo.GetName()));
            sb.AppendLine();
            var stableInfo = SingletonMonoBehaviour<MapModel>.Instance.GetStableInfo(mapInfo.ID);
            if (stableInfo?.CostMap != null && stableInfo.CostMap.Count > 0)
            {
                sb.AppendLine(Singleton<LocalizationManager>.Instance.GetText("1576"));
                foreach (var cost in stableInfo.CostMap)
                {
                    // The name is read without a null check, so every CostMap key must name a
                    // known map.
                    var costLocationInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(cost.Key);
                    sb.AppendLine(costLocationInfo.GetName());
                }
            }
            markContatier.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, sb.ToString());
            // The builder goes back to its pool only after ToString has copied the text out.
            Util.RecycleStringBuiler(sb);
        }
        // Set before the label refresh below, so UpdateDynamicUI hides the search box, and Update
        // ignores the R and H keys from now on.
        ShowingMapOverview = true;
        // The map arguments are cleared while the overview shows, so Refresh falls back to the
        // player's location through the check in ShowMap.
        Args.MapID = null;
        Args.RegionID = null;
        // With the mode back at Show, OnCancel closes the panel instead of stepping out of move
        // mode.
        Args.Mode = SmallMapMode.Show;
        OnContentSwitched();
        UpdateDynamicUI();
    }

    #endregion
    
    #region 建筑移动相关事件

    /// <summary>
    /// Handles SmallMap.OnRegionClicked, and the item's mode, set in ShowMap, picks the action. A
    /// Selectable item runs the two-step building move. A Normal item places a custom mark when one
    /// is armed, or else toggles the temporary marker on Alt or opens the pop-up menu. Any other
    /// mode does nothing.
    /// </summary>
    private void OnRegionClick(SmallMapUIItem uiItem)
    {
        switch (uiItem.Mode)
        {
            case SmallMapUIItemMode.Selectable:
                if (string.IsNullOrEmpty(mSelectedRegionID))
                {
                    mSelectedRegionID = uiItem.RegionID;
                    mSelectedBuildingEntityID = uiItem.SelectedBuildingEntityID;
                    // The redraw switches to step two: the source is framed and disabled, and
                    // valid destinations become selectable.
                    ShowMap(false);
                }
                else
                {
                    // The second click on a Selectable region performs the move. The list is
                    // redrawn by the SmallMap.UpdateAfterMoveBuilding event, not here.
                    SingletonMonoBehaviour<BuildingModel>.Instance.MoveBuilding(mSelectedBuildingEntityID, mSelectedRegionID, uiItem.RegionID);
                }
                break;
            case SmallMapUIItemMode.Normal:
                // A custom mark is armed, so this click places it.
                if (m_SelectedMarkIdx >= 0)
                {
                    //打标记模式
                    if (uiItem.CustomMarkTransform == null)
                    {
                        //只有在之前没有标记过的情况下才对新标记设置note
                        Action<string> noteCallback = note =>
                        {
                            // The note is stored in the map model under the map and region ID, and
                            // the item itself doesn't change.
                            SingletonMonoBehaviour<MapModel>.Instance.SetMarkNote(uiItem.MapID, uiItem.RegionID, note);
                        };
                        Action removeCallback = () =>
                        {
                            // Removing the mark in the model and then calling UpdateMark sends the
                            // mark image back to m_CustomMarkList.
                            SingletonMonoBehaviour<MapModel>.Instance.RemoveMapMark(uiItem.MapID, uiItem.RegionID);
                            UpdateMark(uiItem);
                        };
                        //打开注释面板
                        UIManager.Instance.OpenUnique(PanelEnum.MapNote, uiItem.transform, string.Empty, noteCallback, removeCallback);
                    }
                    // The stored name is the armed toggle's sprite name with ".png" added. For
                    // example, a sprite named flag is stored as flag.png.
                    SingletonMonoBehaviour<MapModel>.Instance.
                        SetMapMark(uiItem.MapID, uiItem.RegionID, m_MapMarkToggles[m_SelectedMarkIdx].image.sprite.name + ".png");
                    // Disarming right after one placement means each armed toggle places exactly
                    // one mark.
                    m_SelectedMarkIdx = -1;
                    OnSelectedMarkChanged();
                    // UpdateMark then creates the mark image under the item, or reuses the one it
                    // has, and applies the stored mark.
                    UpdateMark(uiItem);
                }
                else
                {
                    // Alt-click toggles the single temporary marker. Placing it on a new region
                    // first removes the one on the previous region. The player's own position
                    // cannot be marked.
                    if (UnityEngine.Input.GetKey(KeyCode.LeftAlt))
                    {
                        if (SingletonMonoBehaviour<MapModel>.Instance.IsTemporaryMarkedPosition(uiItem.MapID, uiItem.RegionID))
                        {
                            SingletonMonoBehaviour<MapModel>.Instance.SetTemporaryMarkedPosition(null, null);
                            // The item hands back the mark it held, which then goes back to
                            // MapMarkList's pool.
                            var mark = uiItem.RemoveMapMark(SmallMapMarkType.Temporary);
                            MapMarkList.RemoveItem(mark.transform, true);
                            m_TemporaryMarkedItem = null;
                        }
                        else if (!SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(uiItem.MapID, uiItem.RegionID))
                        {
                            SingletonMonoBehaviour<MapModel>.Instance.SetTemporaryMarkedPosition(uiItem.MapID, uiItem.RegionID);
                            // This is null when the previously marked region is not on the shown
                            // map, so there is no local mark to remove.
                            if(m_TemporaryMarkedItem != null)
                            {
                                var mark = m_TemporaryMarkedItem.RemoveMapMark(SmallMapMarkType.Temporary);
                                MapMarkList.RemoveItem(mark.transform, true);
                            }
                            AddMapMark(SmallMapMarkType.Temporary, uiItem);
                            m_TemporaryMarkedItem = uiItem;
                        }
                    }
                    else
                    {
                        // Without Alt or an armed mark, a click opens the single pop-up menu for
                        // this region.
                        UIManager.Instance.OpenUnique(PanelEnum.MapPopMenu, uiItem);
                    }
                }
                break;
        }

    }

    /// <summary>
    /// Opens the colour picker with the current mark colour as an RGBA hex string, so white is
    /// passed as FFFFFFFF. The callback stores the picked colour and recolours every toggle.
    /// </summary>
    private void OnMarkColorBtn()
    {
        var htmlColor = ColorUtility.ToHtmlStringRGBA(SingletonMonoBehaviour<MapModel>.Instance.CurrentMarkColor);
        Action<string> callback = value =>
        {
            // If parsing fails, the color is left at its default value and is still stored.
            ColorUtility.TryParseHtmlString(value, out var color);
            SingletonMonoBehaviour<MapModel>.Instance.CurrentMarkColor = color;
            foreach(var toggle in m_MapMarkToggles)
            {
                // The cursor is not recoloured here. It takes the current colour the next time a
                // mark is armed.
                toggle.image.color = SingletonMonoBehaviour<MapModel>.Instance.CurrentMarkColor;
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectColor, htmlColor, callback);
    }

    /// <summary>
    /// Keeps a region item's custom mark image in step with the model. It creates or reuses the
    /// image when a mark exists and removes it when none does. It runs for every region in ShowMap,
    /// after a placement, and on the SmallMap.UpdateMark event.
    /// </summary>
    private void UpdateMark(SmallMapUIItem uiItem)
    {
        if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapMark(uiItem.MapID, uiItem.RegionID, out var mark))
        {
            if (uiItem.CustomMarkTransform)
            {
                // An existing image is repainted in place, so an item carries at most one custom
                // mark image.
                mark.SetImage(mContainer[uiItem.CustomMarkTransform].Image);
            }
            else
            {
                // New images come from m_CustomMarkList but are moved under the region item and
                // centred on it.
                var markContainer = mContainer[m_CustomMarkList.InstantiateItem(-1, true)];
                mark.SetImage(markContainer.Image);
                markContainer.transform.SetParent(uiItem.transform);
                (markContainer.transform as RectTransform).anchoredPosition = Vector3.zero;
                // Storing the transform on the item lets the next call reuse it, and tells
                // OnRegionClick that the region already has a mark.
                uiItem.CustomMarkTransform = markContainer.transform;
                // The tooltip is set up only once per pooled image. A recycled image keeps that
                // setup, which still works because it finds its parent region each time it opens.
                if (!markContainer.ToolTip.IsInitialized)
                {
                    Func<PanelBase> UICreateFunc = () => {
                        // The tooltip looks up its parent region each time it opens, because the
                        // mark item can be recycled under a different region. It returns null, so
                        // no tooltip shows, when there is no note.
                        SmallMapUIItem parentItem = markContainer.transform.GetComponentInParent<SmallMapUIItem>();
                        if (SingletonMonoBehaviour<MapModel>.Instance.TryGetMapMark(parentItem.MapID, parentItem.RegionID, out var parentMark)
                                                                    && !string.IsNullOrEmpty(parentMark.Note))
                        {
                            var showControlPanelItems = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip, parentMark.Note);
                            return showControlPanelItems;
                        }
                        return null;
                    };
                    markContainer.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, UICreateFunc);
                }
            }
        }
        else
        {
            // With no mark in the model, any image still on the item goes back to the pool. This
            // also drops marks that reused items carried over.
            if (uiItem.CustomMarkTransform)
            {
                m_CustomMarkList.RemoveItem(uiItem.CustomMarkTransform, true);
                uiItem.CustomMarkTransform = null;
            }
        }
    }

    /// <summary>
    /// Applies the armed state. It either shows the cursor with the toggle's sprite and the current
    /// colour, or hides it and turns every toggle off. The labels are refreshed in both cases.
    /// </summary>
    private void OnSelectedMarkChanged()
    {
        if(m_SelectedMarkIdx >= 0)
        {
            if (!m_MarkCursor.activeSelf)
            {
                m_MarkCursor.SetActive(true);
            }
            mContainer[m_MarkCursor.transform]["Image"].Image.sprite = m_MapMarkToggles[m_SelectedMarkIdx].image.sprite;
            mContainer[m_MarkCursor.transform]["Image"].Image.color = SingletonMonoBehaviour<MapModel>.Instance.CurrentMarkColor;
        }
        else
        {
            if (m_MarkCursor.activeSelf)
            {
                m_MarkCursor.SetActive(false);
            }
            foreach (var toggle in m_MapMarkToggles)
            {
                // Turning the toggles off without notify keeps their listener from being called
                // again.
                toggle.SetIsOnWithoutNotify(false);
            }
        }
        UpdateDynamicUI();
    }

    /// <summary>
    /// Cancel steps back one level: from move step two to step one, from step one to Show mode,
    /// from an armed mark to none, and otherwise it closes the panel.
    /// </summary>
    public override void OnCancel()
    {
        //如果当前是建造模式下
        if (Args.Mode != SmallMapMode.Show)
        {
            if (string.IsNullOrEmpty(mSelectedRegionID))
            {
                Args.Mode = SmallMapMode.Show;
                ShowMap(false);
            }
            else
            {
                // Null and empty both count as no source, so the redraw returns to step one.
                mSelectedRegionID = null;
                ShowMap(false);
            }
            return;
        }
        if(m_SelectedMarkIdx >= 0)
        {
            m_SelectedMarkIdx = -1;
            OnSelectedMarkChanged();
            return;
        }
        SingletonMonoBehaviour<UIManager>.Instance.Close(this);
    }

    #endregion

    #region 快捷键
    /// <summary>
    /// Shortcuts are off while an input field has focus or another panel covers this one.
    /// </summary>
    private bool CanProcessKeyDown()
    {
        //搜索框显示时不需要快捷键功能
        if (SingletonMonoBehaviour<UIManager>.Instance.IsFocusOnInputField())
        {
            return false;
        }
        //界面被遮挡时不处理快捷键
        if (SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out var _))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Each frame it moves the armed cursor, then on a key press handles R for building-move mode
    /// and H for the home map. Keys are ignored while the overview shows.
    /// </summary>
    private void Update()
    {
        if(m_SelectedMarkIdx >= 0)
        {
            // While a mark is armed, the cursor image follows the mouse every frame.
            m_MarkCursor.transform.position = Input.mousePosition;
        }
        // The cursor update runs before this early return, so the cursor follows the mouse even on
        // frames with no key press.
        if (!Input.anyKeyDown)
        {
            return;
        }
        if (ShowingMapOverview)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            if (!CanProcessKeyDown())
            {
                return;
            }
            // The label's visibility is used as the permission check, so shortcuts obey the same
            // conditions as UpdateDynamicUI.
            if (!mContainer["MoveBuildingLabel"].Active)
            {
                return;
            }
            OnMoveBtnClick();
        }
        else if(Input.GetKeyDown(KeyCode.H))
        {
            if (!CanProcessKeyDown())
            {
                return;
            }
            if (!mContainer["HomeLabel"].Active)
            {
                return;
            }
            // Jumps to the home map with no target region and a reset view. Mode is left as it is,
            // and HomeLabel already requires it to be Show.
            Args.MapID = SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID;
            Args.RegionID = null;
            ShowMap(true);
        }
    }
    #endregion
}
