/*
 * Runs the battle screen's UI. Init builds pooled lookup tables, item lists and control wiring
 * once, and UnInit returns them to their pools. Show syncs the toggles, builds a billboard per
 * entity and subscribes to battle and character events. Hide kills the floating-text tweens and
 * unsubscribes. Each frame, Update moves billboards and refreshes the current and target entity
 * panels. LateUpdate turns value changes summed by AddFloatingValue into floating text, queues it
 * per text type and entity, and releases it in spaced batches into one shared DOTween sequence.
 * Common-action and paged move buttons fill the current entity's BattleAction and switch
 * BattleManager's command states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Custom;
using DG.Tweening;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Init must run before Show, because Show and the event handlers use the pooled maps and lists
/// created there. ActionUIItemMap, BillBoardMap and BillboardTextMap are fetched again on every
/// Show, so those three last only one show/hide cycle.
/// </summary>
public class PanelBattle : PanelBase
{
    /// <summary>
    /// Billboards (name, HP/shield bar, speed bar) created on demand per entity ID by GetBillboard
    /// and moved above their entity every frame by UpdateBillboard.
    /// </summary>
    public ItemList BillboardItemList;
    /// <summary>
    /// One item per entity, created by GetBillboardText. AddPendingFloatingText reparents floating
    /// text under it, so the text follows the billboard's position.
    /// </summary>
    public ItemList BillboardTextList;

    /// <summary>
    /// Holds battle record lines; AddRecord drops the oldest once 50 are present.
    /// </summary>
    public ItemList RecordItemList;
    /// <summary>
    /// Item i here pairs with AvailableActionList[i]; ShowCommand and RefreshCommand use GetItem(i)
    /// on that basis.
    /// </summary>
    public ItemList CommonActionList;
    /// <summary>
    /// Reusable slots for one page of martial moves; GetMoveUI grows it to MaxMoveUICount slots,
    /// which later pages reuse.
    /// </summary>
    public ItemList MoveItemList;
    /// <summary>
    /// Receives one label per grid cell, showing its axial and doubled coordinates, when InitGridUI
    /// runs.
    /// </summary>
    public ItemList GridCellItemList;

    /// <summary>
    /// Record scroll view; AddRecord reads its vertical scrollbar to decide whether to follow new
    /// lines to the bottom.
    /// </summary>
    public ScrollRect MsgScrollRect;

    /// <summary>
    /// Shows the 1-based CurMovePage of the move list.
    /// </summary>
    public TextMeshProUGUI PageText;

    /// <summary>
    /// Source of floating text items; they go back to it from the OnComplete of the sequence built
    /// in GetSequence.
    /// </summary>
    public ObjectPool FloatingTextPool;

    /// <summary>
    /// Column/row count switched between 10 and 1 by OnFoldToggle, depending on whether the record
    /// is hidden.
    /// </summary>
    [SerializeField] private GridLayoutGroup m_ToolbarGroup;

    /// <summary>
    /// When true, Show builds cell labels through InitGridUI after fetching mGrid.
    /// </summary>
    private bool mShowGrid = false;
    private bool mGridInited = false;

    /// <summary>
    /// Set while a ScrollToBottom coroutine is waiting for end of frame, so extra records in the
    /// same frame do not start a second one.
    /// </summary>
    private bool Scrolled;

    /// <summary>
    /// One shared yield instruction reused by every ScrollToBottom call instead of allocating a new
    /// one each time.
    /// </summary>
    private WaitForEndOfFrame WaitForEndOfFrame = new WaitForEndOfFrame();

    /// <summary>
    /// Sequence that all floating items released in one LateUpdate are inserted into. LateUpdate
    /// and Show reset it to null, so the next release starts a fresh sequence.
    /// </summary>
    private Sequence CurrentSequence;
    /// <summary>
    /// Detail panel for the acting entity, shown by SetCurEntity and refreshed in Update only while
    /// it is active.
    /// </summary>
    private TransformContainer CurEntityUI;
    /// <summary>
    /// Detail panel for the target entity, refreshed in Update while TargetEntityID is
    /// non-negative.
    /// </summary>
    private TransformContainer TargetEntityUI;
    private BattleGrid mGrid;
    private Dictionary<int, TweenCallback> CallbackMap;
    /// <summary>
    /// Outer key is (int)FloatingTextType, inner key is entity ID. Each queue holds prepared
    /// floating items waiting for LateUpdate to release them. Inner dictionaries and queues come
    /// from pools and go back in UnInit.
    /// </summary>
    private Dictionary<int, Dictionary<int, Queue<TransformContainer>>> PendingFloatingItemMap;
    /// <summary>
    /// Same keys as PendingFloatingItemMap. Holds the Time.time of the last release for each type
    /// and entity, used to space batches at least 0.45 s apart.
    /// </summary>
    private Dictionary<int, Dictionary<int, float>> LastFloatingTimeMap;
    /// <summary>
    /// Keyed by the move slot transform's instance ID; maps each slot to its ActionUIItem, which
    /// holds the martial and move IDs the slot shows now.
    /// </summary>
    private Dictionary<int, ActionUIItem> ActionUIItemMap;
    /// <summary>
    /// Modifier ID to icon in the current entity panel, so stack updates and removals can find the
    /// icon. InitEntityModifierList clears and refills it.
    /// </summary>
    private Dictionary<int, TransformContainer> CurModifierUIMap;
    /// <summary>
    /// Maps a KeyCode value (as int) to the button container it activates in ProcessKeyDown.
    /// UpdateMoveList rebinds move keys on every page change, and later entries for the same key
    /// replace earlier ones.
    /// </summary>
    private Dictionary<int, TransformContainer> HotKeyContainerMap;
    private Dictionary<int, TransformContainer> TargetModifierUIMap;
    /// <summary>
    /// Entity ID to billboard; filled on demand by GetBillboard.
    /// </summary>
    private Dictionary<int, TransformContainer> BillBoardMap;
    private Dictionary<int, TransformContainer> BillboardTextMap;
    /// <summary>
    /// One dictionary per BattleValueType, indexed by the enum's int value, mapping entity ID to
    /// the value summed since the last LateUpdate.
    /// </summary>
    private List<Dictionary<int, int>> FloatingValueMaps;
    /// <summary>
    /// Common actions that passed the battle-type filter in InitCommonActions, in the same order as
    /// the CommonActionList items.
    /// </summary>
    private List<CommonBattleAction> AvailableActionList;

    /// <summary>
    /// Hierarchy paths of the resident toggles and menu button; the methods below spell out the
    /// same paths as literals.
    /// </summary>
    public class UIs
    {
        public const string AutoToggle = "root/ResidentActions/AutoToggle";
        public const string PauseToggle = "root/ResidentActions/PauseToggle";
        public const string PlayToggle = "root/ResidentActions/PlayToggle";
        public const string MenuBtn = "root/ResidentActions/MenuBtn";
    }

    /// <summary>
    /// Its int value is the outer key of PendingFloatingItemMap and LastFloatingTimeMap.
    /// SetFloatingItem uses it to pick the animation and screen offset.
    /// </summary>
    public enum FloatingTextType
    {
        ValueLoss,
        ValueRecovery,
        Normal,
        Beside
    }

    /// <summary>
    /// Name and HP bar tints: the Friend pair for TEAM_PLAYER, the Enemy pair for every other team,
    /// used by InitEntityUI, UpdateEntityUI and InitBillboard.
    /// </summary>
    private static Color NameColorFriend = new Color(0f, 0.7843137f, 0.7843137f);
    private static Color HPColorFriend = new Color(0f, 0.6431373f, 0f);
    private static Color NameColorEnemy = new Color(1f, 0f, 0f);
    private static Color HPColorEnemy = new Color(0.6431373f, 0f, 0f);

    /// <summary>
    /// Tooltip texts are passed as lambdas, so they are built when the tooltip shows and pick up
    /// the current hotkey binding, toggle state or shield value at that moment.
    /// </summary>
    public override void Init(params object[] args)
    {
        // Init Model
        PendingFloatingItemMap = new Dictionary<int, Dictionary<int, Queue<TransformContainer>>>();
        LastFloatingTimeMap = new Dictionary<int, Dictionary<int, float>>();
        CallbackMap = DictionaryPool<int, TweenCallback>.Get();
        CurModifierUIMap = DictionaryPool<int, TransformContainer>.Get();
        TargetModifierUIMap = DictionaryPool<int, TransformContainer>.Get();
        HotKeyContainerMap = DictionaryPool<int, TransformContainer>.Get();
        AvailableActionList = ListPool<CommonBattleAction>.Get();

        // Init FloatingValueMaps
        FloatingValueMaps = new List<Dictionary<int, int>>();
        // Adds one dictionary per BattleValueType from 0 to Count-1 in enum order, so
        // AddFloatingValue and LateUpdate can index the list with (int)type.
        for (int i = 0; i < (int)BattleValueType.Count; i++)
        {
            FloatingValueMaps.Add(DictionaryPool<int, int>.Get());
        }

        CurEntityUI = mContainer["CurrentEntityRoot"];
        TargetEntityUI = mContainer["TargetEntityRoot"];
        // Each panel's modifier ItemList must be initialised before InitEntityModifierList or
        // AddModifierUI instantiate items in it.
        CurEntityUI["ModifierItemList"].ItemList.Init();
        TargetEntityUI["ModifierItemList"].ItemList.Init();
        BillboardItemList.Init();
        BillboardTextList.Init();
        GridCellItemList.Init();
        RecordItemList.Init();
        CommonActionList.Init();
        MoveItemList.Init();

        mContainer["AttackAction"].SetButtonOnClick(OnAttackActionClick);
        Func<string> func;
        // The hotkey is read each time the tooltip opens, so a key rebound in settings shows
        // correctly without rebuilding the tooltip.
        func = () => { return Singleton<LocalizationManager>.Instance.FormatTextID("805", GlobalUserSettingManager.GetHotKeyCode(HotkeyType.BattlePause).ToString()); };
        mContainer["root/ResidentActions/PauseToggle"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, func);
        mContainer["root/ResidentActions/PauseToggle"].SetToggleOnValueChanged(OnPauseToggle);
        func = () => { return Singleton<LocalizationManager>.Instance.FormatTextID("846", GlobalUserSettingManager.GetHotKeyCode(HotkeyType.BattleSpeed).ToString()); };
        mContainer["root/ResidentActions/PlayToggle"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, func);
        mContainer["root/ResidentActions/PlayToggle"].SetToggleOnValueChanged(OnPlayToggle);
        func = () =>
        {
            // The toggle is non-interactable when BattleManager forces auto battle (set in Show
            // and ForceAutoBattle). The tooltip then shows a different text with no hotkey.
            if (mContainer["root/ResidentActions/AutoToggle"].Toggle.interactable)
            {
                return Singleton<LocalizationManager>.Instance.FormatTextID("1460", GlobalUserSettingManager.GetHotKeyCode(HotkeyType.AutoBattle).ToString());
            }
            else
            {
                return Singleton<LocalizationManager>.Instance.GetText("1461");
            }
        };
        mContainer["root/ResidentActions/AutoToggle"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, func);
        mContainer["root/ResidentActions/AutoToggle"].SetToggleOnValueChanged(OnAutoToggleValueChanged);
        func = () =>
        {
            if (mContainer["FoldToggle"].Toggle.isOn)
            {
                return Singleton<LocalizationManager>.Instance.GetText("1971"); // 战况显示
            }
            else
            {
                return Singleton<LocalizationManager>.Instance.GetText("1972"); // 战况隐藏
            }
        };
        mContainer["FoldToggle"].ToolTip.InitFixedPositionPanel(PanelEnum.ToolTip, func);
        mContainer["FoldToggle"].SetToggleOnValueChanged(OnFoldToggle);
        mContainer["root/ResidentActions/MenuBtn"].SetButtonOnClick(OnMenuBtn);

        // Runs after the toggles are wired. It reads the battle type from BattleManager, so that
        // must already be set when Init runs. It also fills HotKeyContainerMap.
        InitCommonActions();

        func = () =>
        {
            BattleEntity entity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
            // With no current entity the tooltip shows a shield of 0 instead of failing.
            if (entity == null)
            {
                return Singleton<LocalizationManager>.Instance.FormatTextID("50058", "0");
            }

            return Singleton<LocalizationManager>.Instance.FormatTextID("50058", entity.DisplayShieldValue.ToString());
        };
        CurEntityUI["HPSlider"].ToolTip.Init(PanelEnum.ToolTip, func);

        func = () =>
        {
            // Reads the TargetEntityID field when the tooltip opens, so it follows whatever
            // SetTargetEntity or HideTargetEntity last stored.
            BattleEntity entity = BattleManager.Instance.GetEntityByID(TargetEntityID);
            if (entity == null)
            {
                return Singleton<LocalizationManager>.Instance.FormatTextID("50058", "0");
            }

            return Singleton<LocalizationManager>.Instance.FormatTextID("50058", entity.DisplayShieldValue.ToString());
        };
        TargetEntityUI["HPSlider"].ToolTip.Init(PanelEnum.ToolTip, func);


        mContainer["PreBtn"].SetButtonOnClick(ShowPrePageMoves);
        mContainer["NextBtn"].SetButtonOnClick(ShowNextPageMoves);

        // Scrolling over the command area pages the move list: a positive y delta goes back a
        // page, a negative one goes forward, and zero does nothing.
        ScrollListener scrollListener = Container["CommandRoot"].transform.GetOrAddComponent<ScrollListener>();
        scrollListener.ScrollEvent.AddListener((eventData) =>
        {
            if (eventData.scrollDelta.y > 0)
            {
                ShowPrePageMoves();
            }
            else if (eventData.scrollDelta.y < 0)
            {
                ShowNextPageMoves();
            }
        });
    }

    /// <summary>
    /// Returns to their pools the containers taken in Init. Each pending queue is recycled before
    /// the dictionary that held it.
    /// </summary>
    public override void UnInit()
    {
        foreach (var outerPair in PendingFloatingItemMap)
        {
            foreach (var innerPair in outerPair.Value)
            {
                QueuePool<TransformContainer>.Recycle(innerPair.Value);
            }

            DictionaryPool<int, Queue<TransformContainer>>.Recycle(outerPair.Value);
        }

        DictionaryPool<int, TweenCallback>.Recycle(CallbackMap);
        DictionaryPool<int, TransformContainer>.Recycle(CurModifierUIMap);
        DictionaryPool<int, TransformContainer>.Recycle(TargetModifierUIMap);
        DictionaryPool<int, TransformContainer>.Recycle(HotKeyContainerMap);

        foreach (var map in FloatingValueMaps)
        {
            DictionaryPool<int, int>.Recycle(map);
        }

        ListPool<CommonBattleAction>.Recycle(AvailableActionList);
    }

    /// <summary>
    /// Order matters. Per-show maps are fetched before anything uses them. Toggles are synced to
    /// BattleManager and saved settings, and billboards are built for both teams. Listeners are
    /// added before StartBattle, so events raised while the battle starts are received.
    /// </summary>
    public override void Show(params object[] args)
    {
        // Hide killed the previous show's sequence, so the first floating item of this show must
        // create a new one through GetSequence.
        CurrentSequence = null;

        ActionUIItemMap = DictionaryPool<int, ActionUIItem>.Get();
        BillBoardMap = DictionaryPool<int, TransformContainer>.Get();
        BillboardTextMap = DictionaryPool<int, TransformContainer>.Get();

        mContainer["CommandRoot"].Active = false;
        // Setting Toggle.isOn fires onValueChanged when the value changes, so this can run
        // OnAutoToggleValueChanged.
        mContainer["root/ResidentActions/AutoToggle"].Toggle.isOn = BattleManager.Instance.IsAutoBattle();
        mContainer["root/ResidentActions/AutoToggle"].Toggle.interactable = !BattleManager.Instance.mForceAutoBattle;
        // The change is set silently and the handler is then invoked by hand, so OnFoldToggle runs
        // even when the saved value equals the toggle's current state. That still applies the
        // record visibility and toolbar layout.
        mContainer["FoldToggle"].Toggle.SetIsOnWithoutNotify(GlobalUserSettingManager.Setting.HideBattleRecord);
        mContainer["FoldToggle"].Toggle.onValueChanged.Invoke(GlobalUserSettingManager.Setting.HideBattleRecord);
        // Toggle is on only at double speed; a change fires OnPlayToggle, which applies the
        // matching timeScale unless time is paused.
        mContainer["root/ResidentActions/PlayToggle"].Toggle.isOn = BattleManager.Instance.PlaySpeed == 2;

        BillboardItemList.Clear(true);
        BillboardTextList.Clear(true);
        RecordItemList.Clear();
        // Creates or reuses a billboard for every entity already in the enemy and player teams;
        // later entities arrive through the Battle.AddEntity event.
        InitEntities(BattleTeam.TEAM_ENEMY);
        InitEntities(BattleTeam.TEAM_PLAYER);

        // Stays hidden until a Battle.SetCurEntity event names the acting entity.
        CurEntityUI.Active = false;

        mGrid = BattleManager.Instance.mGrid;

        if (mShowGrid)
        {
            InitGridUI();
        }

        // UI Events
        EventDispatcher.AddListener<int, string>("Battle.ShowNormalFloatingText", ShowNormalText);
        EventDispatcher.AddListener<int, string>("Battle.ShowBesideFloatingText", ShowBesideText);
        EventDispatcher.AddListener<BattleValueType, int, int>(Events.EventType.Battle_AddFloatingValue, AddFloatingValue);
        EventDispatcher.AddListener<string>("Battle.AddRecord", AddRecord);
        EventDispatcher.AddListener("Battle.ClearRecord", ClearRecord);

        EventDispatcher.AddListener<int, Modifier>("Character.AddModifier", AddModifierUI);
        EventDispatcher.AddListener<int, Modifier>("Character.UpdateModifierStack", UpdateModifierUI);
        EventDispatcher.AddListener<int, int>("Character.RemoveModifier", RemoveModifierUI);

        EventDispatcher.AddListener<int>("Battle.ShowCommand", ShowCommand);
        EventDispatcher.AddListener("Battle.HideCommand", HideCommand);
        EventDispatcher.AddListener("Battle.RefreshCommand", RefreshCommand);

        EventDispatcher.AddListener<int>("Battle.SetCurEntity", SetCurEntity);
        EventDispatcher.AddListener("Battle.HideCurEntity", HideCurEntity);
        EventDispatcher.AddListener<int>("Battle.SetTargetEntity", SetTargetEntity);
        EventDispatcher.AddListener("Battle.HideTargetEntity", HideTargetEntity);

        EventDispatcher.AddListener("Battle.ProcessKeyDown", ProcessKeyDown);
        EventDispatcher.AddListener<bool>("Battle.ForceAutoBattle", ForceAutoBattle);

        EventDispatcher.AddListener<int>("Battle.AddEntity", InitBillboard);
        EventDispatcher.AddListener<int>("Battle.HideBillboard", HideBillboard);
        EventDispatcher.AddListener<int>("Character.UpdateName", UpdateBillboardName);

        EventDispatcher.AddListener<bool>("Battle.ActiveBottomUI", ActiveBottomUI);
        BattleManager.Instance.StartBattle();
        // Clears TargetEntityID to -1 and hides the target panel, so Update skips the target until
        // SetTargetEntity runs.
        HideTargetEntity();
    }

    public override void Refresh(params object[] args)
    {
    }


    /// <summary>
    /// Kills every tween with id 1, which are the floating-text sequences from GetSequence. Killing
    /// does not run their OnComplete, so each sequence's pooled transform list is recycled here
    /// instead.
    /// </summary>
    public override void Hide()
    {
        mContainer["PauseBg"].Active = false;
        using (ListPool<Tween>.Block(out var tweens))
        {
            // The false argument also collects tweens that are not playing at the moment, for
            // example paused ones.
            DOTween.TweensById(1, false, tweens);

            foreach (var tween in tweens)
            {
                ListPool<Transform>.Recycle(tween.target as List<Transform>);
                tween.Kill();
            }
        }

        DictionaryPool<int, ActionUIItem>.Recycle(ActionUIItemMap);
        DictionaryPool<int, TransformContainer>.Recycle(BillBoardMap);

        EventDispatcher.RemoveListener<int, string>("Battle.ShowNormalFloatingText", ShowNormalText);
        EventDispatcher.RemoveListener<int, string>("Battle.ShowBesideFloatingText", ShowBesideText);
        EventDispatcher.RemoveListener<BattleValueType, int, int>(Events.EventType.Battle_AddFloatingValue, AddFloatingValue);
        EventDispatcher.RemoveListener<string>("Battle.AddRecord", AddRecord);
        EventDispatcher.RemoveListener("Battle.ClearRecord", ClearRecord);

        EventDispatcher.RemoveListener<int, Modifier>("Character.AddModifier", AddModifierUI);
        EventDispatcher.RemoveListener<int, Modifier>("Character.UpdateModifierStack", UpdateModifierUI);
        EventDispatcher.RemoveListener<int, int>("Character.RemoveModifier", RemoveModifierUI);

        EventDispatcher.RemoveListener<int>("Battle.ShowCommand", ShowCommand);
        EventDispatcher.RemoveListener("Battle.HideCommand", HideCommand);
        EventDispatcher.RemoveListener("Battle.RefreshCommand", RefreshCommand);

        EventDispatcher.RemoveListener<int>("Battle.SetCurEntity", SetCurEntity);
        EventDispatcher.RemoveListener("Battle.HideCurEntity", HideCurEntity);
        EventDispatcher.RemoveListener<int>("Battle.SetTargetEntity", SetTargetEntity);
        EventDispatcher.RemoveListener("Battle.HideTargetEntity", HideTargetEntity);

        EventDispatcher.RemoveListener("Battle.ProcessKeyDown", ProcessKeyDown);
        EventDispatcher.RemoveListener<bool>("Battle.ForceAutoBattle", ForceAutoBattle);

        EventDispatcher.RemoveListener<int>("Battle.AddEntity", InitBillboard);
        EventDispatcher.RemoveListener<int>("Battle.HideBillboard", HideBillboard);
        EventDispatcher.RemoveListener<int>("Character.UpdateName", UpdateBillboardName);
        EventDispatcher.RemoveListener<bool>("Battle.ActiveBottomUI", ActiveBottomUI);
    }

    /// <summary>
    /// Skips all work while the panel is closed. Otherwise it moves billboards every frame and
    /// refreshes the two detail panels from live character values.
    /// </summary>
    public void Update()
    {
        if (!isOpen)
        {
            return;
        }

        // Display UI
        UpdateEntities();

        if (CurEntityUI.Active && BattleManager.Instance.CurrentEntityID >= 0)
        {
            UpdateEntityUI(BattleManager.Instance.CurrentEntityID, CurEntityUI);
        }

        if (TargetEntityID >= 0)
        {
            UpdateEntityUI(TargetEntityID, TargetEntityUI);
        }
    }

    /// <summary>
    /// Runs in two phases. It first converts this frame's summed values into floating items and
    /// queues them, then releases queued items per text type and entity subject to the 0.45 s
    /// spacing.
    /// </summary>
    private void LateUpdate()
    {
        if (!isOpen)
        {
            return;
        }

        // Update FloatingValue
        for (int i = 0; i < FloatingValueMaps.Count; i++)
        {
            // The loop index is the BattleValueType because FloatingValueMaps was filled in enum
            // order.
            BattleValueType battleValueType = (BattleValueType)i;
            Dictionary<int, int> floatingValueMap = FloatingValueMaps[i];

            var battleValueInfo = SingletonMonoBehaviour<BattleModel>.Instance.GetBattleValueInfo(battleValueType);
            string format;
            FloatingTextType floatingTextType;
            // Recovery values show as "+n" and rise; all others show as "-n" and use the sideways
            // jump. Example: hits of 30 and 45 on one entity in the same frame arrive as one
            // summed entry and show a single "-75".
            if (battleValueInfo.IsRecoveryValue)
            {
                format = "+{0}";
                floatingTextType = FloatingTextType.ValueRecovery;
            }
            else
            {
                format = "-{0}";
                floatingTextType = FloatingTextType.ValueLoss;
            }

            if (floatingValueMap.Count > 0)
            {
                foreach (var valuePair in floatingValueMap)
                {
                    // Each summed entry gets its own pooled item with the numeric child on and the
                    // text child off.
                    TransformContainer container = mContainer[FloatingTextPool.Get(false)];
                    container["Numeric"].Active = true;
                    container["Text"].Active = false;
                    container["Numeric"].TextMeshProUGUI.SetText(format, valuePair.Value);
                    container["Numeric"].TextMeshProUGUI.color = battleValueInfo.TextColor;

                    AddPendingFloatingText(floatingTextType, valuePair.Key, container);
                }

                // Cleared after conversion so the next frame's sums start from zero.
                floatingValueMap.Clear();
            }
        }

        foreach (var outerPair in PendingFloatingItemMap)
        {
            var textType = (FloatingTextType)outerPair.Key;
            foreach (var innerPair in outerPair.Value)
            {
                Queue<TransformContainer> queue = innerPair.Value;
                if (queue.Count > 0)
                {
                    int entityID = innerPair.Key;
                    // Creates the per-type timing dictionary the first time a text type is
                    // released.
                    if (!LastFloatingTimeMap.TryGetValue(outerPair.Key, out var lastFloatingTimeMap))
                    {
                        lastFloatingTimeMap = new Dictionary<int, float>();
                        LastFloatingTimeMap[outerPair.Key] = lastFloatingTimeMap;
                    }

                    // With no earlier release the time defaults to 0. Example: last release at
                    // 10.2 s and now 10.5 s gives 0.3 s, so the queue waits; at 10.7 s it gives
                    // 0.5 s and a batch goes out.
                    lastFloatingTimeMap.TryGetValue(entityID, out float lastFloatingTime);
                    float time = Time.time - lastFloatingTime;
                    if (time < 0.45f)
                    {
                        continue;
                    }

                    lastFloatingTimeMap[entityID] = Time.time;

                    // Releases at most 3 items per batch; the rest wait for a later interval. The
                    // loop counts down, so with 3 items the oldest gets index 2 and the highest
                    // offset, and the newest gets index 0.
                    int count = Mathf.Min(queue.Count, 3);
                    for (int i = count - 1; i >= 0; i--)
                    {
                        SetFloatingItem(textType, i, entityID, queue.Dequeue());
                    }
                }
            }
        }

        // Every item released this frame is now in the same sequence; clearing the reference makes
        // the next frame's releases start a new one.
        CurrentSequence = null;
    }

    /// <summary>
    /// Creates the sequence lazily. Id 1 lets Hide find and kill it. Its target is a pooled
    /// transform list that SetFloatingItem appends to. On completion every listed item goes back to
    /// FloatingTextPool and the list goes back to its pool.
    /// </summary>
    private Sequence GetSequence()
    {
        if (CurrentSequence == null)
        {
            CurrentSequence = DOTween.Sequence();
            CurrentSequence.SetId(1);
            var list = ListPool<Transform>.Get();
            CurrentSequence.SetTarget(list);
            CurrentSequence.OnComplete(() =>
            {
                foreach (var transform in list)
                {
                    FloatingTextPool.Recycle(transform.transform);
                }

                ListPool<Transform>.Recycle(list);
            });
        }

        return CurrentSequence;
    }

    /// <summary>
    /// Forcing auto battle turns the toggle on and locks it; releasing the force turns it off and
    /// unlocks it. Both changes go through the toggle, so OnAutoToggleValueChanged runs.
    /// </summary>
    private void ForceAutoBattle(bool isOn)
    {
        mContainer["root/ResidentActions/AutoToggle"].Toggle.isOn = isOn;
        mContainer["root/ResidentActions/AutoToggle"].Toggle.interactable = !isOn;
    }

    /// <summary>
    /// Priority: auto, pause and speed hotkeys first, then command-button hotkeys, then Escape or
    /// right-click to step back. Nothing is handled after the battle ends or while a popup panel is
    /// open.
    /// </summary>
    private void ProcessKeyDown()
    {
        if (BattleManager.Instance.IsOver)
        {
            return;
        }

        if (SingletonMonoBehaviour<UIManager>.Instance.HasPopUpPanel())
        {
            return;
        }

        if (Input.GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.AutoBattle)))
        {
            // Under forced auto battle the hotkey is ignored, matching the locked toggle.
            if (!BattleManager.Instance.mForceAutoBattle)
            {
                var toggle = mContainer["root/ResidentActions/AutoToggle"].Toggle;
                toggle.isOn = !toggle.isOn;
            }
        }
        else if (Input.GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.BattlePause)))
        {
            // Changing isOn fires OnPauseToggle, which does the actual pausing.
            var toggle = mContainer["root/ResidentActions/PauseToggle"].Toggle;
            toggle.isOn = !toggle.isOn;
        }
        else if (Input.GetKeyDown(GlobalUserSettingManager.GetHotKeyCode(HotkeyType.BattleSpeed)))
        {
            var toggle = mContainer["root/ResidentActions/PlayToggle"].Toggle;
            toggle.isOn = !toggle.isOn;
        }
        else
        {
            if (!BattleManager.Instance.Paused)
            {
                // Command hotkeys work only while the battle is running and the command panel is
                // visible. The first matching interactable button is clicked, and the method
                // returns so the cancel keys are not also handled this frame.
                foreach (var pair in HotKeyContainerMap)
                {
                    if (Input.GetKeyDown((KeyCode)pair.Key))
                    {
                        if (mContainer["CommandRoot"].Active && pair.Value.Button.interactable)
                        {
                            pair.Value.Button.onClick.Invoke();
                            return;
                        }
                    }
                }
            }

            // Cancel steps back one command stage. It is ignored during auto battle and when the
            // current entity is missing or not on the player team.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Mouse1))
            {
                if (mContainer["root/ResidentActions/AutoToggle"].Toggle.isOn)
                {
                    return;
                }

                int curEntityID = BattleManager.Instance.CurrentEntityID;
                BattleEntity curEntity = BattleManager.Instance.GetEntityByID(curEntityID);
                if (curEntity == null)
                {
                    return;
                }

                if (curEntity.Team != (int)BattleTeam.TEAM_PLAYER)
                {
                    return;
                }

                BattleEntityView curEntityView = BattleManager.Instance.GetEntityViewByID(curEntityID);
                // From target selection: clears the cast scope and reverts the action. If no move
                // has been made or confirmed, it also reverts the move and returns to move
                // selection with the move scope shown; otherwise it returns to action selection.
                // It does nothing while a state change is running.
                if (BattleManager.Instance.IsCurrentState<BattleStateCommandScope>() && !BattleManager.Instance.IsChangingState())
                {
                    BattleManager.Instance.HideCastScope();
                    BattleManager.Instance.RevertAction();
                    if (!curEntity.Moved && !curEntity.ConfirmMoved)
                    {
                        BattleManager.Instance.RevertMove();
                        BattleManager.Instance.ChangeState<BattleStateCommandMove>();
                        curEntityView.ChangeState<BattleEntityStateCommandMove>();
                        BattleManager.Instance.ShowMoveScope(curEntityID);
                    }
                    else
                    {
                        BattleManager.Instance.ChangeState<BattleStateCommandAction>();
                        curEntityView.ChangeState<BattleEntityStateCommandAction>();
                    }
                }
                else if (BattleManager.Instance.IsCurrentState<BattleStateCommandAction>() && !BattleManager.Instance.IsChangingState())
                {
                    // From action selection it can go back only if the entity has moved; the move
                    // is reverted and move selection starts again.
                    if (curEntity.Moved)
                    {
                        BattleManager.Instance.RevertMove();
                        BattleManager.Instance.ChangeState<BattleStateCommandMove>();
                        curEntityView.ChangeState<BattleEntityStateCommandMove>();
                        BattleManager.Instance.ShowMoveScope(curEntityID);
                    }
                    else
                    {
                        // Must choose move
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses a pooled list to gather one team's entities and calls InitBillboard for each, then
    /// returns the list.
    /// </summary>
    public void InitEntities(BattleTeam teamID)
    {
        List<BattleEntity> tempList = ListPool<BattleEntity>.Get();
        BattleManager.Instance.GetEntityList((int)teamID, tempList);
        for (int i = 0; i < tempList.Count; i++)
        {
            var entity = tempList[i];
            InitBillboard(entity.ID);
        }

        ListPool<BattleEntity>.Recycle(tempList);
    }

    /// <summary>
    /// A fresh pooled list is fetched and returned for each team, so nothing carries over between
    /// teams or frames.
    /// </summary>
    public void UpdateEntities()
    {
        // This covers every team from TEAM_PLAYER up to but not including Count, repositioning
        // each billboard every frame.
        for (BattleTeam teamID = BattleTeam.TEAM_PLAYER; teamID < BattleTeam.Count; teamID++)
        {
            List<BattleEntity> tempList = ListPool<BattleEntity>.Get();
            BattleManager.Instance.GetEntityList((int)teamID, tempList);
            for (int i = 0; i < tempList.Count; i++)
            {
                var entity = tempList[i];

                int id = entity.ID;

                UpdateBillboard(id);
            }

            ListPool<BattleEntity>.Recycle(tempList);
        }
    }

    /// <summary>
    /// Sets the name and its team colour, then rebuilds the modifier icons. If the entity is not
    /// found, the panel keeps what it showed before.
    /// </summary>
    private void InitEntityUI(int entityID, TransformContainer entityUI, Dictionary<int, TransformContainer> modifierUIMap)
    {
        BattleEntity entity = BattleManager.Instance.GetEntityByID(entityID);

        if (entity != null)
        {
            entityUI["ChrNameText"].TextMeshProUGUI.text = entity.Chr.GetColorlessName();
            if (entity.Team == (int)BattleTeam.TEAM_PLAYER)
            {
                entityUI["ChrNameText"].TextMeshProUGUI.color = NameColorFriend;
            }
            else
            {
                entityUI["ChrNameText"].TextMeshProUGUI.color = NameColorEnemy;
            }

            InitEntityModifierList(entityID, entityUI, modifierUIMap);
        }
    }

    /// <summary>
    /// Writes HP, MP and SP text and bars from the character's current values. The HP bar shares
    /// space with the shield, as described below. Does nothing if the entity is not found.
    /// </summary>
    private void UpdateEntityUI(int entityID, TransformContainer entityUI)
    {
        BattleEntity entity = BattleManager.Instance.GetEntityByID(entityID);
        if (entity != null)
        {
            float maxHP = entity.Chr.GetMaxValue(CharacterPropertyType.HP);
            float curHP = entity.Chr.GetCurrentValue(CharacterPropertyType.HP);
            float maxMP = entity.Chr.GetMaxValue(CharacterPropertyType.MP);
            float curMP = entity.Chr.GetCurrentValue(CharacterPropertyType.MP);
            float mpProgress = (curMP / maxMP);


            if (entity.Team == (int)BattleTeam.TEAM_PLAYER)
            {
                entityUI["HPImage"].Image.color = HPColorFriend;
            }
            else
            {
                entityUI["HPImage"].Image.color = HPColorEnemy;
            }

            entityUI["HPText"].TextMeshProUGUI.SetText("{0:0}/{1:0}", curHP, maxHP);
            entityUI["MPSlider"].Slider.value = mpProgress;
            entityUI["MPText"].TextMeshProUGUI.SetText("{0:0}/{1:0}", curMP, maxMP);

            var maxSP = SingletonMonoBehaviour<BattleModel>.Instance.mGameData.SPMax;
            var progress = entity.SP / maxSP;
            entityUI["SPSlider"].Slider.value = progress;
            entityUI["SPText"].TextMeshProUGUI.SetText("{0:0}/{1:0}", entity.SP, maxSP);

            // Example with maxHP 100 and curHP 60: a shield of 20 gives a shield fill of 0.8 and
            // an HP fill of 0.6. A shield of 50 sums to 110, at least max, so the shield fills the
            // bar and HP shows 60/110, about 0.545, which scales the bar to HP plus shield.
            if (entity.DisplayShieldValue == 0)
            {
                entityUI["HPSlider/ShieldImage"].Image.fillAmount = 0;
                entityUI["HPSlider/HPImage"].Image.fillAmount = curHP * 1f / maxHP;
            }
            else
            {
                if (entity.DisplayShieldValue + curHP < maxHP)
                {
                    entityUI["HPSlider/ShieldImage"].Image.fillAmount = (entity.DisplayShieldValue + curHP) * 1f / maxHP;
                    entityUI["HPSlider/HPImage"].Image.fillAmount = curHP * 1f / maxHP;
                }
                else
                {
                    entityUI["HPSlider/ShieldImage"].Image.fillAmount = 1;
                    entityUI["HPSlider/HPImage"].Image.fillAmount = curHP * 1f / (entity.DisplayShieldValue + curHP);
                }
            }
        }
    }

    /// <summary>
    /// Shows the panel, rebuilds it and fills the values at once, so it does not show old data
    /// until the next Update.
    /// </summary>
    private void SetCurEntity(int entityID)
    {
        CurEntityUI.Active = true;
        InitEntityUI(entityID, CurEntityUI, CurModifierUIMap);
        UpdateEntityUI(entityID, CurEntityUI);
    }

    private void HideCurEntity()
    {
        CurEntityUI.Active = false;
    }

    /// <summary>
    /// Stores the ID first, because Update, the shield tooltip and the modifier event handlers all
    /// read TargetEntityID.
    /// </summary>
    private void SetTargetEntity(int entityID)
    {
        TargetEntityID = entityID;
        TargetEntityUI.Active = true;
        InitEntityUI(entityID, TargetEntityUI, TargetModifierUIMap);
        UpdateEntityUI(entityID, TargetEntityUI);
    }

    private void HideTargetEntity()
    {
        TargetEntityID = -1;
        TargetEntityUI.Active = false;
    }

    /// <summary>
    /// 1-based page of the move list; ShowCommand resets it to 1.
    /// </summary>
    private int CurMovePage;
    /// <summary>
    /// ceil(move count / MaxMoveUICount), set by ShowCommand; it is 0 when the entity has no active
    /// moves.
    /// </summary>
    private int MaxMovePage;
    /// <summary>
    /// Slots per page. Also the number of entries read from the game data's HotKeyList when binding
    /// slot hotkeys.
    /// </summary>
    private const int MaxMoveUICount = 9;
    /// <summary>
    /// -1 means no target; HideTargetEntity sets it so.
    /// </summary>
    private int TargetEntityID;

    /// <summary>
    /// Clears the icon list and the given map, then adds one icon per modifier not flagged
    /// HideInBattle, in the order the character reports them. The entity lookup is not null-checked
    /// here; InitEntityUI checks it before calling.
    /// </summary>
    public void InitEntityModifierList(int entityID, TransformContainer entityUI, Dictionary<int, TransformContainer> modifierUIMap)
    {
        BattleEntity entity = BattleManager.Instance.GetEntityByID(entityID);
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(entity.Chr.ID);
        ItemList modifierList = entityUI["ModifierItemList"].ItemList;
        modifierList.Clear(true);
        modifierUIMap.Clear();

        using (ListPool<int>.Block(out var tempList))
        {
            chr.GetAllModifierIDList(tempList);
            foreach (var modifierID in tempList)
            {
                Modifier modifier = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifier(modifierID);
                ModifierInfo info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
                if (info.HasFlag(ModifierFlags.HideInBattle))
                {
                    continue;
                }

                Transform t = modifierList.InstantiateItem();
                var modifierUI = mContainer[t];
                SetModifierUI(modifierUI, modifier);
                modifierUIMap[modifierID] = modifierUI;

                // Checked after each add, so the panel holds at most 18 icons; AddModifierUI uses
                // the same limit.
                if (modifierList.Count >= 18)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Without a mod ID (0) or custom icon, uses the shared bordered sprite tinted by the modifier
    /// with its short name. Otherwise shows the custom texture, or an empty sprite if that fails to
    /// load, with the name hidden. Stack counts show only above 1.
    /// </summary>
    private void SetModifierUI(TransformContainer modifierUI, Modifier modifier)
    {
        ModifierInfo info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
        if (info.ModID == 0 || !info.CustomIcon)
        {
            modifierUI["Image"].Image.sprite = Util.GetSprite("modifier_border.png");
            modifierUI["Image"].Image.color = info.GetModifierColor();
            modifierUI["name"].TextMeshProUGUI.text = info.GetShortName();
            modifierUI["name"].TextMeshProUGUI.color = info.GetModifierTextColor();
            modifierUI["name"].Active = true;
        }
        else
        {
            var sprite = Util.GetSprite(info.TextureName);
            if (sprite == null)
            {
                sprite = Util.GetEmptySprite();
            }

            modifierUI["Image"].Image.sprite = sprite;
            modifierUI["Image"].Image.color = UnityEngine.Color.white;
            modifierUI["name"].Active = false;
        }

        modifierUI.ToolTip.InitFixedPositionPanel(PanelEnum.ModifierInfo, modifier);

        if (modifier.Stack > 1)
        {
            modifierUI["StackText"].TextMeshProUGUI.SetText("{0}", modifier.Stack);
        }
        else
        {
            modifierUI["StackText"].TextMeshProUGUI.SetText(string.Empty);
        }

        // A click builds a pooled context holding the modifier ID, raises BattleModifierClickEvent
        // with it, then recycles the context.
        modifierUI.SetButtonOnClick(() =>
        {
            Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetIntArg(ContextArgType.Modifier, modifier.ID);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.BattleModifierClickEvent, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        });
    }

    /// <summary>
    /// The event gives a character ID, so it is mapped to a battle entity first. An entity that is
    /// both current and target gets an icon in both panels. Hidden modifiers and panels already
    /// holding 18 icons get none.
    /// </summary>
    private void AddModifierUI(int chrID, Modifier modifier)
    {
        BattleEntity entity = BattleManager.Instance.GetEntityByChrID(chrID);
        if (entity != null)
        {
            ModifierInfo info = SingletonMonoBehaviour<ModifierModel>.Instance.GetModifierInfoByID(modifier.InfoID);
            if (info.HasFlag(ModifierFlags.HideInBattle))
            {
                return;
            }

            if (entity.ID == BattleManager.Instance.CurrentEntityID)
            {
                var modifierList = CurEntityUI["ModifierItemList"].ItemList;
                if (modifierList.Count < 18)
                {
                    Transform t = modifierList.InstantiateItem();
                    TransformContainer modifierUI = mContainer[t];
                    CurModifierUIMap[modifier.ID] = modifierUI;
                    SetModifierUI(modifierUI, modifier);
                }
            }

            if (entity.ID == TargetEntityID)
            {
                var modifierList = TargetEntityUI["ModifierItemList"].ItemList;
                if (modifierList.Count < 18)
                {
                    Transform t = modifierList.InstantiateItem();
                    TransformContainer modifierUI = mContainer[t];
                    TargetModifierUIMap[modifier.ID] = modifierUI;
                    SetModifierUI(modifierUI, modifier);
                }
            }
        }
    }

    /// <summary>
    /// Only the stack text changes. Modifiers with no icon (hidden, or past the 18 limit) are
    /// skipped because the map lookup fails.
    /// </summary>
    private void UpdateModifierUI(int chrID, Modifier modifier)
    {
        BattleEntity entity = BattleManager.Instance.GetEntityByChrID(chrID);
        if (entity != null)
        {
            if (entity.ID == BattleManager.Instance.CurrentEntityID)
            {
                if (CurModifierUIMap != null && CurModifierUIMap.TryGetValue(modifier.ID, out var modifierUI))
                {
                    if (modifier.Stack > 1)
                    {
                        modifierUI["StackText"].TextMeshProUGUI.SetText("{0}", modifier.Stack);
                    }
                    else
                    {
                        modifierUI["StackText"].TextMeshProUGUI.SetText(string.Empty);
                    }
                }
            }

            if (entity.ID == TargetEntityID)
            {
                if (TargetModifierUIMap != null && TargetModifierUIMap.TryGetValue(modifier.ID, out var modifierUI))
                {
                    if (modifier.Stack > 1)
                    {
                        modifierUI["StackText"].TextMeshProUGUI.SetText("{0}", modifier.Stack);
                    }
                    else
                    {
                        modifierUI["StackText"].TextMeshProUGUI.SetText(string.Empty);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes the icon from each panel that shows the character's entity, found through the
    /// modifier ID maps.
    /// </summary>
    private void RemoveModifierUI(int chrID, int modifierID)
    {
        BattleEntity entity = BattleManager.Instance.GetEntityByChrID(chrID);
        if (entity != null)
        {
            if (entity.ID == BattleManager.Instance.CurrentEntityID)
            {
                if (CurModifierUIMap != null && CurModifierUIMap.TryGetValue(modifierID, out var modifierUI))
                {
                    var modifierList = CurEntityUI["ModifierItemList"].ItemList;
                    modifierList.RemoveItem(modifierUI.transform);
                }
            }

            if (entity.ID == TargetEntityID)
            {
                if (TargetModifierUIMap != null && TargetModifierUIMap.TryGetValue(modifierID, out var modifierUI))
                {
                    var modifierList = TargetEntityUI["ModifierItemList"].ItemList;
                    modifierList.RemoveItem(modifierUI.transform);
                }
            }
        }
    }

    private void ClearRecord()
    {
        RecordItemList.Clear();
    }

    /// <summary>
    /// At 50 records the oldest is dropped before adding. Auto-scroll runs only while the panel is
    /// active, no scroll is pending, and the view is already at the bottom (scrollbar value at most
    /// 0.001), so a reader who scrolled up stays in place.
    /// </summary>
    public void AddRecord(string content)
    {
        if (RecordItemList.Count >= 50)
        {
            RecordItemList.RemoveItem(0, true);
        }

        TransformContainer container = mContainer[RecordItemList.InstantiateItem()];
        container.TextMeshProUGUI.text = content;

        if (this.gameObject.activeSelf && !Scrolled)
        {
            if (MsgScrollRect.verticalScrollbar.value <= 0.001f)
            {
                Scrolled = true;
                StartCoroutine(ScrollToBottom());
            }
        }
    }

    /// <summary>
    /// Waits for end of frame so the new record's layout is in place, then sets value 0 (the
    /// bottom) and allows the next auto-scroll.
    /// </summary>
    private IEnumerator ScrollToBottom()
    {
        yield return WaitForEndOfFrame;

        MsgScrollRect.verticalScrollbar.value = 0;
        Scrolled = false;
    }

    /// <summary>
    /// Ignored while the command panel is hidden. Writes a self-targeted common action into the
    /// entity's BattleAction. For Rest, Halt, Surrender and Escape: during move selection the
    /// action happens where the entity stands and marks InMove; otherwise it uses the chosen action
    /// point. Then it commits the action and hides the command panel.
    /// </summary>
    private void OnCommonAction(BattleEntity entity, CommonBattleAction commonAction)
    {
        if (!mContainer["CommandRoot"].Active)
        {
            return;
        }

        BattleEntityView entityView = BattleManager.Instance.GetEntityViewByID(entity.ID);
        BattleAction action = entity.CurrentAction;
        action.ActionType = BattleActionType.CommonAction;
        action.TargetType = BattleActionTargetType.Self;
        action.CommonAction = commonAction;

        switch (commonAction.Type)
        {
            case CommonBattleActionType.Rest:
            {
                if (entityView.IsCurrentState<BattleEntityStateCommandMove>())
                {
                    action.ActionPoint = entity.GridPos;
                    action.CastPoint = entity.GridPos;
                    action.InMove = true;
                    BattleManager.Instance.HideMoveScope();
                }
                else
                {
                    action.CastPoint = action.ActionPoint;
                }

                entity.SetCurrentAction(true);
                HideCommand();
                break;
            }
            case CommonBattleActionType.Halt:
            {
                if (entityView.IsCurrentState<BattleEntityStateCommandMove>())
                {
                    action.ActionPoint = entity.GridPos;
                    action.CastPoint = entity.GridPos;
                    action.InMove = true;
                    BattleManager.Instance.HideMoveScope();
                }
                else
                {
                    action.CastPoint = action.ActionPoint;
                }

                entity.SetCurrentAction(true);
                HideCommand();
                break;
            }
            case CommonBattleActionType.Surrender:
            {
                if (entityView.IsCurrentState<BattleEntityStateCommandMove>())
                {
                    action.ActionPoint = entity.GridPos;
                    action.CastPoint = entity.GridPos;
                    action.InMove = true;
                    BattleManager.Instance.HideMoveScope();
                }
                else
                {
                    action.CastPoint = action.ActionPoint;
                }

                entity.SetCurrentAction(true);
                HideCommand();
                break;
            }
            case CommonBattleActionType.Escape:
            {
                if (entityView.IsCurrentState<BattleEntityStateCommandMove>())
                {
                    action.ActionPoint = entity.GridPos;
                    action.CastPoint = entity.GridPos;
                    action.InMove = true;
                    BattleManager.Instance.HideMoveScope();
                }
                else
                {
                    action.CastPoint = action.ActionPoint;
                }

                // Escape also records the character's attack skill info on the action.
                action.AtkMartialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(entity.Chr.GetAtkMartialSkill().ID);
                entity.SetCurrentAction(true);
                HideCommand();
                break;
            }
            case CommonBattleActionType.ChangeWeapon:
            {
                // ChangeWeapon only opens the weapon panel; the command panel stays visible and no
                // action is committed here.
                if (BattleManager.Instance.Paused)
                {
                    return;
                }

                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectWeaponInBattle, entity);

                break;
            }
        }
    }

    // 初始化通用行动列表
    private void InitCommonActions()
    {
        // Filters by battle type: Halt is left out in Compete battles, Escape appears only in
        // FixedStory, and Surrender only in WulinCompetition; other actions are always listed.
        // Each action kept gets a button, an optional hotkey entry and a place in
        // AvailableActionList.
        var commonActions = SingletonMonoBehaviour<BattleModel>.Instance.GetCommonActions();
        for (int i = 0; i < commonActions.Count; i++)
        {
            var commonAction = commonActions[i];
            if (commonAction.Type == CommonBattleActionType.Halt)
            {
                if (BattleManager.Instance.GetBattleType() == BattleType.Compete)
                {
                    continue;
                }
            }
            else if (commonAction.Type == CommonBattleActionType.Escape)
            {
                if (BattleManager.Instance.GetBattleType() != BattleType.FixedStory)
                {
                    continue;
                }
            }
            else if (commonAction.Type == CommonBattleActionType.Surrender)
            {
                if (BattleManager.Instance.GetBattleType() != BattleType.WulinCompetition)
                {
                    continue;
                }
            }

            Transform t = CommonActionList.InstantiateItem();
            var container = mContainer[t];
            container["NameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(commonAction.NameID);
            if (!string.IsNullOrEmpty(commonAction.KeyName))
            {
                container["KeyRoot"].Active = true;
                container["Key"].TextMeshProUGUI.text = commonAction.KeyName;
                // A later action with the same key code replaces an earlier entry, and the attack
                // binding after the loop replaces any common action on key A.
                HotKeyContainerMap[commonAction.KeyCode] = container;
            }
            else
            {
                container["KeyRoot"].Active = false;
            }

            container.SetButtonOnClick(() =>
            {
                if (BattleManager.Instance.Paused)
                {
                    return;
                }

                // The current entity is looked up at click time, not captured, so one handler
                // serves every turn. Clicks during pause or while the entity is moving are
                // ignored.
                var curEntity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
                BattleEntityView entityView = BattleManager.Instance.GetEntityViewByID(curEntity.ID);
                if (entityView.IsCurrentState<BattleEntityStateMove>())
                {
                    return;
                }

                OnCommonAction(curEntity, commonAction);
            });
            container["image"].Image.sprite = Util.GetSprite(commonAction.SpriteName);
            AvailableActionList.Add(commonAction);
        }

        // add attack action
        HotKeyContainerMap[(int)KeyCode.A] = mContainer["root/BottomUI/CommandRoot/CommonActionList/AttackAction"];
    }

    /// <summary>
    /// Attaches the click handler once per move slot. The handler reads the slot's ActionUIItem
    /// through ActionUIItemMap at click time, so it follows whatever move the current page shows.
    /// Empty slots, pauses, moving entities and skills the character lacks are ignored.
    /// </summary>
    private void InitActionItem(TransformContainer moveUI)
    {
        moveUI.SetButtonOnClick(() =>
        {
            if (BattleManager.Instance.Paused)
            {
                return;
            }

            int index = moveUI.transform.GetInstanceID();
            ActionUIItem actionUIItem = ActionUIItemMap[index];

            if (string.IsNullOrEmpty(actionUIItem.MartialID))
            {
                return;
            }

            BattleEntity entity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
            BattleEntityView entityView = BattleManager.Instance.GetEntityViewByID(entity.ID);
            if (entityView.IsCurrentState<BattleEntityStateMove>())
            {
                return;
            }

            MartialSkillData damageInstance = entity.Chr.GetMartialSkillDataByID(actionUIItem.MartialID);
            if (damageInstance == null)
            {
                return;
            }

            BattleAction action = entity.CurrentAction;
            action.AtkMartialData = damageInstance;
            action.AtkMartialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(actionUIItem.MartialID);
            action.AtkMoveInfo = action.AtkMartialInfo.GetMoveInfo(actionUIItem.MoveID);
            action.ActionType = BattleActionType.Martial;
            // The move's TargetType property is stored as an int and cast to
            // BattleActionTargetType.
            int targetType = action.AtkMoveInfo.GetProperty(MartialMoveProperty.TargetType);
            action.TargetType = (BattleActionTargetType)targetType;

            switch (action.TargetType)
            {
                // Specific targets need a pick: the move scope is replaced by the cast scope and
                // the manager enters the scope state, where ProcessKeyDown's cancel can step back.
                case BattleActionTargetType.Specific:
                    using (ListPool<BattleEntity>.Block(out var st))
                    {
                        BattleManager.Instance.HideMoveScope();
                        BattleManager.Instance.ShowCastScope();
                        BattleManager.Instance.ChangeState<BattleStateCommandScope>();
                    }

                    break;

                // Adds every living entity that passes CheckTeam with the move's cast team filter
                // and the caster's team, then commits the action at once.
                case BattleActionTargetType.All:
                    int type = action.AtkMoveInfo.GetProperty(MartialMoveProperty.CastTeamFilter);
                    foreach (var pair in BattleManager.Instance.mEntities)
                    {
                        BattleEntity target = pair.Value;
                        if (target.IsAlive && SingletonMonoBehaviour<BattleModel>.
                            Instance.CheckTeam(type, entity.Team, target.Team))
                        {
                            action.Targets.Add(target);
                        }
                    }

                    if (entityView.IsCurrentState<BattleEntityStateCommandMove>())
                    {
                        action.ActionPoint = entity.GridPos;
                        action.CastPoint = entity.GridPos;
                        action.InMove = true;
                        BattleManager.Instance.HideMoveScope();
                    }
                    else
                    {
                        action.CastPoint = action.ActionPoint;
                    }

                    entity.SetCurrentAction(true);
                    break;

                // Targets only the caster and commits at once; during move selection it acts where
                // the entity stands.
                case BattleActionTargetType.Self:
                    action.Targets.Add(entity);
                    entity.SetCurrentAction(true);
                    if (entityView.IsCurrentState<BattleEntityStateCommandMove>())
                    {
                        action.ActionPoint = entity.GridPos;
                        action.CastPoint = entity.GridPos;
                        action.InMove = true;
                        BattleManager.Instance.HideMoveScope();
                    }
                    else
                    {
                        action.CastPoint = action.ActionPoint;
                    }

                    break;
            }


            HideCommand();
        });
    }

    /// <summary>
    /// Skipped when BattleManager's mAlreadyAutoBattle flag is set. Sets each common button's
    /// cooldown text and interactable state, then resets paging to page 1 and fills the move slots.
    /// The command root is shown last.
    /// </summary>
    private void ShowCommand(int entityID)
    {
        if (BattleManager.Instance.mAlreadyAutoBattle)
        {
            return;
        }

        BattleEntity entity = BattleManager.Instance.GetEntityByID(entityID);
        bool isSilenced = entity.Chr.IsStateEffective(ModifierState.Silenced);

        for (int i = 0; i < AvailableActionList.Count; i++)
        {
            var commonAction = AvailableActionList[i];
            var container = mContainer[CommonActionList.GetItem(i)];
            // Halt and Escape depend only on the DisallowEscape battle setting, Surrender is
            // always enabled, and these show no cooldown.
            if (commonAction.Type == CommonBattleActionType.Halt || commonAction.Type == CommonBattleActionType.Escape)
            {
                container.Button.interactable = !BattleManager.Instance.IsBattleSettingsContains(BattleSettings.DisallowEscape);
                container["CD"].TextMeshProUGUI.SetText(string.Empty);
            }
            else if (commonAction.Type == CommonBattleActionType.Surrender)
            {
                container.Button.interactable = true;
                container["CD"].TextMeshProUGUI.SetText(string.Empty);
            }
            else
            {
                int cd = entity.GetCommonActionCDTime(commonAction);
                if (cd > 0)
                {
                    container["CD"].TextMeshProUGUI.SetText(cd.ToString());
                }
                else
                {
                    container["CD"].TextMeshProUGUI.SetText(string.Empty);
                }

                if (commonAction.Type == CommonBattleActionType.ChangeWeapon)
                {
                    // ChangeWeapon also needs the character to have joined a school and not be
                    // disarmed.
                    container.Button.interactable = cd <= 0 && entity.Chr.IsJoinedSchool() && !entity.Chr.IsStateEffective(ModifierState.Disarm);
                }
                else
                {
                    if (cd <= 0)
                    {
                        container.Button.interactable = true;
                    }
                    else
                    {
                        container.Button.interactable = false;
                    }
                }
            }
        }

        // Example: 20 equipped moves give ceil(20/9) = 3 pages; 0 moves give 0 pages, and both
        // page buttons then do nothing.
        MaxMovePage = Mathf.CeilToInt((entity.EquipedActiveMovesList.Count * 1f) / MaxMoveUICount);
        CurMovePage = 1;
        PageText.SetText("{0}", CurMovePage);
        UpdateMoveList(entity, isSilenced);
        mContainer["CommandRoot"].Active = true;
    }

    /// <summary>
    /// Returns the existing slot at the index or creates one. UpdateMoveList asks for indices 0 to
    /// 8 in order, so the list grows to at most 9 slots.
    /// </summary>
    private TransformContainer GetMoveUI(int index)
    {
        if (MoveItemList.Count > index)
        {
            return mContainer[MoveItemList.GetItem(index)];
        }
        else
        {
            return mContainer[MoveItemList.InstantiateItem()];
        }
    }

    /// <summary>
    /// Goes back one page unless it is on the first page or there is only one page, and rebuilds
    /// the slots with the current entity's silence state.
    /// </summary>
    private void ShowPrePageMoves()
    {
        if (MaxMovePage == 1)
        {
            return;
        }

        if (CurMovePage <= 1)
        {
            return;
        }

        CurMovePage--;
        PageText.SetText("{0}", CurMovePage);
        BattleEntity entity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
        bool isSilenced = entity.Chr.IsStateEffective(ModifierState.Silenced);
        UpdateMoveList(entity, isSilenced);
    }

    /// <summary>
    /// Goes forward one page unless it is on the last page or there is only one page.
    /// </summary>
    private void ShowNextPageMoves()
    {
        if (MaxMovePage == 1)
        {
            return;
        }

        if (CurMovePage >= MaxMovePage)
        {
            return;
        }

        CurMovePage++;
        PageText.SetText("{0}", CurMovePage);
        BattleEntity entity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
        bool isSilenced = entity.Chr.IsStateEffective(ModifierState.Silenced);
        UpdateMoveList(entity, isSilenced);
    }

    /// <summary>
    /// Enables the previous and next buttons only where a page exists in that direction.
    /// </summary>
    private void UpdatePageButtons()
    {
        mContainer["PreBtn"].Button.interactable = CurMovePage > 1;
        mContainer["NextBtn"].Button.interactable = CurMovePage < MaxMovePage;
    }

    /// <summary>
    /// Example with 20 moves: page 2 gives start 9 and end 18, so slots 0-8 show moves 9-17. Page 3
    /// gives start 18 and end 20, so slots 0-1 are filled and slots 2-8 are blanked. All 9 slots
    /// are visited every time, so their hotkeys stay bound.
    /// </summary>
    private void UpdateMoveList(BattleEntity entity, bool isSilenced)
    {
        UpdatePageButtons();

        int startIndex = (CurMovePage - 1) * MaxMoveUICount;
        int endIndex = Mathf.Min(startIndex + MaxMoveUICount, entity.EquipedActiveMovesList.Count);
        for (int i = 0; i < MaxMoveUICount; i++)
        {
            TransformContainer moveUI = GetMoveUI(i);
            // Slot i gets the game data's i-th hotkey, and its label shows i + 1.
            HotKeyContainerMap[SingletonMonoBehaviour<BattleModel>.Instance.mGameData.HotKeyList[i]] = moveUI;
            moveUI["Key"].TextMeshProUGUI.SetText("{0}", i + 1);
            int index = moveUI.transform.GetInstanceID();

            // The first time a slot is seen in this show, its component is cached and its click
            // handler and tooltip are attached. The map is fetched again on each Show, so slots
            // are wired again after reopening.
            if (!ActionUIItemMap.TryGetValue(index, out var actionUIItem))
            {
                actionUIItem = moveUI.GetComponent<ActionUIItem>();
                ActionUIItemMap[index] = actionUIItem;
                InitActionItem(moveUI);
                // Opens move info for whatever the slot holds when the tooltip shows, and returns
                // null for an empty slot.
                PanelBase FixedOpenPanel()
                {
                    if (string.IsNullOrEmpty(actionUIItem.MartialID))
                    {
                        return null;
                    }

                    var curEntity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
                    var skill = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(actionUIItem.MartialID);
                    var move = skill.GetMoveInfo(actionUIItem.MoveID);
                    return SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.MovesInfo, curEntity, skill, move);
                }

                moveUI.ToolTip.InitFixedPositionPanel(PanelEnum.MovesInfo, FixedOpenPanel);
            }

            // A blank slot clears its MartialID, so its click handler and tooltip do nothing, and
            // disables its button.
            if (startIndex + i >= endIndex)
            {
                moveUI["NameText"].TextMeshProUGUI.text = string.Empty;
                moveUI["image"].Image.sprite = Util.GetSprite("icon_skillslot.png");
                actionUIItem.MartialID = string.Empty;

                moveUI["CD"].TextMeshProUGUI.SetText(string.Empty);
                moveUI.Button.interactable = false;
            }
            else
            {
                var pair = entity.EquipedActiveMovesList[startIndex + i];
                string martialID = pair.Key;
                int moveID = pair.Value;

                MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
                MartialMoveInfo move = skillInfo.GetMoveInfo(moveID);
                MartialSkillTypeInfo martialSkillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(move.SkillType);
                moveUI["NameText"].TextMeshProUGUI.text = skillInfo.GetMovesText(moveID, "Name");

                if (!string.IsNullOrEmpty(move.Icon))
                {
                    moveUI["image"].Image.sprite = Util.GetSprite(move.Icon);
                }
                else
                {
                    // With no icon on the move, the icon comes from the skill type and the skill's
                    // grade.
                    moveUI["image"].Image.sprite = Util.GetSprite(SingletonMonoBehaviour<MartialSkillModel>.Instance.GetMoveIconName(move.SkillType,
                        skillInfo.Grade));
                }

                actionUIItem.MartialID = martialID;
                actionUIItem.MoveID = moveID;
                int cd = entity.GetMartialMoveCDTime(martialID, move.ID);
                if (cd > 0)
                {
                    moveUI["CD"].TextMeshProUGUI.SetText("{0}", cd);
                }
                else
                {
                    moveUI["CD"].TextMeshProUGUI.SetText(string.Empty);
                }

                // A skill the character has not learned counts as choke 0. The button is enabled
                // only if the entity is not silenced, the move can be performed, and the skill's
                // Chokepoint reaches the move's RequiredChoke.
                int modifiedChoke = 0;
                MartialSkillData martialSkillData = entity.Chr?.GetMartialSkillDataByID(martialID);
                if (martialSkillData != null)
                {
                    modifiedChoke = martialSkillData.Chokepoint;
                }

                if (!isSilenced && move.CanPerformMove(entity, martialID) && modifiedChoke >= move.RequiredChoke)
                {
                    moveUI.Button.interactable = true;
                }
                else
                {
                    moveUI.Button.interactable = false;
                }
            }

            moveUI.ToolTip.Refresh();
        }
    }

    /// <summary>
    /// Updates cooldowns and enabled states without rebuilding names or icons. Only common actions
    /// flagged Refreshable are touched. Move slots read their martial and move IDs from the
    /// ActionUIItem that UpdateMoveList last set, so the page must not have changed since.
    /// </summary>
    private void RefreshCommand()
    {
        BattleEntity entity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
        if (entity == null)
        {
            return;
        }

        for (int i = 0; i < AvailableActionList.Count; i++)
        {
            var commonAction = AvailableActionList[i];
            if (commonAction.Refreshable)
            {
                var container = mContainer[CommonActionList.GetItem(i)];

                int cd = entity.GetCommonActionCDTime(commonAction);
                if (cd > 0)
                {
                    container["CD"].TextMeshProUGUI.SetText(cd.ToString());
                }
                else
                {
                    container["CD"].TextMeshProUGUI.SetText(string.Empty);
                }

                if (commonAction.Type == CommonBattleActionType.ChangeWeapon)
                {
                    container.Button.interactable = cd <= 0 && entity.Chr.IsJoinedSchool() && !entity.Chr.IsStateEffective(ModifierState.Disarm);
                }
                else
                {
                    if (cd <= 0)
                    {
                        container.Button.interactable = true;
                    }
                    else
                    {
                        container.Button.interactable = false;
                    }
                }
            }
        }

        bool isSilenced = entity.Chr.IsStateEffective(ModifierState.Silenced);
        int startIndex = (CurMovePage - 1) * MaxMoveUICount;
        int endIndex = Mathf.Min(startIndex + MaxMoveUICount, entity.EquipedActiveMovesList.Count);
        for (int j = startIndex; j < endIndex; j++)
        {
            int i = j - startIndex;
            TransformContainer moveUI = mContainer[MoveItemList.GetItem(i)];
            ActionUIItem actionUIItem = moveUI.GetComponent<ActionUIItem>();
            string martialID = actionUIItem.MartialID;
            int moveID = actionUIItem.MoveID;
            MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
            MartialMoveInfo move = skillInfo.GetMoveInfo(moveID);
            int cd = entity.GetMartialMoveCDTime(martialID, move.ID);
            if (cd > 0)
            {
                moveUI["CD"].TextMeshProUGUI.SetText("{0}", cd);
            }
            else
            {
                moveUI["CD"].TextMeshProUGUI.SetText(string.Empty);
            }

            int modifiedChoke = 0;
            MartialSkillData martialSkillData = entity.Chr?.GetMartialSkillDataByID(martialID);
            if (martialSkillData != null)
            {
                modifiedChoke = martialSkillData.Chokepoint;
            }

            if (!isSilenced && move.CanPerformMove(entity, martialID) && modifiedChoke >= move.RequiredChoke)
            {
                moveUI.Button.interactable = true;
            }
            else
            {
                moveUI.Button.interactable = false;
            }
        }
    }

    /// <summary>
    /// Starts a basic attack: the manager enters the scope state for target picking. During move
    /// selection the attack comes from where the entity stands and is marked InMove. Ignored while
    /// paused or while the entity is moving.
    /// </summary>
    private void OnAttackActionClick()
    {
        if (BattleManager.Instance.Paused)
        {
            return;
        }

        var curEntity = BattleManager.Instance.GetEntityByID(BattleManager.Instance.CurrentEntityID);
        var entityView = BattleManager.Instance.GetEntityViewByID(curEntity.ID);
        if (entityView.IsCurrentState<BattleEntityStateMove>())
        {
            return;
        }

        var action = curEntity.CurrentAction;
        action.ActionType = BattleActionType.Attack;
        BattleManager.Instance.ChangeState<BattleStateCommandScope>();
        if (entityView.IsCurrentState<BattleEntityStateCommandMove>())
        {
            action.ActionPoint = curEntity.GridPos;
            action.InMove = true;
        }

        BattleManager.Instance.HideMoveScope();
        BattleManager.Instance.ShowCastScope();
        HideCommand();
    }

    private void HideCommand()
    {
        mContainer["CommandRoot"].Active = false;
    }

    /// <summary>
    /// Opens the options panel as a unique panel.
    /// </summary>
    private void OnMenuBtn()
    {
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Option);
    }

    /// <summary>
    /// The flag is written first, so the choice sticks even when the rest is skipped: no current
    /// entity, paused, no action, auto already running, or the action already in use. Turning auto
    /// on mid-command unwinds the command state back to move selection and then lets
    /// AutoBattleCommand choose. Turning it off only clears the flag.
    /// </summary>
    private void OnAutoToggleValueChanged(bool isOn)
    {
        BattleManager.Instance.mAutoBattle = isOn;

        if (BattleManager.Instance.CurrentEntityID < 0 || BattleManager.Instance.Paused)
        {
            return;
        }

        int entityID = BattleManager.Instance.CurrentEntityID;
        BattleEntity entity = BattleManager.Instance.GetEntityByID(entityID);
        if (entity?.CurrentAction == null)
        {
            return;
        }

        BattleEntityView entityView = BattleManager.Instance.GetEntityViewByID(entityID);
        if (BattleManager.Instance.mAlreadyAutoBattle || entity.CurrentAction.InUse)
        {
            return;
        }

        if (isOn && entityView != null)
        {
            HideCommand();
            if (BattleManager.Instance.IsCurrentState<BattleStateCommandScope>())
            {
                BattleManager.Instance.HideCastScope();
                BattleManager.Instance.RevertAction();
                BattleManager.Instance.ChangeState<BattleStateCommandMove>();
            }
            else if (BattleManager.Instance.IsCurrentState<BattleStateCommandAction>())
            {
                // A confirmed move is kept; only an unconfirmed one is reverted.
                if (!entity.ConfirmMoved)
                {
                    BattleManager.Instance.RevertMove();
                }

                BattleManager.Instance.ChangeState<BattleStateCommandMove>();
            }
            else if (BattleManager.Instance.IsCurrentState<BattleStateCommandMove>())
            {
                BattleManager.Instance.HideMoveScope();
            }

            if (!entityView.IsCurrentState<BattleEntityStateCommandMove>())
            {
                entityView.ChangeState<BattleEntityStateCommandMove>();
            }

            BattleManager.Instance.AutoBattleCommand(entity, true);
        }
    }

    /// <summary>
    /// Stores the speed. While paused (timeScale 0) it is not applied; OnPauseToggle applies
    /// PlaySpeed when unpausing.
    /// </summary>
    private void OnPlayToggle(bool isOn)
    {
        BattleManager.Instance.PlaySpeed = isOn ? 2 : 1;
        if (Time.timeScale == 0)
        {
            return;
        }

        Time.timeScale = isOn ? 2 : 1;
    }

    /// <summary>
    /// Pausing sets timeScale to 0. Unpausing restores PlaySpeed and reissues the auto command if
    /// auto is on, because OnAutoToggleValueChanged returns early while paused.
    /// </summary>
    private void OnPauseToggle(bool isOn)
    {
        BattleManager.Instance.Paused = isOn;
        if (isOn)
        {
            Time.timeScale = 0;
            mContainer["PauseBg"].Active = true;
        }
        else
        {
            Time.timeScale = BattleManager.Instance.PlaySpeed;
            if (BattleManager.Instance.mAutoBattle)
            {
                OnAutoToggleValueChanged(true);
            }

            mContainer["PauseBg"].Active = false;
        }
    }

    /// <summary>
    /// Saves the choice. The record is hidden with alpha 0 and no raycasts instead of being
    /// deactivated, so AddRecord keeps filling it. The toolbar layout switches between 10 and 1,
    /// and the tooltip refreshes for the new state.
    /// </summary>
    private void OnFoldToggle(bool isOn)
    {
        GlobalUserSettingManager.Setting.HideBattleRecord = isOn;
        GlobalUserSettingManager.Save();
        var canvasGroup = mContainer["RecordRoot"].CanvasGroup;
        if (isOn)
        {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            mContainer["ResidentActions"].Image.enabled = true;
            m_ToolbarGroup.constraintCount = 10;
        }
        else
        {
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            mContainer["ResidentActions"].Image.enabled = false;
            m_ToolbarGroup.constraintCount = 1;
        }

        mContainer["FoldToggle"].ToolTip.Refresh();
    }

    /// <summary>
    /// Marks the grid as built and creates one label per cell at the cell's screen position.
    /// </summary>
    private void InitGridUI()
    {
        mGridInited = true;

        GridCellItemList.Clear(true);


        foreach (var pair in mGrid.CellDict)
        {
            BattleGridCell cell = pair.Value;

            var t = GridCellItemList.InstantiateItem();
            t.localPosition = WorldToUIPosition(cell.transform.position);
            TransformContainer container = mContainer[t];
            container["AxialText"].TextMeshProUGUI.text = cell.AxialPos.ToString();
            container["DoubledText"].TextMeshProUGUI.text = mGrid.Axial2DoubledCoord(cell.AxialPos).ToString();
        }
    }

    /// <summary>
    /// Pairs item index with dictionary order, so CellDict must enumerate the same cells in the
    /// same order as when InitGridUI built the items.
    /// </summary>
    private void UpdateGridUI()
    {
        int index = 0;
        foreach (var pair in mGrid.CellDict)
        {
            BattleGridCell cell = pair.Value;

            var t = GridCellItemList.GetItem(index++);
            t.localPosition = WorldToUIPosition(cell.transform.position);
            TransformContainer container = mContainer[t];
            container["AxialText"].TextMeshProUGUI.text = cell.AxialPos.ToString();
            container["DoubledText"].TextMeshProUGUI.text = mGrid.Axial2DoubledCoord(cell.AxialPos).ToString();
        }
    }

    /// <summary>
    /// Returns early for a missing entity, a null character, or a character unknown to
    /// CharacterModel. Otherwise it creates or reuses the billboard and its text container, and
    /// sets the name and team colours. It also handles Battle.AddEntity.
    /// </summary>
    public void InitBillboard(int entityID)
    {
        BattleEntity entity = BattleManager.Instance.GetEntityByID(entityID);
        if (entity == null || entity.Chr == null)
        {
            return;
        }

        if (SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(entity.Chr.ID) == null)
        {
            return;
        }

        TransformContainer billboard = GetBillboard(entity.ID);
        TransformContainer billboardText = GetBillboardText(entity.ID);
        billboard["NameText"].TextMeshProUGUI.text = entity.Chr.GetColorlessName();

        if (entity.Team == (int)BattleTeam.TEAM_PLAYER)
        {
            billboard["NameText"].TextMeshProUGUI.color = NameColorFriend;
            billboard["HPSlider"]["HPImage"].Image.color = HPColorFriend;
        }
        else
        {
            billboard["NameText"].TextMeshProUGUI.color = NameColorEnemy;
            billboard["HPSlider"]["HPImage"].Image.color = HPColorEnemy;
        }
    }

    /// <summary>
    /// Creates the billboard on first request, so any caller with a new ID also creates one.
    /// </summary>
    public TransformContainer GetBillboard(int entityID)
    {
        if (!BillBoardMap.TryGetValue(entityID, out var billboard))
        {
            billboard = mContainer[BillboardItemList.InstantiateItem()];
            BillBoardMap.Add(entityID, billboard);
        }

        return billboard;
    }

    /// <summary>
    /// Creates the floating-text container on first request, in the same way as GetBillboard.
    /// </summary>
    public TransformContainer GetBillboardText(int entityID)
    {
        if (!BillboardTextMap.TryGetValue(entityID, out var text))
        {
            text = mContainer[BillboardTextList.InstantiateItem()];
            BillboardTextMap.Add(entityID, text);
        }

        return text;
    }

    /// <summary>
    /// Renames only billboards that are active.
    /// </summary>
    private void UpdateBillboardName(int chrID)
    {
        var entity = BattleManager.Instance.GetEntityByChrID(chrID);
        if (entity == null)
        {
            return;
        }

        var billboard = GetBillboard(entity.ID);
        if (billboard != null && billboard.Active)
        {
            billboard["NameText"].TextMeshProUGUI.text = entity.Chr.GetColorlessName();
        }
    }

    /// <summary>
    /// Places the billboard and its text container 100 / zoomFactor UI units above the entity.
    /// Example: camera max size 10 and current size 5 give a factor of 0.5 and an offset of 200;
    /// fully zoomed out gives 100. If the entity is gone, the billboard is hidden.
    /// </summary>
    private void UpdateBillboard(int entityID)
    {
        BattleEntity entity = BattleManager.Instance.GetEntityByID(entityID);
        TransformContainer billboard = GetBillboard(entityID);
        TransformContainer billboardText = GetBillboardText(entityID);
        if (entity != null)
        {
            if (billboard.Active)
            {
                if (entity.ShieldValueDirty)
                {
                    // The dirty flag is cleared and the shield recomputed once, before it is
                    // drawn.
                    entity.ShieldValueDirty = false;
                    entity.UpdateShieldValue();
                }

                Vector3 target = BattleManager.Instance.GetTransPostion(entityID);
                Vector3 v2 = WorldToUIPosition(target);
                float zoomFactor = BattleManager.Instance.SceneCamera.orthographicSize / BattleManager.Instance.mRTSCamera.maxSize;
                billboard.rectTransform.anchoredPosition = v2 + new Vector3(0, 100f / zoomFactor, 0f);
                billboardText.rectTransform.anchoredPosition = v2 + new Vector3(0, 100f / zoomFactor, 0f);

                int maxHp = entity.Chr.GetMaxValue(CharacterPropertyType.HP);
                int curHp = entity.Chr.GetCurrentValue(CharacterPropertyType.HP);
                if (entity.DisplayShieldValue == 0)
                {
                    billboard["HPSlider/ShieldImage"].Image.fillAmount = 0;
                    billboard["HPSlider/HPImage"].Image.fillAmount = curHp * 1f / maxHp;
                }
                else
                {
                    if (entity.DisplayShieldValue + curHp < maxHp)
                    {
                        billboard["HPSlider/ShieldImage"].Image.fillAmount = (entity.DisplayShieldValue + curHp) * 1f / maxHp;
                        billboard["HPSlider/HPImage"].Image.fillAmount = curHp * 1f / maxHp;
                    }
                    else
                    {
                        billboard["HPSlider/ShieldImage"].Image.fillAmount = 1;
                        billboard["HPSlider/HPImage"].Image.fillAmount = curHp * 1f / (entity.DisplayShieldValue + curHp);
                    }
                }

                // A speed value of 0-100 maps to a slider value of 0-1.
                billboard["SPSlider"].Slider.value = entity.SpeedValue * 0.01f;
            }
        }
        else
        {
            billboard.Active = false;
        }
    }

    /// <summary>
    /// Hides both the billboard and its text container. The getters create items on demand, so an
    /// unknown ID gets new hidden items.
    /// </summary>
    private void HideBillboard(int entityID)
    {
        TransformContainer billboard = GetBillboard(entityID);
        if (billboard != null)
        {
            billboard.Active = false;
        }

        billboard = GetBillboardText(entityID);
        if (billboard != null)
        {
            billboard.Active = false;
        }
    }

    /// <summary>
    /// Sums per value type and entity until LateUpdate shows the total. Example: 30 then 45 for the
    /// same entity and type in one frame is stored as 75.
    /// </summary>
    private void AddFloatingValue(BattleValueType type, int entityID, int value)
    {
        var floatingValueMap = FloatingValueMaps[(int)type];

        floatingValueMap.TryGetValue(entityID, out int valueTemp);
        floatingValueMap[entityID] = value + valueTemp;
    }

    /// <summary>
    /// Creates the pooled inner dictionary and queue on first use. The item is reparented under the
    /// entity's text container without keeping world position, so its offsets apply relative to the
    /// billboard.
    /// </summary>
    private void AddPendingFloatingText(FloatingTextType textType, int entityID, TransformContainer container)
    {
        if (!PendingFloatingItemMap.TryGetValue((int)textType, out var entityFloatingItemMap))
        {
            entityFloatingItemMap = DictionaryPool<int, Queue<TransformContainer>>.Get();
            PendingFloatingItemMap[(int)textType] = entityFloatingItemMap;
        }

        if (!entityFloatingItemMap.TryGetValue(entityID, out var floatingItemQueue))
        {
            floatingItemQueue = QueuePool<TransformContainer>.Get();
            entityFloatingItemMap[entityID] = floatingItemQueue;
        }

        floatingItemQueue.Enqueue(container);

        var textContainer = GetBillboardText(entityID);
        container.transform.SetParent(textContainer.transform, false);
    }

    /// <summary>
    /// Queues a plain-text item of type Normal for the entity; it appears in LateUpdate's next
    /// eligible batch.
    /// </summary>
    private void ShowNormalText(int entityID, string desc)
    {
        TransformContainer container = mContainer[FloatingTextPool.Get(false)];
        container["Numeric"].Active = false;
        container["Text"].Active = true;
        container["Text"].TextMeshProUGUI.SetText(desc);

        AddPendingFloatingText(FloatingTextType.Normal, entityID, container);
    }

    /// <summary>
    /// Queues a plain-text item of type Beside, placed to the side and lower than Normal text.
    /// </summary>
    private void ShowBesideText(int entityID, string desc)
    {
        TransformContainer container = mContainer[FloatingTextPool.Get(false)];
        container["Numeric"].Active = false;
        container["Text"].Active = true;
        container["Text"].TextMeshProUGUI.SetText(desc);

        AddPendingFloatingText(FloatingTextType.Beside, entityID, container);
    }

    /// <summary>
    /// Resets the content's position and alpha first, since a pooled item may still hold the end
    /// state of an earlier tween. All motion is inserted at time 0 and the fade at 0.6 s for 0.3 s,
    /// so each item finishes 0.9 s after its batch starts. Offsets mirror with the entity's facing.
    /// </summary>
    private void SetFloatingItem(FloatingTextType textType, int index, int entityID, TransformContainer hurtUI)
    {
        hurtUI.Active = true;
        hurtUI["Content"].rectTransform.anchoredPosition = Vector3.zero;
        hurtUI["Content"].CanvasGroup.alpha = 1f;

        BattleEntity entity = BattleManager.Instance.GetEntityByID(entityID);

        Sequence sequence = GetSequence();
        switch (textType)
        {
            case FloatingTextType.ValueLoss:
                if (entity.Forward == EntityForward.Right)
                {
                    // Jump power 20 with one jump over 0.9 s; an entity facing right sends the
                    // number to the left, otherwise to the right.
                    sequence.Insert(0f, hurtUI["Content"].rectTransform.DOLocalJump(new Vector3(-50, -10), 20, 1, 0.9f).SetEase(Ease.OutExpo));
                }
                else
                {
                    sequence.Insert(0f, hurtUI["Content"].rectTransform.DOLocalJump(new Vector3(50, -10), 20, 1, 0.9f).SetEase(Ease.OutExpo));
                }

                break;
            case FloatingTextType.ValueRecovery:
            case FloatingTextType.Normal:
            case FloatingTextType.Beside:
                sequence.Insert(0f, hurtUI["Content"].rectTransform.DOLocalMoveY(30f, 0.9f).SetEase(Ease.OutExpo));
                break;
        }

        sequence.Insert(0.6f, hurtUI["Content"].CanvasGroup.DOFade(0f, 0.3f));

        switch (textType)
        {
            case FloatingTextType.ValueLoss:
                // Value items stack upward 20 units per index from y 30, for example y 30, 50 and
                // 70 for a batch of three.
                hurtUI.rectTransform.anchoredPosition = new Vector3(0, 30 + 20 * index, 0);
                break;

            case FloatingTextType.ValueRecovery:
                hurtUI.rectTransform.anchoredPosition = new Vector3(0, 30 + 20 * index, 0);
                break;

            case FloatingTextType.Normal:
                if (entity.Forward == EntityForward.Right)
                {
                    hurtUI.rectTransform.anchoredPosition = new Vector3(-20, 20 + 20 * index, 0);
                }
                else
                {
                    hurtUI.rectTransform.anchoredPosition = new Vector3(20, 20 + 20 * index, 0);
                }

                break;
            case FloatingTextType.Beside:
                if (entity.Forward == EntityForward.Right)
                {
                    hurtUI.rectTransform.anchoredPosition = new Vector3(-65, -70 + 20 * index, 0);
                }
                else
                {
                    hurtUI.rectTransform.anchoredPosition = new Vector3(65, -70 + 20 * index, 0);
                }

                break;
        }

        // Records the item so the sequence's OnComplete can return it to FloatingTextPool.
        List<Transform> list = sequence.target as List<Transform>;
        list.Add(hurtUI.transform);
    }

    /// <summary>
    /// Passes null as the camera to ScreenPointToLocalPointInRectangle, which RectTransformUtility
    /// treats as a screen-space overlay canvas. The result is a point local to the UI layer's
    /// canvas.
    /// </summary>
    public Vector2 WorldToUIPosition(Vector3 worldPos)
    {
        // 将世界坐标转换到屏幕坐标
        Vector2 localPoint = RectTransformUtility.WorldToScreenPoint(BattleManager.Instance.SceneCamera, worldPos);
        // 将屏幕坐标转换到UI坐标
        RectTransformUtility.ScreenPointToLocalPointInRectangle(UILayer.canvas.transform as RectTransform, localPoint, null, out Vector2 v2);
        return v2;
    }

    /// <summary>
    /// Shows or hides the whole bottom UI in response to the Battle.ActiveBottomUI event.
    /// </summary>
    private void ActiveBottomUI(bool active)
    {
        mContainer["BottomUI"].Active = active;
    }
}
