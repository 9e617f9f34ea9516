/*
 * Drives a mining building panel for the building whose ID Show receives in args[0]. Init runs
 * once: it rents three pooled maps, binds list and text references and builds one ore row per
 * threshold entry, and UnInit returns those maps. Show loads the stope data, fills the owned-area,
 * ore, worker, auto-setting and all-area lists, refreshes the numbers and subscribes to model
 * events, which Hide removes. Selecting an owned area sets mCurAreaID, which the reserve, speed
 * and stock refreshes need. While it is empty, those texts are not rewritten. Update repeats the
 * refresh once a second while the panel is open.
 */
using UnityEngine;
using System.Collections.Generic;
using Custom;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using System;

public class PanelStope : PanelBase
{
    private ItemList mWorkerInfoList;//工作者表
    private ItemList mOreList;//矿石状态表
    [SerializeField]
    DynamicItemList m_AllAreaList;

    /// <summary>
    /// Tab labels and their root transform names, matched by index, handed to PanelBuildingRoot in
    /// Show.
    /// </summary>
    private string[] ContentRootNames = new string[] {"介绍", "采矿", "区域", "记录" };
    private string[] ContentRootTransNames = new string[] { "SummaryRoot","MainRoot", "AreaRoot", "PanelBuildingRecord" };

    private TextMeshProUGUI mReserveText;
    private TextMeshProUGUI mProspectorSpeedText;
    private TextMeshProUGUI mProspectorCountText;
    private TextMeshProUGUI mMinerCountText;
    private Dictionary<string, TextMeshProUGUI> mHarvestTextMap;
    private Dictionary<string, TextMeshProUGUI> OreCountTextMap;
    /// <summary>
    /// Character ID to its worker row, so single-worker events can update or remove one row without
    /// rebuilding the list.
    /// </summary>
    private Dictionary<int, TransformContainer> mWorkerUIMap;
    

    /// <summary>
    /// Last values written to the text; -1 marks nothing shown yet, and UpdatePanelContent rewrites
    /// a text only when its value differs.
    /// </summary>
    private int mLastProspectorCount = -1;
    private int mLastMinerCount = -1;
    private float mLastProspectorSpeed = -1;

    private StopeData mStopeData;

    private ItemList mAreaItemList;
    private Dictionary<string, TransformContainer> mAreaUIMap;
    /// <summary>
    /// Owned area picked by the area toggles; Hide does not clear it, so a previous choice carries
    /// into the next Show.
    /// </summary>
    private string mCurAreaID;
    private float ElapsedTime = 0;
    private int mBuildingID;

    private ItemList mAutoOreOperationList;

    private static class UIs
    {
        public const string AutoOffToggle = "AutoOffToggle";
        public const string AutoOnToggle = "AutoOnToggle";
    }
    private PanelBuildingRecord mBuildingRecord;
    
    public override void Init(params object[] args)
    {
        // These pooled maps live for the panel's lifetime and are returned in UnInit, not Hide.
        OreCountTextMap = DictionaryPool<string, TextMeshProUGUI>.Get();
        mHarvestTextMap = DictionaryPool<string, TextMeshProUGUI>.Get();
        mWorkerUIMap = DictionaryPool<int, TransformContainer>.Get();
        mAutoOreOperationList = mContainer["AutoOreOperationList"].ItemList;
        mAutoOreOperationList.Init();
        mWorkerInfoList = mContainer["WorkerInfoList"].ItemList;
        mWorkerInfoList.Init();
        mOreList = mContainer["OreList"].ItemList;
        mOreList.Init();
        mAreaItemList = mContainer["AreaItemList"].ItemList;
        mAreaItemList.Init();
        mAreaUIMap = new Dictionary<string, TransformContainer>();
        mReserveText = mContainer["Reserve"]["Text"].TextMeshProUGUI;
        mProspectorSpeedText = mContainer["ProspectSpeed"]["Text"].TextMeshProUGUI;
        mProspectorCountText = mContainer["ProspectorCount"]["Text"].TextMeshProUGUI;
        mMinerCountText = mContainer["MinerCount"]["Text"].TextMeshProUGUI;


        // Ore rows are built once here, because only InitOreList fills OreCountTextMap and
        // mHarvestTextMap; Show and area changes just update their text.
        InitOreList();
        SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(11);
        mBuildingRecord = mContainer["PanelBuildingRecord"].GetComponent<PanelBuildingRecord>();
        mBuildingRecord.Init(this);

        mContainer["ChangeAllAreaBtn"].SetButtonOnClick(OnChangeAllAreaBtn);
        // The all-area list calls OnAreaItemUpdate to bind data to a row and OnAreaItemInstantiate
        // when a row object is created.
        m_AllAreaList.Init(DynamicItemList.UIDataType.String, OnAreaItemUpdate);
        m_AllAreaList.onDynamicItemInstantiate += OnAreaItemInstantiate;
    }

    public override void UnInit()
    {
        DictionaryPool<string, TextMeshProUGUI>.Recycle(OreCountTextMap);
        DictionaryPool<string, TextMeshProUGUI>.Recycle(mHarvestTextMap);
        DictionaryPool<int, TransformContainer>.Recycle(mWorkerUIMap);
        mBuildingRecord.UnInit();
    }

    public override void Show(params object[] args)
    {
        // args[0] must be the building ID; RemoveWorkerItem filters on it, while the other
        // building filters use mStopeData.ID.
        mBuildingID = (int)args[0];
        mStopeData = StopeModel.Instance.GetStopeData();
        PanelBuildingRoot buildingRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        buildingRoot.Init(this, mStopeData.ID, ContentRootNames, ContentRootTransNames);

        // Lists are filled before the events are subscribed; UpdatePanelContent only takes effect
        // once an area is selected.
        UpdateAreaList();
        UpdateOreList();
        UpdateWorkerInfoList();
        UpdateAutoConfig();
        UpdatePanelContent();
        UpdatAllAreaList();
        // Each listener added here has a matching RemoveListener in Hide with the same type
        // arguments.
        EventDispatcher.AddListener<int, int>("Stope.UpdateWorkerInfo", OnUpdateWorkerInfo);
        EventDispatcher.AddListener<int>("Stope.InitWorkerItem", InitWorkerItem);
        EventDispatcher.AddListener<int, int>("Stope.RemoveWorkerItem", RemoveWorkerItem);
        EventDispatcher.AddListener<int, int>("UpdateChrDispatch", OnUpdateWorkerInfo);
        EventDispatcher.AddListener<int, string>("Stope.UpdateReserve", OnUpdateReserve);
        EventDispatcher.AddListener<string>("Stope.UpdateAreaItem", UpdateAreaItem);
        EventDispatcher.AddListener<string,string,int>("Stope.UpdateDiscoveredOreInfo", OnUpdateDiscoveredOreInfo);

        mBuildingRecord.Show(mBuildingID);
    }

    public override void Refresh(params object[] args)
    {

    }

    public override void Hide()
    {
        mBuildingRecord.Hide();

        m_AllAreaList.ClearList();
        // Only the map is cleared here; the worker rows themselves are cleared by
        // UpdateWorkerInfoList on the next Show.
        mWorkerUIMap.Clear();

        mStopeData = null;
        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
        EventDispatcher.RemoveListener<int, int>("Stope.UpdateWorkerInfo", OnUpdateWorkerInfo);
        EventDispatcher.RemoveListener<int>("Stope.InitWorkerItem", InitWorkerItem);
        EventDispatcher.RemoveListener<int, int>("Stope.RemoveWorkerItem", RemoveWorkerItem);
        EventDispatcher.RemoveListener<int, int>("UpdateChrDispatch", OnUpdateWorkerInfo);
        EventDispatcher.RemoveListener<int, string>("Stope.UpdateReserve", OnUpdateReserve);
        EventDispatcher.RemoveListener<string>("Stope.UpdateAreaItem", UpdateAreaItem);
        EventDispatcher.RemoveListener<string,string,int>("Stope.UpdateDiscoveredOreInfo", OnUpdateDiscoveredOreInfo);
    }

    /// <summary>
    /// 更新单个工人信息
    /// </summary>
    /// <param name="chrID"></param>
    private void OnUpdateWorkerInfo(int buildingID, int chrID)
    {
        // Handles both Stope.UpdateWorkerInfo and UpdateChrDispatch; events for other buildings
        // are ignored.
        if (mStopeData.ID != buildingID)
            return;
        UpdateWorkerInfo(chrID);    
    }

    private void OnUpdateReserve(int buildingID, string areaID)
    {
        if (mStopeData.ID != buildingID)
            return;
        // The reserve text shows only the selected area, so changes to other areas are dropped.
        if (mCurAreaID != areaID)
            return;
        UpdateReserve();
    }
    private void OnUpdateDiscoveredOreInfo(string areaID, string key, int value)
    {
        if (mCurAreaID != areaID)
            return;
        UpdateDiscoveredOreInfo(key, value);
    }
    private void Update()
    {
        if (isOpen == false)
            return;
        ElapsedTime += Time.deltaTime;
        // The remainder is dropped on reset: if frames sum to 1.03 s, the counter goes back to 0,
        // not 0.03, so refreshes come one second or a little more apart.
        if (ElapsedTime >= 1f)
        {
            ElapsedTime = 0f;
            UpdatePanelContent();
        }
    }

    private void OnChangeAllAreaBtn()
    {
        // Moves every worker listed in WorkerAreaMap to the selected area; nothing happens until
        // an area has been picked.
        if (string.IsNullOrEmpty(mCurAreaID))
            return;

        foreach (var chrAreaPair in mStopeData.WorkerAreaMap)
        {
            StopeModel.Instance.SetChrScheduleArea(chrAreaPair.Key, mCurAreaID);
        }
    }

    /// <summary>
    /// 以下是和界面逻辑相关的部分
    /// </summary>
    private void UpdateWorkerInfoList()
    {
        //清空当前表格
        mWorkerInfoList.Clear();
        // Rows are built from WorkerAreaMap keys; InitWorkerItem skips characters that no longer
        // exist.
        foreach (var chrAreaPair in mStopeData.WorkerAreaMap)
        {
            InitWorkerItem(chrAreaPair.Key);
        }
    }

    /// <summary>
    /// 初始化工人表格
    /// </summary>
    public void InitWorkerItem(int chrID)
    {
        // Also the Stope.InitWorkerItem handler, which carries no building ID, so any existing
        // character raised by that event gets a row.
        if (CharacterModel.Instance.IsChrExists(chrID) == false)
            return;

        Character workerInfo = CharacterModel.Instance.GetChrByID(chrID);
        TransformContainer item = mContainer[mWorkerInfoList.InstantiateItem()];
        mWorkerUIMap[chrID] = item;
        item["Name"].TextMeshProUGUI.text = workerInfo.GetName();

        item["NameBtn"].SetButtonOnClick(() =>
        {
            UIManager.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, chrID, UIAccess.Normal);
        });

        // Assigns this worker to the area selected when the button is clicked, not when the row
        // was built.
        item["ChangeAreaBtn"].SetButtonOnClick(() =>
        {
            if (string.IsNullOrEmpty(mCurAreaID))
                return;

            StopeModel.Instance.SetChrScheduleArea(chrID, mCurAreaID);
        });
        UpdateWorkerInfo(chrID);
    }

    private void RemoveWorkerItem(int buildingID,int chrID)
    {
        if (buildingID != mBuildingID)
            return;
        // The character must have a row in mWorkerUIMap; the dictionary indexer throws
        // KeyNotFoundException otherwise.
        mWorkerInfoList.RemoveItem(mWorkerUIMap[chrID].transform);
        mWorkerUIMap.Remove(chrID);
    }

    private void UpdateWorkerInfo(int chrID)
    {
        // Characters without a row are skipped. The status comes from the dispatch name and the
        // area text from the area the stope data lists for the character.
        if (mWorkerUIMap.TryGetValue(chrID, out var item))
        {
            item["Status"].TextMeshProUGUI.text = StopeModel.Instance.GetDispatchName(mBuildingID, chrID);
            string nextAreaId = mStopeData.GetChrArea(chrID);
            StopeAreaInfo nextAreaInfo = StopeModel.Instance.GetAreaInfo(nextAreaId);
            item["AreaText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(nextAreaInfo.NameID);
        }
    }

    
    private void UpdateReserve()
    {
        //更新储量
        StopeAreaData areaData = StopeModel.Instance.GetAreaData(mCurAreaID);
        int totalReserve = areaData.GetTotalReserve();

        mReserveText.SetText("{0}", totalReserve);
    }

    /// <summary>
    /// Builds one toggle row per owned area and records it in mAreaUIMap by ID, overwriting any row
    /// kept from an earlier Show.
    /// </summary>
    private void UpdateAreaList()
    {

        mAreaItemList.Clear();

        var totalArea = StopeModel.Instance.GetAllAreaMap();
        foreach (var areaPair in totalArea)
        {
            string areaID = areaPair.Key;
            StopeAreaData areaData = areaPair.Value;
            Transform item = mAreaItemList.InstantiateItem();
            TransformContainer container = mContainer[item];
            mAreaUIMap[areaID] = container;

            StopeAreaInfo curAreaInfo = StopeModel.Instance.GetAreaInfo(areaData.ID);
            string nameText = Singleton<LocalizationManager>.Instance.GetText(curAreaInfo.NameID);
            container["AreaText"].TextMeshProUGUI.SetText(nameText);
            container["tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.StopeAreaDetail,areaData.ID, false);

            UpdateAreaItem(areaID);

            container.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    // Only a toggle turning on changes the selection; it then refreshes the
                    // numbers and the ore stock for the new area.
                    mCurAreaID = areaData.ID;
                    UpdatePanelContent();
                    UpdateOreList();
                }
            });
        }
    } 

    /// <summary>
    /// Serves both as the Stope.UpdateAreaItem handler and as the row filler; it does nothing when
    /// the area has no row or no data.
    /// </summary>
    private void UpdateAreaItem(string areaID)
    {
        TransformContainer container = GetAreaUI(areaID);
        StopeAreaData areaData = StopeModel.Instance.GetAreaData(areaID);
        if (container != null && areaData != null)
        {
            int workerAmount = areaData.WorkerMap.Count;
            container["WorkerAmountText"].TextMeshProUGUI.SetText("{0}", workerAmount);

            int oreAmount = areaData.GetTotalReserve();
            container["OreAmountText"].TextMeshProUGUI.SetText("{0}", oreAmount);
            
        }
    }
    /// <summary>
    /// 根据areaID 返回对应的UI引用
    /// </summary>
    /// <param name="areaID"></param>
    /// <returns></returns>
    private TransformContainer GetAreaUI(string areaID)
    {
        mAreaUIMap.TryGetValue(areaID, out var value);
        return value;
    }

    /// <summary>
    /// 更新产品产量速度等数值
    /// </summary>
    private void UpdatePanelContent()
    {
        if (string.IsNullOrEmpty(mCurAreaID))
            return;
        StopeAreaData area = StopeModel.Instance.GetAreaData(mCurAreaID);
        if (area == null)
            return;

        UpdateReserve();

        var workerListMap = StopeModel.Instance.GetWorkerListMap(area);

        //侦探
        var prospectorSpeed = 0;
        // Speed stays 0 when the area has no prospector list or it is empty.
        if (workerListMap.TryGetValue(StopeModel.ProspectID, out var prospectorIDList) && prospectorIDList.Count > 0)
        {
            // Gain per minute times 120, truncated to int: 0.5 per minute shows as 60, and 0.004
            // shows as 0.
            prospectorSpeed = (int)(StopeModel.Instance.GetGainPerMin(StopeModel.ProspectID, prospectorIDList) * 120);
        }
        if (mLastProspectorSpeed != prospectorSpeed)
        {
            mLastProspectorSpeed = prospectorSpeed;
            mProspectorSpeedText.SetText("{0}", prospectorSpeed);
        }

        //侦探数量
        var prospectorCount = area.GetProspectorCount();
        if (prospectorCount != mLastProspectorCount)
        {
            mLastProspectorCount = prospectorCount;
            mProspectorCountText.text = prospectorCount.ToString();
        }

        //矿工数量
        int minerCount = area.GetMinerCount();
        if (minerCount != mLastMinerCount)
        {
            mLastMinerCount = minerCount;
            mMinerCountText.text = minerCount.ToString();
        }

        

        //矿工开采速度
        foreach (var harvestTextPair in mHarvestTextMap)
        {
            if (workerListMap.TryGetValue(harvestTextPair.Key, out var workerIDList))
            {
                var currentSpeed = (int)(StopeModel.Instance.GetGainPerMin(harvestTextPair.Key, workerIDList) * 120);
                harvestTextPair.Value.SetText(Singleton<LocalizationManager>.Instance.GetText("718"), currentSpeed);
            }
            else
            {
                harvestTextPair.Value.SetText(Singleton<LocalizationManager>.Instance.GetText("718"), 0);
            }
        }
    }
    private void InitOreList()
    {
        // Each ThresholdMap key becomes a row; an ore with no item info gets a null name but still
        // gets its count and speed texts.
        foreach (var threshold in StopeModel.Instance.mGameData.ThresholdMap)
        {
            TransformContainer item = mContainer[mOreList.InstantiateItem()];
            ItemModel.Instance.TryGetItemInfo(threshold.Key, out var oreInfo);
            item["Name"].TextMeshProUGUI.text = oreInfo?.GetText("Name");
            OreCountTextMap[threshold.Key] = item["Count"].TextMeshProUGUI;
            mHarvestTextMap.Add(threshold.Key, item["Speed"].TextMeshProUGUI);
        }
    }

    private void UpdateOreList()
    {
        // All counts are zeroed first, so switching to an area that lacks some ore does not keep
        // the previous area's number.
        foreach (var oreTextPair in OreCountTextMap)
        {
            oreTextPair.Value.text = "0";
        }
        if (string.IsNullOrEmpty(mCurAreaID))
            return;

        StopeAreaData areaData = StopeModel.Instance.GetAreaData(mCurAreaID);
        if (areaData == null)
            return;
        
        // Products whose item has no ore row are skipped.
        foreach (var productPair in areaData.ProductMap)
        {
            if (OreCountTextMap.TryGetValue(productPair.Value.ItemID, out var text) == false)
                continue;
            text.SetText("{0}", productPair.Value.Stock);
        }
    }

    /// <summary>
    /// Discovery events overwrite one ore's count for the selected area; unknown keys are ignored.
    /// </summary>
    private void UpdateDiscoveredOreInfo(string key, int value)
    {
        if (OreCountTextMap.TryGetValue(key, out var text) == false)
            return;
        text.SetText("{0}", value);
    }

    /// <summary>
    /// Each handler acts only when its toggle turns on, so AutoSchedule follows whichever of the
    /// pair was chosen.
    /// </summary>
    private void OnAutoOnToggle(bool isOn)
    {
        if (isOn)
        {
            StopeModel.Instance.mUserData.AutoSchedule = true;
        }
    }
    private void OnAutoOffToggle(bool isOn)
    {
        if (isOn)
        {
            StopeModel.Instance.mUserData.AutoSchedule = false;
        }
    }


    private void UpdateAutoConfig()
    {
        // Listeners are removed before isOn is set, so restoring saved state does not write back
        // into user data, and are attached again afterwards. Only the toggle matching AutoSchedule
        // is set on here.
        mContainer[UIs.AutoOnToggle].SetToggleOnValueChanged(null);
        mContainer[UIs.AutoOffToggle].SetToggleOnValueChanged(null);
        if (StopeModel.Instance.mUserData.AutoSchedule)
        {
            mContainer[UIs.AutoOnToggle].Toggle.isOn = true;
        }
        else
        {
            mContainer[UIs.AutoOffToggle].Toggle.isOn = true;
        }
        mContainer[UIs.AutoOnToggle].SetToggleOnValueChanged(OnAutoOnToggle);
        mContainer[UIs.AutoOffToggle].SetToggleOnValueChanged(OnAutoOffToggle);

        mAutoOreOperationList.Clear();
        for (int i = 0; i < StopeModel.Instance.mGameData.OperationList.Length; i++)
        {
            var operationIndex = i;
            string operationID = StopeModel.Instance.mGameData.OperationList[i];
            TransformContainer item = mContainer[mAutoOreOperationList.InstantiateItem()];
            ItemModel.Instance.TryGetItemInfo(operationID, out var operationInfo);
            var text = operationInfo?.ColorlessName;
            item["Text"].TextMeshProUGUI.text = text;

            // Same pattern for each operation: the saved list holds indices into OperationList, so
            // toggle i is on when index i is stored.
            item.SetToggleOnValueChanged(null);
            if (StopeModel.Instance.mUserData.AutoOperationList.Contains(i))
            {
                item.Toggle.isOn = true;
            }
            else
            {
                item.Toggle.isOn = false;
            }

            item.SetToggleOnValueChanged((isOn) =>
            {
                if (isOn)
                {
                    // The Contains check keeps each index at most once; Remove on an absent index
                    // changes nothing.
                    if (!StopeModel.Instance.mUserData.AutoOperationList.Contains(operationIndex))
                    {
                        StopeModel.Instance.mUserData.AutoOperationList.Add(operationIndex);
                    }
                }
                else
                {
                    StopeModel.Instance.mUserData.AutoOperationList.Remove(operationIndex);
                }
            });
        }
    }

    /// <summary>
    /// Lists every configured area, owned or not, sorted by the SellLocationId of its region, then
    /// by area ID with string.CompareTo.
    /// </summary>
    private void UpdatAllAreaList()
    {
        using (ListPool<string>.Block(out var list))
        {
            foreach (var item in StopeModel.Instance.mGameData.AreaInfoMap)
            {
                list.Add(item.Key);
            }
            list.Sort((id1,id2)=> {
            
                var info1 = StopeModel.Instance.GetAreaInfo(id1);
                var info2 = StopeModel.Instance.GetAreaInfo(id2);
                var regionInfo1 = CommonRegionModel.Instance.GetRegionInfo(info1.CommonRegionId);
                var regionInfo2 = CommonRegionModel.Instance.GetRegionInfo(info2.CommonRegionId);
            
                if (regionInfo1.SellLocationId!=regionInfo2.SellLocationId)
                {
                    return regionInfo1.SellLocationId.CompareTo(regionInfo2.SellLocationId);
                }
                return id1.CompareTo(id2);
            });
            m_AllAreaList.SetDataList(list);
            m_AllAreaList.UpdateList();
        }
    }

    /// <summary>
    /// Binds a row to the area ID at this index: "name (map name)", the ore names joined by "、"
    /// with unknown items skipped, and LockFlag shown when the model has no data for the area.
    /// </summary>
    private void OnAreaItemUpdate(Transform transform, int index)
    {
        TransformContainer tc = mContainer[transform];
        m_AllAreaList.TryGetData(index, out string curAreaID);
        StopeAreaInfo areaInfo = StopeModel.Instance.GetAreaInfo(curAreaID);
        CommonRegionInfo regionInfo = CommonRegionModel.Instance.GetRegionInfo(areaInfo.CommonRegionId);
        MapInfo mapInfo = MapModel.Instance.GetMapInfo(regionInfo.SellLocationId);
        tc["Name"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）",areaInfo.GetName(), mapInfo.GetName());
        var sb = Util.GetStringBuilder();
        foreach (var item in areaInfo.OreMap)
        {
            if (!ItemModel.Instance.TryGetItemInfo(item.Key, out var oreItem))
            {
                continue;
            }
            if (sb.Length > 0)
            {
                sb.Append("、");
            }
            sb.Append(oreItem.ColorlessName);
        }
        tc["Product"].TextMeshProUGUI.SetText(sb);
        Util.RecycleStringBuiler(sb);
        tc["LockFlag"].Active = !StopeModel.Instance.IsAreaDataExsist(curAreaID);
    }

    private void OnAreaItemInstantiate(Transform transform)
    {
        TransformContainer tc = mContainer[transform];
        // The ID is looked up from the transform when the tooltip opens, since OnAreaItemUpdate
        // can rebind this row to another area after creation. Without data no panel opens, and the
        // last argument is true when the area has no data.
        Func<PanelBase> createPanelAction = () =>
        {
            if (m_AllAreaList.TryGetData(transform, out string curAreaID) == false)
                return null;

            return UIManager.Instance.OpenUnique(PanelEnum.StopeAreaDetail, curAreaID, !StopeModel.Instance.IsAreaDataExsist(curAreaID));
        };
        tc["Tooltip"].ToolTip.InitFixedPositionPanel(PanelEnum.StopeAreaDetail, createPanelAction);
        
    }
}
