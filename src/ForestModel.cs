/*
 * Runs the forest building's exploration. It keeps the static area and object definitions, the
 * per-save area stock and worker state, and it advances each scheduled worker on every game tick.
 * ScheduleChr sets up a worker and hands it the food that PrepareFood put aside. GameUpdate then
 * moves the worker from Head to Searching to Working and back, filling its backpack with the
 * products of each object it finds. UnScheduleChr or OnDiscipleQuitSchool ends the work and clears
 * the entry, and OnSeasonChanged restocks area objects at season 0. mUserData must be loaded
 * before any worker or area method is called.
 */
using Custom;
using Custom.Distribution;
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class ForestModel : ModelBase<ForestModel>, IBuildingModel, IModel
{
    #region 字段

    /// <summary>
    /// Log sink handed in by InitModel; used to report load failures and missing work types.
    /// </summary>
    private ILogService mLogService;

    #region 静态数据

    /// <summary>
    /// Static area definitions keyed by ID. They are filled from the packed bundle in
    /// LoadAllInfoFromApplicationPath, or one at a time by GetForestAreaInfo on a cache miss.
    /// </summary>
    private Dictionary<string, ForestAreaInfo> m_ForestAreaInfoMap = new Dictionary<string, ForestAreaInfo>();
    #region 用户数据

    /// <summary>
    /// Save data: area stock, worker state keyed by character ID, pending food item IDs and
    /// auto-food settings. LoadUserData replaces it and UnloadUserData sets it to null.
    /// </summary>
    public ForestUserData mUserData;
    #region 游戏数据

    /// <summary>
    /// Tuning values such as progress thresholds, refresh rates and the ID lookup maps; loaded in
    /// LoadGameData.
    /// </summary>
    public ForestGameData mGameData;

    /// <summary>
    /// Static object definitions keyed by ID, cached the same way as m_ForestAreaInfoMap.
    /// </summary>
    public Dictionary<string, ForestObjectInfo> mForestObjectInfoMap = new Dictionary<string, ForestObjectInfo>();

    /// <summary>
    /// Character IDs whose backpack filled during the current GameUpdate. It is cleared at the
    /// start of each tick and processed only after the WorkDataMap loop, because UnScheduleChr
    /// removes map entries.
    /// </summary>
    private List<int> mNeedRemoveChrList = new List<int>();

    #endregion

    #region 生命周期

    #endregion

    #region Mod

    #endregion

    #region 工具

    #endregion

    #region 取得静态数据

    #endregion

    #region 工作

    #endregion

    #region 初始化

    #endregion

    #region 游戏数据

    #endregion

    #endregion

    #endregion

    #endregion

    #region 内部类

    /// <summary>
    /// Relative directories of the static data; each definition lives in a subfolder named by its
    /// ID.
    /// </summary>
    private static class Consts
    {
        public const string ForestAreaInfoDir = "Forest/ForestAreaInfo/";

        public const string ForestObjectInfoDir = "Forest/ForestObjectInfo/";
    }

    #endregion

    #region IModel接口

    #region 编辑器工具

    #endregion

    /// <summary>
    /// Moves up to AutoFoodAmount units of food out of the vault into the pending list that the
    /// next ScheduleChr hands to a worker. Each chosen stack is cloned with the amount taken, and
    /// that amount is consumed from the vault. For example, with AutoFoodAmount 5 and stacks of 3
    /// and 4, it takes 3, then min(4, 2) = 2, and stops.
    /// </summary>
    public void PrepareFood(Character character)
    {
        // Zero turns auto-food off, so nothing leaves the vault.
        if (mUserData.AutoFoodAmount == 0)
        {
            return;
        }
        using (ListPool<ItemData>.Block(out var foodList))
        {
            // 先获取所有可用于缺食的食物
            character.ChooseFoods(InventoryType.Vault, foodList);

            int foodAmount = 0;
            foreach (var itemData in foodList)
            {
                // Caps this stack at what is still missing, so the total never exceeds
                // AutoFoodAmount.
                int amount = Mathf.Min(itemData.Amount, mUserData.AutoFoodAmount - foodAmount);
                ItemData foodData = SingletonMonoBehaviour<ItemModel>.Instance.CloneItemData(itemData, false);
                foodData.Amount = amount;
                // Only the clone's ID is kept; CancelPrepare and ScheduleChr look the item up by
                // it later.
                mUserData.mPrepareFoodList.Add(foodData.ID);
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Vault, itemData.ID, amount, MsgShowType.None);
                foodAmount += amount;
                if (foodAmount >= mUserData.AutoFoodAmount)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Reads the food capacity from the technology model; LoadUserData uses the same value as the
    /// default AutoFoodAmount.
    /// </summary>
    public int GetFoodCapacity()
    {
        int capacity = (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("forest_food_capacity");
        return capacity;
    }

    /// <summary>
    /// Backpack limit from the technology model; GameUpdate compares the backpack item count
    /// against it while harvesting.
    /// </summary>
    public int GetBackpackCapacity()
    {
        int capacity = (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("forest_backpack_capacity");
        return capacity;
    }

    /// <summary>
    /// Returns every pending food item to the vault with its full amount and empties the pending
    /// list, undoing PrepareFood before any worker takes the food.
    /// </summary>
    public void CancelPrepare()
    {
        for (int i = 0; i < mUserData.mPrepareFoodList.Count; i++)
        {
            int itemID = mUserData.mPrepareFoodList[i];
            ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);            
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, itemData, itemData.Amount, MsgShowType.None);
        }
        mUserData.mPrepareFoodList.Clear();
    }

    /// <summary>
    /// Maps a dispatch type to the forest work type, which serves as the index into an area's
    /// object lists; returns -1 when the dispatch type has no entry.
    /// </summary>
    public int GetForestWorkTypeByDispatch(int dispatchType)
    {
        if (mGameData.DispatchWorkTypeMap.TryGetValue(dispatchType, out var workType))
        {
            return workType;
        }
        return -1;
    }

    public int GetForestBuildingID()
    {
        return mUserData.BuildingID;
    }

    /// <summary>
    /// Returns the first item in the worker's food list, or null when the character has no work
    /// data or no food left.
    /// </summary>
    public ItemData SelectFood(int chrID)
    {
        var workData = GetWorkData(chrID);
        if (workData != null)
        {
            if (workData.FoodList.Count > 0)
            {
                return SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(workData.FoodList[0]);
            }
        }
        return null;
    }

    /// <summary>
    /// Eats one unit from the given stack. Above one unit the amount simply drops; at one unit the
    /// stack is removed from the food list and deleted. Nothing happens if the character has no
    /// work data.
    /// </summary>
    public void ConsumeFood(int chrID, ItemData itemData)
    {
        var workData = GetWorkData(chrID);
        if (workData != null)
        {
            int leftAmount = itemData.Amount;
            leftAmount--;
            if (leftAmount > 0)
            {
                itemData.Amount = leftAmount;
            }
            else
            {
                workData.FoodList.Remove(itemData.ID);
                SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemData, ItemStorageType.None);
            }
            // Lets the worker panel refresh its food display.
            EventDispatcher.Broadcast("Forest.UpdateWorkerInfo", chrID);
        }
    }

    /// <summary>
    /// Remembers the forest building's ID; harvest records and building update broadcasts use it.
    /// </summary>
    public void AddBuilding(int buildingID)
    {
        mUserData.BuildingID = buildingID;
    }

    public void AddGameBuilding(int buildingID)
    {
    }

    public void OnBuildingDestroyed(int buildingID)
    {
    }

    /// <summary>
    /// Returns a new empty list whatever the building ID.
    /// </summary>
    public List<int> GetChrList(int buildingID)
    {
        var chrIDList = new List<int>();
        return chrIDList;
    }

    /// <summary>
    /// Drops a leaving character's work entry. Outside the Head status, the backpack and food items
    /// are deleted rather than returned to the vault as UnScheduleChr does. In Head status they are
    /// left as they are.
    /// </summary>
    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        if (mUserData.WorkDataMap.TryGetValue(chrID, out var workData))
        {
            if (workData.WorkStatus != (int)ForestWorkStatus.Head)
            {
                foreach (int itemID in workData.Backpack)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemID, ItemStorageType.None);
                }
                foreach (int itemID in workData.FoodList)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemID, ItemStorageType.None);
                }
            }
            mUserData.WorkDataMap.Remove(chrID);
            SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
            EventDispatcher.Broadcast("Forest.RemoveWorkerInfo", chrID);
            // Building type 15 is the same key this model registers under in InitModel.
            var buildingID = SingletonMonoBehaviour<BuildingModel>.Instance.GetFinishedBuildingID(15);
            EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
        }
    }

    /// <summary>
    /// Ends a worker's forest job. Backpack and food items go back to the vault, the lists are
    /// emptied, and the entry is returned to the pool and removed. The lists are cleared before
    /// GenericPool.Recycle because ScheduleChr only replaces them when they are null, so a reused
    /// entry must start empty. The character is unscheduled and the UI notified even if it had no
    /// work entry.
    /// </summary>
    public void UnScheduleChr(int chrID)
    {
        if (mUserData.WorkDataMap.TryGetValue(chrID, out var workData))
        {
            foreach (int backpackItemDataID in workData.Backpack)
            {
                ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(backpackItemDataID);
                // Items that no longer exist are skipped and the loop continues.
                if (itemData != null)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, itemData, itemData.Amount, MsgShowType.None);
                }
            }
            workData.Backpack.Clear();
            foreach (int foodItemDataID in workData.FoodList)
            {
                ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(foodItemDataID);
                if (itemData != null)
                {
                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, itemData, itemData.Amount, MsgShowType.None);
                }
            }
            workData.FoodList.Clear();
            GenericPool<ForestWorkData>.Recycle(workData);
            mUserData.WorkDataMap.Remove(chrID);
        }
        SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
        EventDispatcher.Broadcast("Building.UpdateBuildingItem", mUserData.BuildingID);
        EventDispatcher.Broadcast("Forest.RemoveWorkerInfo", chrID);
    }

    /// <summary>
    /// Builds the worker's label. An exploring worker in Working status gets the localized work
    /// name plus the object's name. Other explore statuses get the status name, and non-explore
    /// dispatches get the character model's dispatch name. The result stays empty when the
    /// character has no forest work data or the object is unknown.
    /// </summary>
    public string GetDispatchName(int buildingID, int chrID)
    {
        string dispatchName = string.Empty;
        WorkData workInfo = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        var workData = GetWorkData(chrID);
        if (workData != null)
        {
            if (SingletonMonoBehaviour<ScheduleModel>.Instance.IsScheduleExplore(workInfo.Dispatch))
            {
                if (workData.WorkStatus == (int)ForestWorkStatus.Working)
                {
                    // 正在探索
                    var forestObjInfo = GetForestObjectInfo(workData.FrostObjectID);
                    if (forestObjInfo != null)
                    {
                        dispatchName = Singleton<LocalizationManager>.Instance.GetText(forestObjInfo.WorkNameID);
                        dispatchName = dispatchName + " " + forestObjInfo.GetName();
                    }
                }
                else
                {
                    // 正在搬运或者正在开始探索
                    int statusNameTextID = GetWorkStatusNameTextID(workData.WorkStatus);
                    dispatchName = Singleton<LocalizationManager>.Instance.GetText(statusNameTextID);
                }
            }
            else
            {
                dispatchName = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workInfo.Dispatch);
            }
        }
        return dispatchName;
    }

    /// <summary>
    /// Both this and IsWorking ignore buildingID and count every worker entry in the save.
    /// </summary>
    public int GetChrCount(int buildingID)
    {
        return mUserData.WorkDataMap.Count;
    }

    public bool IsWorking(int buildingID)
    {
        return mUserData.WorkDataMap.Count > 0;
    }

    #region 主循环

    #region 接受消息

    #region IModel接口

    /// <summary>
    /// Registers under building type 15 and subscribes GameUpdate and OnSeasonChanged, so ticks
    /// reach this model only after init.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Forest";
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel(15, Instance);
        EventDispatcher.AddListener("GameUpdate", GameUpdate);
        EventDispatcher.AddListener("Time.OnSeasonChanged", OnSeasonChanged);
    }

    void IModel.LoadGameData()
    {
        // On failure only an error is logged and mGameData is left as TryGetGameData returned it.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Forest, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
        LoadAllInfoFromApplicationPath();
    }

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// Editor packing: writes each static map together with a text map of language data per ID, the
    /// layout LoadAllInfoFromApplicationPath reads back.
    /// </summary>
    public override void PackGameData()
    {
        BuildPackData<ForestAreaInfo> packData = new BuildPackData<ForestAreaInfo>
        {
            DataMap = m_ForestAreaInfoMap,
            TextMap = new Dictionary<string, LanguageData>()
        };

        foreach (var kvp in m_ForestAreaInfoMap)
        {
            packData.TextMap.Add(kvp.Key, kvp.Value.GetLanguageData());
        }

        JsonMapper.ToJson(
            SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("ForestAreaInfo"),
            packData,
            true,
            false);

        BuildPackData<ForestObjectInfo> forestObjInfoPackData = new BuildPackData<ForestObjectInfo>
        {
            DataMap = mForestObjectInfoMap,
            TextMap = new Dictionary<string, LanguageData>()
        };
        foreach (var kvp in mForestObjectInfoMap)
        {
            forestObjInfoPackData.TextMap.Add(kvp.Key, kvp.Value.GetLanguageData());
        }
        JsonMapper.ToJson(
            SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("ForestObjectInfo"),
            forestObjInfoPackData,
            true,
            false);
    }

    #region 用户数据

    /// <summary>
    /// Loads the save at path. With no path, or a failed load, it starts fresh with auto scheduling
    /// on and AutoFoodAmount equal to the current food capacity.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<ForestUserData>(
                mName, DataType.User, path);
            if(mUserData == null)
            {
                mUserData = new ForestUserData
                {
                    AreaDataMap = new Dictionary<string, ForestAreaData>(),
                    WorkDataMap = new Dictionary<int, ForestWorkData>(),
                    mPrepareFoodList = new List<int>(),
                    AutoSchedule = true,
                    AutoFoodAmount = (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("forest_food_capacity"),
                };
            }
        }
        else
        {
            mUserData = new ForestUserData
            {
                AreaDataMap = new Dictionary<string, ForestAreaData>(),
                WorkDataMap = new Dictionary<int, ForestWorkData>(),
                mPrepareFoodList = new List<int>(),
                AutoSchedule = true,
                AutoFoodAmount = (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("forest_food_capacity"),
            };
        }
    }

    void IModel.AfterLoadUserData()
    {
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData,
            DataType.User, path);
    }


    /// <summary>
    /// Saves the game data, then writes every area and object definition to its own file along with
    /// its language data.
    /// </summary>
    public void SaveByEditor()
    {
        SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.Forest);

        // 静态数据
        foreach (var item in m_ForestAreaInfoMap.Values)
        {
            SaveForestAreaInfo(item.ID);
        }

        foreach (var item in mForestObjectInfoMap.Values)
        {
            SaveForestObjectInfo(item.ID);
        }
    }

    #endregion

    #endregion

    #region 存档数据类相关

    #region 区域

    public bool IsAreaDataExsist(string id)
    {
        return mUserData.AreaDataMap.ContainsKey(id);
    }

    /// <summary>
    /// Returns null when the area has not been added yet.
    /// </summary>
    public ForestAreaData GetAreaData(string areaID)
    {
        mUserData.AreaDataMap.TryGetValue(areaID, out var areaData);
        return areaData;
    }

    public Dictionary<string, ForestAreaData> GetAllAreaDataMap()
    {
        return mUserData.AreaDataMap;
    }

    #endregion

    #endregion

    #region ForestAreaInfo相关

    /// <summary>
    /// Returns the cached area definition, loading it from its own file on a cache miss; null if no
    /// file loads.
    /// </summary>
    public ForestAreaInfo GetForestAreaInfo(string forestAreaInfoID)
    {
        if (!m_ForestAreaInfoMap.TryGetValue(forestAreaInfoID, out ForestAreaInfo forestAreaInfo))
        {
            forestAreaInfo = LoadForestAreaInfo(forestAreaInfoID);
        }
        return forestAreaInfo;
    }

    /// <summary>
    /// Reads one definition from Dir + ID + '/' + ID, for example
    /// "Forest/ForestAreaInfo/ForestArea0/ForestArea0", attaches its language data and caches it.
    /// The ID must not be cached yet, since Dictionary.Add throws on a duplicate key.
    /// </summary>
    public ForestAreaInfo LoadForestAreaInfo(string forestAreaInfoID)
    {
        string relativePath = Consts.ForestAreaInfoDir + forestAreaInfoID + '/' + forestAreaInfoID;
        ForestAreaInfo forestAreaInfo = Singleton<DataManager>.Instance.Load<ForestAreaInfo>(
            relativePath, DataType.Game);
        if (forestAreaInfo != null)
        {
            LanguageData languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData(
                (int)LocalizationType.ForestArea, forestAreaInfoID, DataType.Game);
            forestAreaInfo.SetLanguageData(languageData);
            m_ForestAreaInfoMap.Add(forestAreaInfoID, forestAreaInfo);
        }
        return forestAreaInfo;
    }

    /// <summary>
    /// Drops the cache entry and deletes the definition's directory.
    /// </summary>
    public void RemoveForestAreaInfo(string forestAreaInfoID)
    {
        m_ForestAreaInfoMap.Remove(forestAreaInfoID);
        Singleton<DataManager>.Instance.DeleteDir(Consts.ForestAreaInfoDir + forestAreaInfoID, DataType.Game);
    }

    /// <summary>
    /// Loads both packed bundles, tags each entry's text with its localization type, and replaces
    /// the caches wholesale. If the area bundle fails to load, the object bundle is not read
    /// either.
    /// </summary>
    private void LoadAllInfoFromApplicationPath()
    {
        // 先加载区域信息
        BuildPackData<ForestAreaInfo> buildPackData = Singleton<DataManager>.Instance.Load<BuildPackData<ForestAreaInfo>>(
            Consts.ForestAreaInfoDir + "ForestAreaInfo", DataType.Game);
        if (buildPackData == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
            return;
        }
        m_ForestAreaInfoMap = buildPackData.DataMap;
        foreach (var kvp in m_ForestAreaInfoMap)
        {
            if (buildPackData.TextMap.TryGetValue(kvp.Key, out LanguageData languageData))
            {
                languageData.Type = (int)LocalizationType.ForestArea;
                kvp.Value.SetLanguageData(languageData);
            }
        }
        // The text now sits on each entry, so the bundle's copy is dropped.
        buildPackData.TextMap = null;

        // 再加载物品信息
        BuildPackData<ForestObjectInfo> forestObjInfoBuildPackData = Singleton<DataManager>.Instance.Load<BuildPackData<ForestObjectInfo>>(
            Consts.ForestObjectInfoDir + "ForestObjectInfo", DataType.Game);
        if (forestObjInfoBuildPackData == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
            return;
        }

        mForestObjectInfoMap = forestObjInfoBuildPackData.DataMap;
        foreach (var kvp in mForestObjectInfoMap)
        {
            if (forestObjInfoBuildPackData.TextMap.TryGetValue(kvp.Key, out LanguageData languageData))
            {
                languageData.Type = (int)LocalizationType.ForestObject;
                kvp.Value.SetLanguageData(languageData);
            }
        }
        forestObjInfoBuildPackData.TextMap = null;          
    }

    /// <summary>
    /// Writes the cached definition and its language data; does nothing for an uncached ID.
    /// </summary>
    public void SaveForestAreaInfo(string forestAreaInfoID)
    {
        if (m_ForestAreaInfoMap.TryGetValue(forestAreaInfoID, out ForestAreaInfo forestAreaInfo))
        {
            string relativePath = Consts.ForestAreaInfoDir + forestAreaInfoID + '/' + forestAreaInfoID;
            Singleton<DataManager>.Instance.Save(relativePath, forestAreaInfo, DataType.Game);
            Singleton<LocalizationManager>.Instance.SaveLanguageData(
                (int)LocalizationType.ForestArea, forestAreaInfoID, forestAreaInfo.GetLanguageData());
        }
    }

    /// <summary>
    /// Loads every area definition that has a subdirectory. Each call adds to the cache, so none of
    /// these IDs may be cached already.
    /// </summary>
    public void LoadAllForestAreaInfos()
    {
        var dirNameList = new List<string>();
        Singleton<DataManager>.Instance.GetAllDirName(ref dirNameList, Consts.ForestAreaInfoDir, DataType.Game);
        for (int i = 0; i < dirNameList.Count; i++)
        {
            string dirName = dirNameList[i];
            LoadForestAreaInfo(dirName);
        }
    }

    #endregion

    #region ForestObjectInfo相关

    /// <summary>
    /// Null or empty IDs, such as the empty string GetRandomObject returns on failure, give null
    /// without touching disk.
    /// </summary>
    public ForestObjectInfo GetForestObjectInfo(string forestObjInfoID)
    {
        if (string.IsNullOrEmpty(forestObjInfoID))
        {
            return null;
        }
        if (!mForestObjectInfoMap.TryGetValue(forestObjInfoID, out ForestObjectInfo forestObjectInfo))
        {
            forestObjectInfo = LoadForestObjectInfo(forestObjInfoID);
        }
        return forestObjectInfo;
    }

    /// <summary>
    /// Same path layout and caching rule as LoadForestAreaInfo.
    /// </summary>
    public ForestObjectInfo LoadForestObjectInfo(string forestObjInfoID)
    {
        string relativePath = Consts.ForestObjectInfoDir + forestObjInfoID + '/' + forestObjInfoID;
        ForestObjectInfo forestObjectInfo = Singleton<DataManager>.Instance.Load<ForestObjectInfo>(
            relativePath, DataType.Game);
        if (forestObjectInfo != null)
        {
            LanguageData languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData(
                (int)LocalizationType.ForestObject, forestObjInfoID, DataType.Game);
            forestObjectInfo.SetLanguageData(languageData);
            mForestObjectInfoMap.Add(forestObjInfoID, forestObjectInfo);
        }
        return forestObjectInfo;
    }

    public void RemoveForestObjectInfo(string forestObjectInfoID)
    {
        mForestObjectInfoMap.Remove(forestObjectInfoID);
        Singleton<DataManager>.Instance.DeleteDir(Consts.ForestObjectInfoDir + forestObjectInfoID, DataType.Game);
    }


    public void SaveForestObjectInfo(string forestObjectInfoID)
    {
        if (mForestObjectInfoMap.TryGetValue(forestObjectInfoID, out ForestObjectInfo forestObjectInfo))
        {
            string relativePath = Consts.ForestObjectInfoDir + forestObjectInfoID + '/' + forestObjectInfoID;
            Singleton<DataManager>.Instance.Save(relativePath, forestObjectInfo, DataType.Game);
            Singleton<LocalizationManager>.Instance.SaveLanguageData(
                (int)LocalizationType.ForestObject, forestObjectInfoID, forestObjectInfo.GetLanguageData());
        }
    }

    /// <summary>
    /// Same as LoadAllForestAreaInfos, for object definitions.
    /// </summary>
    public void LoadAllForestObjectInfos()
    {
        var dirNameList = new List<string>();
        Singleton<DataManager>.Instance.GetAllDirName(ref dirNameList, Consts.ForestObjectInfoDir, DataType.Game);
        for (int i = 0; i < dirNameList.Count; i++)
        {
            string dirName = dirNameList[i];
            LoadForestObjectInfo(dirName);
        }
    }

    #endregion

    #region 内部方法

    #region 取得静态数据

    /// <summary>
    /// These return the live dictionaries, so callers' edits change the cache.
    /// </summary>
    public Dictionary<string, ForestAreaInfo> GetForestAreaInfoMap()
    {
        return m_ForestAreaInfoMap;
    }

    public Dictionary<string, ForestObjectInfo> GetAllForestObjectInfoMap()
    {
        return mForestObjectInfoMap;
    }

    #endregion

    #region 取得游戏数据

    #endregion

    #endregion

    #region 工作

    /// <summary>
    /// Null when the character has no forest work entry.
    /// </summary>
    public ForestWorkData GetWorkData(int chrID)
    {
        mUserData.WorkDataMap.TryGetValue(chrID, out ForestWorkData forestWorkData);
        return forestWorkData;
    }

    public Dictionary<int, ForestWorkData> GetAllWorkDataMap()
    {
        return mUserData.WorkDataMap;
    }

    /// <summary>
    /// Per-tick worker update. Progress grows by DeltaGameTime times the character's work speed,
    /// and workInfo.Progress receives the fraction done. With a threshold of 10, a delta of 0.5 and
    /// a speed of 2, a stage takes 10 ticks. Head leads to Searching, Searching picks a random
    /// object and moves to Working, and Working harvests and then returns to Searching, or queues
    /// the character for removal once the backpack is full.
    /// </summary>
    private void GameUpdate()
    {
        mNeedRemoveChrList.Clear();
        using (var recycleHandle = ListPool<int>.Block(out var recycleList))
        {
            foreach (var kvp in mUserData.WorkDataMap)
            {
                var workData = kvp.Value;
                var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(workData.ChrID);
                // Missing characters are removed after the loop, because the dictionary cannot
                // change while it is being enumerated.
                if (chr == null)
                {
                    recycleList.Add(kvp.Key);
                    continue;
                }
                WorkData workInfo = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chr.ID);
                // Workers currently dispatched to anything other than exploring are left unchanged
                // this tick.
                if (!SingletonMonoBehaviour<ScheduleModel>.Instance.IsScheduleExplore(workInfo.Dispatch))
                {
                    continue;
                }
                if (workData.WorkStatus == (int)ForestWorkStatus.Searching)
                {
                    workData.Progress += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime * chr.GetWorkSpeed(DispatchType.Explore);
                    workInfo.Progress = workData.Progress / mGameData.SearchProgress;
                    if (workData.Progress >= mGameData.SearchProgress)
                    {
                        var objID = GetRandomObject(workData.AreaID, workData.ScheduledWork);
                        workData.WorkStatus = (int)ForestWorkStatus.Working;
                        // The pick may be an empty string; the Working branch then finds no object
                        // and sends the worker back to Searching.
                        workData.FrostObjectID = objID;
                        EventDispatcher.Broadcast("Forest.UpdateWorkerInfo", chr.ID);
                        workData.Progress = 0;
                        EventDispatcher.Broadcast("Character.UpdateDispatch", chr.ID);
                    }
                }
                else if (workData.WorkStatus == (int)ForestWorkStatus.Head)
                {
                    workData.Progress += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime * chr.GetWorkSpeed(DispatchType.Explore);
                    workInfo.Progress = workData.Progress / mGameData.HeadProgress;
                    if (workData.Progress >= mGameData.HeadProgress)
                    {
                        workData.WorkStatus = (int)ForestWorkStatus.Searching;
                        workData.Progress = 0;
                        EventDispatcher.Broadcast("Character.UpdateDispatch", chr.ID);
                        EventDispatcher.Broadcast("Forest.UpdateWorkerInfo", chr.ID);
                    }
                }
                else
                {
                    // 更新知识经验
                    chr.UpdateSchoolKnowledgeExpByWork(workInfo.Dispatch, SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime);
                    // Working uses the speed of the actual dispatch, while Head and Searching use
                    // the explore speed.
                    float rate = chr.GetWorkSpeed(workInfo.Dispatch);
                    workData.Progress += SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime * rate;

                    var forestObjInfo = GetForestObjectInfo(workData.FrostObjectID);
                    // An unknown or missing object resets the worker to Searching so it can pick
                    // again.
                    if (forestObjInfo == null)
                    {
                        workData.WorkStatus = (int)ForestWorkStatus.Searching;
                        workData.Progress = 0;
                        EventDispatcher.Broadcast("Character.UpdateDispatch", chr.ID);
                        continue;
                    }
                    workInfo.Progress = workData.Progress / forestObjInfo.Progress;
                    if (workData.Progress >= forestObjInfo.Progress)
                    {
                        int backpackCapacity = GetBackpackCapacity();
                        using var enumerator = forestObjInfo.ProductList.GetEnumerator();
                        bool isBackPackFull = false;
                        var areaData = GetAreaData(workData.AreaID);
                        var areaInfo = GetForestAreaInfo(workData.AreaID);
                        // One unit of the object is taken from the area stock when the harvest
                        // completes, before any product is rolled.
                        areaData.ConsumeObj(workData.ScheduledWork, workData.FrostObjectID, 1);
                        while (enumerator.MoveNext() && !isBackPackFull)
                        {
                            var productInfo = enumerator.Current;
                            // The integer Range excludes its upper bound and gives 0 to 99, so a
                            // Probability of 30 succeeds 30 times in 100.
                            var randomValue = UnityEngine.Random.Range(0, 100);
                            if (randomValue < productInfo.Probability)
                            {
                                var prodAmount = productInfo.Amount;
                                var realAmount = 0;
                                // Each of the Amount units generates its own items, and generation
                                // stops as soon as the backpack count reaches capacity, even
                                // partway through a list.
                                for (int i = 0; i < prodAmount; i++)
                                {
                                    using (ListPool<ItemData>.Block(out var itemList))
                                    {
                                        SingletonMonoBehaviour<ItemModel>.Instance.GenerateItemDataFromInfo(productInfo.ItemInfoID, itemList, 1, 0);
                                        using var itemListEnumerator = itemList.GetEnumerator();
                                        while (itemListEnumerator.MoveNext() && !isBackPackFull)
                                        {
                                            var item = itemListEnumerator.Current;
                                            workData.Backpack.Add(item.ID);
                                            realAmount++;
                                            if (workData.Backpack.Count >= backpackCapacity)
                                            {
                                                isBackPackFull = true;
                                            }
                                        }
                                        if (isBackPackFull)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // A harvest record is added for every product that passed its
                                // roll, even when the backpack filled partway through.
                                if(SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(productInfo.ItemInfoID,out var itemInfo))
                                {
                                    string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ForestHarvest, chr.GetName(), areaInfo.GetName(), itemInfo.GetText("Name"));
                                    SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(mUserData.BuildingID, msg);
                                }
                            }
                        }
                        // A full backpack ends the job after the loop; otherwise the worker goes
                        // on to search for the next object.
                        if (isBackPackFull)
                        {
                            mNeedRemoveChrList.Add(chr.ID);
                        }
                        else
                        {
                            workData.WorkStatus = (int)ForestWorkStatus.Searching;
                            workData.Progress = 0;
                            EventDispatcher.Broadcast("Character.UpdateDispatch", chr.ID);
                            EventDispatcher.Broadcast("Forest.UpdateWorkerInfo", chr.ID);
                        }
                    }
                }
            }
            // Runs inside the using block, while the pooled recycleList is still open.
            foreach (var item in recycleList)
            {
                mUserData.WorkDataMap.Remove(item);
            }
        }

        // UnScheduleChr returns the full backpack to the vault and removes the entry, which is why
        // this runs only after enumeration has finished.
        foreach (var removeChrID in mNeedRemoveChrList)
        {
            UnScheduleChr(removeChrID);
            EventDispatcher.Broadcast("Forest.RemoveWorkerInfo", removeChrID);
        }
    }

    /// <summary>
    /// At season 0, each unlocked area restocks every object by a random share of its maximum. For
    /// example, maxNum 10, rate 0.25 and 3 left give 3 + ceil(2.5) = 6. The clamp keeps the result
    /// between 0 and maxNum.
    /// </summary>
    private void OnSeasonChanged()
    {
        if (SingletonMonoBehaviour<TimeModel>.Instance.mUserData.Season == 0)
        {
            foreach (var kvp in mUserData.AreaDataMap)
            {
                var areaData = kvp.Value;
                if (areaData.Unlock)
                {
                    var info = GetForestAreaInfo(kvp.Key);
                    // Iterates the save's lists and indexes info.ObjectMap with the same index, so
                    // the static list needs at least as many entries.
                    for (int i = 0; i < areaData.ObjMapList.Count; i++)
                    {
                        var objInfoMap = info.ObjectMap[i];
                        var objMap = areaData.ObjMapList[i];
                        foreach (var obj in objInfoMap)
                        {
                            var maxNum = obj.Value;
                            // The float overload of Random.Range is used, so both rate limits can
                            // be drawn.
                            var rate = Random.Range(mGameData.RefreshRateMin, mGameData.RefreshRateMax);
                            string objID = obj.Key;
                            objMap.TryGetValue(objID, out int num);
                            int refreshNum = num + Mathf.CeilToInt(maxNum * rate);
                            refreshNum = Mathf.Clamp(refreshNum, 0, maxNum);
                            objMap[objID] = refreshNum;
                        }
                    }
                }
            }
            // 增加记录
            string recordText = Singleton<LocalizationManager>.Instance.GetText(ConstText.ForestRefresh);
            // The records are written on every change to season 0, even if no area is unlocked.
            SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(mUserData.BuildingID, recordText);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, recordText);
        }
    }

    /// <summary>
    /// 派遣角色
    /// </summary>
    /// <param name="buildingID">HomeID</param>
    /// <param name="chrID">角色ID</param>
    /// <param name="areaID">区域ID</param>
    /// <param name="scheduleType">工作类型</param>
    /// <returns></returns>
    public bool ScheduleChr(int buildingID, int chrID, string areaID, int scheduleType)
    {
        var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);        
        // 工作队列
        if (!mUserData.WorkDataMap.TryGetValue(chrID, out ForestWorkData forestWorkData))
        {
            // Reuses the character's existing entry or takes one from the pool; either way, all
            // the state below is reset.
            forestWorkData = GenericPool<ForestWorkData>.Get();
            mUserData.WorkDataMap.Add(chrID, forestWorkData);
        }
        forestWorkData.ChrID = chrID;
        forestWorkData.WorkStatus = (int)ForestWorkStatus.Head;
        forestWorkData.Progress = 0;
        forestWorkData.AreaID = areaID;
        // The forest work type is stored as the index GetRandomObject uses into the area's object
        // lists.
        forestWorkData.ScheduledWork = GetForestWorkTypeByDispatch(scheduleType);
        if (forestWorkData.FoodList == null)
        {
            forestWorkData.FoodList = new List<int>();
        }
        if (forestWorkData.Backpack == null)
        {
            forestWorkData.Backpack = new List<int>();
        }
        // The prepared food moves to this worker and the pending list is emptied, so each
        // PrepareFood batch goes to a single worker.
        forestWorkData.FoodList.AddRange(mUserData.mPrepareFoodList);
        mUserData.mPrepareFoodList.Clear();

        SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, scheduleType, buildingID);
        EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
        EventDispatcher.Broadcast("Forest.AddWorkerInfo", chrID);
        // Always reports success.
        return true;
    }

    /// <summary>
    /// Picks an object ID from the area's stock map for that work type via Util.GetRandomByWeight.
    /// Logs and returns an empty string when the work type index is past the end of the list.
    /// </summary>
    public string GetRandomObject(string areaID, int workType)
    {
        var areaData = GetAreaData(areaID);
        if (areaData.ObjMapList.Count > workType)
        {
            var objMap = areaData.ObjMapList[workType];
            var objID = Util.GetRandomByWeight(objMap);
            return objID;
        }
        mLogService.LogError("森林区域" + areaID + "找不到对应的工作类型:" + workType);
        return string.Empty;
    }

    /// <summary>
    /// Creates the save copy of an area on first unlock, seeding ObjMapList with CloneObject of the
    /// static ObjectMap. An area that already exists is only flagged unlocked again.
    /// </summary>
    public void AddArea(string regionID, string areaID)
    {
        if (!mUserData.AreaDataMap.TryGetValue(areaID, out var areaData))
        {
            var areaInfo = GetForestAreaInfo(areaID);
            areaData = new ForestAreaData
            {
                ID = areaID,
                ObjMapList = areaInfo.ObjectMap.CloneObject(true),
            };
            mUserData.AreaDataMap.Add(areaID, areaData);
        }
        areaData.Unlock = true;
        EventDispatcher.Broadcast("Forest.UpdateAreaList");
    }

    /// <summary>
    /// Indexes the maps directly, unlike GetForestWorkTypeByDispatch, which falls back to -1.
    /// </summary>
    public int GetWorkTypeNameTextID(int workType)
    {
        return mGameData.WorkTypeNameMap[workType];
    }

    public int GetWorkStatusNameTextID(int workStatus)
    {
        return mGameData.WorkStatusNameMap[workStatus];
    }

    #endregion

    #region 工具

    #endregion

    #region Mod

    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {
    }

    #endregion

    #region 生命周期

    #endregion

    #endregion

    #endregion

    #endregion

    #region 编辑器方法

    /// <summary>
    /// Editor helper: names the new area "ForestArea" plus the current count, so with two entries
    /// it becomes "ForestArea2". It gets three empty object maps, indexed like the work types, and
    /// placeholder name and description text.
    /// </summary>
    public ForestAreaInfo CreateForestAreaInfo()
    {
        string forestAreaInfoID = "ForestArea" + m_ForestAreaInfoMap.Count;
        ForestAreaInfo forestAreaInfo = new ForestAreaInfo
        {
            ID = forestAreaInfoID,
            ObjectMap = new List<Dictionary<string, int>>(),
        };
        for (int i = 0; i < 3; i++)
        {
            forestAreaInfo.ObjectMap.Add(new Dictionary<string, int>());
        }
        m_ForestAreaInfoMap.Add(forestAreaInfoID, forestAreaInfo);

        LanguageData languageData = new LanguageData
        {
            ID = forestAreaInfoID,
            Map = new Dictionary<string, string>(),
            Type = (int)LocalizationType.ForestArea,
        };

        languageData.SetText("Name", forestAreaInfoID + "名称");
        languageData.SetText("Desc", forestAreaInfoID + "描述");
        forestAreaInfo.SetLanguageData(languageData);

        return forestAreaInfo;
    }

    /// <summary>
    /// Same as CreateForestAreaInfo, for objects, starting with an empty product list.
    /// </summary>
    public ForestObjectInfo CreateForestObjectInfo()
    {
        string forestObjInfoID = "ForestObject" + mForestObjectInfoMap.Count;
        ForestObjectInfo forestObjectInfo = new ForestObjectInfo
        {
            ID = forestObjInfoID,
            ProductList = new List<ForestObjectProductInfo>(),
        };
        mForestObjectInfoMap.Add(forestObjInfoID, forestObjectInfo);

        LanguageData languageData = new LanguageData
        {
            ID = forestObjInfoID,
            Map = new Dictionary<string, string>(),
            Type = (int)LocalizationType.ForestObject,
        };

        languageData.SetText("Name", forestObjInfoID + "名称");
        languageData.SetText("Desc", forestObjInfoID + "描述");
        forestObjectInfo.SetLanguageData(languageData);

        return forestObjectInfo;
    }

    /// <summary>
    /// Renames an area definition, and fails when the source is missing, the IDs are equal or the
    /// target is taken. The entry is added under the new key before RemoveForestAreaInfo deletes
    /// the old directory. It is then saved under the new ID, with its language data ID updated
    /// first.
    /// </summary>
    public bool SetForestAreaInfoID(string srcID, string targetID)
    {
        bool isSucceed = false;
        var forestAreaInfo = GetForestAreaInfo(srcID);
        if (forestAreaInfo != null)
        {
            if (!string.Equals(srcID, targetID) && !m_ForestAreaInfoMap.ContainsKey(targetID))
            {
                forestAreaInfo.ID = targetID;
                m_ForestAreaInfoMap.Add(targetID, forestAreaInfo);
                RemoveForestAreaInfo(srcID);
                LanguageData languageData = forestAreaInfo.GetLanguageData();
                languageData.ID = targetID;
                SaveForestAreaInfo(targetID);
                isSucceed = true;
            }
        }
        return isSucceed;
    }

    /// <summary>
    /// Same rename sequence as SetForestAreaInfoID, for object definitions.
    /// </summary>
    public bool SetForestObjectInfoID(string srcID, string targetID)
    {
        bool isSucceed = false;
        var forestObjectInfo = GetForestObjectInfo(srcID);
        if (forestObjectInfo != null)
        {
            if (!string.Equals(srcID, targetID) && !mForestObjectInfoMap.ContainsKey(targetID))
            {
                forestObjectInfo.ID = targetID;
                mForestObjectInfoMap.Add(targetID, forestObjectInfo);
                RemoveForestObjectInfo(srcID);
                LanguageData languageData = forestObjectInfo.GetLanguageData();
                languageData.ID = targetID;
                SaveForestObjectInfo(targetID);
                isSucceed = true;
            }
        }
        return isSucceed;
    }

    #endregion

    #region 修复数据
    public void Fix() { }
    #endregion
}
