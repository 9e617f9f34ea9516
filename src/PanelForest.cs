/*
 * Drives the forest building panel. Show takes the building id from its first argument, builds the
 * tabbed content root, and then fills four parts: the auto-dispatch settings, one row per forest
 * worker, the sorted area list and the selected worker's detail block. Worker rows are tracked in
 * a pooled map keyed by character id. The add, update and remove event handlers keep that map in
 * step with the rows, so Show must run before any of them fire; Hide unregisters the handlers and
 * returns the map. The selected character id (-1 for none) is shared by Update, the row toggles
 * and UpdateCurChrInfo. Area changes are written into each character's schedule data by confirm
 * callbacks from the area picker, not into the work data.
 */
using Cysharp.Text;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 林区
/// </summary>
public class PanelForest : PanelBase
{
    private static class UIs
    {
        public const string PanelBuildingRoot = "PanelBuildingRoot";
        public const string WorkerInfoList = "WorkerInfoList";
        public const string Name = "Name";
        public const string DetailBtn = "DetailBtn";
        public const string Text = "Text";
        public const string Status = "Status";
        public const string BackpackText = "BackpackText";
        public const string ReturnBtn = "ReturnBtn";
        public const string Title = "Title";
        public const string Area = "Area";
        public const string AutoOffToggle = "AutoOffToggle";
        public const string AutoOnToggle = "AutoOnToggle";
        public const string AutoAreaItemList = "AutoAreaItemList";
        public const string AutoAreaText = "AutoAreaText";

        public const string AutoFoodText = "AutoFoodText";
        public const string AutoFoodDownBtn = "AutoFoodDownBtn";
        public const string AutoFoodUPBtn = "AutoFoodUPBtn";

        public const string WorkDataRoot = "WorkDataRoot";
        public const string Progress = "Progress";
        public const string WorkType = "WorkType";
        public const string ChangeAreaBtn = "ChangeAreaBtn";
        public const string Backpack = "Backpack";
        public const string NameText = "NameText";
        public const string AmountText = "AmountText";

        public const string AreaItemList = "AreaItemList";
        public const string AreaNameText = "AreaNameText";
        public const string AreaProduct = "AreaProduct";
    }
    private ItemList mWorkerInfoList;
    /// <summary>
    /// 食物列表
    /// </summary>
    private ItemList mFoodItemList;
    /// <summary>
    /// 背包物品列表
    /// </summary>
    private ItemList mBackpackItemList;

    /// <summary>
    /// Assigned from the Unity Inspector. It holds area id strings and builds its rows through
    /// OnAreaItemInstantiate and OnAreaItemUpdate.
    /// </summary>
    [SerializeField] private DynamicItemList m_AreaItemList;

    /// <summary>
    /// 角色id => 角色信息ui
    /// </summary>
    private Dictionary<int, TransformContainer> mWorkerItemUIMap;
    private int mBuildingID;
    private PanelBuildingRecord mBuildingRecord;

    /// <summary>
    /// Tab labels, handed to PanelBuildingRoot.Init together with ContentRootTransNames and kept in
    /// the same order, so each label lines up by position with a content root name.
    /// </summary>
    private string[] ContentRootNames =
   {
        "介绍",
        "采集",
        "区域",
        "记录",
    };
    private string[] ContentRootTransNames =
    {
        "SummaryRoot",
        "MainRoot",
        "AreaRoot",
        "PanelBuildingRecord",
    };

    /// <summary>
    /// One-time setup: initializes the item lists, wires the buttons and initializes the
    /// PanelBuildingRecord component found under the container with this panel. Everything that
    /// depends on a building id is left to Show.
    /// </summary>
    public override void Init(params object[] args)
    {
        mWorkerInfoList = mContainer["WorkerInfoList"].ItemList;
        mWorkerInfoList.Init();
        mContainer["ChangeAllAreaBtn"].SetButtonOnClick(OnChangeAllAreaBtn);
        mContainer["AutoFoodDownBtn"].SetButtonOnClick(OnAutoFoodDownBtn);
        mContainer["AutoFoodUPBtn"].SetButtonOnClick(OnAutoFoodUPBtn);

        mFoodItemList = mContainer["FoodList"].ItemList;
        mFoodItemList.Init();
        mBackpackItemList = mContainer["BackpackList"].ItemList;
        mBackpackItemList.Init();

        // Row callbacks are registered before any data is set. onDynamicItemInstantiate lets each
        // newly created area row get its tooltip hook once.
        m_AreaItemList.Init(DynamicItemList.UIDataType.String, OnAreaItemUpdate);
        m_AreaItemList.onDynamicItemInstantiate += OnAreaItemInstantiate;
        mBuildingRecord = mContainer["PanelBuildingRecord"].GetComponent<PanelBuildingRecord>();
        mBuildingRecord.Init(this);
    }

    public override void UnInit()
    {
        mBuildingRecord.UnInit();
    }

    /// <summary>
    /// args[0] must be the building id boxed as an int, or the cast throws.
    /// </summary>
    public override void Show(params object[] args)
    {
        // Starting with no selection makes UpdateCurChrInfo below blank the detail texts, and
        // makes Update skip its per-frame refresh.
        mCurChrID = -1;
        // The map is taken from a pool and recycled in Hide. InitWorkerItem writes into it, so it
        // must exist before UpdateWorkerInfoList runs.
        mWorkerItemUIMap = DictionaryPool<int, TransformContainer>.Get();
        mBuildingID = (int)args[0];

        TransformContainer mPanelBuildingRoot= mContainer["PanelBuildingRoot"];
        PanelBuildingRoot tPanelBuildingRoot = mPanelBuildingRoot.GetComponent<PanelBuildingRoot>();
        tPanelBuildingRoot.Init(this, mBuildingID, ContentRootNames, ContentRootTransNames);
        UpdateAutoConfig();
        UpdateWorkerInfoList();
        UpdateForestAreaItemList();
        UpdateCurChrInfo();
        // Listeners are added after the initial fill. Hide removes the same four with the same
        // handlers.
        EventDispatcher.AddListener<int>("Forest.UpdateWorkerInfo", UpdateWorkerInfoItem);
        EventDispatcher.AddListener<int>("Forest.AddWorkerInfo", InitWorkerItem);
        EventDispatcher.AddListener<int>("Forest.RemoveWorkerInfo", RemoveWorkerItem);
        EventDispatcher.AddListener("Forest.UpdateAreaList", UpdateForestAreaItemList);

        GuideModel.Instance.TryGuide(10);

        mBuildingRecord.Show(mBuildingID);

        //背包容量
        mContainer["MaxBackpack"].TextMeshProUGUI.SetText("{0}", ForestModel.Instance.GetBackpackCapacity());
    }

    public override void Refresh(params object[] args)
    {
            
    }

    public override void Hide()
    {
        // The four listeners are removed before the worker map goes back to the pool at the end.
        mBuildingRecord.Hide();
        m_AreaItemList.ClearList();
        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
        EventDispatcher.RemoveListener<int>("Forest.UpdateWorkerInfo", UpdateWorkerInfoItem);
        EventDispatcher.RemoveListener<int>("Forest.AddWorkerInfo", InitWorkerItem);
        EventDispatcher.RemoveListener<int>("Forest.RemoveWorkerInfo", RemoveWorkerItem);
        EventDispatcher.RemoveListener("Forest.UpdateAreaList", UpdateForestAreaItemList);
        DictionaryPool<int, TransformContainer>.Recycle(mWorkerItemUIMap);
    }

    private int mCurChrID = -1;
    /// <summary>
    /// Runs every frame while the panel is open and a character with work data is selected, and
    /// refreshes only the progress percentage. The divisor depends on the status: SearchProgress
    /// for Searching, HeadProgress for Head, and otherwise the current forest object's own
    /// Progress.
    /// </summary>
    private void Update()
    {
        if (!isOpen)
            return;
        if (mCurChrID == -1)
            return;
        TransformContainer mWorkDataRoot= mContainer["WorkDataRoot"];
        ForestWorkData workData = ForestModel.Instance.GetWorkData(mCurChrID);
        if (workData == null)
            return;
        int workPer;
        if (workData.WorkStatus == (int)ForestWorkStatus.Searching)
        {
            // The int cast truncates. For example, Progress 50 with SearchProgress 150 gives
            // 5000/150 = 33.3, which is shown as 33%.
            workPer = (int)(workData.Progress * 100f / ForestModel.Instance.mGameData.SearchProgress);
        }
        else if (workData.WorkStatus == (int)ForestWorkStatus.Head)
        {
            workPer = (int)(workData.Progress * 100f / ForestModel.Instance.mGameData.HeadProgress);
        }
        else
        {
            // If the forest object id does not resolve, the percentage falls back to 0 instead of
            // dividing by a missing value.
            ForestObjectInfo objinfo = ForestModel.Instance.GetForestObjectInfo(workData.FrostObjectID);
            if (objinfo != null)
            {
                workPer = (int)(workData.Progress * 100f / objinfo.Progress);
            }
            else
            {
                workPer = 0;
            }
        }
        mWorkDataRoot["Progress"]["Text"].TextMeshProUGUI.SetText("{0}%", workPer);
    }
    /// <summary>
    /// 更新角色列表
    /// </summary>
    private void UpdateWorkerInfoList()
    {
        // Rebuilds every row from the model's work data map by calling InitWorkerItem for each
        // entry. Row order follows the dictionary's enumeration order.
        mWorkerInfoList.Clear();
        Dictionary<int, ForestWorkData> workDataMap = ForestModel.Instance.GetAllWorkDataMap();
        var enumerator = workDataMap.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var workData = enumerator.Current.Value;
            InitWorkerItem(workData.ChrID);
        }
    }
    /// <summary>
    /// 初始化角色条目
    /// </summary>
    public void InitWorkerItem(int chrID)
    {
        // Also the handler for Forest.AddWorkerInfo. It creates a row and records it under the
        // character id, then leaves the work-dependent fields to UpdateWorkerInfoItem. The
        // character from GetChrByID is used without a null check, so the id must name an existing
        // character.
        Character chr = CharacterModel.Instance.GetChrByID(chrID);
        var uiTransform = mWorkerInfoList.InstantiateItem(-1, false);
        TransformContainer workerItemUI = mContainer[uiTransform];
        // The indexer assignment replaces an existing entry for the same id instead of throwing on
        // a duplicate.
        mWorkerItemUIMap[chrID] = workerItemUI;
        workerItemUI["Name"]["Text"].TextMeshProUGUI.text = chr.GetName();
        workerItemUI["DetailBtn"].SetButtonOnClick(() =>
        {
            // chrID is captured by the closure, so each row's detail button opens the panel for
            // its own character.
            UIManager.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, chrID, UIAccess.Normal);
        });
        UpdateWorkerInfoItem(chrID);
    }
    /// <summary>
    /// 移除角色条目
    /// </summary>
    /// <param name="chrID"></param>
    private void RemoveWorkerItem(int chrID)
    {
        // Handler for Forest.RemoveWorkerInfo. An id without a row skips the removal but still
        // clears the selection if it matches.
        TransformContainer itemUI = GetWorkUI(chrID);
        if (itemUI != null)
        {
            mWorkerItemUIMap.Remove(chrID);
            mWorkerInfoList.RemoveItem(itemUI.transform);
        }
        // Removing the selected character resets the selection to -1. UpdateCurChrInfo then blanks
        // the texts and empties the food and backpack lists.
        if (mCurChrID == chrID)
        {
            mCurChrID = -1;
            UpdateCurChrInfo();
        }
    }
    private TransformContainer GetWorkUI(int chrID)
    {
        // TryGetValue leaves itemUI null for ids without a row, and callers treat null as "no
        // row".
        mWorkerItemUIMap.TryGetValue(chrID, out TransformContainer itemUI);
        return itemUI;
    }
    /// <summary>
    /// 更新角色条目内容
    /// </summary>
    private void UpdateWorkerInfoItem(int chrID)
    {
        // Handler for Forest.UpdateWorkerInfo and the last step of InitWorkerItem. Ids without a
        // row are ignored. Without forest work data, the row is only activated and keeps whatever
        // texts it already had.
        TransformContainer itemUI = GetWorkUI(chrID);
        if (itemUI != null)
        {
            //任务
            WorkData WorkData = SchoolModel.Instance.GetWorkData(chrID);
            ForestWorkData workData = ForestModel.Instance.GetWorkData(chrID);
            if (workData != null)
            {
                ForestAreaInfo areaInfo = ForestModel.Instance.GetForestAreaInfo(workData.AreaID);
                itemUI["Area"]["Text"].TextMeshProUGUI.text = areaInfo.GetName();
                itemUI["Status"].TextMeshProUGUI.text = ForestModel.Instance.GetDispatchName(mBuildingID, chrID);
                // The toggle is reset without notification, so refreshing a row does not itself
                // select the character.
                itemUI.Toggle.SetIsOnWithoutNotify(false);
                // Any value change, on or off, selects this character, because isOn is not
                // checked.
                itemUI.SetToggleOnValueChanged((isOn) =>
                {
                    mCurChrID = chrID;
                    UpdateCurChrInfo();
                });
                // Shows the number of backpack entries, not the summed item amounts that the
                // detail block lists.
                itemUI["BackpackText"].TextMeshProUGUI.SetText("{0}", workData.Backpack.Count);
                itemUI["ChangeAreaBtn"].SetButtonOnClick(() =>
                {
                    OnChangeAreaBtnClick(chrID);
                });
                // Keeps the detail block in step when the selected character's data changes.
                if (mCurChrID == chrID)
                {
                    UpdateCurChrInfo();
                }
            }
            itemUI.Active = true;
        }
    }
    /// <summary>
    /// 更新自动配置
    /// </summary>
    private void UpdateAutoConfig()
    {
        // The handlers are cleared before isOn is set and reattached afterwards, so restoring the
        // saved state does not run OnAutoOnToggle or OnAutoOffToggle.
        mContainer["AutoOnToggle"].SetToggleOnValueChanged(null);
        mContainer["AutoOffToggle"].SetToggleOnValueChanged(null);
        if (ForestModel.Instance.mUserData.AutoSchedule)
        {
            mContainer["AutoOnToggle"].Toggle.isOn = true;
        }
        else
        {
            mContainer["AutoOffToggle"].Toggle.isOn = true;
        }
        mContainer["AutoOnToggle"].SetToggleOnValueChanged(OnAutoOnToggle);
        mContainer["AutoOffToggle"].SetToggleOnValueChanged(OnAutoOffToggle);
        mContainer["AutoFoodText"].TextMeshProUGUI.SetText("{0}/{1}", ForestModel.Instance.mUserData.AutoFoodAmount, ForestModel.Instance.GetFoodCapacity());
    }
    /// <summary>
    /// Acts only when this toggle turns on; the off transition is ignored, so only the toggle being
    /// switched on writes AutoSchedule.
    /// </summary>
    private void OnAutoOnToggle(bool isOn)
    {
        if (isOn)
        {
            ForestModel.Instance.mUserData.AutoSchedule = true;
        }
    }
    private void OnAutoOffToggle(bool isOn)
    {
        if (isOn)
        {
            ForestModel.Instance.mUserData.AutoSchedule = false;
        }
    }
    /// <summary>
    /// Increments first, then clamps to the "forest_food_capacity" technology value truncated to an
    /// int. For example, an amount of 5 with a capacity of 5 becomes 6 and then goes back to 5.
    /// </summary>
    private void OnAutoFoodUPBtn()
    {
        ForestModel.Instance.mUserData.AutoFoodAmount += 1;
        int foodCapacity = (int)TechnologyModel.Instance.GetValue("forest_food_capacity");
        if (ForestModel.Instance.mUserData.AutoFoodAmount > foodCapacity)
        {
            ForestModel.Instance.mUserData.AutoFoodAmount = foodCapacity;
        }
        mContainer["AutoFoodText"].TextMeshProUGUI.SetText("{0}/{1}", ForestModel.Instance.mUserData.AutoFoodAmount, ForestModel.Instance.GetFoodCapacity());
    }
    private void OnAutoFoodDownBtn()
    {
        // Decrements, then clamps at zero. For example, 0 becomes -1 and is set back to 0.
        ForestModel.Instance.mUserData.AutoFoodAmount -= 1;
        if (ForestModel.Instance.mUserData.AutoFoodAmount < 0)
        {
            ForestModel.Instance.mUserData.AutoFoodAmount = 0;
        }
        mContainer["AutoFoodText"].TextMeshProUGUI.SetText("{0}/{1}", ForestModel.Instance.mUserData.AutoFoodAmount, ForestModel.Instance.GetFoodCapacity());
    }
    /// <summary>
    /// 更新当前角色信息
    /// </summary>
    private void UpdateCurChrInfo()
    {
        // Rebuilds the detail block for mCurChrID. The food and backpack lists are always emptied
        // first and refilled only when both the character and the work data exist; otherwise the
        // three texts are blanked, which is how a selection of -1 is shown.
        TransformContainer workDataRoot= mContainer["WorkDataRoot"];
        Character chr = CharacterModel.Instance.GetChrByID(mCurChrID);
        ForestWorkData workData = ForestModel.Instance.GetWorkData(mCurChrID);
        mFoodItemList.Clear();
        mBackpackItemList.Clear();
        if (chr != null && workData != null)
        {
            int workTypeTextID = ForestModel.Instance.GetWorkTypeNameTextID(workData.ScheduledWork);
            workDataRoot["WorkType"]["Text"].TextMeshProUGUI.SetText(LocalizationManager.Instance.GetText(workTypeTextID));
            int workPer;
            // The status order here checks Working first, then Searching, and sends every other
            // status to HeadProgress.
            if (workData.WorkStatus == (int)ForestWorkStatus.Working)
            {
                ForestObjectInfo objinfo = ForestModel.Instance.GetForestObjectInfo(workData.FrostObjectID);
                if (objinfo != null)
                {
                    workPer = (int)(workData.Progress * 100f / objinfo.Progress);
                }
                else
                {
                    workPer = 0;
                }
            }
            else if (workData.WorkStatus == (int)ForestWorkStatus.Searching)
            {
                workPer = (int)(workData.Progress * 100f / ForestModel.Instance.mGameData.SearchProgress);
            }
            else
            {
                workPer = (int)(workData.Progress * 100f / ForestModel.Instance.mGameData.HeadProgress);
            }
            workDataRoot["Status"]["Text"].TextMeshProUGUI.text = ForestModel.Instance.GetDispatchName(mBuildingID, chr.ID);
            workDataRoot["Progress"]["Text"].TextMeshProUGUI.SetText("{0}%", workPer);

            //食物
            foreach (int uniqID in workData.FoodList)
            {
                var itemData = ItemModel.Instance.GetItemDataByID(uniqID);
                if (itemData != null)
                {
                    // One row per food entry; ids with no item data are skipped.
                    var uiTransform = mFoodItemList.InstantiateItem(-1, true);
                    TransformContainer itemUI = mContainer[uiTransform];
                    itemUI.TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0} ×{1}", itemData.GetName(), itemData.Amount.ToString());
                }
            }
            //背包
            using (DictionaryPool<string,int>.Block(out var itemAmountMap))
            {
                foreach (int uniqID in workData.Backpack)
                {
                    var itemData = ItemModel.Instance.GetItemDataByID(uniqID);
                    if (itemData != null)
                    {
                        // TryGetValue gives 0 for a new key, so the first entry for an info id
                        // starts from its own amount.
                        itemAmountMap.TryGetValue(itemData.InfoID, out int amount);
                        itemAmountMap[itemData.InfoID] = amount + itemData.Amount;
                    }
                }
                foreach (var kvp in itemAmountMap)
                {
                    // Info ids with no item info get no row.
                    if (ItemModel.Instance.TryGetItemInfo(kvp.Key, out var itemInfo))
                    {
                        var uiTransform = mBackpackItemList.InstantiateItem(-1, true);
                        TransformContainer itemUI = mContainer[uiTransform];
                        itemUI.TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0} ×{1}", itemInfo.GetText("Name"), kvp.Value.ToString());
                    }
                }
            }

        }
        else
        {
            workDataRoot["WorkType"]["Text"].TextMeshProUGUI.text = string.Empty;
            workDataRoot["Status"]["Text"].TextMeshProUGUI.text = string.Empty;
            workDataRoot["Progress"]["Text"].TextMeshProUGUI.text = string.Empty;
        }
    }

    /// <summary>
    /// Opens the area picker. The work data map is read when the picker confirms, not when the
    /// button is clicked. Each worker whose AreaID differs from the chosen id gets that id written
    /// to its schedule's ForestArea; workers already in that area are left alone.
    /// </summary>
    private void OnChangeAllAreaBtn()
    {
        System.Action<string> onConfirm=delegate (string newAreaID)
        {
            Dictionary<int, ForestWorkData> workDataMap = ForestModel.Instance.GetAllWorkDataMap();
            foreach (var kvp in workDataMap)
            {
                if (kvp.Value.AreaID != newAreaID)
                {
                    // The schedule data is used without a null check, so every worker in the map
                    // is expected to have one.
                    ScheduleData scheduleData = ScheduleModel.Instance.GetScheduleData(kvp.Value.ChrID);
                    scheduleData.ForestArea = newAreaID;
                }
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectForest, onConfirm);
    }
    private void OnChangeAreaBtnClick(int chrID)
    {
        // The character and work data are looked up at click time and captured. workData.AreaID is
        // read only when the picker confirms, and a matching id writes nothing.
        Character chr = CharacterModel.Instance.GetChrByID(chrID);
        if (chr == null)
            return;
        ForestWorkData workData = ForestModel.Instance.GetWorkData(chr.ID);
        if (workData == null)
            return;
        System.Action<string> confirmCall = delegate (string newAreaID)
        {
            if (workData.AreaID != newAreaID)
            {
                ScheduleData scheduleData = ScheduleModel.Instance.GetScheduleData(chr.ID);
                scheduleData.ForestArea = newAreaID;
            }
        };
        UIManager.Instance.OpenUnique(PanelEnum.SelectForest, confirmCall);
    }

    /// <summary>
    /// 更新林区列表
    /// </summary>
    private void UpdateForestAreaItemList()
    {
        // Also the handler for Forest.UpdateAreaList. Area ids are ordered first by their region's
        // SellLocationId and then by the id's string comparison. For example, an area whose
        // SellLocationId is 1 comes before one whose SellLocationId is 3, whatever their ids.
        using (ListPool<string>.Block(out var areaIDList))
        {
            Dictionary<string, ForestAreaInfo> map = ForestModel.Instance.GetForestAreaInfoMap();
            foreach (var kvp in map)
            {
                areaIDList.Add(kvp.Key);
            }
            areaIDList.Sort((string id1, string id2) =>
            {
                ForestAreaInfo areaInfo1 = ForestModel.Instance.GetForestAreaInfo(id1);
                ForestAreaInfo areaInfo2 = ForestModel.Instance.GetForestAreaInfo(id2);
                CommonRegionInfo regionInfo1 = CommonRegionModel.Instance.GetRegionInfo(areaInfo1.CommonRegionID);
                CommonRegionInfo regionInfo2 = CommonRegionModel.Instance.GetRegionInfo(areaInfo2.CommonRegionID);
                if (regionInfo1.SellLocationId != regionInfo2.SellLocationId)
                    return regionInfo1.SellLocationId.CompareTo(regionInfo2.SellLocationId);
                return id1.CompareTo(id2);
            });
            // The data is set and UpdateList is called while the pooled list is still held inside
            // the using block.
            m_AreaItemList.SetDataList(areaIDList);
            m_AreaItemList.UpdateList();
        }
    }
    private void OnAreaItemUpdate(Transform transform, int index)
    {
        // Fills one row for the area id at index. The name is shown with the map name of the
        // region's sell location in full-width parentheses, and LockFlag is shown while no area
        // data exists for the id.
        TransformContainer uiTransform = mContainer[transform];
        m_AreaItemList.TryGetData(index, out string areaID);
        ForestAreaInfo areaInfo = ForestModel.Instance.GetForestAreaInfo(areaID);
        var regionInfo = CommonRegionModel.Instance.GetRegionInfo(areaInfo.CommonRegionID);
        var mapInfo = MapModel.Instance.GetMapInfo(regionInfo.SellLocationId);
        uiTransform["Name"].TextMeshProUGUI.text = LocalizationManager.Instance.Format("{0}（{1}）", areaInfo.GetName(), mapInfo.GetName());
        StringBuilder sb =  Custom.Util.GetStringBuilder();
        // ObjectMap is a list of dictionaries, and only their keys are read. An object id that
        // appears in more than one dictionary is listed once per appearance.
        foreach (var map in areaInfo.ObjectMap)
        {
            //舍弃数量
            foreach (var kvp in map)
            {
                ForestObjectInfo objInfo = ForestModel.Instance.GetForestObjectInfo(kvp.Key);
                if (objInfo != null)
                {
                    // The separator goes before every name except the first, giving for example
                    // "A、B、C". Unknown object ids add neither a name nor a separator.
                    if (sb.Length > 0)
                        sb.Append("、");

                    sb.Append(objInfo.GetName());
                }
            }
        }
        uiTransform["Product"].TextMeshProUGUI.SetText(sb);
        // The builder goes back to Custom.Util only after SetText has been given it.
        Custom.Util.RecycleStringBuiler(sb);
        uiTransform["LockFlag"].Active = !ForestModel.Instance.IsAreaDataExsist(areaID);
    }
    /// <summary>
    /// Runs once per created row. The area id is looked up from the row's transform when the
    /// tooltip fires rather than captured now, so it follows whatever data the row holds at that
    /// moment. A row with no data yields null and no panel is opened.
    /// </summary>
    private void OnAreaItemInstantiate(Transform transform)
    {
        TransformContainer itemUI = mContainer[transform];
        System.Func<PanelBase> panelFunc = () =>
        {
            string areaID;
            if (!m_AreaItemList.TryGetData(transform, out areaID))
            {
                return null;
            }
            // Passes the area id and the area-data flag in the order PanelForestAreaDetail.Show
            // reads them.
            return UIManager.Instance.OpenUnique(PanelEnum.ForestAreaDetail, areaID, ForestModel.Instance.IsAreaDataExsist(areaID));
        };
        itemUI["Tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.ForestAreaDetail, panelFunc);
    }
}
