/*
 * Drives a map panel that shows the player's current region in the centre and up to eight
 * neighbouring regions, one per direction. It also lists the visible entities in the current
 * region, shows the date, time and weather, and offers time-scale toggles and keyboard movement.
 * Show subscribes to model events, and Hide unsubscribes from them. A move runs through
 * PlayMoveAnim, then UpdateMapOnMove (which builds the new layout and sets IsMoving), then Update,
 * which slides the container for 0.2 seconds and then swaps the old items for the new ones.
 * Entity-list refreshes and exit rebuilds are only flagged by event handlers; Update carries them
 * out once per frame, and only when the map is idle.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using DG.Tweening;

/// <summary>
/// Init wires controls and builds caches, and Show resets per-open state. Every listener added in
/// Show must have a matching RemoveListener in Hide, or a hidden panel would keep reacting to map
/// events.
/// </summary>
public class PanelMap : PanelBase
{
    /// <summary>
    /// Hierarchy paths of the four time-scale toggles, used as keys into mContainer.
    /// </summary>
    private class UIElement
    {
        public const string PauseToggle = "root/Image/ControlRoot/PauseToggle";
        public const string X1Toggle = "root/Image/ControlRoot/X1Toggle";
        public const string X2Toggle = "root/Image/ControlRoot/X2Toggle";
        public const string X6Toggle = "root/Image/ControlRoot/X6Toggle";
    }

    public ItemList ActionList;
    public CanvasGroup TimeCanvasGroup;
    public TextMeshProUGUI DateText;
    public TextMeshProUGUI TimeText;
    public TextMeshProUGUI WeatherText;

    /// <summary>
    /// The last speed toggle (X1, X2 or X6) that was switched on, so the pause key can resume at
    /// that speed. It stays null until one of those handlers runs.
    /// </summary>
    private Toggle LastToggle;
    private ItemList mRegionList;
    private ItemList mEntityList;
    /// <summary>
    /// The centre item from before the latest move. PlayMoveAnim sets it, and UpdateMapOnMove
    /// reuses it as the item in the direction leading back.
    /// </summary>
    private Transform mLastTrans;
    /// <summary>
    /// The item currently drawn in red at the centre of the layout. Other items are placed relative
    /// to its local position.
    /// </summary>
    private Transform mCenterTrans;
    private TransformContainer mRegionContainer;
    private TextMeshProUGUI mRegionDescText;
    private TextMeshProUGUI mTitleText;
    /// <summary>
    /// Two overlays of direction marks that alternate on each move. UsingLineRoot (0 or 1) indexes
    /// the one currently shown.
    /// </summary>
    private TransformContainer[] LineRoot;
    /// <summary>
    /// On-screen items of the settled layout, keyed by exit direction 0 to 7. During a move, key 8
    /// can also hold the old centre so that it fades out and is removed with the rest.
    /// </summary>
    private Dictionary<int, Transform> mLastTransDict; // K: direction, V: Transform
    /// <summary>
    /// Items built during a move. Update moves them into mLastTransDict once the 0.2 second move
    /// ends.
    /// </summary>
    private Dictionary<int, Transform> mCurrentTransDict; // K: direction, V: Transform
    /// <summary>
    /// One fade tween per region item, never auto-killed. Playing forward fades the item out and
    /// disables input; playing backwards fades it in and re-enables input.
    /// </summary>
    private Dictionary<int, Tweener> TweenMap; // K: Transform's instanceID, V: tweener
    private Dictionary<int, UIRegionItem> UIRegionItemMap; // K: Transform's instanceID, V: uiRegionItem
    private Dictionary<int, UIEntityData> UIEntityDataMap; // K: Transform's instanceID, V: uiEntityData
    /// <summary>
    /// Pooled list taken in Show and returned in Hide. Row index i of mEntityList shows the entity
    /// EntityIDList[i].
    /// </summary>
    private List<string> EntityIDList;
    /// <summary>
    /// Names "0" to "7" of the per-direction mark children under each line root, built once in
    /// Init.
    /// </summary>
    private List<string> DirectionKeys = new List<string>();
    /// <summary>
    /// Entity type icons, indexed by the MapEntityType value cast to int.
    /// </summary>
    private Sprite[] IconList;

    private string mLastRegionID;

    private Vector3 StartPos;
    private Vector3 TargetPos;
    private Vector3 regionContainerOrigionPos;
    /// <summary>
    /// Timer shared by the move phase and the update phase in Update. It is reset to 0 when either
    /// phase reaches 0.2 seconds.
    /// </summary>
    private float ElapsedTime = 0;
    /// <summary>
    /// Direction of the move being animated, or -1 when there is none. UpdateMapOnMove treats 7 -
    /// mTargetExit as the way back, so exit 2 pairs with 5. With -1 the way back is 8, which
    /// matches no direction.
    /// </summary>
    private int mTargetExit;
    private int UsingLineRoot;
    /// <summary>
    /// True only between PlayMoveAnim and the end of the move. While it is false, a running move
    /// timer leaves the container where it is.
    /// </summary>
    private bool playMoveAnim;
    /// <summary>
    /// Bit 1 asks for an entity-list rebuild with reset, and bit 2 for one without reset. Update
    /// consumes the flag once per frame, so several requests in one frame lead to a single
    /// UpdateEntityList call.
    /// </summary>
    private int EntityListUpdateFlag;

    /// <summary>
    /// TextMeshPro rich-text tag put in front of the region description to indent it.
    /// </summary>
    private const string mRegionDescIndent = "<line-indent=2em>";
    /// <summary>
    /// Pixel spacing per unit of a direction's x and y. Direction (1, -1) from a centre at (0, 0)
    /// gives (180, -95).
    /// </summary>
    private const int RegionOffsetX = 180;
    private const int RegionOffsetY = 95;

    public override void Init(params object[] args)
    {
        mCurrentTransDict = new Dictionary<int, Transform>();
        mLastTransDict = new Dictionary<int, Transform>();
        // One key per direction, "0" to "7", matching the eight-direction loops below.
        for (int i = 0; i < 8; i++)
        {
            DirectionKeys.Add(i.ToString());
        }
        IconList = new Sprite[4];
        // Loads an icon for each MapEntityType value from Character up to but not including 4,
        // using the texture name the entity model gives for that type.
        for (MapEntityType type = MapEntityType.Character; (int)type < 4; type++)
        {
            IconList[(int)type] = Custom.Util.GetSprite(SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityTypeTextureName(type));
        }
        mRegionContainer = mContainer["RegionRoot"];
        // Remembered so Show and ResetAndShow can put the container back after moves have shifted
        // it.
        regionContainerOrigionPos = mRegionContainer.transform.localPosition;

        mContainer[UIElement.PauseToggle].SetToggleOnValueChanged(OnPauseToggleValueChanged);
        mContainer[UIElement.X1Toggle].SetToggleOnValueChanged(OnX1ToggleValueChanged);
        mContainer[UIElement.X2Toggle].SetToggleOnValueChanged(OnX2ToggleValueChanged);
        mContainer[UIElement.X6Toggle].SetToggleOnValueChanged(OnX6ToggleValueChanged);

        mRegionList = mRegionContainer.ItemList;
        mRegionList.Init(null);
        mRegionList.m_template.gameObject.SetActive(true);

        mEntityList = mContainer["EntityList"].ItemList;
        // ShowEntityItem fills each row from EntityIDList by index.
        mEntityList.Init(ShowEntityItem);

        mRegionDescText = mContainer["RegionDesc"].TextMeshProUGUI;
        mTitleText = mContainer["Title"].TextMeshProUGUI;
        // Links in the region description are read as MapActionType names. Clicking one runs the
        // action, and hovering shows its name as a tooltip.
        HandleHyperLink handleHyperLink = mRegionDescText.transform.GetComponent<HandleHyperLink>();
        handleHyperLink.onClick = OnDescClick;
        handleHyperLink.onEnterLink = OnHyperLinkEnter;
        handleHyperLink.onExitLink = OnHyperLinkExit;

        TweenMap = new Dictionary<int, Tweener>();
        UIRegionItemMap = new Dictionary<int, UIRegionItem>();
        UIEntityDataMap = new Dictionary<int, UIEntityData>();

        LineRoot = new TransformContainer[2];
        LineRoot[0] = mContainer["LineRoot1"];
        LineRoot[1] = mContainer["LineRoot2"];
        // Both direction overlays start hidden. UpdateMapOnMove reveals one when it builds a
        // layout.
        for (int i = 0; i < 2; ++i)
        {
            CanvasGroup lineCanvasGroup = LineRoot[i].CanvasGroup;
            lineCanvasGroup.alpha = 0;
        }

        mContainer["Time"].ToolTip.InitFixedPositionPanel(PanelEnum.Date);
        mContainer["Calendar"].SetButtonOnClick(delegate
        {
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Calendar);
        });

        // The action list depends only on game data, so it is built here rather than in Show.
        ShowActionList();
    }

    public override void UnInit()
    {
        // The tweens have auto-kill turned off, so they must be killed here. Kill(false) stops
        // them without jumping to their end state.
        foreach (KeyValuePair<int, Tweener> tween in TweenMap)
        {
            tween.Value.Kill(false);
        }
        TweenMap.Clear();
        UIRegionItemMap.Clear();
        UIEntityDataMap.Clear();
    }

    public override void Show(params object[] args)
    {
        // Per-open state goes back to "no layout yet". The first UpdateMapOnMove then finds
        // mTargetExit at -1 and builds a fresh layout.
        EntityListUpdateFlag = 0;
        IsTransfer = false;
        NeedUpdateExit = false;
        playMoveAnim = false;
        mCenterTrans = null;
        mLastTrans = null;
        ElapsedTime = 0;
        // Rented here and returned to the pool in Hide; this pairing must be kept.
        EntityIDList = ListPool<string>.Get();
        mLastRegionID = string.Empty;
        mTargetExit = -1;
        mRegionContainer.transform.localPosition = regionContainerOrigionPos;

        // During the overture, the action list and the time controls are disabled.
        mContainer["root/ActionRoot"].Active = !GameTempValue.IsOverture;
        TimeCanvasGroup.interactable = !GameTempValue.IsOverture;

        UpdateTime();
        // Sets both the date and the weather; the day count argument is ignored.
        OnDayChanged(0);

        // Syncs the toggles with the current time scale. If X1 was off, turning it on fires
        // OnX1ToggleValueChanged, which sets the scale to 1, so a running speed of 2 or 6 becomes
        // 1.
        if (SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale == 0)
        {
            mContainer[UIElement.PauseToggle].Toggle.isOn = true;
        }
        else
        {
            mContainer[UIElement.X1Toggle].Toggle.isOn = true;
        }

        EventDispatcher.AddListener("Map.UpdateMapOnMove", UpdateMapOnMove);
        EventDispatcher.AddListener<string, bool>("Map.ShowEntity", ShowEntity);
        EventDispatcher.AddListener<bool>("Map.UpdateEntityList", UpdateEntityList);
        EventDispatcher.AddListener<int>("Map.PlayerMoveAnim", PlayMoveAnim);
        EventDispatcher.AddListener<string>("OnMapEntityLeave", OnMapEntityLeave);
        EventDispatcher.AddListener<string>("Map.RefreshEntityItem", RefreshEntityItem);
        EventDispatcher.AddListener<bool>("Map.UpdateExit", UpdateExit);
        EventDispatcher.AddListener<string, string>("Map.UpdateCurrentRegions", UpdateCurrentRegions);
        EventDispatcher.AddListener("Map.UpdateCenterRegion", UpdateCenterRegion);
        EventDispatcher.AddListener("Main.TimePauseKeyDown", TimePauseKeyDown);
        EventDispatcher.AddListener("Main.X1KeyDown", X1KeyDown);
        EventDispatcher.AddListener("Main.X2KeyDown", X2KeyDown);
        EventDispatcher.AddListener("Main.X6KeyDown", X6KeyDown);
        EventDispatcher.AddListener("Main.UpdateTime", UpdateTime);
        EventDispatcher.AddListener("Main.UpdateDate", UpdateDate);
        EventDispatcher.AddListener<int>("Time.OnDayChanged", OnDayChanged);
        EventDispatcher.AddListener("Main.UpdateWeather", UpdateWeather);
        EventDispatcher.AddListener(Events.EventType.Map_ProcessKeyDown, ProcessKeyDown);
    }

    public override void Refresh(params object[] args)
    {
        mContainer["root/ActionRoot"].Active = !GameTempValue.IsOverture;
        TimeCanvasGroup.interactable = !GameTempValue.IsOverture;
    }

    public override void Hide()
    {
        // Empties the entity list while EntityIDList is still rented, before the pool gets it back
        // below.
        mEntityList.SetDynamicTotalCount(0);
        DirectionKeyPressed = false;
        CheckCombinationKeyFrame = 0;
        // Snaps each region item to its faded-out state and clears its direction, so a stale item
        // cannot trigger a move. mLastTransDict is left filled; after the next Show, the first
        // UpdateMapOnMove finds no key -1 in it and falls through to ResetAndShow, which clears
        // it.
        for (int i = 0; i < mRegionList.Count; ++i)
        {
            Transform item = mRegionList.GetItem(i);
            TransformContainer t = mContainer[item];
            int instanceID = t.transform.GetInstanceID();
            TweenMap[instanceID].Complete();
            UIRegionItemMap[instanceID].Direction = -1;
        }
        mRegionList.Clear();
        ListPool<string>.Recycle(EntityIDList);

        EventDispatcher.RemoveListener("Map.UpdateMapOnMove", UpdateMapOnMove);
        EventDispatcher.RemoveListener<string, bool>("Map.ShowEntity", ShowEntity);
        EventDispatcher.RemoveListener<bool>("Map.UpdateEntityList", UpdateEntityList);
        EventDispatcher.RemoveListener<int>("Map.PlayerMoveAnim", PlayMoveAnim);
        EventDispatcher.RemoveListener<string>("OnMapEntityLeave", OnMapEntityLeave);
        EventDispatcher.RemoveListener<string>("Map.RefreshEntityItem", RefreshEntityItem);
        EventDispatcher.RemoveListener<bool>("Map.UpdateExit", UpdateExit);
        EventDispatcher.RemoveListener<string, string>("Map.UpdateCurrentRegions", UpdateCurrentRegions);
        EventDispatcher.RemoveListener("Map.UpdateCenterRegion", UpdateCenterRegion);
        EventDispatcher.RemoveListener("Main.UpdateTime", UpdateTime);
        EventDispatcher.RemoveListener("Main.UpdateDate", UpdateDate);
        EventDispatcher.RemoveListener<int>("Time.OnDayChanged", OnDayChanged);
        EventDispatcher.RemoveListener("Main.TimePauseKeyDown", TimePauseKeyDown);
        EventDispatcher.RemoveListener("Main.X1KeyDown", X1KeyDown);
        EventDispatcher.RemoveListener("Main.X2KeyDown", X2KeyDown);
        EventDispatcher.RemoveListener("Main.X6KeyDown", X6KeyDown);
        EventDispatcher.RemoveListener("Main.UpdateWeather", UpdateWeather);
        EventDispatcher.RemoveListener(Events.EventType.Map_ProcessKeyDown, ProcessKeyDown);
    }

    private void UpdateWeather()
    {
        WeatherInfo weatherInfo = SingletonMonoBehaviour<TimeModel>.Instance.GetCurWeatherInfo();
        WeatherText.text = LocalizationManager.Instance.GetText(weatherInfo.NameID);
    }

    /// <summary>
    /// Runs on each day change and once from Show; it updates the date text and refreshes the
    /// weather.
    /// </summary>
    private void OnDayChanged(int elapsedDays)
    {
        DateText.SetText(SingletonMonoBehaviour<TimeModel>.Instance.GetShortChineseDate());
        UpdateWeather();
    }

    private void UpdateDate()
    {
        DateText.SetText(SingletonMonoBehaviour<TimeModel>.Instance.GetShortChineseDate());
    }

    private void UpdateTime()
    {
        TimeText.text = SingletonMonoBehaviour<TimeModel>.Instance.GetChineseTime();
    }

    /// <summary>
    /// Switches between pause and running. It resumes at the last chosen speed, or at X1 if none
    /// has been chosen since the panel was created.
    /// </summary>
    private void TimePauseKeyDown()
    {
        if (SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale > 0)
        {
            mContainer[UIElement.PauseToggle].Toggle.isOn = true;
        }
        else
        {
            if (LastToggle == null)
            {
                LastToggle = mContainer[UIElement.X1Toggle].Toggle;
            }
            LastToggle.isOn = true;
        }
    }

    private void X1KeyDown()
    {
        mContainer[UIElement.X1Toggle].Toggle.isOn = true;
    }

    private void X2KeyDown()
    {
        mContainer[UIElement.X2Toggle].Toggle.isOn = true;
    }

    private void X6KeyDown()
    {
        mContainer[UIElement.X6Toggle].Toggle.isOn = true;
    }

    /// <summary>
    /// Calls with isOn false are ignored, so only the toggle being turned on changes the scale.
    /// Pause does not touch LastToggle, which lets the pause key return to the previous speed.
    /// </summary>
    public void OnPauseToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale = 0;
        }
    }

    public void OnX1ToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale = 1;
            LastToggle = mContainer[UIElement.X1Toggle].Toggle;
        }
    }

    public void OnX2ToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale = 2;
            LastToggle = mContainer[UIElement.X2Toggle].Toggle;
        }
    }

    public void OnX6ToggleValueChanged(bool isOn)
    {
        if (isOn)
        {
            SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale = 6;
            LastToggle = mContainer[UIElement.X6Toggle].Toggle;
        }
    }

    /// <summary>
    /// Renames the label for a region that changed inside the player's current map. A region in
    /// another map is ignored.
    /// </summary>
    private void UpdateCurrentRegions(string mapID, string regionID)
    {
        if (mapID == SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID)
        {
            if (regionID == SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID)
            {
                // The changed region is the player's own region, so the centre label and the title
                // are refreshed.
                UpdateCenterRegion();
            }
            else
            {
                RegionInfo curRegion = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
                if (curRegion.ExitInfoList != null)
                {
                    // Finds the exit of the current region that leads to the changed region. The
                    // first match whose direction has an item in mLastTransDict gets the new name,
                    // and the search stops there.
                    foreach (ExitInfo info in curRegion.ExitInfoList)
                    {
                        Transform item;
                        if (info.LocationID == mapID && info.RegionID == regionID && mLastTransDict.TryGetValue(info.Direction, out item))
                        {
                            RegionInfo region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(regionID);
                            TransformContainer t = mContainer[item];
                            t["Name"].TextMeshProUGUI.text = region.GetName();
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets a region item from mRegionList and fades it in. Its tween and UIRegionItem are built
    /// the first time its instance ID is seen, then reused from TweenMap and UIRegionItemMap.
    /// </summary>
    private TransformContainer CreateNewRegionItem()
    {
        TransformContainer t = mContainer[mRegionList.InstantiateItem(-1, false)];
        int instanceID = t.transform.GetInstanceID();
        Tweener tween;
        if (!TweenMap.TryGetValue(instanceID, out tween))
        {
            // The tween fades alpha from 1 to 0 over 0.2 seconds, the same length as the move
            // timer in Update. Completing it at once leaves a new tween hidden and
            // non-interactive, and the PlayBackwards below fades it in and re-enables input on
            // rewind.
            CanvasGroup canvasGroup = t.CanvasGroup;
            canvasGroup.alpha = 1;
            tween = canvasGroup.DOFade(0, 0.2f);
            tween.OnComplete(delegate
            {
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }).OnRewind(delegate
            {
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
            });
            tween.SetAutoKill(false);
            tween.Complete();
            TweenMap[instanceID] = tween;
        }
        tween.PlayBackwards();
        UIRegionItem uiItem;
        if (!UIRegionItemMap.TryGetValue(instanceID, out uiItem))
        {
            uiItem = t.GetComponent<UIRegionItem>();
            uiItem.Init(PanelEnum.RegionPreview);
            // A click is ignored while the map is moving, updating or teleporting. If time is
            // paused, it first broadcasts the X1 key so that time runs. An item with direction -1
            // (the centre, or an item being retired) starts no move.
            uiItem.mOnPointerClick = delegate (GameObject go, PointerEventData pointerData)
            {
                if (!SingletonMonoBehaviour<MapModel>.Instance.IsMoving && !SingletonMonoBehaviour<MapModel>.Instance.IsUpdating && !SingletonMonoBehaviour<MapModel>.Instance.IsTeleporting)
                {
                    if (SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale == 0)
                    {
                        EventDispatcher.Broadcast("Main.X1KeyDown");
                    }
                    if (SingletonMonoBehaviour<TimeModel>.Instance.Running() || GameTempValue.IsOverture)
                    {
                        int direction = UIRegionItemMap[go.transform.GetInstanceID()].Direction;
                        if (direction != -1)
                        {
                            SingletonMonoBehaviour<MapModel>.Instance.MoveTo(direction);
                        }
                    }
                    else
                    {
                        // Time is not running outside the overture, so a system record explains
                        // why the move was refused.
                        string text = LocalizationManager.Instance.GetText(ConstText.CannotMoveWhenTimeStop);
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
                    }
                }
                
            };
            UIRegionItemMap[instanceID] = uiItem;
        }
        return t;
    }

    /// <summary>
    /// Fills the title from the region name and the name of the player's map. It then sets the
    /// indented description and resizes its rect height to the text's preferred height, so the
    /// layout fits the full text.
    /// </summary>
    private void UpdateMapInfo(RegionInfo regionInfo)
    {
        MapInfo mapInfo = SingletonMonoBehaviour<MapModel>.Instance.GetMapInfo(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID);
        string regionName = regionInfo.GetName();
        mTitleText.text = LocalizationManager.Instance.Format(LocalizationManager.Instance.GetText(ConstText.LocationDesc), regionName, mapInfo.GetName());
        StringBuilder builder = Custom.Util.GetStringBuilder();
        builder.Append(mRegionDescIndent).Append(regionInfo.GetDesc());
        mRegionDescText.text = builder.ToString();
        mRegionDescText.rectTransform.sizeDelta = new Vector2(mRegionDescText.rectTransform.sizeDelta.x, mRegionDescText.preferredHeight);
        Custom.Util.RecycleStringBuiler(builder);
    }

    /// <summary>
    /// Uses mCenterTrans, which UpdateMapOnMove sets, to rename the centre item and refresh the
    /// title.
    /// </summary>
    private void UpdateCenterRegion()
    {
        RegionInfo curRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        TransformContainer centerContainer = mContainer[mCenterTrans];
        centerContainer["Name"].TextMeshProUGUI.text = curRegionInfo.GetName();
        UpdateMapInfo(curRegionInfo);
    }

    private void ShowActionList()
    {
        ActionList.Init(null);
        // One button per MapActionMap entry. mapAction is declared inside the loop, so each click
        // delegate captures its own action.
        foreach (KeyValuePair<int, MapAction> action in SingletonMonoBehaviour<MapModel>.Instance.mGameData.MapActionMap)
        {
            MapAction mapAction = action.Value;
            TransformContainer t = mContainer[ActionList.InstantiateItem(-1, true)];
            t["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.GetText(mapAction.NameID);
            t.ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, LocalizationManager.Instance.GetText(mapAction.DescID));
            t.SetButtonOnClick(delegate
            {
                mapAction.DoAction();
            });
        }
    }

    /// <summary>
    /// Full rebuild. It retires every region item, clears the layout state and the container
    /// offset, then calls UpdateMapOnMove with an empty mLastTransDict. With mTargetExit at -1,
    /// every exit gets a new item.
    /// </summary>
    private void ResetAndShow()
    {
        for (int i = 0; i < mRegionList.Count; ++i)
        {
            Transform item = mRegionList.GetItem(i);
            TransformContainer t = mContainer[item];
            int instanceID = t.transform.GetInstanceID();
            TweenMap[instanceID].Complete();
            UIRegionItemMap[instanceID].Direction = -1;
        }
        mRegionList.Clear();
        playMoveAnim = false;
        mCenterTrans = null;
        mLastTrans = null;
        ElapsedTime = 0;
        mLastTransDict.Clear();
        mCurrentTransDict.Clear();
        mLastRegionID = string.Empty;
        mTargetExit = -1;
        mRegionContainer.transform.localPosition = regionContainerOrigionPos;
        UpdateMapOnMove();
    }

    /// <summary>
    /// Builds the layout for the current region. If there is a previous layout, the item that sat
    /// in the direction of the move becomes the new centre; otherwise a new centre is created. The
    /// rest of the old layout fades out, and each passable exit gets an item. IsMoving is set, and
    /// Update finishes the swap after 0.2 seconds.
    /// </summary>
    public void UpdateMapOnMove()
    {
        mCurrentTransDict.Clear();
        RegionInfo currentRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        if (mLastTransDict.Count > 0)
        {
            // The neighbour in the direction of the move becomes the centre. It is taken out of
            // mLastTransDict so the fade-out loop below skips it.
            if (mLastTransDict.TryGetValue(mTargetExit, out mCenterTrans))
            {
                mContainer[mCenterTrans]["Name"].TextMeshProUGUI.color = Color.red;
                mLastTransDict.Remove(mTargetExit);
            }
            else
            {
                // No item waits in the target direction, for example after Hide or when
                // mTargetExit is -1, so the layout is rebuilt from scratch.
                ResetAndShow();
                return;
            }
        }
        else
        {
            TransformContainer centerContainer = CreateNewRegionItem();
            centerContainer["Name"].TextMeshProUGUI.text = currentRegionInfo.GetName();
            centerContainer["Name"].TextMeshProUGUI.color = Color.red;
            mCenterTrans = centerContainer.transform;
        }
        UIRegionItemMap[mCenterTrans.GetInstanceID()].Direction = -1;
        UpdateMapInfo(currentRegionInfo);

        // Old neighbours other than the new centre fade out. Their direction is cleared so clicks
        // during the fade do nothing, and Update removes them from the list when the move ends.
        foreach (KeyValuePair<int, Transform> t in mLastTransDict)
        {
            int instanceID = t.Value.GetInstanceID();
            TweenMap[instanceID].PlayForward();
            UIRegionItemMap[instanceID].Direction = -1;
        }
        // Hides the overlay in use and moves the other one to the new centre. UsingLineRoot is
        // flipped at the end, so it again points to the visible overlay.
        LineRoot[UsingLineRoot].CanvasGroup.alpha = 0;
        TransformContainer t2 = LineRoot[1 - UsingLineRoot];
        t2.transform.localPosition = mCenterTrans.localPosition;
        t2.CanvasGroup.alpha = 1;
        

        bool flag = false;
        // The way back reuses the old centre (mLastTrans) instead of creating a new item. For a
        // move in direction 2, exit 5 gets the old centre.
        int backDirection = 7 - mTargetExit;
        for (int i = 0; i < 8; ++i)
        {
            ExitInfo exitInfo = currentRegionInfo.GetPassableExitInfo(i);
            if (exitInfo != null)
            {
                RegionInfo region = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID);
                Direction direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[i];
                TransformContainer t;
                if (backDirection != i)
                {
                    t = CreateNewRegionItem();
                    // New neighbours are placed relative to the new centre's local position. They
                    // are not moved again, because the whole container slides during the
                    // animation.
                    t.transform.localPosition = new Vector3(mCenterTrans.localPosition.x + direction.x * RegionOffsetX, mCenterTrans.localPosition.y + direction.y * RegionOffsetY);
                }
                else
                {
                    flag = true;
                    t = mContainer[mLastTrans];
                }
                string regionName = region.GetName();
                t["Name"].TextMeshProUGUI.text = regionName;
                t["Name"].TextMeshProUGUI.color = Color.white;
                UIRegionItemMap[t.transform.GetInstanceID()].Direction = i;
                t2[DirectionKeys[i]].Image.enabled = true;
                // Neighbours are collected in mCurrentTransDict, not mLastTransDict, so the old
                // layout can still be cleared when the move ends.
                mCurrentTransDict.Add(i, t.transform);
            }
            else
            {
                t2[DirectionKeys[i]].Image.enabled = false;
            }
        }
        // After a real move where the old centre was not reused as the way back, it goes under key
        // 8 so it fades out and is removed with the other old items. After a reset, mLastRegionID
        // is empty and this is skipped.
        if (!flag && !string.IsNullOrEmpty(mLastRegionID))
        {
            mLastTransDict.Add(8, mLastTrans);
            int instanceID = mLastTrans.GetInstanceID();
            TweenMap[instanceID].PlayForward();
            UIRegionItemMap[instanceID].Direction = -1;
        }
        // A new region means a new entity set, so the list is rebuilt with reset (bit 1).
        EntityListUpdateFlag |= 1;

        mLastRegionID = currentRegionInfo.ID;
        // Starts the 0.2 second phase in Update, which promotes mCurrentTransDict and calls
        // OnMoveComplete. This also happens on the reset path, where the container does not slide.
        SingletonMonoBehaviour<MapModel>.Instance.IsMoving = true;
        UsingLineRoot = 1 - UsingLineRoot;
    }

    /// <summary>
    /// Set by the event and consumed in Update once the map is idle. IsTransfer only turns on here,
    /// and only Show clears it.
    /// </summary>
    private bool NeedUpdateExit = false;
    private bool IsTransfer = false;
    private void UpdateExit(bool transfer)
    {
        NeedUpdateExit = true;
        if (!IsTransfer)
            IsTransfer = transfer;
    }

    /// <summary>
    /// Rebuilds the exits of the current region in place, without moving. Items that already exist
    /// in a direction are reused, missing ones are created, and items whose exit is gone are
    /// removed and faded out. If there is no centre yet, it falls back to a full ResetAndShow.
    /// </summary>
    private void UpdateExit()
    {
        mLastRegionID = SingletonMonoBehaviour<MapModel>.Instance.mUserData.RegionID;
        RegionInfo curRegionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(mLastRegionID);

        // After the flip in UpdateMapOnMove, UsingLineRoot indexes the overlay that is on screen,
        // so its direction marks are the ones edited here.
        TransformContainer t = LineRoot[UsingLineRoot];
        if (mCenterTrans == null) {
            ResetAndShow();
            return;
        }
        mContainer[mCenterTrans]["Name"].TextMeshProUGUI.text = curRegionInfo.GetName();
        mContainer[mCenterTrans]["Name"].TextMeshProUGUI.color = Color.red;
        UpdateMapInfo(curRegionInfo);

        for (int i = 0; i < 8; ++i)
        {
            ExitInfo exitInfo = curRegionInfo.GetPassableExitInfo(i);
            if (exitInfo != null)
            {
                string regionName = SingletonMonoBehaviour<MapModel>.Instance.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID).GetName();
                Direction direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[i];
                TransformContainer regionItem;
                Transform tran;
                // Here mLastTransDict holds the settled layout promoted in Update, keyed by
                // direction.
                if (mLastTransDict.TryGetValue(i, out tran))
                {
                    regionItem = mContainer[tran];
                }
                else
                {
                    regionItem = CreateNewRegionItem();
                    UIRegionItemMap[regionItem.transform.GetInstanceID()].Direction = i;
                    t[DirectionKeys[i]].Image.enabled = true;
                    mLastTransDict.Add(i, regionItem.transform);
                }

                regionItem.transform.localPosition = new Vector3(mCenterTrans.localPosition.x + direction.x * RegionOffsetX, mCenterTrans.localPosition.y + direction.y * RegionOffsetY);
                regionItem["Name"].TextMeshProUGUI.text = regionName;
                regionItem["Name"].TextMeshProUGUI.color = Color.white;
            }
            else
            {
                Transform item;
                if (mLastTransDict.TryGetValue(i, out item))
                {
                    mLastTransDict.Remove(i);
                    mRegionList.RemoveItem(item);
                    int instanceID = item.GetInstanceID();
                    TweenMap[instanceID].PlayForward();
                    UIRegionItemMap[instanceID].Direction = -1;
                }
                t[DirectionKeys[i]].Image.enabled = false;
            }
        }
        
        // Starts the 0.2 second update phase in Update, and asks for an entity-list refresh
        // without reset (bit 2).
        SingletonMonoBehaviour<MapModel>.Instance.IsUpdating = true;
        EntityListUpdateFlag |= 2;
    }

    /// <summary>
    /// Collects the IDs of entities in the current region, skipping those that have no data or are
    /// hidden or dead. It then sets the row count, with reset deciding whether the list returns to
    /// its start, and sorts the IDs with the entity model's comparer.
    /// </summary>
    public void UpdateEntityList(bool reset)
    {
        EntityIDList.Clear();
        RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
        foreach (string id in regionInfo.EntityIDList)
        {
            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(id);
            if (entityData == null || entityData.State == EntityState.Hide || entityData.State == EntityState.Dead)
                continue;

            EntityIDList.Add(id);
        }

        mEntityList.SetDynamicTotalCount(EntityIDList.Count, reset);
        EntityIDList.Sort(SingletonMonoBehaviour<MapEntityModel>.Instance.SortEntityList);
    }

    /// <summary>
    /// Row fill callback. If the entity data has disappeared since the list was built, it requests
    /// a full rebuild with reset on the next frame instead of filling the row.
    /// </summary>
    private void ShowEntityItem(Transform transform, int index)
    {
        if (!isOpen)
            return;
        MapEntityData mapEntityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(EntityIDList[index]);
        if (mapEntityData == null)
        {
            EntityListUpdateFlag |= 1;
            return;
        }

        TransformContainer t = mContainer[transform];
        int instanceID = t.transform.GetInstanceID();
        UIEntityData uiEntityData;
        if (!UIEntityDataMap.TryGetValue(instanceID, out uiEntityData))
        {
            uiEntityData = t.GetComponent<UIEntityData>();
            UIEntityDataMap[instanceID] = uiEntityData;
        }
        t["icon"].Image.sprite = IconList[(int)mapEntityData.GetEntityType()];
        t["Name"].TextMeshProUGUI.text = mapEntityData.GetFullName();
        // Entities with a random-quest mark or a shown quest get the mark icon. The name's right
        // edge is then pulled in by 40 units to make room for it.
        if (SingletonMonoBehaviour<RandomQuestModel>.Instance.NeedsShowMark(mapEntityData.ID) || SingletonMonoBehaviour<QuestModel>.Instance.HasShownQuest(mapEntityData.ID))
        {
            t["QuestMark"].Active = true;
            t["Name"].rectTransform.offsetMax = new Vector2(-40, 0);
        }
        else
        {
            t["QuestMark"].Active = false;
            t["Name"].rectTransform.offsetMax = Vector2.zero;
        }
        uiEntityData.EntityID = mapEntityData.ID;
    }

    /// <summary>
    /// Requests a list refresh. If the changed entity is the one being interacted with and its
    /// detail panel is open, the PutInItem panel is closed and the detail panel is opened again.
    /// </summary>
    public void RefreshEntityItem(string entityID)
    {
        EntityListUpdateFlag |= 2;
        if (SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity != null && entityID == SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID)
        {
            PanelBase panelBase = SingletonMonoBehaviour<UIManager>.Instance.GetUniquePanel(PanelEnum.EntityDetail);
            if (panelBase != null && panelBase.isOpen)
            {
                SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.PutInItem);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.EntityDetail);
            }
        }
    }

    /// <summary>
    /// Any visibility change refreshes the list without reset. Hiding also broadcasts
    /// OnMapEntityLeave, which this panel handles below.
    /// </summary>
    public void ShowEntity(string entityID, bool isShow)
    {
        EntityListUpdateFlag |= 2;
        if (!isShow)
        {
            EventDispatcher.Broadcast("OnMapEntityLeave", entityID);
        }
    }

    /// <summary>
    /// Closes the four interaction panels when the entity being interacted with leaves.
    /// </summary>
    private void OnMapEntityLeave(string entityID)
    {
        if (SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity != null && entityID == SingletonMonoBehaviour<MapModel>.Instance.InteractingEntity.ID)
        {
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.Container);
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.PutInItem);
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.SelectStolenItem);
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.EntityDetail);
        }
    }

    /// <summary>
    /// Key state shared with Update. In four-direction mode, a base key opens a short window in
    /// which a second key can turn the move into a diagonal. LastPressedKeyCode is the key that
    /// opened it.
    /// </summary>
    private bool DirectionKeyPressed = false;
    private int LastPressedKeyCode = 0;
    private int CheckCombinationKeyFrame = 0;
    /// <summary>
    /// Ignores input while the map animates or another panel covers this one. While a combination
    /// window is open, new keys are left to Update.
    /// </summary>
    private void ProcessKeyDown()
    {
        if (SingletonMonoBehaviour<MapModel>.Instance.IsAnimating())
            return;

        PanelBase panel;
        if (SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out panel))
            return;

        if (!DirectionKeyPressed)
        {
            if (!GlobalUserSettingManager.Setting.EightDirection)
            {
                // Four-direction mode does not move yet; it only records the first base key
                // pressed this frame and opens the window.
                foreach (KeyValuePair<int, int> pair in SingletonMonoBehaviour<MapModel>.Instance.mGameData.BaseDirectionMap)
                {
                    KeyCode keyCode = (KeyCode)pair.Key;
                    if (Input.GetKeyDown(keyCode))
                    {
                        LastPressedKeyCode = pair.Key;
                        DirectionKeyPressed = true;
                        CheckCombinationKeyFrame = 0;
                        break;
                    }
                }
            }
            else
            {
                // Eight-direction mode moves at once in the direction mapped to the first matching
                // key. It resumes a paused clock first, as the region click does.
                foreach (KeyValuePair<int, int> pair in SingletonMonoBehaviour<MapModel>.Instance.mGameData.KeyCodeDirectionMap)
                {
                    KeyCode keyCode = (KeyCode)pair.Key;
                    if (Input.GetKeyDown(keyCode))
                    {
                        if (SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale == 0)
                        {
                            EventDispatcher.Broadcast("Main.X1KeyDown");
                        }
                        if (SingletonMonoBehaviour<TimeModel>.Instance.Running() || GameTempValue.IsOverture)
                        {
                            SingletonMonoBehaviour<MapModel>.Instance.MoveTo(pair.Value);
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the combination-key window, the move and update timers, the deferred entity-list
    /// refresh and the deferred exit rebuild, in that order, and only while the panel is open.
    /// </summary>
    private void Update()
    {
        if (!isOpen)
            return;
        if (DirectionKeyPressed)
        {
            PanelBase panel;
            // The window lasts four frames. Counts 0 to 3 check for a combination key, and at
            // count 4 the move goes in the base key's direction. The increment below also runs
            // after a reset, which does no harm because a new key sets the count back to 0.
            if (CheckCombinationKeyFrame >= 4)
            {
                CheckCombinationKeyFrame = 0;
                DirectionKeyPressed = false;
                if (!SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out panel) && !SingletonMonoBehaviour<MapModel>.Instance.IsAnimating())
                {
                    if (SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale == 0)
                    {
                        EventDispatcher.Broadcast("Main.X1KeyDown");
                    }
                    if (SingletonMonoBehaviour<TimeModel>.Instance.Running() || GameTempValue.IsOverture)
                    {
                        SingletonMonoBehaviour<MapModel>.Instance.MoveTo(SingletonMonoBehaviour<MapModel>.Instance.mGameData.BaseDirectionMap[LastPressedKeyCode]);
                    }
                }
            }
            else
            {
                if (!SingletonMonoBehaviour<UIManager>.Instance.IsCovered(this, out panel) && !SingletonMonoBehaviour<MapModel>.Instance.IsAnimating())
                {
                    List<WritableKeyValuePair<int, int>> combination = SingletonMonoBehaviour<MapModel>.Instance.mGameData.CombinationKeyMap[LastPressedKeyCode];
                    foreach (WritableKeyValuePair<int, int> cb in combination)
                    {
                        if (Input.GetKeyDown((KeyCode)cb.Key))
                        {
                            CheckCombinationKeyFrame = 0;
                            DirectionKeyPressed = false;
                            if (SingletonMonoBehaviour<TimeModel>.Instance.PlayerTimeScale == 0)
                            {
                                EventDispatcher.Broadcast("Main.X1KeyDown");
                            }
                            if (SingletonMonoBehaviour<TimeModel>.Instance.Running() || GameTempValue.IsOverture)
                            {
                                SingletonMonoBehaviour<MapModel>.Instance.MoveTo(cb.Value);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // If the panel gets covered or the map starts animating, the pending key is
                    // dropped without any move.
                    CheckCombinationKeyFrame = 0;
                    DirectionKeyPressed = false;
                }
            }
            CheckCombinationKeyFrame++;
        }

        if (SingletonMonoBehaviour<MapModel>.Instance.IsMoving)
        {
            // The container slides from StartPos to TargetPos over 0.2 seconds. At 0.1 seconds, t
            // is 0.5 and the container is halfway. Vector3.Lerp clamps t at 1, so the last frame
            // lands exactly on TargetPos.
            ElapsedTime += Time.deltaTime;
            if (playMoveAnim)
            {
                mRegionContainer.transform.localPosition = Vector3.Lerp(StartPos, TargetPos, ElapsedTime / 0.2f);
            }
            if (ElapsedTime >= 0.2f)
            {
                ElapsedTime = 0;
                // The old items have finished fading and are removed. The new neighbours become
                // the settled layout that the next move or UpdateExit will read.
                Dictionary<int, Transform>.Enumerator enumerator = mLastTransDict.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    mRegionList.RemoveItem(enumerator.Current.Value);
                }
                mLastTransDict.Clear();

                enumerator = mCurrentTransDict.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    mLastTransDict.Add(enumerator.Current.Key, enumerator.Current.Value);
                }
                mCurrentTransDict.Clear();

                playMoveAnim = false;
                SingletonMonoBehaviour<MapModel>.Instance.OnMoveComplete();
            }
        }
        else if (SingletonMonoBehaviour<MapModel>.Instance.IsUpdating)
        {
            ElapsedTime += Time.deltaTime;
            // Waits out the 0.2 second fade started by UpdateExit. A transfer finishes like a
            // move; otherwise only IsUpdating is cleared.
            if (ElapsedTime >= 0.2f)
            {
                ElapsedTime = 0;
                if (IsTransfer)
                    SingletonMonoBehaviour<MapModel>.Instance.OnMoveComplete();
                else
                    SingletonMonoBehaviour<MapModel>.Instance.IsUpdating = false;
            }
        }

        if (EntityListUpdateFlag > 0)
        {
            // Bit 1 takes priority over bit 2, so a flag of 3 rebuilds with reset.
            if ((EntityListUpdateFlag & 1) == 1)
            {
                UpdateEntityList(true);
            }
            else
            {
                UpdateEntityList(false);
            }
            EntityListUpdateFlag = 0;
        }

        // The exit rebuild waits until the map is not teleporting, moving or updating, so it never
        // changes items in the middle of an animation.
        if (NeedUpdateExit && !SingletonMonoBehaviour<MapModel>.Instance.IsTeleporting && !SingletonMonoBehaviour<MapModel>.Instance.IsMoving && !SingletonMonoBehaviour<MapModel>.Instance.IsUpdating)
        {
            NeedUpdateExit = false;
            UpdateExit();
        }
    }

    /// <summary>
    /// Prepares the slide for a move in direction dir. UpdateMapOnMove reads mTargetExit and
    /// mLastTrans, so this must run before it for the neighbour in that direction to become the
    /// centre. The container shifts by the opposite offset: direction (1, 0) gives (-180, 0), which
    /// brings the item at +180 to where the centre was.
    /// </summary>
    private void PlayMoveAnim(int dir)
    {
        Direction direction = SingletonMonoBehaviour<MapModel>.Instance.mGameData.DirectionArray[dir];
        mTargetExit = dir;
        mLastTrans = mCenterTrans;
        StartPos = mRegionContainer.transform.localPosition;
        TargetPos = StartPos + new Vector3(direction.x * -RegionOffsetX, direction.y * -RegionOffsetY);
        playMoveAnim = true;
    }

    /// <summary>
    /// Only left clicks count. The link id must parse as a MapActionType, and its integer value
    /// selects the action to run.
    /// </summary>
    public void OnDescClick(PointerEventData.InputButton inputButton, string id)
    {
        if (inputButton != PointerEventData.InputButton.Left)
            return;

        if (System.Enum.TryParse(id, out MapActionType mapActionType))
        {
            MapAction action = SingletonMonoBehaviour<MapModel>.Instance.GetMapAction((int)mapActionType);
            action.DoAction();
        }
    }

    /// <summary>
    /// The tooltip text is a fixed localized prefix followed by the action's localized name.
    /// </summary>
    private void OnHyperLinkEnter(string id)
    {
        if (System.Enum.TryParse(id, out MapActionType mapActionType))
        {
            MapAction action = SingletonMonoBehaviour<MapModel>.Instance.GetMapAction((int)mapActionType);
            string tip = LocalizationManager.Instance.GetText("519") + LocalizationManager.Instance.GetText(action.NameID);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ToolTip, tip);
        }
    }

    /// <summary>
    /// Closes the tooltip for any link, whatever its id.
    /// </summary>
    private void OnHyperLinkExit(string id)
    {
        SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.ToolTip);
    }
}
