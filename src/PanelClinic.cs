/*
 * Drives the clinic building panel: patients at this building, an injury list for the patient
 * picked by toggle, and per-injury pill settings. Init builds the pill rows once, rents three
 * id-to-row dictionaries and subscribes to clinic events; UnInit undoes all of these. Show records
 * the building id from args[0], rebuilds the patient list and syncs the pill toggles to saved
 * state. Patient rows are keyed by character id, injury rows by injury id and poison rows by
 * poison id, and Update refreshes the selected patient's injury and poison rows once per second.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public class PanelClinic : PanelBase
{
    /// <summary>
    /// Character id of the selected patient, or -1 when none is selected; injury and poison rows
    /// are built only for this patient.
    /// </summary>
    private int mCurPatientID = -1;
    private int mBuildingID = 0;
    /// <summary>
    /// Tab names paired by index with the transform names below; both are passed together to
    /// PanelBuildingRoot.Init.
    /// </summary>
    private string[] ContentRootNames = new string[] { "介绍", "病人", "用药","设施", "记录" };
    private string[] ContentRootTransNames = new string[] { "SummaryRoot", "PatientRoot", "MedicineRoot", "PanelDecoration", "PanelBuildingRecord" };

    public ItemList mPatientItemList;
    public ItemList mInjuryItemList;

    /// <summary>
    /// Pools supplying the pill setting rows: one injury row per pill entry and one medicine toggle
    /// per item in that entry.
    /// </summary>
    public ObjectPool InjuryPool;
    public ObjectPool MedicinePool;

    /// <summary>
    /// Countdown in seconds; starting at 0 makes the first open frame refresh at once, then again
    /// every mUpdateInterval seconds.
    /// </summary>
    private float mTime = 0;
    private float mUpdateInterval = 1f;

    // 病人的UI字典
    private Dictionary<int, TransformContainer> mPatientUIMap;
    // 伤势的UI字典
    private Dictionary<string, TransformContainer> mInjuryUIMap;
    // 毒素的UI字典
    private Dictionary<int, TransformContainer> mPoisonUIMap;
    private PanelDecoration mPanelDecoration;
    private PanelBuildingRecord mBuildingRecord;

    public override void Init(params object[] args)
    {
        mPanelDecoration = mContainer["PanelDecoration"].GetComponent<PanelDecoration>();
        mPanelDecoration.Init(this);

        mBuildingRecord = mContainer["PanelBuildingRecord"].GetComponent<PanelBuildingRecord>();
        mBuildingRecord.Init(this);

        // The three maps are rented here and returned in UnInit; each is cleared together with the
        // item list its rows belong to.
        mPatientUIMap = DictionaryPool<int, TransformContainer>.Get();
        mInjuryUIMap = DictionaryPool<string, TransformContainer>.Get();
        mPoisonUIMap = DictionaryPool<int, TransformContainer>.Get();

        mPatientItemList.Init(null);
        mInjuryItemList.Init(null);

        // Setting rows are built once here; Show only syncs their toggles, so the row layout
        // follows the pill data as it stood at Init.
        InitMedicineSettingList();

        // Listeners live from Init to UnInit, so events can arrive while the panel is hidden; the
        // update handlers filter by building or by selected patient.
        EventDispatcher.AddListener<int>("Clinic.UpdatePatientList", UpdatePatientList);
        EventDispatcher.AddListener<int>("Clinic.UpdatePatient", UpdatePatientItem);
        EventDispatcher.AddListener<int, string>("Clinic.UpdateInjury", UpdateInjuryItem);
        EventDispatcher.AddListener<int, int>("Clinic.UpdatePoison", UpdatePoisonItem);
        EventDispatcher.AddListener<int>("Clinic.RemovePatientItem", RemovePatientItem);
    }

    public override void UnInit()
    {
        mPanelDecoration.UnInit();
        mBuildingRecord.UnInit();

        EventDispatcher.RemoveListener<int>("Clinic.UpdatePatientList", UpdatePatientList);
        EventDispatcher.RemoveListener<int>("Clinic.UpdatePatient", UpdatePatientItem);
        EventDispatcher.RemoveListener<int, string>("Clinic.UpdateInjury", UpdateInjuryItem);
        EventDispatcher.RemoveListener<int, int>("Clinic.UpdatePoison", UpdatePoisonItem);
        EventDispatcher.RemoveListener<int>("Clinic.RemovePatientItem", RemovePatientItem);

        // Maps go back to the pool after the listeners are removed, so no handler writes into a
        // recycled map.
        DictionaryPool<int, TransformContainer>.Recycle(mPatientUIMap);
        DictionaryPool<string, TransformContainer>.Recycle(mInjuryUIMap);
        DictionaryPool<int, TransformContainer>.Recycle(mPoisonUIMap);
    }

    public override void Show(params object[] args)
    {
        // The building id is stored first, because UpdatePatientList ignores any id that differs
        // from it.
        mBuildingID = (int)args[0];

        PanelBuildingRoot panelRoot = mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>();
        panelRoot.Init(this ,mBuildingID, ContentRootNames, ContentRootTransNames);

        mPanelDecoration.Show(args);

        UpdatePatientList(mBuildingID);

        UpdateMedicineSettingList();
        
        mBuildingRecord.Show(mBuildingID);
    }

    public override void Refresh(params object[] args)
    {
    }

    public override void Hide()
    {
        mBuildingRecord.Hide();
        mPanelDecoration.Hide();
        mContainer["PanelBuildingRoot"].GetComponent<PanelBuildingRoot>().UnInit();
    }

    private void Update()
    {
        if (isOpen)
        {
            // Counts down by frame time; at or below zero the timer resets and the selected
            // patient is refreshed.
            mTime -= Time.deltaTime;
            if (mTime <= 0)
            {
                // Reset before the no-selection return, so an idle panel does this check once per
                // interval, not every frame.
                mTime = mUpdateInterval;

                if (mCurPatientID == -1)
                {
                    return;
                }

                var patientChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mCurPatientID);

                // 更新病症
                if(patientChr.InjuryMap != null)
                {
                    // Only rows already in the injury map are redrawn; an injury added after the
                    // list was built has no row, and UpdateInjuryItem skips it.
                    foreach (var pair in patientChr.InjuryMap)
                    {
                        UpdateInjuryItem(mCurPatientID, pair.Key);
                    }
                }

                // 更新毒素
                if (patientChr.PoisonList != null)
                {
                    foreach (int poisonID in patientChr.PoisonList)
                    {
                        UpdatePoisonItem(mCurPatientID, poisonID);
                    }
                }
            }
        }
    }

    // 更新所有病人
    public void UpdatePatientList(int buildingID)
    {
        // Events for other clinics are ignored; a match rebuilds every patient row from scratch.
        if (mBuildingID != buildingID)
        {
            return;
        }

        // 先清空
        mInjuryItemList.Clear(true);
        mPatientItemList.Clear(true);

        // mCurPatientID is kept across the rebuild; the selected patient's row, if it passes
        // UpdatePatientItem's check, re-checks its toggle and refills the injury list.
        mPatientUIMap.Clear();

        var clinicPatientMap = SingletonMonoBehaviour<ClinicModel>.Instance.mUserData.PatientDataMap;
        foreach (var pair in clinicPatientMap)
        {
            var patientData = pair.Value;
            // The patient map holds every clinic's patients; only those recorded at this building
            // get a row.
            if (patientData.BuildingID != buildingID)
            {
                // 当前场所的弟子看诊
                continue;
            }
            // The row is created inactive and registered under the character id before
            // UpdatePatientItem runs, since that method finds it through the map; it is activated
            // only after being filled.
            var tran = mPatientItemList.InstantiateItem(-1, false);
            var cacheContainer = mContainer[tran];
            mPatientUIMap[patientData.ChrID] = cacheContainer;
            UpdatePatientItem(patientData.ChrID);

            cacheContainer.Active = true;
        }
    }

    // 更新单个病人
    private void UpdatePatientItem(int patientID)
    {
        // Filters by the character's scheduled building from SchoolModel, a separate check from
        // the BuildingID used in UpdatePatientList; on a mismatch the row is left untouched.
        var workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(patientID);
        if (workData.ScheduleBuildingID != mBuildingID)
        {
            return;
        }

        TransformContainer cacheTrans;
        if (mPatientUIMap.TryGetValue(patientID, out cacheTrans))
        {
            var treatData = SingletonMonoBehaviour<ClinicModel>.Instance.GetPatientData(patientID);
            var patientChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(treatData.ChrID);
            cacheTrans["PatientNameText"].TextMeshProUGUI.text = patientChr.GetName();
            cacheTrans["DetailBtn"].SetButtonOnClick(() =>
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.CharacterDetailWithList, null, patientID, UIAccess.Normal);
            });

            string statusStr;
            // With no doctor (id below 0), the status is the waiting text if treatment is still
            // needed, otherwise the lying dispatch name; any doctor id of 0 or more shows the
            // being-treated text.
            if (treatData.DoctorID < 0)
            {
                if (patientChr.NeedTreat())
                {
                    statusStr = Singleton<LocalizationManager>.Instance.GetText(ConstText.WaitDoctor);
                }
                else
                {
                    statusStr = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)DispatchType.Lying);
                }
            }
            else
            {
                statusStr = Singleton<LocalizationManager>.Instance.GetText(ConstText.BeTreating);
            }
            cacheTrans["PatientStatusText"].TextMeshProUGUI.text = statusStr;

            // Sets the toggle without firing its handler, so redrawing a row never changes the
            // selection on its own.
            cacheTrans.Toggle.SetIsOnWithoutNotify(mCurPatientID == treatData.ChrID);
            // Turning a row on selects that patient and rebuilds the injury list; the off event is
            // ignored, because the newly selected row does the work.
            cacheTrans.SetToggleOnValueChanged(isOn =>
            {
                if (isOn)
                {
                    mCurPatientID = patientChr.ID;

                    // 更新病症
                    UpdateInjuryList();
                }
            });

            // 点选的病人更新信息
            if (mCurPatientID == treatData.ChrID)
            {
                UpdateInjuryList();
            }
        }
    }

    // 移除病人
    private void RemovePatientItem(int chrID)
    {
        TransformContainer tran;
        if (mPatientUIMap.TryGetValue(chrID, out tran))
        {
            // The selection and the injury rows are cleared only if the removed row was the
            // toggled one.
            if (tran.Toggle.isOn)
            {
                mCurPatientID = -1;
                // 删除正在显示的病人
                mInjuryItemList.Clear(true);
                mInjuryUIMap.Clear();
                mPoisonUIMap.Clear();
            }
            mPatientItemList.RemoveItem(tran.transform, true);
        }
    }

    // 更新病症列表
    private void UpdateInjuryList()
    {
        // 先清空
        mInjuryItemList.Clear(true);
        // Both maps are cleared with the rows, so lookups by injury or poison id can't reach a
        // discarded row.
        mInjuryUIMap.Clear();
        mPoisonUIMap.Clear();

        // Injury rows come first, then poison rows, all in the same item list; each row is put in
        // its map before the item update that fills it.
        var patientChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mCurPatientID);
        // 填充创伤
        if (patientChr.InjuryMap != null)
        {
            foreach (var pair in patientChr.InjuryMap)
            {
                var injuryData = pair.Value;
                var tran = mInjuryItemList.InstantiateItem(-1, true);
                var cacheContainer = mContainer[tran];
                mInjuryUIMap[injuryData.ID] = cacheContainer;
                UpdateInjuryItem(mCurPatientID, injuryData.ID);
            }
        }

        // 填充毒素
        if (patientChr.PoisonList != null)
        {
            foreach (int poisonID in patientChr.PoisonList)
            {
                var tran = mInjuryItemList.InstantiateItem(-1, true);
                var cacheContainer = mContainer[tran];
                mPoisonUIMap[poisonID] = cacheContainer;
                UpdatePoisonItem(mCurPatientID, poisonID);
            }
        }
    }

    // 更新病症
    private void UpdateInjuryItem(int patientID, string injuryID)
    {
        // Updates for anyone but the selected patient are dropped, as are ids with no row in the
        // map.
        if (patientID != mCurPatientID)
        {
            return;
        }

        TransformContainer cacheTrans;
        if (mInjuryUIMap.TryGetValue(injuryID, out cacheTrans))
        {
            var patientChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mCurPatientID);

            var injuryData = patientChr.GetInjuryData(injuryID);
            var injuryInfo = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(injuryData.ID);
            var injuryName = injuryInfo?.GetName();

            cacheTrans["MedicineDetail"].Active = true;
            ToolTip toolTip = cacheTrans["MedicineDetail"].GetComponent<ToolTip>();
            toolTip.InitFixedPositionPanel(PanelEnum.InjuryDetail, patientChr, injuryData);
            // The label is the injury name with its level text in full-width parentheses, so name
            // X with level Y gives X（Y）; missing injury info passes a null name.
            cacheTrans["NameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", injuryName, injuryData.GetLevelText());
        }
    }

    // 更新毒素
    private void UpdatePoisonItem(int patientID, int poisonID)
    {
        if (patientID != mCurPatientID)
        {
            return;
        }

        TransformContainer cacheTrans;
        if (mPoisonUIMap.TryGetValue(poisonID, out cacheTrans))
        {
            // The detail hotspot is shown either way; only a known poison gets a tooltip.
            cacheTrans["MedicineDetail"].Active = true;
            var poisonData = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(poisonID);
            if (poisonData != null)
            {
                var poisonEffect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(poisonData.EffectID);
                ToolTip toolTip = cacheTrans["MedicineDetail"].GetComponent<ToolTip>();
                toolTip.InitFixedPositionPanel(PanelEnum.PoisonDetail, poisonData);

                string poisonName;
                // A poison whose effect can't be found is labelled with the unknown text but still
                // shows its level.
                if (poisonEffect != null)
                {
                    poisonName = poisonEffect.GetText("Name");
                }
                else
                {
                    poisonName = Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
                }

                cacheTrans["NameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.Format("{0}（{1}）", poisonName, poisonData.GetLevelText());
            }
            else
            {
                // With no poison data, the tooltip is uninitialised and the whole label becomes
                // the unknown text.
                ToolTip toolTip = cacheTrans["MedicineDetail"].GetComponent<ToolTip>();
                toolTip.UnInit();
                cacheTrans["NameText"].TextMeshProUGUI.text = Singleton<LocalizationManager>.Instance.GetText(ConstText.Unknown);
            }
        }
    }

    // 初始化药剂设定列表
    private void InitMedicineSettingList()
    {
        // Builds one injury row per pill entry under the settings root, in the map's enumeration
        // order; UpdateMedicineSettingList later finds these rows by the same child position.
        var medicineSettingRoot = mContainer["MedicineSettingRoot"];
        foreach (var pair in SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.SpecificPillListMap)
        {
            var pillData = pair.Value;
            var injuryTrans = mContainer[InjuryPool.Get(true)];
            injuryTrans.transform.SetParent(medicineSettingRoot.transform, false);

            var builder = Custom.Util.GetStringBuilder();
            // Injury names are joined with a bar, so injuries named A and B give A|B; the builder
            // is recycled after use.
            foreach (var injuryID in pillData.InjuryList)
            {
                var injuryInfo = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(injuryID);
                if (builder.Length > 0)
                {
                    builder.Append("|");
                }
                builder.Append(injuryInfo.GetName());
            }
            injuryTrans["Name"].TextMeshProUGUI.text = builder.ToString();
            Custom.Util.RecycleStringBuiler(builder);

            foreach (var itemId in pillData.ItemIdList)
            {
                var medicineTrans = mContainer[MedicinePool.Get(true)];
                medicineTrans.transform.SetParent(injuryTrans["MedicineList"].transform, false);
                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemId, out var itemInfo);
                medicineTrans["Name"].TextMeshProUGUI.text = itemInfo.GetText("Name");
                // The detail panel is opened lazily: the tooltip calls this function, which opens
                // ItemDetail with the captured item info.
                medicineTrans.ToolTip.InitFixedPositionPanel(PanelEnum.ItemDetail, () =>
                 {
                     var itemDetailUIArgs = ItemDetailUIArgs.Get();
                     itemDetailUIArgs.Info = itemInfo;
                     PanelBase tip = SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.ItemDetail, itemDetailUIArgs);
                     return tip;
                 });

                // Enabled pills are stored by key presence: turning on writes true and turning off
                // removes the key, so this toggle never leaves a false entry.
                medicineTrans.SetToggleOnValueChanged(isOn =>
                {
                    if (isOn)
                    {
                        SingletonMonoBehaviour<ClinicModel>.Instance.mUserData.SpecificPillEnableMap[itemId] = true;
                    }
                    else
                    {
                        SingletonMonoBehaviour<ClinicModel>.Instance.mUserData.SpecificPillEnableMap.Remove(itemId);
                    }
                });
            }
        }
    }

    private void UpdateMedicineSettingList()
    {
        // Walks the pill map in the same order as InitMedicineSettingList and takes rows by child
        // index; this works only while the children under the root and under each MedicineList
        // stay in build order.
        int index = 0;
        var medicineSettingRoot = mContainer["MedicineSettingRoot"];
        foreach (var pair in SingletonMonoBehaviour<ClinicModel>.Instance.mGameData.SpecificPillListMap)
        {
            var pillData = pair.Value;
            var injuryTrans = mContainer[medicineSettingRoot.transform.GetChild(index++)];

            int j = 0;
            foreach (var itemId in pillData.ItemIdList)
            {
                var medicineTrans = mContainer[injuryTrans["MedicineList"].transform.GetChild(j++)];
                // Sets the state without notify, so syncing doesn't write back into the enable
                // map.
                medicineTrans.Toggle.SetIsOnWithoutNotify(SingletonMonoBehaviour<ClinicModel>.Instance.mUserData.SpecificPillEnableMap.ContainsKey(itemId));
            }
        }
    }

}
