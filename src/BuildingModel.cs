/*
 * Keeps the player's buildings: save data keyed by building ID, plus indexes from map entity ID
 * and from building info ID to building IDs, and a list of IDs still under construction. Loading
 * runs LoadGameData for the building definitions, then LoadUserData and AfterLoadUserData, which
 * create, seed or repair that save data and its indexes; SaveGame writes it back. Placing a
 * building makes a placeholder map entity and charges its cost, and GameUpdate advances
 * construction from the work speed of the assigned characters. FinishBuilding swaps in the real
 * entity, hands the building to its per-type model and recomputes neighbour bonuses, while
 * EventDispatcher broadcasts tell the map and UI about each change.
 */
using Custom;
using Custom.Distribution;
using System;
using System.Collections.Generic;

/// 描述建筑物市中的一个建筑,如餐厅忘记厨房
public class BuildingModel : ModelBase<BuildingModel>, IModel
{
    private ILogService mLogService;
    /// <summary>
    /// Per-save state written by SaveGame: BuildingDataMap (building ID to data), EntityBuildingMap
    /// (map entity ID to building ID), BuildingIDMap (info ID to building IDs) and
    /// constructingBuildings; the methods below keep these in step when buildings are added,
    /// removed or finished.
    /// </summary>
    public BuildingUserData mUserData;
    /// <summary>
    /// Definition data from LoadGameData: building infos, the construction placeholder entity, move
    /// cost and decoration rules; LoadUserData reads NextBuildingID from it, so it must be loaded
    /// first.
    /// </summary>
    public BuildingGameData mGameData;
    //每个建筑类型 对应的 每个建筑的临时数据对象
    public Dictionary<int, IBuildingModel> mBuildingModelMap;
    /// <summary>
    /// Upper bound for each building's RecordList; AddRecord drops the oldest entry once a new one
    /// pushes the count past it.
    /// </summary>
    public const int MaxRecordCount = 30;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Building";
        // The per-type model map is created here rather than on load, so AddModel can be called
        // before any save is read.
        mBuildingModelMap = new Dictionary<int, IBuildingModel>();
        // GameUpdate drives construction progress and NewGameStepTwo registers finished buildings
        // with their per-type models; both read mUserData, so they expect user data to be loaded
        // when these events fire.
        EventDispatcher.AddListener(Constants.Event.GameUpdate, GameUpdate);
        EventDispatcher.AddListener(Constants.Event.NewGameStepTwo, NewGameStepTwo);
    }

    public void AddModel(int buildingType, IBuildingModel model)
    {
        // Dictionary.Add throws ArgumentException if a model for the same type is already
        // registered, so each type can be added only once.
        mBuildingModelMap.Add(buildingType, model);
    }

    public IBuildingModel GetModel(int buildingType)
    {
        IBuildingModel model;
        // TryGetValue leaves model as null when the type has no entry, which callers treat as
        // having no per-type model.
        mBuildingModelMap.TryGetValue(buildingType, out model);
        return model;
    }

    void IModel.LoadGameData()
    {
        // On failure mGameData is left as TryGetGameData set it and only an error is logged; later
        // calls that read mGameData rely on it being present.
        if (!GlobalManager.Instance.TryGetGameData(GameDataType.Building, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败" );
        }
    }

    void IModel.LoadInfo()
    {

    }

    void IModel.AfterLoadGameData()
    {

    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList) //读取玩家存档
    {
        // A null path means a new game; with a path the save is loaded, and if that yields null
        // the same empty data is built as for a new game.
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<BuildingUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                // Fresh data starts its ID counter at the definition's NextBuildingID;
                // BuildingIDMap is not set here and is created by the null check below.
                mUserData = new BuildingUserData
                {
                    BuildingDataMap = new Dictionary<int, BuildingData>(),
                    EntityBuildingMap = new Dictionary<string, int>(),
                    NextBuildingID = mGameData.NextBuildingID,
                    constructingBuildings = new List<int>(),
                    BuildingSelectedToggleIdxMap = new Dictionary<int, int>(),
                };
            }
        }
        else
        {
            mUserData = new BuildingUserData
            {
                BuildingDataMap = new Dictionary<int, BuildingData>(),
                EntityBuildingMap = new Dictionary<string, int>(),
                NextBuildingID = mGameData.NextBuildingID,
                constructingBuildings = new List<int>(),
                BuildingSelectedToggleIdxMap = new Dictionary<int, int>(),
            };
        }
        // These guards give every loaded or fresh save non-null index maps, so AfterLoadUserData
        // can read their Count without checks.
        if (mUserData.EntityBuildingMap == null)
        {
            mUserData.EntityBuildingMap = new Dictionary<string, int>();
        }
        if (mUserData.BuildingIDMap == null)
        {
            mUserData.BuildingIDMap = new Dictionary<int, List<int>>();
        }
    }

    /// <summary>
    /// Runs after LoadUserData: an empty entity index means the starting buildings from the
    /// definitions are created in the save, and then the info-ID index is either built from scratch
    /// or pruned of IDs without data.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        //当来自老的模拟器存档的时候需要，生成全部的初始建筑
        if (mUserData.EntityBuildingMap.Count == 0)
        {
            foreach (var pair in mGameData.BuildingDataMap)
            {
                // Each definition entry is copied into a new BuildingData with empty character and
                // decoration lists, keeping only ID, status, info ID and progress from the source.
                BuildingData srcData = pair.Value;
                BuildingData buildingData = new BuildingData
                {
                    ID = srcData.ID,
                    BuildStatus = srcData.BuildStatus,
                    ChrList = new List<int>(),
                    InfoID = srcData.InfoID,
                    DecorationList = new List<ItemData>(),
                    BuildProgress = srcData.BuildProgress,
                };
                mUserData.BuildingDataMap[pair.Key] = buildingData;
                // A starting building already in Building status joins constructingBuildings so
                // GameUpdate keeps advancing its progress.
                if (buildingData.BuildStatus == (int)CityBuildStatus.Building)
                {
                    mUserData.constructingBuildings.Add(buildingData.ID);
                }
                //创建对应的实体
                BuildingInfo buildingInfo = GetBuildingInfoByID(buildingData.InfoID);
                if (buildingInfo != null)
                {
                    // Only the first created entity is linked to the building; if none is created
                    // the building keeps no EntityID and gets no map entry.
                    using (ListPool<MapEntityData>.Block(out List<MapEntityData> entityList))
                    {
                        MapEntityModel.Instance.CreateEntityData(buildingInfo.EnvObjID, 1, entityList);
                        if (entityList.Count > 0)
                        {
                            MapEntityData entityData = entityList[0];
                            buildingData.EntityID = entityData.ID;
                            mUserData.EntityBuildingMap[entityData.ID] = buildingData.ID;
                            // Starting buildings are placed at the default map and region named in
                            // their info, not at the home exit region that AddBuilding uses.
                            MapModel.Instance.MoveEntity(buildingInfo.DefaultMapID, buildingInfo.DefaultRegionID, entityData);
                        }
                    }
                }
            }
            // Initial obstacles are created only together with the starting buildings, inside the
            // same empty-entity-index case.
            ObstacleModel.Instance.CreateInitObstacles();
        }
        //来自新存档的时候数据初始化
        if (mUserData.BuildingIDMap.Count == 0)
        {
            // Groups every saved building ID by its info ID, e.g. buildings 3 and 7 both with info
            // 12 give BuildingIDMap[12] = [3, 7].
            foreach (KeyValuePair<int, BuildingData> pair in mUserData.BuildingDataMap)
            {
                List<int> list;
                if (!mUserData.BuildingIDMap.TryGetValue(pair.Value.InfoID, out list))
                {
                    list = new List<int>();
                    mUserData.BuildingIDMap[pair.Value.InfoID] = list;
                }
                list.Add(pair.Value.ID);
            }
        }
        else
        {
            //有存档的时候，清脏数据
            foreach (var pair in mUserData.BuildingIDMap)
            {
                List<int> list = pair.Value;
                // Walks backwards so RemoveAt does not shift entries that are still to be checked;
                // any ID with no BuildingData is dropped from its list.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    BuildingData buildingData = GetBuildingDataByID(list[i]);
                    if (buildingData == null)
                    {
                        list.RemoveAt(i);
                    }
                }
            }
        }
    }

    void IModel.UnloadUserData()
    {
        // Only the reference is cleared; the listeners registered in InitModel stay in place.
        mUserData = null;
    }

    /// <summary>
    /// Hands every Finished building to the per-type model for its info ID; buildings still under
    /// construction are handed over later by FinishBuilding.
    /// </summary>
    private void NewGameStepTwo()
    {
        foreach (KeyValuePair<int, BuildingData> pair in mUserData.BuildingDataMap)
        {
            if (pair.Value.BuildStatus == (int)CityBuildStatus.Finished)
            {
                IBuildingModel buildingModel = GetModel(pair.Value.InfoID);
                if (buildingModel != null)
                {
                    buildingModel.AddBuilding(pair.Value.ID);
                }
            }
        }
    }

    /// <summary>
    /// Starts construction of a building of the given info in a map region, charging its cost;
    /// returns null without changes if the region is missing or already holds a school building or
    /// obstacle.
    /// </summary>
    public BuildingData AddBuilding(int infoID, string mapID, string regionID)
    {
        // Null or empty map and region IDs fall back to the home map and its exit region.
        mapID = string.IsNullOrEmpty(mapID) ? MapModel.Instance.mGameData.HomeMapID : mapID;
        regionID = string.IsNullOrEmpty(regionID) ? MapModel.Instance.mGameData.HomeExitRegionID : regionID;
        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(mapID, regionID);
        if (regionInfo == null)
        {
            return null;
        }
        //检查该区域是否已经有学校建筑物了
        bool isEmpty = true;
        foreach (var entityID in regionInfo.EntityIDList)
        {
            MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
            // Any entity with the SchoolBuilding or Obstacle property blocks the region; entity
            // IDs with no data are ignored.
            if (entityData != null && (entityData.HasProperty(EntityProperty.SchoolBuilding) || entityData.HasProperty(EntityProperty.Obstacle)))
            {
                isEmpty = false;
                break;
            }
        }
        if (!isEmpty)
        {
            // A blocked region only shows floating text; nothing has been created or charged at
            // this point.
            string msg = LocalizationManager.Instance.GetText(ConstText.BuildingRegionNotEmpty);
            RecordModel.Instance.AddFloatText(msg);
            return null;
        }
        BuildingInfo buildingInfo = GetBuildingInfoByID(infoID); //获取该建筑物的信息
        // Post-increment hands out the current counter value, e.g. NextBuildingID 5 gives this
        // building ID 5 and leaves the counter at 6.
        BuildingData buildingData = new BuildingData
        {
            ID = mUserData.NextBuildingID++, //存储建筑物数据
            InfoID = infoID,
        };
        // Joining constructingBuildings is what lets GameUpdate advance this building's
        // BuildProgress from 0.
        mUserData.constructingBuildings.Add(buildingData.ID);
        buildingData.ChrList = new List<int>();
        buildingData.BuildStatus = (int)CityBuildStatus.Building;
        buildingData.BuildProgress = 0;
        buildingData.DecorationList = new List<ItemData>();
        mUserData.BuildingDataMap[buildingData.ID] = buildingData;

        List<int> buildingIDList;
        // Keeps the info-ID index in step so count and lookup methods see the new building at
        // once.
        if (!mUserData.BuildingIDMap.TryGetValue(infoID, out buildingIDList))
        {
            buildingIDList = new List<int>();
            mUserData.BuildingIDMap[infoID] = buildingIDList;
        }
        buildingIDList.Add(buildingData.ID);
        //生成环境物品数据
        using (ListPool<MapEntityData>.Block(out List<MapEntityData> entityList))
        {
            // A generic in-construction entity stands in on the map; its name and description are
            // overridden with the building's own, and FinishBuilding later replaces it with the
            // real entity.
            MapEntityModel.Instance.CreateEntityData(mGameData.InConstructionEntityID, 1, entityList);
            MapEntityData entityData = entityList[0];
            EnvironmentObjData environmentData = entityData.GetTarget<EnvironmentObjData>();
            environmentData.CustomDefaultName = buildingInfo.GetName();
            environmentData.CustomDefaultDesc = LocalizationManager.Instance.GetText(buildingInfo.DescID);
            buildingData.EntityID = entityData.ID;
            mUserData.EntityBuildingMap[entityData.ID] = buildingData.ID;
            MapModel.Instance.MoveEntity(mapID, regionID, entityData);
            // Broadcast inside the using block right after MoveEntity, so listeners refresh the
            // region with the placeholder present.
            EventDispatcher.Broadcast(Constants.Event.MapUpdateCurrentRegions, mapID, regionID);
        }
        //从仓库扣钱
        ItemModel.Instance.AddMoney(-buildingInfo.Cost, MsgShowType.None);
        //从仓库扣材料
        foreach(var pair in buildingInfo.MaterialMap)
        {
            // Each material entry maps an item info ID to the amount consumed from the Vault
            // inventory.
            ItemModel.Instance.Inventory.ConsumeItemByInfoID(InventoryType.Vault, pair.Key, pair.Value, true, MsgShowType.None);
        }

        // The building is passed to the SpecificBuildingStart trigger through a pooled context,
        // which is recycled once the trigger returns.
        Context context = ContextModel.Instance.GetContext();
        context.SetObjectArg(ContextArgType.TriggerBuilding, buildingData);
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificBuildingStart, context);
        ContextModel.Instance.Recycle(context);

        EventDispatcher.Broadcast(Constants.Event.BuildingAdd, buildingData.ID);
        return buildingData;
    }

    /// <summary>
    /// RemoveBuilding: BuildingRemove is broadcast before the data is deleted, so listeners can
    /// still look the building up. The ID is also removed from constructingBuildings, which
    /// GameUpdate relies on when it indexes BuildingDataMap.
    /// </summary>
    public void RemoveBuilding(int buildingId)
    {
        // Broadcasting before the lookup means listeners run even when the ID has no data.
        EventDispatcher.Broadcast(Constants.Event.BuildingRemove, buildingId);
        BuildingData buildingData = GetBuildingDataByID(buildingId);
        if (buildingData != null)
        {
            MapEntityData entityData = MapEntityModel.Instance.GetEntityData(buildingData.EntityID);
            // Location and region are read before the entity is queued for destruction so the
            // closing region refresh can name them; both stay null when the entity is missing.
            string locationID = entityData?.LocationID;
            string regionID = entityData?.RegionID;
            // Only a building with an entity ID has an entity to destroy and an entity-index entry
            // to remove.
            if (!string.IsNullOrEmpty(buildingData.EntityID))
            {
                MapEntityModel.Instance.AddToDestructionList(buildingData.EntityID);
                mUserData.EntityBuildingMap.Remove(buildingData.EntityID);
            }
            mUserData.BuildingDataMap.Remove(buildingId);
            mUserData.constructingBuildings.Remove(buildingId);
            List<int> list;
            // The info-ID list keeps its key even when this was its last building, leaving an
            // empty list.
            if (mUserData.BuildingIDMap.TryGetValue(buildingData.InfoID, out list))
            {
                list.Remove(buildingId);
            }
            EventDispatcher.Broadcast(Constants.Event.MapUpdateCurrentRegions, locationID, regionID);
        }
    }

    //提供 ID 和 建筑物类型信息表 间的对应关系
    public Dictionary<int, BuildingInfo> GetAllBuildingInfoMap()
    {
        // Returns the definition map itself, so changes by callers change the model's data.
        return mGameData.BuildingInfoMap;
    }

    public BuildingInfo GetBuildingInfoByID(int buildingType)
    {
        BuildingInfo info;
        // Yields null for an info ID with no definition.
        mGameData.BuildingInfoMap.TryGetValue(buildingType, out info);
        return info;
    }

    //提供 ID 和 可能建造的建筑信息 间的对应关系
    public BuildingData GetBuildingDataByID(int buildingID)
    {
        BuildingData data;
        // Yields null for an unknown building ID or one already removed.
        mUserData.BuildingDataMap.TryGetValue(buildingID, out data);
        return data;
    }

    //提供 ID 和 可能建造的建筑信息 间的对应关系
    public Dictionary<int, BuildingData> GetAllBuildingData()
    {
        // Returns the live save map; callers must not add or remove entries while GameUpdate or
        // other methods iterate it.
        return mUserData.BuildingDataMap;
    }

    public void OpenBuildingUI(int buildingID)
    {
        EventDispatcher.Broadcast(Constants.Event.MainOpenBuildingUI, buildingID);
    }

    /// <summary>
    /// Returns the first building of this info ID that still has data, whatever its status, or null
    /// if there is none.
    /// </summary>
    public BuildingData GetAnyBuildingByInfoID(int buildingInfoID)
    {
        List<int> list;
        if (mUserData.BuildingIDMap.TryGetValue(buildingInfoID, out list))
        {
            foreach (var id in list)
            {
                BuildingData buildingData = GetBuildingDataByID(id);
                if (buildingData != null)
                {
                    return buildingData; 
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the ID of the first Finished building of this info ID, or -1 when there is none.
    /// </summary>
    public int GetFinishedBuildingID(int buildingInfoID)
    {
        List<int> list;
        if (mUserData.BuildingIDMap.TryGetValue(buildingInfoID, out list))
        {
            foreach (var id in list)
            {
                BuildingData buildingData = GetBuildingDataByID(id);
                // The null-conditional makes a missing building compare as not Finished instead of
                // throwing.
                if (buildingData?.BuildStatus == (int)CityBuildStatus.Finished)
                {
                    return id;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Same search as GetFinishedBuildingID but returns the data, or null when no building of this
    /// info ID is Finished.
    /// </summary>
    public BuildingData GetFinishedBuilding(int buildingInfoID)
    {
        List<int> list;
        if (mUserData.BuildingIDMap.TryGetValue(buildingInfoID, out list))
        {
            foreach (var id in list)
            {
                BuildingData buildingData = GetBuildingDataByID(id);
                if (buildingData?.BuildStatus == (int)CityBuildStatus.Finished)
                {
                    return buildingData;
                }
            }
        }
        return null;
    }

    public string GetBuildingName(int buildingType)
    {
        BuildingInfo info;
        if (mGameData.BuildingInfoMap.TryGetValue(buildingType, out info))
        {
            // Unknown types give an empty string instead of a localized name.
            return LocalizationManager.Instance.GetText(info.NameID);
        }
        return string.Empty;
    }
    #region u8
    /// <summary>
    /// CityBuildStatus.Count is used as the default to mean any status.
    /// </summary>
    public int GetBuildingCount(int infoID, CityBuildStatus status = CityBuildStatus.Count)
    {
        if (status == CityBuildStatus.Count)
        {
            List<int> list;
            if (mUserData.BuildingIDMap.TryGetValue(infoID, out list))
            {
                // With the any-status default this is the raw index length, which does not check
                // that each ID still has data.
                return list.Count;
            }
        }
        else
        {
            List<int> list;
            if (mUserData.BuildingIDMap.TryGetValue(infoID, out list))
            {
                // For a real status each ID is looked up and counted only if its data exists with
                // that exact status, e.g. IDs [3, 7] with 3 Finished and 7 Building give 1 for
                // Finished.
                int sum = 0;
                foreach (var id in list)
                {
                    BuildingData buildingData = GetBuildingDataByID(id);
                    if (buildingData != null && buildingData.BuildStatus == (int)status)
                    {
                        sum++;
                    }
                }
                return sum;
            }
        }
        return 0;
    }
    #endregion
    #region read files and save files

    void IModel.SaveGame(string path)
    {
        // Saves the whole user data under the model name; the mod hooks below add nothing to
        // saves.
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }
    #endregion
    /// <summary>
    /// Assigns a character to build this building: the character is added to ChrList once, its
    /// schedule is set to Build with this building as target, and the UI is told the list changed.
    /// </summary>
    public void ScheduleConstruction(int buildingID, int chrID)
    {
        BuildingData buildingData = GetBuildingDataByID(buildingID);
        if (!buildingData.ChrList.Contains(chrID))
        {
            buildingData.ChrList.Add(chrID);
        }
        // GameUpdate counts a character's speed only while its work data shows Build dispatch, so
        // this call is what makes the assignment add progress.
        CharacterModel.Instance.ScheduleChr(chrID, (int)DispatchType.Build, buildingID);
        EventDispatcher.Broadcast<int>(Constants.Event.BuildingUpdateChrList, buildingID);
    }

    public void UnScheduleConstruction(int buildingID, int chrID)
    {
        // Removes the character from the building and clears its schedule; unlike scheduling, no
        // list-update event is broadcast.
        BuildingData buildingData = GetBuildingDataByID(buildingID);
        if (buildingData.ChrList.Contains(chrID))
        {
            buildingData.ChrList.Remove(chrID);
        }
        CharacterModel.Instance.UnScheduleChr(chrID);
    }

    public void CancelConstruct(int buildingID)
    {
        // Cancels a building under construction: every assigned character is unscheduled, money
        // and materials are refunded from the building's own rules, and the building is removed
        // from all indexes.
        BuildingData buildingData = GetBuildingDataByID(buildingID);
        if (buildingData == null)
            return;
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(buildingData.EntityID);
        // Captured before the entity is queued for destruction, so the final broadcast can still
        // refresh the right region.
        string locationID = entityData?.LocationID;
        string regionID = entityData?.RegionID;
        for (int i = 0; i < buildingData.ChrList.Count; i++)
        {
            int chrID = buildingData.ChrList[i];
            CharacterModel.Instance.UnScheduleChr(chrID);
        }
        // Cleared after the loop, so every character listed is unscheduled before the list is
        // emptied.
        buildingData.ChrList.Clear();

        // The pooled dictionary collects the refund as item info ID to amount, filled by
        // GetCancelReturnMaterialMap.
        using (DictionaryPool<string, int>.Block(out Dictionary<string, int> returnDict))
        {
            // Money is refunded with MsgShowType.All, while the returned items use
            // MsgShowType.None.
            ItemModel.Instance.AddMoney(buildingData.GetCancelReturnMoney(), MsgShowType.All);
            buildingData.GetCancelReturnMaterialMap(ref returnDict);
            foreach (var p in returnDict)
            {
                ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, p.Key, p.Value, 0, MsgShowType.None);
            }
            if (!string.IsNullOrEmpty(buildingData.EntityID))
            {
                MapEntityModel.Instance.AddToDestructionList(buildingData.EntityID);
                mUserData.EntityBuildingMap.Remove(buildingData.EntityID);
            }
            mUserData.BuildingDataMap.Remove(buildingID);
            mUserData.constructingBuildings.Remove(buildingID);
            List<int> list;
            if (mUserData.BuildingIDMap.TryGetValue(buildingData.InfoID, out list))
            {
                list.Remove(buildingID);
            }
        }
        EventDispatcher.Broadcast(Constants.Event.MapUpdateCurrentRegions, locationID, regionID);
    }

    /// <summary>
    /// Runs on each GameUpdate event and advances every building listed in constructingBuildings,
    /// finishing those that reach their total progress.
    /// </summary>
    public void GameUpdate()
    {
        // Walks backwards so RemoveAt(i) only shifts entries already handled.
        for (int i = mUserData.constructingBuildings.Count - 1; i >= 0; i--)
        {
            // Indexed directly, so every ID in constructingBuildings is expected to have data;
            // RemoveBuilding and CancelConstruct take IDs out of both together.
            BuildingData buildingData = mUserData.BuildingDataMap[mUserData.constructingBuildings[i]];
            // Any entry whose status is no longer Building is dropped from the list without
            // further work.
            if (buildingData.BuildStatus != (int)CityBuildStatus.Building)
            {
                mUserData.constructingBuildings.RemoveAt(i);
            }
            else
            {
                float progress = 0;
                BuildingInfo buildingInfo;
                for (int j = 0; j < buildingData.ChrList.Count; j++)
                {
                    int chrID = buildingData.ChrList[j];
                    WorkData workData = SchoolModel.Instance.GetWorkData(chrID);
                    Character character = CharacterModel.Instance.GetChrByID(chrID);
                    // Only characters whose current work is Build add their speed, so an assigned
                    // character doing something else adds nothing.
                    if (workData.Dispatch == DispatchType.Build)
                    {
                        progress += character.GetWorkSpeed(DispatchType.Build);
                    }
                }
                // Speed times game time is cast to int, dropping the fraction each update, e.g.
                // speed 3 over 0.5 game time adds 1, not 1.5.
                buildingData.BuildProgress += (int)(TimeModel.Instance.DeltaGameTime * progress);
                buildingInfo = GetBuildingInfoByID(buildingData.InfoID);
                for (int j = 0; j < buildingData.ChrList.Count; j++)
                {
                    int chrID = buildingData.ChrList[j];
                    WorkData workData = SchoolModel.Instance.GetWorkData(chrID);
                    if (workData.Dispatch == DispatchType.Build)
                    {
                        // Each builder's work progress shows the building's completion as a
                        // fraction, e.g. 50 of 200 gives 0.25.
                        workData.Progress = buildingData.BuildProgress * 1f / buildingInfo.TotalProgress;
                    }
                }
                if (buildingData.BuildProgress >= buildingInfo.TotalProgress)
                {
                    // FinishBuilding does not itself change constructingBuildings, so index i
                    // still points at this building when it is removed next.
                    FinishBuilding(buildingData);
                    mUserData.constructingBuildings.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Marks the building Finished, releases its builders, swaps the placeholder entity for the
    /// building's real entity at the same spot, and runs the follow-ups: per-type model
    /// registration, events, a school record, initial decorations, neighbour bonuses and the
    /// completion trigger.
    /// </summary>
    public void FinishBuilding(BuildingData buildingData)
    {
        buildingData.BuildStatus = (int)CityBuildStatus.Finished;
        for (int i = 0; i < buildingData.ChrList.Count; i++)
        {
            CharacterModel.Instance.UnScheduleChr(buildingData.ChrList[i]);
        }
        buildingData.ChrList.Clear();
        //删除施工地点的建筑空物体
        BuildingInfo buildingInfo = GetBuildingInfoByID(buildingData.InfoID);
        // The home map's centre region is the fallback location, used when the placeholder entity
        // cannot be found.
        string mapID = MapModel.Instance.mGameData.HomeMapID;
        MapInfo mapInfo = MapModel.Instance.GetMapInfo(mapID);
        string regionID = mapInfo.MapCenterID;
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(buildingData.EntityID);
        if (entityData != null)
        {
            // The new entity goes where the placeholder stood, and the placeholder's entry leaves
            // the entity index before the new one is added.
            mapID = entityData.LocationID;
            regionID = entityData.RegionID;
            mUserData.EntityBuildingMap.Remove(entityData.ID);
            MapEntityModel.Instance.AddToDestructionList(entityData.ID);
        }

        using (ListPool<MapEntityData>.Block(out List<MapEntityData> entityList))
        {
            // Only the first created entity is used; it becomes the building's EntityID and is
            // indexed back to the building.
            MapEntityModel.Instance.CreateEntityData(buildingInfo.EnvObjID, 1, entityList);
            MapEntityData newEntityData = entityList[0];
            buildingData.EntityID = newEntityData.ID;
            mUserData.EntityBuildingMap[newEntityData.ID] = buildingData.ID;
            MapModel.Instance.MoveEntity(mapID, regionID, newEntityData);
        }

        // From here the building is handed to its per-type model, just as NewGameStepTwo does for
        // buildings already finished.
        IBuildingModel buildingModel = GetModel(buildingData.InfoID);
        if (buildingModel != null)
        {
            buildingModel.AddBuilding(buildingData.ID);
        }

        EventDispatcher.Broadcast(Constants.Event.BuildingUpdateBuildingItem, buildingData.ID);
        EventDispatcher.Broadcast(Constants.Event.BuildingFinish, buildingData.ID);
        string name = LocalizationManager.Instance.GetText(buildingInfo.NameID);
        string msg = LocalizationManager.Instance.FormatTextID(ConstText.BuildFinish, name);
        RecordModel.Instance.AddRecord(RecordType.School, msg);

        //完成后初始化装饰物
        if (buildingInfo.InitDecorationList != null)
        {
            for (int i = 0; i < buildingInfo.InitDecorationList.Count; i++)
            {
                string itemInfoID = buildingInfo.InitDecorationList[i];
                using (ListPool<ItemData>.Block(out List<ItemData> itemList))
                {
                    ItemModel.Instance.GenerateItemDataFromInfo(itemInfoID, itemList, 1);
                    foreach (var itemData in itemList)
                    {
                        AddDecorationItem(buildingData.ID, itemData.ID);
                    }
                }
            }
        }
        // Neighbour bonuses are recomputed only for buildings finished on the home map.
        if (mapID == MapModel.Instance.mGameData.HomeMapID)
        {
            UpdateExtraProperties();
        }
        Context context = ContextModel.Instance.GetContext();
        context.SetObjectArg(ContextArgType.TriggerBuilding, buildingData);
        // The finished building goes to the SpecificBuildingDone trigger through a pooled context,
        // recycled after the call.
        TriggerModel.Instance.TriggerEvent(CustomFunctionType.SpecificBuildingDone, context);
        ContextModel.Instance.Recycle(context);
        EventDispatcher.Broadcast(Constants.Event.MapUpdateCurrentRegions, mapID, regionID);
    }

    public int GetBuildingSelectedToggleIdx(int buildingID)
    {
        // With no map, or no entry for this building, the selected toggle index is 0.
        if (mUserData.BuildingSelectedToggleIdxMap == null)
        {
            return 0;
        }
        int idx;
        mUserData.BuildingSelectedToggleIdxMap.TryGetValue(buildingID, out idx);
        return idx;
    }

    public void SetBuildingSelectedToggleIdx(int buildingID, int idx)
    {
        // The map is created on first write, so saves without it still work.
        if (mUserData.BuildingSelectedToggleIdxMap == null)
        {
            mUserData.BuildingSelectedToggleIdxMap = new Dictionary<int, int>();
        }
        mUserData.BuildingSelectedToggleIdxMap[buildingID] = idx;
    }

    public string GetPropertyName(BuildingProperty buildingProp)
    {
        int langID;
        // The enum is turned into its name for the lookup; a name not in the map leaves langID at
        // 0, which is still passed to GetText.
        mGameData.BuildingPropertyNameMap.TryGetValue(buildingProp.FastToString<BuildingProperty>((int)buildingProp), out langID);
        return LocalizationManager.Instance.GetText(langID);
    }

    public string GetPropertyName(string buildingProp)
    {
        int langID;
        // Same lookup keyed by the property name string; an unknown name also sends langID 0 to
        // GetText.
        mGameData.BuildingPropertyNameMap.TryGetValue(buildingProp, out langID);
        return LocalizationManager.Instance.GetText(langID);
    }

    /// <summary>
    /// Appends a dated line to a building's history and keeps it within MaxRecordCount; unknown
    /// building IDs are ignored.
    /// </summary>
    public void AddRecord(int buildingID, string record)
    {
        BuildingData buildingData = GetBuildingDataByID(buildingID);
        if (buildingData != null)
        {
            if (buildingData.RecordList == null)
            {
                buildingData.RecordList = new List<string>();
            }
            var sb = Util.GetStringBuilder();
            // The stored text is the short in-game date, a localized comma, then the record text.
            sb.Append(TimeModel.Instance.GetShortChineseDate()).Append(LocalizationManager.Instance.GetText(ConstText.Comma)).Append(record);
            record = sb.ToString();
            buildingData.RecordList.Add(record);
            Util.RecycleStringBuiler(sb);
            // Only one entry is trimmed per call, so a list at 30 that receives a 31st entry loses
            // its oldest; BuildingRemoveFirstRecord is sent before BuildingAddRecord so the UI can
            // drop the first row before adding the new one.
            if (buildingData.RecordList.Count > MaxRecordCount)
            {
                buildingData.RecordList.RemoveAt(0);
                EventDispatcher.Broadcast(Constants.Event.BuildingRemoveFirstRecord, buildingID);
            }
            EventDispatcher.Broadcast(Constants.Event.BuildingAddRecord, buildingID, record);
        }
    }

    /// <summary>
    /// Returns the building owning the first entity in the region that maps to a building, or null
    /// if none does; UpdateExtraProperties uses it to find neighbours.
    /// </summary>
    public BuildingData GetBuildingByRegionID(string mapID, string regionID)
    {
        RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(mapID, regionID);
        foreach (var entityID in regionInfo.EntityIDList)
        {
            BuildingData buildingData = GetBuildingByEntityID(entityID);
            if (buildingData != null)
            {
                return buildingData;
            }
        }
        return null;
    }

    /// <summary>
    /// Asks the player to confirm moving a building, at the home map's move cost, from its region
    /// to another; the callback runs only after the prompt is answered.
    /// </summary>
    public void MoveBuilding(string buildingEntityID, string srcRegionID, string targetRegionID)
    {
        BuildingData buildingData = GetBuildingByEntityID(buildingEntityID);
        if (buildingData != null)
        {
            Action<bool> callback = (confirm) =>
            {
                if (confirm)
                {
                    // Money is checked when the player confirms, not when the prompt opens.
                    if (ItemModel.Instance.GetMoney() >= mGameData.MoveCost)
                    {
                        string mapID = MapModel.Instance.mGameData.HomeMapID;
                        RegionInfo srcRegionInfo = MapModel.Instance.GetRegionInfo(mapID, srcRegionID);
                        RegionInfo targetRegionInfo = MapModel.Instance.GetRegionInfo(mapID, targetRegionID);
                        //把目标区域的所有建筑挪到当前区域
                        List<string> entityIDList = ListPool<string>.Get();
                        entityIDList.AddRange(targetRegionInfo.EntityIDList);
                        foreach (var entityID in entityIDList)
                        {
                            MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
                            // School buildings in the target region move to the source region, so
                            // the two swap places; characters there have their schedules cleared.
                            if (entityData.HasProperty(EntityProperty.SchoolBuilding))
                            {
                                MapModel.Instance.MoveEntity(mapID, srcRegionID, entityData);
                            }
                            else if (entityData.GetEntityType() == MapEntityType.Character)
                            {
                                ScheduleModel.Instance.UnScheduleChr(entityData.TargetID);
                            }
                        }
                        //把要移动的建筑物移动到目标区域
                        MapEntityData movingEntityData = MapEntityModel.Instance.GetEntityData(buildingEntityID);
                        MapModel.Instance.MoveEntity(mapID, targetRegionID, movingEntityData);
                        //把当前区域的所有人员都移回去
                        entityIDList.Clear();
                        // After the swap, characters still in the source region also have their
                        // schedules cleared.
                        entityIDList.AddRange(srcRegionInfo.EntityIDList);
                        foreach (var entityID in entityIDList)
                        {
                            MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);
                            if (entityData.GetEntityType() == MapEntityType.Character)
                            {
                                ScheduleModel.Instance.UnScheduleChr(entityData.TargetID);
                            }
                        }
                        ListPool<string>.Recycle(entityIDList);
                        //扣钱
                        ItemModel.Instance.AddMoney(-mGameData.MoveCost, MsgShowType.FloatText);
                        // Moving buildings changes which buildings are neighbours, so the bonuses
                        // are recomputed before the map refreshes both regions.
                        UpdateExtraProperties();
                        EventDispatcher.Broadcast(Constants.Event.SmallMapUpdateAfterMoveBuilding);
                        EventDispatcher.Broadcast(Constants.Event.MapUpdateCurrentRegions, mapID, srcRegionID);
                        EventDispatcher.Broadcast(Constants.Event.MapUpdateCurrentRegions, mapID, targetRegionID);
                    }
                    else
                    {
                        RecordModel.Instance.AddFloatText(LocalizationManager.Instance.GetText(ConstText.NotEnoughMoney));
                    }
                }
            };
            BuildingInfo info = GetBuildingInfoByID(buildingData.InfoID);
            UIManager.Instance.OpenUnique(PanelEnum.Prompt,
            new PromptData
            {
                Buttons = PromptButton.Confirm | PromptButton.Cancel,
                Content = LocalizationManager.Instance.FormatTextID(ConstText.MoveBuilding, mGameData.MoveCost, info.GetName()),
                Callback = callback
            });
        }
    }

    /// <summary>
    /// Recomputes neighbour bonuses from scratch: every building's extra properties are reset, then
    /// each building whose info has an EffectPropertyMap applies its effects to the buildings in
    /// the regions its own region exits to.
    /// </summary>
    public void UpdateExtraProperties()
    {
        using (ListPool<BuildingData>.Block(out List<BuildingData> buildingDataList))
        {
            foreach (var pair in mUserData.BuildingDataMap)
            {
                // Resetting every building first means bonuses are rebuilt on each call and do not
                // pile up from earlier calls.
                pair.Value.ResetExtraProperties();
                BuildingInfo info = GetBuildingInfoByID(pair.Value.InfoID);
                if (info?.EffectPropertyMap != null)
                {
                    buildingDataList.Add(pair.Value);
                }
            }
            foreach (var buildingData in buildingDataList)
            {
                MapEntityData entityData = MapEntityModel.Instance.GetEntityData(buildingData.EntityID);
                // A building with no entity or region is skipped and gives no bonus.
                RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(entityData?.LocationID, entityData?.RegionID);
                if (regionInfo == null)
                {
                    continue;
                }
                BuildingInfo info = GetBuildingInfoByID(buildingData.InfoID);
                foreach (var exitInfo in regionInfo.ExitInfoList)
                {
                    BuildingData targetBuildingData = GetBuildingByRegionID(exitInfo.LocationID, exitInfo.RegionID);
                    // Exits leading to empty regions, houses or cemeteries receive nothing.
                    if (targetBuildingData == null || targetBuildingData.InfoID == (int)BuildingType.House || targetBuildingData.InfoID == (int)BuildingType.Cemetery)
                    {
                        continue;
                    }
                    // Effects are applied once per exit, e.g. a building with effect X = 2 whose
                    // region has two exits to other buildings calls ChangeExtraProperty(X, 2) on
                    // each, and a building bordering two such sources receives both.
                    foreach (var pair in info.EffectPropertyMap)
                    {
                        targetBuildingData.ChangeExtraProperty(pair.Key, pair.Value);
                    }
                }
            }
        }
    }

    public int GetMaxItemAmount(int buildingInfoID)
    {
        BuildingInfo buildingInfo = GetBuildingInfoByID(buildingInfoID);
        // The decoration limit is a technology value cast to int, so 3.7 gives 3.
        return (int)TechnologyModel.Instance.GetValue(buildingInfo.DecorationAmountTech);
    }

    /// <summary>
    /// Places one unit of an item on a building as decoration: broken decorations are removed
    /// first, a unique subtype replaces the existing one in place, capacity is checked, and one
    /// unit is taken from the item.
    /// </summary>
    public void AddDecorationItem(int buildingID, int itemID)
    {
        BuildingData buildingData = GetBuildingDataByID(buildingID);
        if (buildingData != null)
        {
            if (buildingData.DecorationList != null)
            {
                // Decorations whose item info no longer exists are deleted, walking backwards so
                // RemoveAt skips nothing.
                for (int i = buildingData.DecorationList.Count - 1; i >= 0; i--)
                {
                    ItemData data = buildingData.DecorationList[i];
                    ItemInfo itemInfo;
                    if (!ItemModel.Instance.TryGetItemInfo(data.InfoID, out itemInfo))
                    {
                        ItemModel.Instance.DeleteItem(data);
                        buildingData.DecorationList.RemoveAt(i);
                    }
                }
            }
            ItemData itemData = ItemModel.Instance.GetItemDataByID(itemID);
            ItemInfo newItemInfo;
            if (itemData != null && ItemModel.Instance.TryGetItemInfo(itemData.InfoID, out newItemInfo))
            {
                int insertIdx = -1;
                // A building with no decoration list starts a new one and skips the uniqueness and
                // capacity checks.
                if (buildingData.DecorationList == null)
                {
                    buildingData.DecorationList = new List<ItemData>();
                }
                else
                {
                    bool isUnique;
                    // For a subtype marked unique, the first decoration of the same subtype is
                    // removed through RemoveDecorationItem, which returns it to the vault, and its
                    // index is kept so the new item takes its place.
                    if (mGameData.DecorationUniqueMap.TryGetValue(newItemInfo.SubType, out isUnique) && isUnique)
                    {
                        for (int i = 0; i < buildingData.DecorationList.Count; i++)
                        {
                            ItemData data = buildingData.DecorationList[i];
                            ItemInfo itemInfo;
                            if (ItemModel.Instance.TryGetItemInfo(data.InfoID, out itemInfo) && itemInfo.SubType == newItemInfo.SubType)
                            {
                                insertIdx = i;
                                RemoveDecorationItem(buildingID, i);
                                break;
                            }
                        }
                    }
                    // This runs after any replacement, so swapping a unique decoration on a full
                    // building frees the slot it needs.
                    if (buildingData.DecorationList.Count >= GetMaxItemAmount(buildingData.InfoID))
                    {
                        return;
                    }
                }
                ItemData newData = itemData;
                // A single item is moved whole out of the vault; from a stack, a one-unit clone is
                // placed and the stack shrinks, e.g. 3 leaves 2 in the vault.
                if (itemData.Amount <= 1)
                {
                    itemData.Amount = 1;
                    ItemModel.Instance.Inventory[InventoryType.Vault].RemoveItem(newItemInfo.Type, itemData);
                }
                else
                {
                    newData = ItemModel.Instance.CloneItemData(itemData);
                    newData.Amount = 1;
                    itemData.Amount -= 1;
                }
                ItemModel.Instance.NotifyUIInventoyChanged(InventoryType.Vault, newItemInfo.Type);
                // Re-inserting at the replaced index keeps a unique decoration in the same slot.
                if (insertIdx >= 0)
                {
                    buildingData.DecorationList.Insert(insertIdx, newData);
                }
                else
                {
                    buildingData.DecorationList.Add(newData);
                }
                EventDispatcher.Broadcast(Constants.Event.HouseUpdateHouseInfo, buildingID);
                EventDispatcher.Broadcast(Constants.Event.HouseOnDecorationChanged);
            }
        }
    }

    /// <summary>
    /// Returns the decoration at idx to the vault as one unit and removes it; an idx at or past the
    /// list length does nothing.
    /// </summary>
    public void RemoveDecorationItem(int buildingID, int idx)
    {
        BuildingData buildingData = GetBuildingDataByID(buildingID);
        if (buildingData != null)
        {
            if (buildingData.DecorationList != null)
            {
                if (buildingData.DecorationList.Count > idx)
                {
                    ItemData itemData = buildingData.DecorationList[idx];
                    ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, itemData, 1, MsgShowType.None);
                    buildingData.DecorationList.RemoveAt(idx);
                    EventDispatcher.Broadcast(Constants.Event.HouseUpdateHouseInfo, buildingID);
                    EventDispatcher.Broadcast(Constants.Event.HouseOnDecorationChanged);
                }
            }
        }
    }

    public BuildingData GetBuildingByEntityID(string entityID)
    {
        int buildingDataID;
        // Entity IDs not linked to any building give null.
        if(mUserData.EntityBuildingMap.TryGetValue(entityID, out buildingDataID))
        {
            return GetBuildingDataByID(buildingDataID);
        }
        return null;
    }

    /// <summary>
    /// Appends the entity IDs of every building of this type that still has data and an entity; the
    /// caller's list is not cleared first.
    /// </summary>
    public void GetEntityIdListByBuildingType(int buildingType, List<string> entityIDList)
    {
        List<int> list;
        if(mUserData.BuildingIDMap.TryGetValue(buildingType, out list))
        {
            foreach (var id in list)
            {
                BuildingData buildingData = GetBuildingDataByID(id);
                if (buildingData != null && !string.IsNullOrEmpty(buildingData.EntityID))
                {
                    entityIDList.Add(buildingData.EntityID);
                }
            }
        }
    }

    /// <summary>
    /// Building data is not saved per mod, so these mod hooks do nothing and report zero mod files.
    /// </summary>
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
}
