/*
 * Tracks map obstacles and the characters assigned to clear them. CreateInitObstacles puts one
 * weighted-random obstacle entity into each chosen region that has no building, and registers an
 * ObstacleData for it. ScheduleChr, Unschedule and SetClear keep each obstacle's ChrList and the
 * character-to-obstacle map in step. On each GameUpdate event, characters on Clear dispatch add
 * their work speed to the obstacle's progress. Once progress reaches ClearTotalProgress, the
 * obstacle's backpack items move to the vault, the entity is destroyed, its characters are
 * released and its record is dropped. Every method reads mUserData, so LoadUserData must run
 * first.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Custom;
using Custom.Distribution;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Saved state of one obstacle, keyed by EntityID in ObstacleUserData.ObstacleDataMap.
/// </summary>
public class ObstacleData
{
    // 实体ID
    public string EntityID;

    // 当前清理进度
    public int ClearProgress;

    // 是否在等待清理
    public bool NeedClear;

    // 指派的人物列表
    public List<int> ChrList;
}

// --------------------------------------------------------------------
public class ObstacleUserData
{
    // key:障碍实体id value:实体数据
    public Dictionary<string, ObstacleData> ObstacleDataMap;

    // 人物ID对障碍实体ID的映射
    public Dictionary<int, string> ChrObstacleMap;
}

/// <summary>
/// Static tuning data, loaded in LoadGameData through GlobalManager under GameDataType.Obstacle.
/// </summary>
public class ObstacleGameData : BaseGameData
{
    // 初始化障碍权重表
    public Dictionary<string, int> InitObstaclejWeightMap;

    // 初始化障碍数量
    public int InitObstacleAmount;

    // 总区域数量
    public int TotalRegionAmount;

    // 总清理进度
    public int ClearTotalProgress;
}

// --------------------------------------------------------------------
public class ObstacleModel : ModelBase<ObstacleModel>, IModel
{
    private ILogService mLogService;
    public ObstacleUserData mUserData;
    public ObstacleGameData mGameData;

    /// <summary>
    /// Entity IDs whose clearing finished during the current GameUpdate. They are kept here because
    /// ObstacleDataMap cannot be changed while it is being enumerated. The list is emptied at the
    /// end of every update.
    /// </summary>
    private List<string> mNeedRemoveList = new List<string>();

    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        this.mName = "Obstacle";

        // Progress advances only through this listener, so an obstacle never moves toward cleared
        // between GameUpdate broadcasts.
        EventDispatcher.AddListener("GameUpdate", this.GameUpdate);
    }

    void IModel.LoadGameData()
    {
        // 初始化游戏数据
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Obstacle, out this.mGameData))
        {
            // On failure only an error is logged, and mGameData keeps whatever the out parameter
            // produced; later reads of ClearTotalProgress or TotalRegionAmount depend on it.
            this.mLogService.LogError(this.mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
    }
    void IModel.AfterLoadGameData()
    {
    }
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path means a new game. A save that loads as null also falls back to empty maps,
        // so both dictionaries are non-null after this method.
        if (path != null)
        {
            // 读取用户数据
            this.mUserData = Singleton<DataManager>.Instance.Load<ObstacleUserData>(mName, DataType.User, path);
            if (this.mUserData == null)
            {
                this.mUserData = new ObstacleUserData();
                this.mUserData.ChrObstacleMap = new Dictionary<int, string>();
                this.mUserData.ObstacleDataMap = new Dictionary<string, ObstacleData>();
            }
        }
        else
        {
            // 新游戏，从默认数据初始化
            this.mUserData = new ObstacleUserData();
            this.mUserData.ChrObstacleMap = new Dictionary<int, string>();
            this.mUserData.ObstacleDataMap = new Dictionary<string, ObstacleData>();
        }
    }
    void IModel.AfterLoadUserData()
    {
    }
    void IModel.UnloadUserData()
    {
        this.mUserData = null;
    }
    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(this.mName, this.mUserData, DataType.User, path);
    }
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

    /// <summary>
    /// Runs in two phases. First, every obstacle that has assigned characters gains progress, and
    /// finished ones are queued. Second, each queued obstacle is removed from the map and the
    /// world.
    /// </summary>
    private void GameUpdate()
    {
        // 计算障碍的清理进度
        StringBuilder strBuilder = Util.GetStringBuilder();
        foreach (var pair in this.mUserData.ObstacleDataMap)
        {
            string entityID = pair.Key;
            ObstacleData data = pair.Value;

            // Obstacles with no assigned characters are skipped entirely, so their ClearProgress
            // stays frozen.
            if (data.ChrList.Count > 0)
            {
                // 取出清理障碍的人物
                float speed = 0f;

                // Iterates backwards so RemoveAt(i) does not shift the entries that are still to
                // be visited.
                for (int i = data.ChrList.Count - 1; i >= 0; i--)
                {
                    int sid = data.ChrList[i];
                    WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(sid);
                    // A character with no work data or no Character object is dropped from both
                    // this list and ChrObstacleMap. The second loop below therefore never sees a
                    // null WorkData.
                    if (workData == null)
                    {
                        data.ChrList.RemoveAt(i);
                        this.mUserData.ChrObstacleMap.Remove(sid);
                        continue;
                    }

                    Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(sid);
                    if (chr == null)
                    {
                        data.ChrList.RemoveAt(i);
                        this.mUserData.ChrObstacleMap.Remove(sid);
                        continue;
                    }

                    // Only characters whose current dispatch is Clear add speed. Others stay
                    // listed but contribute nothing, and if none qualify, speed stays 0 and
                    // progress does not move.
                    if (workData.Dispatch == DispatchType.Clear)
                    {
                        speed += chr.GetWorkSpeed(DispatchType.Clear);
                    }
                }

                // 增加障碍的清理进度
                data.ClearProgress += (int)(SingletonMonoBehaviour<TimeModel>.Instance.DeltaGameTime * speed);

                // 更新障碍的人物工作的进度
                for (int k = 0; k < data.ChrList.Count; k++)
                {
                    int sid = data.ChrList[k];
                    WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(sid);
                    if (workData.Dispatch == DispatchType.Clear)
                    {
                        // Each clearing worker shows the obstacle's shared fraction. For example,
                        // 50 of a ClearTotalProgress of 200 gives 0.25, and the value can exceed 1
                        // on the finishing tick.
                        workData.Progress = data.ClearProgress * 1f / this.mGameData.ClearTotalProgress;
                    }
                }

                // 确保清理进度达到
                if (data.ClearProgress >= this.mGameData.ClearTotalProgress)
                {
                    // Only the ID is queued here. Removal waits until the enumeration of
                    // ObstacleDataMap has ended.
                    this.mNeedRemoveList.Add(entityID);
                }
            }
        }

        // 处理要移除的障碍
        foreach (string obID in this.mNeedRemoveList)
        {
            // If the map entity is already gone, only the ObstacleData cleanup below still runs.
            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(obID);
            if (entityData != null)
            {
                // 记录移除的障碍实体所在位置
                string locationId = entityData.LocationID;
                string regionId = entityData.RegionID;

                // 返还背包道具到仓库
                List<int> backpackList = entityData.GetBackpackList(true);
                if (backpackList != null && backpackList.Count > 0)
                {
                    foreach (var id in backpackList)
                    {
                        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(id);
                        if(itemData != null && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out ItemInfo itemInfo))
                        {
                            strBuilder.Append(itemData.GetFullName()).Append("、");
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, itemData, itemData.Amount, MsgShowType.None);
                        }
                    }
                    backpackList.Clear();

                    // 去掉最后的顿号
                    if(strBuilder.Length > 0)
                    {
                        strBuilder.Remove(strBuilder.Length - 1, 1);
                        string record = Singleton<LocalizationManager>.Instance.FormatTextID("1195", entityData.GetName(), strBuilder.ToString());
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, record);
                    }
                }

                // 移除障碍的实体
                SingletonMonoBehaviour<MapEntityModel>.Instance.DestructEntityImmediate(obID, EntityDestructType.Remove);

                // 刷新区域内实体
                EventDispatcher.Broadcast("Map.UpdateCurrentRegions", locationId, regionId);
            }

            // 解除障碍上派遣的人
            ObstacleData data = GetObstacleData(obID);
            for (int i = 0; i < data.ChrList.Count; i++)
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(data.ChrList[i]);
            }

            this.mUserData.ObstacleDataMap.Remove(obID);
            EventDispatcher.Broadcast("Obstacle.FinishClear", obID);

            // Resets the builder so that item names from one cleared obstacle do not leak into the
            // next one's record.
            strBuilder.Clear();
        }
        this.mNeedRemoveList.Clear();

        Util.RecycleStringBuiler(strBuilder);
    }


    /// <summary>
    /// 在没有建筑的区域中创建初始化的障碍实体
    /// </summary>
    public void CreateInitObstacles()
    {
        // Candidate regions are the strings "1" through TotalRegionAmount. For example, a value of
        // 5 gives "1" to "5".
        List<string> regionList = ListPool<string>.Get();

        for (int i = 1; i <= this.mGameData.TotalRegionAmount; i++)
        {
            regionList.Add(i.ToString());
        }

        // 排除已有建筑的区域
        foreach (var pair in SingletonMonoBehaviour<BuildingModel>.Instance.mGameData.BuildingDataMap)
        {
            BuildingInfo buildingInfo = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingInfoByID(pair.Value.InfoID);
            // Removes the default region of every building in BuildingModel's game data, so
            // obstacles never start where a building is defined.
            regionList.Remove(buildingInfo.DefaultRegionID);
        }

        // 随机获取要创建障碍实体的区域
        while (regionList.Count > this.mGameData.InitObstacleAmount)
        {
            int index = UnityEngine.Random.Range(0, regionList.Count);
            regionList.RemoveAt(index);
        }

        // 创建障碍实体
        for (int i = 0; i < regionList.Count; i++)
        {
            string regionID = regionList[i];

            // 从权重表得到要创建障碍物
            string obInfoID = Util.GetRandomByWeight(this.mGameData.InitObstaclejWeightMap);

            // CreateEntityData is asked for one entity into a pooled list, and the first entry is
            // taken as the new obstacle.
            using (ListPool<MapEntityData>.Block(out List<MapEntityData> entityDataList))
            {
                // 创建实体
                SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityData(obInfoID, 1, entityDataList);
                MapEntityData entityData = entityDataList[0];

                // 把实体放到home，指定区域
                SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, regionID, entityData);

                // 把障碍加入管理
                ObstacleData data = new ObstacleData();
                data.EntityID = entityData.ID;
                data.ChrList = new List<int>();
                data.NeedClear = false;
                data.ClearProgress = 0;
                // Indexer assignment, so an entity ID already present is overwritten rather than
                // throwing.
                this.mUserData.ObstacleDataMap[data.EntityID] = data;
            }
        }

        ListPool<string>.Recycle(regionList);
    }

    /// <summary>
    /// 安排人物到障碍物去清理
    /// </summary>
    /// <param name="chrID"></param>
    /// <param name="entityID"></param>
    public void ScheduleChr(int chrID, string entityID)
    {
        // If the entity is not a known obstacle, nothing is scheduled, but the two UI events below
        // are still broadcast.
        ObstacleData data = GetObstacleData(entityID);
        if (data != null)
        {
            // The Contains check keeps a character listed once however often it is scheduled.
            // ChrObstacleMap is overwritten, so it holds the latest obstacle for the character.
            if (!data.ChrList.Contains(chrID))
            {
                data.ChrList.Add(chrID);
            }
            this.mUserData.ChrObstacleMap[chrID] = entityID;
            // Dispatches the character as Clear with -1 as the third argument, since the obstacle
            // is identified by string ID here, not by that int.
            SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, (int)DispatchType.Clear, -1);

        }

        // 刷新主界面
        EventDispatcher.Broadcast("Obstacle.UpdateObstacle", entityID);
        EventDispatcher.Broadcast("Obstacle.UpdateChrList", entityID);
    }

    /// <summary>
    /// 解除派遣
    /// </summary>
    /// <param name="chrID"></param>
    public void Unschedule(int chrID)
    {
        // When the character has no obstacle, entityID is null and data is null. The map removal,
        // the CharacterModel unscheduling and the broadcasts (with a null ID) still run.
        string entityID = GetObstacleByChr(chrID);
        ObstacleData data = GetObstacleData(entityID);
        if (data != null)
        {
            if (data.ChrList.Contains(chrID))
            {
                data.ChrList.Remove(chrID);
            }
        }
        this.mUserData.ChrObstacleMap.Remove(chrID);
        SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);

        // 刷新主界面
        EventDispatcher.Broadcast("Obstacle.UpdateObstacle", entityID);
        EventDispatcher.Broadcast("Obstacle.UpdateChrList", entityID);
    }

    /// <summary>
    /// Returns null when the character has no mapping.
    /// </summary>
    public string GetObstacleByChr(int chrID)
    {
        this.mUserData.ChrObstacleMap.TryGetValue(chrID, out string obID);
        return obID;
    }

    /// <summary>
    /// Returns the live dictionary; any change a caller makes alters saved state.
    /// </summary>
    public Dictionary<string, ObstacleData> GetAllObstacles()
    {
        return this.mUserData.ObstacleDataMap;
    }

    public ObstacleData GetObstacleData(string entityID)
    {
        // Guards against null or empty IDs, because Dictionary.TryGetValue throws on a null key.
        if (string.IsNullOrEmpty(entityID))
        {
            return null;
        }

        this.mUserData.ObstacleDataMap.TryGetValue(entityID, out ObstacleData result);
        return result;
    }

    /// <summary>
    /// 获取等待清理的障碍列表
    /// </summary>
    public void GetNeedClearObstacleList(ref List<ObstacleData> obstacleList)
    {
        // The caller's list is emptied first and then refilled with every obstacle whose NeedClear
        // is true, in dictionary order.
        obstacleList.Clear();

        foreach(var pair in this.mUserData.ObstacleDataMap)
        {
            ObstacleData obData = pair.Value;
            if(obData.NeedClear)
            {
                obstacleList.Add(obData);
            }
        }
    }

    /// <summary>
    /// 设置障碍的清理状态
    /// </summary>
    /// <param name="entityID"></param>
    /// <param name="needClear"></param>
    public void SetClear(string entityID, bool needClear)
    {
        ObstacleData data = GetObstacleData(entityID);
        if(data != null)
        {
            data.NeedClear = needClear;
            // Setting NeedClear removes each listed character's ChrObstacleMap entry but leaves
            // ChrList unchanged. Clearing the flag changes no assignments.
            if(needClear)
            {
                // 解除指派到障碍上的人物
                foreach(int id in data.ChrList)
                {
                    this.mUserData.ChrObstacleMap.Remove(id);
                }
            }
        }

        EventDispatcher.Broadcast("Obstacle.UpdateObstacle", entityID);
        EventDispatcher.Broadcast("Obstacle.UpdateChrList", entityID);
    }
}
