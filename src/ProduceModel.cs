/*
 * Keeps each building's production state in a saved map keyed by building instance ID, and ticks
 * every entry on each "GameUpdate" event. A second, unsaved map from building type to instance ID
 * is rebuilt after loading and on AddBuilding, so a character can be unscheduled by building type.
 * Scheduling checks a worker cap taken from the technology value tied to the building's recipe
 * type, then records the dispatch through CharacterModel and broadcasts refresh events. InitModel
 * must run first, since it sets the save name and the map, and LoadUserData must come before
 * AfterLoadUserData and every lookup that reads mUserData.
 */
using Custom;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns every building's production data and drives the per-frame updates.
/// </summary>
public class ProduceModel : ModelBase<ProduceModel>, IModel
{
    private ILogService mLogService;

    /// <summary>
    /// Holds the saved production map; it is null between UnloadUserData and the next LoadUserData.
    /// </summary>
    public ProduceUserData mUserData;

    /// <summary>
    /// Filled by LoadGameData; MaxCountPerQueue and GetQuality read it, so they need that load to
    /// have succeeded.
    /// </summary>
    private ProduceGameData mGameData;

    /// <summary>
    /// Maps building info ID (the building type) to building instance ID, so only one instance per
    /// type is reachable through UnScheduleChr(BuildingType, ...).
    /// </summary>
    private Dictionary<int, int> m_BuldingIdMap;

    void IModel.SaveGame(string path)
    {
        // Saved under mName, which InitModel sets, so InitModel must run before any save.
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    public int MaxCountPerQueue => mGameData.MaxCountPerQueue;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        // This name is the key for both save and load, and it prefixes the load error message.
        mName = "Produce";
        m_BuldingIdMap = new Dictionary<int, int>();
        // Each InitModel call adds one more listener, so the update runs once per registration.
        EventDispatcher.AddListener("GameUpdate", GameUpdate);
    }

    void IModel.LoadGameData()
    {
        // On failure the error is only logged and loading goes on.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Produce, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
    }

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// A missing save path or a failed load both start from an empty map.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            // A failed load returns null and is replaced by an empty map below.
            mUserData = Singleton<DataManager>.Instance.Load<ProduceUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new ProduceUserData
                {
                    ProduceDataMap = new Dictionary<int, ProduceData>()
                };
            }
        }
        else
        {
            mUserData = new ProduceUserData
            {
                ProduceDataMap = new Dictionary<int, ProduceData>()
            };
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    /// <summary>
    /// Validate must run here because the worker map is not saved.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        // Cleared first so type entries from a previously loaded save do not survive.
        m_BuldingIdMap.Clear();
        foreach (KeyValuePair<int, ProduceData> keyValuePair in mUserData.ProduceDataMap)
        {
            ProduceData value = keyValuePair.Value;
            value.Validate();

            BuildingData buildingDataByID = BuildingModel.Instance.GetBuildingDataByID(value.ID);
            if (buildingDataByID != null)
            {
                // If two buildings share an InfoID, the one visited last in the loop wins.
                m_BuldingIdMap[buildingDataByID.InfoID] = buildingDataByID.ID;
            }
        }
    }

    /// <summary>
    /// Takes a free worker slot up to the count given by the technology level. When the slots are
    /// full, only the leader can still get in, by displacing a worker.
    /// </summary>
    public bool TryScheduleChr(int buildingID, Character chr, WorkData workData)
    {
        ProduceData produceData = GetProduceData(buildingID);
        if (produceData != null)
        {
            BuildingData buildingDataByID = BuildingModel.Instance.GetBuildingDataByID(buildingID);
            BuildingInfo buildingInfoByID = BuildingModel.Instance.GetBuildingInfoByID(buildingDataByID.InfoID);
            RecipeTypeInfo recipeTypeInfo = RecipeModel.Instance.GetRecipeTypeInfo(buildingInfoByID.RecipeType);
            // The cast truncates the technology value, so 2.9 gives a cap of 2.
            int num = (int)TechnologyModel.Instance.GetValue(recipeTypeInfo.TechValueWorkerCount);
            bool flag = false;
            // With a cap of 3, a character gets a free slot while there are 0 to 2 workers; at 3
            // only the leader is tried, with the displacing flag set.
            if (produceData.GetWorkerAmount() < num)
            {
                flag = produceData.TryToProduce(chr, false);
            }
            else if (chr.ID == CharacterModel.Instance.mUserData.LeaderChrID)
            {
                flag = produceData.TryToProduce(chr, true);
            }
            // If neither attempt succeeded, the character's current schedule is left untouched and
            // false is returned.
            if (flag)
            {
                // The previous schedule is cleared before the new dispatch is set.
                if (workData.Schedule != DispatchType.None)
                {
                    ScheduleModel.Instance.UnScheduleChr(chr, workData);
                }
                // The dispatch type comes from the building's recipe type, so every building with
                // that recipe type gives the same dispatch.
                int dispatch = (int)recipeTypeInfo.Dispatch;
                CharacterModel.Instance.ScheduleChr(chr.ID, dispatch, buildingID);
                // These events refresh the building's producing list, the character's dispatch and
                // the building item.
                EventDispatcher.Broadcast<int>("Produce.UpdateProducingList", buildingID);
                EventDispatcher.Broadcast<int>("Character.UpdateDispatch", chr.ID);
                EventDispatcher.Broadcast<int>("Building.UpdateBuildingItem", buildingID);
                return true;
            }
        }
        return false;
    }

    public void UnScheduleChr(BuildingType buildingType, int chrId)
    {
        // The enum value is used as an InfoID key, so the enum values must match building info
        // IDs.
        if (!m_BuldingIdMap.TryGetValue((int)buildingType, out var buidingId))
        {
            // -1 matches no building, so only the character's own schedule is cleared.
            buidingId = -1;
        }
        UnScheduleChr(buidingId, chrId);
    }

    public void UnScheduleChr(int buildingId, int chrID)
    {
        // An unknown ID, such as the -1 from the overload above, skips the removal but still
        // clears the character's schedule.
        if (mUserData.ProduceDataMap.TryGetValue(buildingId, out var produceData))
        {
            produceData.RemoveChr(chrID);
        }
        CharacterModel.Instance.UnScheduleChr(chrID);
    }

    public void OnDiscipleQuitSchool(int chrID)
    {
        // The character is removed from every building, since the caller does not say which one it
        // worked at.
        foreach (KeyValuePair<int, ProduceData> keyValuePair in mUserData.ProduceDataMap)
        {
            keyValuePair.Value.RemoveChr(chrID);
        }
        CharacterModel.Instance.UnScheduleChr(chrID);
    }

    private void GameUpdate()
    {
        // Advances each building's production once per update event.
        foreach (KeyValuePair<int, ProduceData> keyValuePair in mUserData.ProduceDataMap)
        {
            keyValuePair.Value.UpdateStates();
        }
    }

    public ProduceData AddBuilding(int buildingID)
    {
        // Starts with empty producing and product lists and runs the same Validate step as
        // AfterLoadUserData.
        ProduceData produceData = new ProduceData
        {
            ID = buildingID,
            ProducingList = new List<ProduceWorkData>(),
            ProductList = new List<PendingProduct>()
        };
        produceData.Validate();
        // The indexer replaces any existing data for this ID, dropping its queued work.
        mUserData.ProduceDataMap[buildingID] = produceData;
        BuildingData buildingDataByID = BuildingModel.Instance.GetBuildingDataByID(buildingID);
        if (buildingDataByID != null)
        {
            m_BuldingIdMap[buildingDataByID.InfoID] = buildingDataByID.ID;
        }
        return produceData;
    }

    public ProduceData GetProduceData(int buildingID)
    {
        // Returns null when the building has no entry.
        mUserData.ProduceDataMap.TryGetValue(buildingID, out var produceData);
        return produceData;
    }

    /// <summary>
    /// Throws when the building has no production data.
    /// </summary>
    public int GetChrCount(int buildingID)
    {
        ProduceData produceData = GetProduceData(buildingID);
        return produceData.GetWorkerAmount();
    }

    public string GetDispatchName(int buildingID, int chrID)
    {
        WorkData workData = SchoolModel.Instance.GetWorkData(chrID);
        ProduceData produceData = GetProduceData(buildingID);
        BuildingData buildingDataByID = BuildingModel.Instance.GetBuildingDataByID(buildingID);
        BuildingInfo buildingInfoByID = BuildingModel.Instance.GetBuildingInfoByID(buildingDataByID.InfoID);
        RecipeTypeInfo recipeTypeInfo = RecipeModel.Instance.GetRecipeTypeInfo(buildingInfoByID.RecipeType);
        DispatchType dispatch = recipeTypeInfo.Dispatch;
        // When the character is dispatched elsewhere, the name of that other dispatch is shown
        // instead.
        if (workData.Dispatch != dispatch)
        {
            return CharacterModel.Instance.GetDispatchNameByType((int)workData.Dispatch);
        }
        // The character is marked dispatched here but holds no job, so the schedule is cleared to
        // restore consistency.
        if (!produceData.TryGetProduceWorkData(chrID, out var produceWorkData))
        {
            ScheduleModel.Instance.UnScheduleChr(chrID);
            return string.Empty;
        }
        string text;
        // An empty recipe ID or a missing recipe shows the free text, while a recipe whose item is
        // missing gives an empty string.
        if (!string.IsNullOrEmpty(produceWorkData.RecipeID))
        {
            RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(produceWorkData.RecipeID);
            if (recipeInfo != null)
            {
                if (ItemModel.Instance.TryGetItemInfo(recipeInfo.ItemInfoID, out var itemInfo))
                {
                    string text2 = itemInfo.GetText("Name");
                    // The item's name is placed into the recipe type's work text.
                    text = Singleton<LocalizationManager>.Instance.Format(recipeTypeInfo.DispatchWorkText, text2);
                }
                else
                {
                    text = string.Empty;
                }
            }
            else
            {
                text = Singleton<LocalizationManager>.Instance.GetText(recipeTypeInfo.DispatchFreeText);
            }
        }
        else
        {
            text = Singleton<LocalizationManager>.Instance.GetText(recipeTypeInfo.DispatchFreeText);
        }

        return text;
    }

    /// <summary>
    /// A level outside the table is clamped to its ends. Returns the index of a tier picked by
    /// weight.
    /// </summary>
    public int GetQuality(int usefulLevel)
    {
        // With 5 rows in the table, level 7 becomes 4 and level -2 becomes 0.
        usefulLevel = Mathf.Clamp(usefulLevel, 0, mGameData.QualityLevelRatios.Count - 1);
        List<float> weights = mGameData.QualityLevelRatios[usefulLevel];
        // The weights of the chosen row are passed with a total of 1.
        int randomIdxByWeight = Util.GetRandomIdxByWeight(weights, 1f);
        return randomIdxByWeight;
    }

    void IModel.SaveMod(ulong modID)
    {

    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        // Reports zero mod files, so this model adds nothing to a mod's file count.
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {

    }
}
