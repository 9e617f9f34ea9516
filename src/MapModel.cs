/*
 * Keeps the static definition of every map and region, the per-save player position and map
 * progress, and the moves, navigation, traps, map actions and editor edits built on them. The load
 * methods depend on one another: LoadUserData needs the game data and map info in place, and
 * AfterLoadUserData needs the user data. MoveTo updates the saved position and broadcasts view
 * events, and OnMoveComplete then fires triggers, quests and traps and starts any queued
 * destination. GameLateUpdate takes the next navigation step and starts collected battles, and
 * Update counts down teleports. Saving maps in the editor rebuilds their lookup, neighbour and
 * shortest-path tables.
 */
using Custom;
using Custom.Distribution;
using Dungeon;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// One instance serves both play and the map editor. Runtime methods read mUserData, which is null
/// until a save is loaded or a new game begins, and null again after UnloadUserData. Editor methods
/// work on mMapInfoDict and fall back to mEditorLocationID. InitModel binds the private action
/// methods to SingletonMonoBehaviour&lt;MapModel&gt;.Instance, so that instance is the one that
/// must hold the loaded data.
/// </summary>
public class MapModel : ModelBase<MapModel>, IModel
{
    /// <summary>
    /// Stored by InitModel and used to report failed game data and map info loads.
    /// </summary>
    private ILogService mLogService;

    /// <summary>
    /// Game-wide map configuration taken from GlobalManager in LoadGameData. Besides the home,
    /// start, cart and ship locations, it holds the base-game MinPathMap, the stable and ferry
    /// tables, trap lists, map actions, region templates and the direction offsets used for
    /// coordinates. Most runtime and editor methods read it without a null check.
    /// </summary>
    public MapGameData mGameData;
    /// <summary>
    /// Per-save state: position and last position, pending teleport, map flags, connected maps,
    /// dispatched party, marks, explored and trap tables, and saved dynamic map data. LoadUserData
    /// sets it and UnloadUserData sets it back to null, so methods that read it are meant to run
    /// only while a save is active.
    /// </summary>
    public MapUserData mUserData;
    /// <summary>
    /// Per-mod data keyed by mod ID, holding that mod's map flag list and min-path table.
    /// LoadModGameData writes an entry, with empty collections where data is missing, and
    /// UnloadModGameData removes it. SetMinPathMap and GetMapPath read it for maps whose ModID is
    /// not 0.
    /// </summary>
    public Dictionary<ulong, MapModGameData> mModGameDataMap;

    /// <summary>
    /// Free lists for search objects. GetCell and GetStep pop from them, and RecycleCell and
    /// RecycleStep push back, so repeated navigations reuse cells and steps instead of allocating
    /// new ones. Cells are returned at the end of every AStarNavigation, and steps are returned by
    /// StopNavigation.
    /// </summary>
    public Stack<NavigationCell> NavigationCells = new Stack<NavigationCell>();
    public Stack<NavigationStep> NavigationSteps = new Stack<NavigationStep>();
    /// <summary>
    /// Colour written into a mark by SetMapMark, whether the mark is new or updated. Changing it
    /// affects only marks set afterwards; existing marks keep the colour they were given.
    /// </summary>
    public Color CurrentMarkColor = new Color(0.682353f, 0.3843138f, 0.2745098f);

    /// <summary>
    /// Flag set changed through AddState, RemoveState and HasState. DelayedTeleport adds
    /// Teleporting and Update removes it, GameLateUpdate removes Arrested every frame, and
    /// UnloadUserData and EnterMap reset the whole set to Idle.
    /// </summary>
    public MapPlayerState CurrentState = MapPlayerState.Idle;

    /// <summary>
    /// Keyed by map ID and shared by base and mod maps, which are told apart by ModID.
    /// LoadAllInfoFromApplicationPath replaces the whole dictionary, while LoadModGameData,
    /// ReloadMap and the editor methods add, replace or remove single entries in place.
    /// </summary>
    public Dictionary<string, MapInfo> mMapInfoDict;                                        //所有地图信息 加载时的值
    /// <summary>
    /// Filled by InitSpawnPositionMap as each map is processed and read by GetRandomSpawnRegionID.
    /// Each list holds region IDs of its own map only.
    /// </summary>
    private Dictionary<string, List<string>> mSpawnPositionMap;                             //出怪位置 加载时的值
    /// <summary>
    /// IDs of maps whose type is City, in the order InitSpawnPositionMap processed them.
    /// UnloadModGameData removes mod cities again, and GetMainCityMapList hands out this list
    /// itself rather than a copy.
    /// </summary>
    private List<string> MainCityList;
    /// <summary>
    /// Character entities that MoveEntity placed visibly in the player's region during the current
    /// frame. GameLateUpdate lets them meet the player and then clears the list; EnterMap and
    /// UnloadUserData also clear it.
    /// </summary>
    private List<string> MovedChrEntityList = new List<string>();
    /// <summary>
    /// Map the editor is working on, set by LoadMapByEditor and SetRegionPos. The one-argument
    /// GetRegionInfo, and with it HasTargetExitInfo, looks regions up in this map whenever
    /// mUserData is null.
    /// </summary>
    public string mEditorLocationID;

    /// <summary>
    /// Path pattern for a map's data file, filled with the map ID twice; for example, map cave is
    /// stored at Map/cave/cave.
    /// </summary>
    private const string InfoPath = "Map/{0}/{1}";
    /// <summary>
    /// Root folder under which every map has its own directory. GetModFileCount scans it, and
    /// DeleteMapInfo removes Map/&lt;id&gt;.
    /// </summary>
    private const string MapRootDir = "Map/";
    /// <summary>
    /// Distance that SetMinPathMap gives to map pairs with no direct exit. Two such legs sum to
    /// 199998, which is never below a 99999 entry, so unreachable legs never replace a stored
    /// distance during relaxation.
    /// </summary>
    public const int MapDistanceMax = 99999;

    /// <summary>
    /// IsMoving, IsUpdating and IsTeleporting together say an animation or teleport is in progress.
    /// While any is true, MoveTo queues into Destinations and StartNavigation returns without doing
    /// anything. OnMoveComplete clears the first two, and Update clears IsTeleporting when the
    /// countdown ends.
    /// </summary>
    public bool IsMoving = false;
    public bool IsUpdating = false;
    public bool IsTeleporting = false;
    /// <summary>
    /// Route of the current auto-navigation in walking order. AStarNavigation fills it and
    /// StopNavigation empties it; the private NavigationStep counter indexes the next step to take.
    /// </summary>
    private List<NavigationStep> NavigationStepList = new List<NavigationStep>();
    /// <summary>
    /// Filled during a frame through AddActiveAttackChr, without duplicates. GameLateUpdate then
    /// turns it into one Kill battle and clears it.
    /// </summary>
    public List<int> ActiveAttackChrIDList = new List<int>();                               //主动攻击角色ID列表
    /// <summary>
    /// Moves requested while an animation or teleport was running. OnMoveComplete dequeues at most
    /// one per completed move, so a chain of queued moves plays out one move at a time.
    /// LoadUserData clears it.
    /// </summary>
    public Queue<DestinationData> Destinations = new Queue<DestinationData>();
    /// <summary>
    /// Rebuilt in AfterLoadGameData from the alliance table; the set keeps only one copy of a
    /// family map shared by several alliances.
    /// </summary>
    public HashSet<string> FamilyMapSet = new HashSet<string>();                            //家族地图ID

    public RegionInfoNumericComparer RegionInfoNumericComparer = new RegionInfoNumericComparer();   //区域鼠标悬浮提示排序类

    /// <summary>
    /// Text colours for the five practice progress lines. Practice shuffles this list in place each
    /// session and Practicing reads entry step - 1, so the list must keep exactly as many entries
    /// as there are progress steps.
    /// </summary>
    private List<string> PracticeColorList = new List<string>()
    {
        "#ffffff", "#00ffff", "#ff00ff", "#ffff00", "#00ff00"
    };

    //地图玩家自动寻路的交互动作实现方法
    private Dictionary<int, Action<int>> MapActionFunctionMap;

    /// <summary>
    /// Countdown for a pending teleport. DelayedTeleport sets Time to the requested delay and
    /// ElapsedTime to 0, and Update adds each frame's Time.deltaTime until ElapsedTime reaches
    /// Time.
    /// </summary>
    public TeleportData TeleportData;

    /// <summary>
    /// Total handed to SchoolModel.GainMoralFromTravel at the end of OnBattleEnd. OnBattleEnd sets
    /// it to 0 before the enemies' battle-end handling, so between battles it holds the last
    /// battle's total.
    /// </summary>
    public int MoraGainlFromTravel;

    public MapEntityData InteractingEntity { get; set; }

    /// <summary>
    /// Runs once at setup, before any load. It creates the dictionaries the load methods fill,
    /// binds each map action to its private method and subscribes to mod unloading, battle end and
    /// late update. SingletonMonoBehaviour&lt;MapModel&gt;.Instance must already exist, because the
    /// action delegates are bound to it.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;
        this.mName = "Map";
        this.mMapInfoDict = new Dictionary<string, MapInfo>();
        this.mSpawnPositionMap = new Dictionary<string, List<string>>();
        this.mModGameDataMap = new Dictionary<ulong, MapModGameData>();
        this.MapActionFunctionMap = new Dictionary<int, Action<int>>();
        Type modelType = typeof(MapModel);
        Array mapActionTypes = Enum.GetValues(typeof(MapActionType));
        foreach (MapActionType actionType in mapActionTypes)
        {
            // Each map action is bound by name: a private instance method named after the
            // MapActionType member (for example Jump, Dig). It must take exactly one int, or
            // CreateDelegate throws. Enum members with no matching method get no entry, and
            // ExecuteMapActionFunction ignores them.
            var action = modelType.GetMethod(actionType.ToString(), BindingFlags.NonPublic | BindingFlags.Instance);
            if (action != null)
            {
                // Bound to the singleton instance rather than this, so the delegates act on
                // SingletonMonoBehaviour<MapModel>.Instance.
                var actionDel = Delegate.CreateDelegate(typeof(Action<int>), SingletonMonoBehaviour<MapModel>.Instance, action);
                MapActionFunctionMap.Add((int)actionType, actionDel as Action<int>);
            }
        }
        // Created here because InitSpawnPositionMap appends to it while map info loads, and
        // UnloadModGameData removes from it.
        this.MainCityList = new List<string>();
        // These subscriptions are what run UnloadModGameData, OnBattleEnd and GameLateUpdate; the
        // class does not call those methods itself.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
        EventDispatcher.AddListener<BattleData>("Battle.OnBattleEnd", OnBattleEnd);
        EventDispatcher.AddListener("Time.LateUpdate", GameLateUpdate);
    }

    #region 用户数据
    /// <summary>
    /// Prepares the save state. It cancels pending moves and navigation, then loads the save at
    /// path, or builds a new game when path is null. It also empties every static region's entity
    /// list and fills in members missing from the loaded data. AfterLoadUserData completes the
    /// player position.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        this.Destinations.Clear();
        this.StopNavigation();

        // A non-null path loads an existing save; null starts a new game.
        if (path != null)
        {
            this.mUserData = Singleton<DataManager>.Instance.Load<MapUserData>(this.mName, DataType.User, path);
            if (this.mUserData == null)
            {
                // A save that fails to load marks verification as failed and leaves mUserData
                // null.
                GlobalManager.VerificationFailed = true;
                return;
            }
        }
        else
        {
            // A new game starts with empty IDs and only the configured initial maps connected.
            // AfterLoadUserData then puts the player at the home map centre.
            this.mUserData = new MapUserData() { LocationID = String.Empty, RegionID = String.Empty, DispatchedChrIDList = new List<int>(), ConnectedMap = new Dictionary<string, bool>(), MapFlags = new Dictionary<string, bool>() };
            // A new game needs mGameData loaded first. Dictionary.Add throws if InitConnectedMaps
            // lists the same ID twice.
            foreach (string locationID in mGameData.InitConnectedMaps)
            {
                this.mUserData.ConnectedMap.Add(locationID, true);
            }
        }

        // Runtime entity lists are cleared before entities are placed again from the new save, so
        // a previous save leaves no stale IDs.
        foreach (var locationInfo in mMapInfoDict)
        {
            foreach (var region in locationInfo.Value.RegionDataDict)
            {
                region.Value.EntityIDList.Clear();
            }
        }

        // After these checks mMapDataDict and TemporaryMarkIds are never null, so TryGetMapData
        // and the temporary mark methods use them without further checks.
        if (mUserData.mMapDataDict == null)
        {
            mUserData.mMapDataDict = new Dictionary<string, MapData>();
        }
        if (mUserData.TemporaryMarkIds == null)
        {
            // Two slots: [0] holds the map ID and [1] the region ID of the temporary mark.
            mUserData.TemporaryMarkIds = new string[2];
        }
    }

    /// <summary>
    /// Completes the state once user data is loaded. It puts a player with no position at the home
    /// map centre, drops dispatched IDs that CharacterModel no longer knows, derives IsTraveling
    /// from the leader's dispatch and restores each map's coordinate bounds. It reads
    /// CharacterModel and SchoolModel user data, which must be loaded by then.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        // Either ID missing resets both, so a half-filled position never pairs the home centre
        // with a region of another map.
        if (string.IsNullOrEmpty(this.mUserData.LocationID) || string.IsNullOrEmpty(this.mUserData.RegionID))
        {
            mUserData.LocationID = mGameData.HomeMapID;
            MapInfo locationInfo = this.GetMapInfo(mGameData.HomeMapID);
            mUserData.RegionID = locationInfo.MapCenterID;
        }

        // Iterates backwards so RemoveAt does not skip entries. It drops dispatched characters
        // that no longer exist.
        for (int i = this.mUserData.DispatchedChrIDList.Count - 1; i >= 0; i--)
        {
            if (SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(mUserData.DispatchedChrIDList[i]) == null)
            {
                this.mUserData.DispatchedChrIDList.RemoveAt(i);
            }
        }

        // IsTraveling is static, so it is recomputed for every loaded save; only a Travel dispatch
        // of the leader counts as travelling.
        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
        if (workData != null && workData.Dispatch == DispatchType.Travel)
        {
            IsTraveling = true;
        }
        else
        {
            IsTraveling = false;
        }

        foreach (KeyValuePair<string, MapInfo> mapInfoKvp in mMapInfoDict)
        {
            // TryGetMapData adds an empty MapData for any map the save does not hold yet, so after
            // this loop every known map has saved data carrying bounds.
            if (!TryGetMapData(mapInfoKvp.Key, out var mapData))
            {
                continue;
            }
            // Maps that already hold saved dynamic regions get their layout computed again. The
            // others copy the static bounds.
            if (mapData.RegionDataDict.Count > 0)
            {
                SetRegionPos(mapInfoKvp.Key, true);
                continue;
            }
            //拷贝原来固有的达安地图设置
            mapData.MinCoordX = mapInfoKvp.Value.MinCoordX;
            mapData.MaxCoordX = mapInfoKvp.Value.MaxCoordX;
            mapData.MinCoordY = mapInfoKvp.Value.MinCoordY;
            mapData.MaxCoordY = mapInfoKvp.Value.MaxCoordY;
        }
    }

    void IModel.LoadGameData()
    {
        // On failure only an error is logged and loading goes on. Later methods read mGameData
        // without checks, so they depend on this load succeeding.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.Map, out mGameData))
        {
            mLogService.LogError(this.mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
        LoadAllInfoFromApplicationPath();
    }

    /// <summary>
    /// Loads all packed base maps from one file, attaches the map text and each region's text, and
    /// builds each map's spawn list and city entry. LoadModGameData adds mod maps to the same
    /// dictionary one folder at a time.
    /// </summary>
    private void LoadAllInfoFromApplicationPath()
    {
        var buildData = Singleton<DataManager>.Instance.Load<BuildPackData<MapInfo>>("Map/MapInfo", DataType.Game);
        if (buildData == null)
        {
            this.mLogService.LogError(this.mName + "读取游戏数据失败。");
        }
        else
        {
            // The packed dictionary replaces the one InitModel created, so any map added to the
            // old dictionary before this point is dropped.
            this.mMapInfoDict = buildData.DataMap;
            foreach (var kvp in mMapInfoDict)
            {
                MapInfo mapInfo = kvp.Value;
                //刷地图文本
                if (buildData.TextMap.TryGetValue(kvp.Key, out var mapText))
                {
                    mapText.Type = (int)LocalizationType.Map;
                    kvp.Value.SetLanguageData(mapText);
                    foreach (KeyValuePair<string, RegionInfo> rKVP in mapInfo.RegionDataDict)
                    { 
                        RegionInfo regionInfo = rKVP.Value;
                        // Every region of a packed map needs a text entry here, because the
                        // ChildMap indexer throws KeyNotFoundException for a missing key.
                        // LoadModGameData creates placeholder text instead.
                        LanguageData regionText = mapText.ChildMap[rKVP.Key];
                        regionInfo.SetLanguageData(regionText);
                    }
                }
                // Runs for maps with or without text, so spawn lists and the city list cover every
                // packed map.
                this.InitSpawnPositionMap(mapInfo);
            }
            // Text is only needed to set up language data, so it is released after the load.
            buildData.TextMap = null;
        }
    }

    void IModel.AfterLoadGameData()
    {
        // Clearing first keeps the set in step with the current alliance table when game data is
        // loaded again.
        this.FamilyMapSet.Clear();
        foreach (var kvp in SingletonMonoBehaviour<AllianceModel>.Instance.AllianceInfoMap)
        {
            if (!string.IsNullOrEmpty(kvp.Value.FamilyMapID))
            {
                this.FamilyMapSet.Add(kvp.Value.FamilyMapID);
            }
        }
    }

    /// <summary>
    /// Writes the whole map dictionary, base and mod maps alike, in the BuildPackData shape that
    /// LoadAllInfoFromApplicationPath reads, with each map's text stored under its map ID.
    /// </summary>
    public override void PackGameData()
    {
        BuildPackData<MapInfo> buildData = new BuildPackData<MapInfo>();
        buildData.DataMap = mMapInfoDict;
        buildData.TextMap = new Dictionary<string, LanguageData>();
        foreach (var kvp in mMapInfoDict)
        { 
            buildData.TextMap.Add(kvp.Key, kvp.Value.GetLanguageData());
        }
        JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("Map"), buildData, true);
    }
    #endregion

    #region 数据编辑与生产
    void IModel.SaveMod(ulong modID)
    {
        // SaveAllMaps rebuilds the mod's min-path table before SaveByEditor writes the mod's map
        // game data, so the saved table matches the maps just saved.
        SaveAllMaps(modID);
        SaveByEditor(modID);
    }


    /// <summary>
    /// Removes the maps of one mod, or of every mod when modID is 0, from the map dictionary and
    /// the city list, then drops the matching MapModGameData.
    /// </summary>
    private void UnloadModGameData(ulong modID)
    {
        // IDs are collected first and removed after the loop, because removing from mMapInfoDict
        // while enumerating it throws InvalidOperationException.
        List<string> removeMapList;
        using (ListPool<string>.Block(out removeMapList))
        { 
            foreach (var kvp in this.mMapInfoDict)
            {
                var locationInfo = kvp.Value;
                // modID 0 means "all mods": every map with a nonzero ModID is dropped. Base maps
                // (ModID 0) are never removed here.
                if (locationInfo.ModID > 0 && (modID == 0 || modID == locationInfo.ModID))
                {
                    removeMapList.Add(locationInfo.ID);
                }
            }
            for (int i = 0; i < removeMapList.Count; i++)
            {
                string removeMapID = removeMapList[i];
                this.mMapInfoDict.Remove(removeMapID);
                this.MainCityList.Remove(removeMapID);
            }
        }
        if (modID == 0)
        {
            this.mModGameDataMap.Clear();
        }
        else
        {
            this.mModGameDataMap.Remove(modID);
        }
    }

    /// <summary>
    /// Adds each map folder the mod lists. A map is added only when its data loads and names this
    /// mod. Dictionary.Add throws if the ID is already present, so a mod map cannot replace a base
    /// map with the same ID. The mod's MapModGameData is loaded or created last.
    /// </summary>
    public void LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
        ulong modID = modInfo.Id;
        // Local mods are read as ModProject data and the others as Mod data; the same type is used
        // for maps, texts and the mod data below.
        DataType type = modInfo.IsLocal ? DataType.ModProject : DataType.Mod;
        List<string> mapDirList = modInfo.GetModPaths(mName);

        for (int i = 0; i < mapDirList.Count; i++)
        {
            string mapID = mapDirList[i];
            // For example, folder cave is read from Map/cave/cave.
            string path = string.Format(InfoPath, mapID, mapID);
            MapInfo mapInfo = Singleton<DataManager>.Instance.Load<MapInfo>(path, type, null, modID);
            // A map is registered only when its ModID matches the mod being loaded.
            if (mapInfo != null && mapInfo.ModID == modID)
            {
                this.mMapInfoDict.Add(mapID, mapInfo);
                // mapText is used directly below, so language data must load for every map the mod
                // adds.
                LanguageData mapText = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.Map, mapID, type, modID);
                mapInfo.SetLanguageData(mapText);
                //刷地图文本
                foreach (KeyValuePair<string, RegionInfo> regionKVP in mapInfo.RegionDataDict)
                {
                    RegionInfo regionInfo = regionKVP.Value;
                    regionInfo.MapID = mapID;
                    // Regions with no text entry get placeholder text that uses the region ID for
                    // both name and description, so every region has language data.
                    if (!mapText.ChildMap.TryGetValue(regionKVP.Key, out var regionText))
                    { 
                        regionText = new LanguageData() { ID = regionKVP.Key, Type = (int)LocalizationType.Map, Map = new Dictionary<string, string>() };
                        regionText.Map["Name"] = regionKVP.Key;
                        regionText.Map["Desc"] = regionKVP.Key;
                        mapText.ChildMap[regionKVP.Key] = regionText;
                    }
                    regionInfo.SetLanguageData(regionText);
                }
                this.InitSpawnPositionMap(mapInfo);
            }
        }

        // With mName "Map", mod-wide map data lives at Map/Map in the mod's data.
        MapModGameData modInfoData = Singleton<DataManager>.Instance.Load<MapModGameData>(this.mName + "/" + this.mName, type, null, modID);
        if (modInfoData == null)
        {
            // Missing or partial mod data is filled with empty collections, so later lookups never
            // meet a null list or map.
            modInfoData = new MapModGameData() { AllMapFlags = new List<string>(), MinPathMap = new Dictionary<string, Dictionary<string, string>>() };
        }
        if (modInfoData.AllMapFlags == null)
        {
            modInfoData.AllMapFlags = new List<string>();
        }
        if (modInfoData.MinPathMap == null)
        {
            modInfoData.MinPathMap = new Dictionary<string, Dictionary<string, string>>();
        }
        // The indexer replaces an earlier entry for the same mod, unlike the Add used for maps.
        this.mModGameDataMap[modID] = modInfoData;
    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        // The tuple gives the data type and mod ID that locate the mod's folders under MapRootDir.
        var (projectType, modID) = ModManager.GetDataTypeAndModID(modInfo);
        var modMapList = modInfo.GetModPaths(mName);
        // The mod's path list is cleared and refilled by directory scan. The count returned is the
        // number of map directories.
        modMapList.Clear();
        Singleton<DataManager>.Instance.GetAllDirName(ref modMapList, MapRootDir, projectType, -1, modID);
        return modMapList.Count;
    }

    /// <summary>
    /// Null for a mod that is not loaded; SetMinPathMap and GetMapPath return early in that case.
    /// </summary>
    public MapModGameData GetModGameData(ulong modID)
    {
        this.mModGameDataMap.TryGetValue(modID, out var modGameData);
        return modGameData;
    }
    #endregion

    #region 基础信息查询
    /// <summary>
    /// Null for a map with no spawn list; MoveEntityToRandomCity and GetRandomCityPosition then try
    /// the next city.
    /// </summary>
    public string GetRandomSpawnRegionID(string mapID)
    {
        if (mSpawnPositionMap.TryGetValue(mapID, out var regions))
        {
            return regions.GetRandomValue();
        }
        return null;
    }

    /// <summary>
    /// 基于Map静态信息抽出类生成可出怪地块映射
    /// </summary>
    /// <param name="mapInfo"></param>
    private void InitSpawnPositionMap(MapInfo mapInfo)
    {
        // Breadth-first walk from MapCenterID over normal, untriggered exits that stay in this map
        // and lead to tiles shown on the map. Every reached region without NotSpawnPosition can
        // spawn, and regions cut off from the centre never can.
        List<string> spawnRegionList = new List<string>();

        // Queue entries are (map ID, region ID) pairs, although the exit filter keeps every queued
        // pair inside mapInfo's own map.
        Queue<KeyValuePair<string, string>> queue = new Queue<KeyValuePair<string, string>>();
        // d1 records each (map, region) pair as it is queued, so each region is visited at most
        // once and cycles of exits end.
        Dictionary<string, Dictionary<string, bool>> d1 = new Dictionary<string, Dictionary<string, bool>>();
        Dictionary<string, Dictionary<string, bool>> d2 = new Dictionary<string, Dictionary<string, bool>>();

        var srcMapID = mapInfo.ID;
        // A map whose MapCenterID does not resolve gets no spawn list, but a City map is still
        // added to MainCityList below.
        var startRegionInfo = GetRegionInfo(srcMapID, mapInfo.MapCenterID);
        if (startRegionInfo != null)
        {
            var regionPair = new KeyValuePair<string, string>(srcMapID, startRegionInfo.ID);
            queue.Enqueue(regionPair);
            d1.Add(srcMapID, new Dictionary<string, bool>());
            d1[srcMapID][startRegionInfo.ID] = true;
            while (queue.Count > 0)
            {
                var mapRegion = queue.Dequeue();
                var mapID = mapRegion.Key;
                var regionID = mapRegion.Value;
                var regionInfo = this.GetRegionInfo(mapID, regionID);
                // The centre region can spawn too, unless it has NotSpawnPosition, like any other
                // reached region.
                if (!regionInfo.CheckAttributes(RegionAttributes.NotSpawnPosition))
                {
                    spawnRegionList.Add(regionID);
                }

                foreach (var exitInfo in regionInfo.ExitInfoList)
                {
                    if (exitInfo.LocationID != srcMapID)
                    {
                        continue;
                    }
                    if (exitInfo.Type != ExitType.Normal)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(exitInfo.TriggerID))
                    {
                        continue;
                    }
                    // The pattern match skips exits whose target region does not resolve, so
                    // broken exits do not stop the walk.
                    if (this.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID) is RegionInfo r && r.IsShownOnMap)
                    {
                        if (!d1.TryGetValue(exitInfo.LocationID, out var ds))
                        {
                            ds = new Dictionary<string, bool>();
                            d1.Add(exitInfo.LocationID, ds);
                        }
                        if (!ds.ContainsKey(exitInfo.RegionID))
                        {
                            ds.Add(exitInfo.RegionID, true);
                            var pair = new KeyValuePair<string, string>(exitInfo.LocationID, exitInfo.RegionID);
                            queue.Enqueue(pair);
                        }
                    }
                }

                if (srcMapID == mapID)
                {
                    if (!d2.TryGetValue(mapID, out var ds))
                    {
                        ds = new Dictionary<string, bool>();
                        d2.Add(mapID, ds);
                    }
                    if (!ds.ContainsKey(regionInfo.ID))
                    {
                        ds.Add(regionInfo.ID, true);
                    }
                }
            }
        }

        // Maps with no spawn region get no entry, so GetRandomSpawnRegionID returns null for them.
        if (spawnRegionList.Count > 0)
        {
            mSpawnPositionMap[mapInfo.ID] = spawnRegionList;
        }

        // City maps join MainCityList whether or not they have spawn regions;
        // GetRandomCityPosition skips those without one.
        if (mapInfo.MapType == MapInfoType.City)
        {
            MainCityList.Add(mapInfo.ID);
        }
    }

    /// <summary>
    /// Drops the save and resets the runtime flags, state and per-frame lists. It also empties
    /// every static region's entity list, so no entity IDs of the unloaded save remain.
    /// LoadUserData clears Destinations and stops navigation when the next save loads.
    /// </summary>
    void IModel.UnloadUserData()
    {
        this.mUserData = null;
        this.IsMoving = false;
        this.IsUpdating = false;
        this.IsTeleporting = false;
        this.CheckNavigation = false;
        this.CurrentState = MapPlayerState.Idle;
        this.MovedChrEntityList.Clear();
        this.ActiveAttackChrIDList.Clear();
        this.NavigationStepList.Clear();
        foreach (var locationInfo in mMapInfoDict)
        {
            foreach (var region in locationInfo.Value.RegionDataDict)
            {
                region.Value.EntityIDList.Clear();
            }
        }
    }

    void IModel.SaveGame(string path)
    {
        // mUserData must be non-null here; it is written under the model name Map.
        Singleton<DataManager>.Instance.Save(this.mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// modID 0 saves the base map game data through GlobalManager. Any other ID writes that mod's
    /// MapModGameData to Map/Map in the mod's data, and does nothing for a mod that is not loaded.
    /// </summary>
    public void SaveByEditor(ulong modID = 0)
    {
        if (modID == 0)
        { 
            SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.Map);
            return;
        }
        DataType type = ModManager.GetDataTypeByModID(modID);
        if (mModGameDataMap.TryGetValue(modID, out var mapModInfo))
        { 
            Singleton<DataManager>.Instance.Save(this.mName + "/" + this.mName, mapModInfo, type, modID: modID);
        }
    }
    #endregion

    /// <summary>
    /// 获取地图静态数据
    /// </summary>
    public MapInfo GetMapInfo(string mapID)
    {
        // Null or empty IDs return null before the lookup, since Dictionary.TryGetValue throws
        // ArgumentNullException on a null key. Unknown IDs also give null.
        if (string.IsNullOrEmpty(mapID))
        {
            return null;
        }
        mMapInfoDict.TryGetValue(mapID, out var mapInfo);
        return mapInfo;
    }

    /// <summary>
    /// Returns the live dictionary, so changes made through it change the model.
    /// </summary>
    public Dictionary<string, MapInfo> GetAllMapInfos()
    {
        return this.mMapInfoDict;
    }

    /// <summary>
    /// Appends matching maps to the caller's list without clearing it and then sorts the whole
    /// list, so entries the caller had already added are sorted as well.
    /// </summary>
    public void GetSortedLocationList(List<MapInfo> list, ulong modID = 0)
    {
        foreach (var kvp in this.mMapInfoDict)
        {
            // Without a mod ID, all maps are listed except those hidden in the current mod. With a
            // mod ID, only that mod's maps are listed.
            if (modID == 0 && (ModManager.CurModID == 0 || !kvp.Value.HiddenInMod) || kvp.Value.ModID == modID)
            {
                list.Add(kvp.Value);
            }
        }
        // Sort order: maps not hidden in the mod first, then alliance, city, suburb and all
        // others, and finally by ID.
        list.Sort((location1, location2) =>
        {
            if (location1.HiddenInMod == location2.HiddenInMod)
            {
                bool isAlliance1 = location1.MapType == MapInfoType.Alliance;
                bool isAlliance2 = location2.MapType == MapInfoType.Alliance;
                // For example, take two maps shown in the mod, one City and one Alliance:
                // isAlliance differs, so the Alliance map sorts first before the City test is
                // reached.
                if (isAlliance1 == isAlliance2)
                {
                    bool isCity1 = location1.MapType == MapInfoType.City;
                    bool isCity2 = location2.MapType == MapInfoType.City;
                    if (isCity1 == isCity2)
                    {
                        bool isSuburb1 = location1.MapType == MapInfoType.Suburd;
                        bool isSuburb2 = location2.MapType == MapInfoType.Suburd;
                        if (isSuburb1 == isSuburb2)
                        {
                            // Maps of the same group are ordered by string.CompareTo, which
                            // compares with the current culture, so ID "10" comes before "9".
                            return location1.ID.CompareTo(location2.ID);
                        }
                        else
                        {
                            return isSuburb1 ? -1 : 1;
                        }
                    }
                    else
                    {
                        return isCity1 ? -1 : 1;
                    }
                }
                else
                {
                    return isAlliance1 ? -1 : 1;
                }
            }
            else
            {
                return location1.HiddenInMod ? 1 : -1;
            }
        });
    }

    /// <summary>
    /// Returns false only when no save dictionary is loaded or the ID is empty. It does not check
    /// that the map exists, so an unknown map ID still gets an empty MapData stored in the save.
    /// </summary>
    public bool TryGetMapData(string mapID, out MapData mapData)
    {
        mapData = null;
        if (this.mUserData?.mMapDataDict == null || string.IsNullOrEmpty(mapID))
        {
            return false;
        }
        // Creates and stores an empty MapData on first access, so a true result always gives a
        // usable MapData.
        if (!this.mUserData.mMapDataDict.TryGetValue(mapID, out mapData))
        {
            mapData = new MapData() { ID = mapID, RegionDataDict = new Dictionary<string, RegionInfo>(), RegionOverrideDict = new Dictionary<string, RegionOverride>() };
            mUserData.mMapDataDict[mapID] = mapData;
        }
        return true;
    }

    /// <summary>
    /// 获取驿站信息
    /// </summary>
    public StableInfo GetStableInfo(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        // stableInfoMap is looked up by map ID, and EnterMap passes the current location ID, so
        // each map has at most one stable.
        mGameData.stableInfoMap.TryGetValue(id, out var stableInfo);
        return stableInfo;
    }

    #region 运行时查询
    /// <summary>
    /// Prepares the player on entering a map. It resets movement state, repairs the saved position
    /// in stages, resumes or schedules a teleport and sets the map's music.
    /// </summary>
    public void EnterMap(string locationID)
    {
        this.IsMoving = false;
        this.IsUpdating = false;
        this.IsTeleporting = false;
        this.CheckNavigation = false;
        this.CurrentState = MapPlayerState.Idle;
        this.MovedChrEntityList.Clear();
        this.ActiveAttackChrIDList.Clear();
        this.NavigationStepList.Clear();

        this.mUserData.LocationID = locationID;
        // Only a missing region is filled here; a stale region that is not empty is caught by the
        // null check below.
        if (string.IsNullOrEmpty(this.mUserData.RegionID))
        {
            var stable = GetStableInfo(mUserData.LocationID);
            if (stable != null)
            {
                this.mUserData.RegionID = stable.Region;
            }
            else
            {
                // Stable maps start at the stable region; others use StartRegionID.
                this.mUserData.RegionID = this.mMapInfoDict[this.mUserData.LocationID].StartRegionID;
            }
        }
        RegionInfo regionInfo = this.GetRegionInfo(this.mUserData.LocationID, this.mUserData.RegionID);
        // If the saved region no longer exists, falls back to the map start. If the map itself is
        // gone, falls back to the game start location.
        if (regionInfo == null)
        {
            if (mMapInfoDict.TryGetValue(mUserData.LocationID, out var mapInfo))
            {
                this.mUserData.RegionID = mapInfo.StartRegionID;
            }
            else
            {
                this.mUserData.LocationID = mGameData.StartLocationID;
                // The configured start location must exist, since this index has no further
                // fallback.
                this.mUserData.RegionID = this.mMapInfoDict[this.mUserData.LocationID].StartRegionID;
            }
        }

        // Broadcast after the repair, so listeners read a region that exists.
        EventDispatcher.Broadcast("Map.UpdateMapOnMove");
        // A pending teleport from the save is resumed. Otherwise a player loaded on the cart or
        // ship map is sent to the start location one time unit later.
        if (string.IsNullOrEmpty(this.mUserData.TeleportLocationID) || !DelayedTeleport(this.mUserData.TeleportLocationID, this.mUserData.TeleportRegionID, 1))
        {
            this.mUserData.TeleportLocationID = null;
            this.mUserData.TeleportRegionID = null;
            if (this.mUserData.LocationID == mGameData.CartLocationID || this.mUserData.LocationID == mGameData.ShipLocationID)
            {
                this.mUserData.TeleportLocationID = mGameData.StartLocationID;
                this.mUserData.TeleportRegionID = this.GetMapInfo(mGameData.StartLocationID).StartRegionID;
                DelayedTeleport(this.mUserData.TeleportLocationID, this.mUserData.TeleportRegionID, 1);
            }
        }

        // DelayedTeleport only starts a countdown, so the player is still on this map and its
        // music is the one set.
        var mapInfo1 = GetMapInfo(mUserData.LocationID);
        SingletonMonoBehaviour<AudioManager>.Instance.SetCustomBGMList(mapInfo1.Musics);
    }

    /// <summary>
    /// 导向离开地图的界面
    /// </summary>
    public void LeaveMap()
    {
        // A transfer move, so listeners receive Map.UpdateExit instead of the step-move update;
        // stopNavigation keeps its default of true.
        MoveTo(mGameData.HomeMapID, mGameData.HomeExitRegionID, true);
    }

    /// <summary>
    /// 玩家是否拥有某状态
    /// </summary>
    /// <returns></returns>
    public bool HasState(MapPlayerState state)
    {
        // States are bit flags: HasState needs every requested bit to be set.
        return (CurrentState & state) == state;
    }

    /// <summary>
    /// ORs flags in without touching the others, and adding a flag already set changes nothing. For
    /// example, with Arrested set, AddState(Teleporting) leaves both set, and HasState(Arrested |
    /// Teleporting) is then true.
    /// </summary>
    public void AddState(MapPlayerState state)
    {
        CurrentState |= state;
    }

    /// <summary>
    /// ANDs with the complement, so only the given bits clear and removing an unset flag does
    /// nothing.
    /// </summary>
    public void RemoveState(MapPlayerState state)
    {
        CurrentState &= ~state;
    }

    /// <summary>
    /// The same three flags that MoveTo uses to queue a move and StartNavigation uses to refuse
    /// one.
    /// </summary>
    public bool IsAnimating()
    {
        return IsMoving || IsUpdating || IsTeleporting;
    }

    //指定方向移动
    public void MoveTo(int direction, bool manual = true)
    {
        // The current region must resolve. With no passable exit in that direction, the call ends
        // with no record and no state change.
        var curLocationInfo = this.GetCurRegionInfo();
        var exit = curLocationInfo.GetPassableExitInfo(direction, this.mUserData.MapFlags);
        if (exit != null)
        {
            // Manual moves need exactly the Idle state; any flag at all blocks them.
            if (this.CurrentState == MapPlayerState.Idle)
            {
                var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                // A leader who cannot use the exit also ends the call without a record; only a
                // non-Idle state records CannotMove.
                if (exit.CanMoveTo(chr))
                {
                    // Auto-navigation stops before an unknown or unexplored NeedExplore region
                    // instead of walking in.
                    if (!manual)
                    {
                        RegionInfo regionInfo = GetRegionInfo(exit.LocationID, exit.RegionID);
                        if (regionInfo == null || regionInfo.CheckAttributes(RegionAttributes.NeedExplore) && !this.IsRegionExplored(exit.LocationID, exit.RegionID))
                        {
                            this.StopNavigation();
                            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(Singleton<LocalizationManager>.Instance.GetText("2056"));
                            return;
                        }
                    }

                    // The animation event goes out before the position changes. The inner call is
                    // a step move and stops navigation only for manual moves, so an automatic step
                    // keeps the route.
                    EventDispatcher.Broadcast<int>("Map.PlayerMoveAnim", direction);
                    this.MoveTo(exit.LocationID, exit.RegionID, false, manual);
                }
            }
            else
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetText(ConstText.CannotMove));
            }
        }

    }

    // 直接移动到某位置
    public void MoveTo(string locationID, string regionID, bool isTransfer = true, bool stopNavigation = true)
    {
        // Unknown targets end the call before anything else, so navigation is not stopped and
        // nothing is queued.
        var curLocationInfo = this.GetMapInfo(locationID);
        var curRegionInfo = GetRegionInfo(locationID, regionID);
        if (curLocationInfo == null || curRegionInfo == null)
        {
            return;
        }
        if (stopNavigation)
        {
            this.StopNavigation();
        }

        // While an animation runs, the move is queued and OnMoveComplete starts it later.
        if (this.IsMoving || this.IsUpdating || this.IsTeleporting)
        {
            this.Destinations.Enqueue(new DestinationData() { LocatinID = locationID, RegionID = regionID, IsTransfer = isTransfer });
        }
        else
        {
            // leaderWork is used only on the branch where the player is already at home.
            Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
            WorkData leaderWork = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(leader.ID);
            // Three cases follow: coming home from elsewhere, moving inside home, and moving
            // anywhere other than home.
            if (locationID == mGameData.HomeMapID)
            {
                if (this.mUserData.LocationID != mGameData.HomeMapID)
                {
                    // Coming home from outside: every dispatched character is moved home and
                    // unscheduled, and the list then holds only the leader.
                    if (mUserData.DispatchedChrIDList.Count > 0)
                    {
                        //从家里返回时将所有派遣角色都视为旅行队成员
                        foreach (int chrID in mUserData.DispatchedChrIDList)
                        {
                            SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
                            MapEntityData entity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrID);
                            if (entity != null)
                            {
                                this.MoveEntity("home", "0", entity);
                            }
                        }
                        mUserData.DispatchedChrIDList.Clear();
                    }
                    // The leader is added after the clear, so on returning home the party holds
                    // the leader alone.
                    mUserData.DispatchedChrIDList.Add(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);

                    IsTraveling = false;
                    if (GlobalUserSettingManager.Setting.AutoPutInStorage)
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.MoveBackpackItemWhenBackHome();
                    }
                    SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.EntityDetail);
                }
                else
                {
                    // Moving inside home ends the leader's schedule and, if the leader is
                    // sleeping, recalls them from that building.
                    if (leaderWork.Schedule != DispatchType.None)
                    {
                        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(leader.ID);
                    }
                    if (leaderWork.Dispatch == DispatchType.Sleeping)
                    {
                        SingletonMonoBehaviour<HouseModel>.Instance.RecallChr(leaderWork.DispatchBuildingID, leader.ID);
                    }
                }
            }
            else
            {
                // The first move away from home starts a trip with the leader as the only
                // dispatched character.
                if (mUserData.LocationID == mGameData.HomeMapID && !IsTraveling)
                {
                    IsTraveling = true;
                    this.mUserData.DispatchedChrIDList.Clear();
                    this.DispatchChr(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
                }
            }
            // The previous position is kept for the leave triggers and for escaping.
            this.mUserData.LastLocationID = this.mUserData.LocationID;
            this.mUserData.LastRegionID = this.mUserData.RegionID;
            this.mUserData.LocationID = locationID;
            this.mUserData.RegionID = regionID;
            // A step move sends Map.UpdateMapOnMove and a transfer sends Map.UpdateExit with true;
            // OnPlayerMove goes out in both cases.
            if (!isTransfer)
            {
                EventDispatcher.Broadcast("Map.UpdateMapOnMove");
            }
            else
            {
                EventDispatcher.Broadcast<bool>("Map.UpdateExit", true);
            }

            EventDispatcher.Broadcast("OnPlayerMove");
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.EntityDetail);
            SingletonMonoBehaviour<UIManager>.Instance.CloseUnique(PanelEnum.SelectBackpack);
        }
    }

    //移动动画结束后的回调
    public void OnMoveComplete()
    {
        // IsTeleporting is left as it is, so a pending teleport still makes MoveTo queue the
        // destination taken below.
        IsMoving = false;
        IsUpdating = false;
        // Handles the region just left only when the player really moved away from it: the
        // restroom leave text, and removal of a dynamic restroom together with its leftover
        // entities.
        RegionInfo lastRegionInfo = GetRegionInfo(this.mUserData.LastLocationID, this.mUserData.LastRegionID);
        if (lastRegionInfo != null)
        {
            if (!this.IsPlayerPosition(this.mUserData.LastLocationID, this.mUserData.LastRegionID))
            {
                if (lastRegionInfo.CheckAttributes(RegionAttributes.RestRoom))
                {
                    string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.LeaveRestRoom);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
                }
                if (this.IsDynamicRestroom(this.mUserData.LastLocationID, this.mUserData.LastRegionID))
                {
                    this.RemoveDynamicRestroom(this.mUserData.LastLocationID, this.mUserData.LastRegionID);
                }
            }
        }

        bool isExploreNew = false;
        RegionInfo curRegionInfo = this.GetRegionInfo(mUserData.LocationID, this.mUserData.RegionID);
        // The current region is used without a null check, so the saved position must resolve when
        // a move completes.
        if (curRegionInfo.CheckAttributes(RegionAttributes.NeedExplore))
        {
            // isExploreNew is true only on the first visit to a NeedExplore region and is passed
            // to the overview update below.
            isExploreNew = SetRegionExplored(mUserData.LocationID, mUserData.RegionID);
        }
        if (curRegionInfo.CheckAttributes(RegionAttributes.RestRoom))
        {
            string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.EnterRestRoom);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
        }

        // Snapshots the region's entities before dispatched characters and followers are moved in
        // below. Only entities already present get Notify later, not the party that just arrived.
        List<string> entityIDList = ListPool<string>.Get();
        entityIDList.AddRange(curRegionInfo.EntityIDList);

        // Dispatched characters follow the player into the new region. MoveEntity returns at once
        // for any already there and for IDs with no entity.
        foreach (int dispatchChrID in this.mUserData.DispatchedChrIDList)
        {
            MapEntityData dispatchChrEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(dispatchChrID);
            if (dispatchChrEntity != null)
            {
                this.MoveEntity(mUserData.LocationID, mUserData.RegionID, dispatchChrEntity);
            }
        }

        //跟随角色移除前一个地图中的实体引用,将其添加到当前地图
        foreach (string followerID in SingletonMonoBehaviour<MapEntityModel>.Instance.FollowerSet)
        {
            MapEntityData follower = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(followerID);
            this.MoveEntity(mUserData.LocationID, mUserData.RegionID, follower);
        }

        // Reaching the temporarily marked region clears the mark, which also refreshes that tile.
        if (IsTemporaryMarkedPosition(mUserData.LocationID, mUserData.RegionID))
        {
            SetTemporaryMarkedPosition(null, null);
        }

        EventDispatcher.Broadcast<bool>("MapOverview.UpdateOnMoveComplete", isExploreNew);

        // The positions are copied before any trigger runs; the context, the quest calls, the trap
        // and the Wudao check all use these copies.
        string currentLocationID = this.mUserData.LocationID;
        string currentRegionID = this.mUserData.RegionID;
        string lastLocationID = this.mUserData.LastLocationID;
        string lastRegionID = this.mUserData.LastRegionID;
        // The whole trigger chain is skipped while PreventTriggerMoveEvent is set, a QuestMessage
        // panel is open, or the player is arrested or attacked.
        if (!GameTempValue.PreventTriggerMoveEvent && !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage) 
            && !HasState(MapPlayerState.Arrested) && !HasState(MapPlayerState.Attacked))
        {
            //触发点效果
            Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            context.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
            context.SetObjectArg(ContextArgType.LocationID, currentLocationID);
            context.SetObjectArg(ContextArgType.RegionID, currentRegionID);
            context.SetObjectArg(ContextArgType.LastLocationID, lastLocationID);
            context.SetObjectArg(ContextArgType.LastRegionID, lastRegionID);
            // Map leave and enter events fire only when the map changed, and the leave event needs
            // a previous map. The region leave events below need both previous IDs.
            if (!string.Equals(lastLocationID, currentLocationID))
            {
                if (!string.IsNullOrEmpty(lastLocationID))
                {
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.LeaveMapnEvent, context);
                }
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.EnterMapnEvent, context);
                MapInfo mapInfo = GetMapInfo(currentLocationID);
                SingletonMonoBehaviour<AudioManager>.Instance.SetCustomBGMList(mapInfo.Musics);
            }
            if (!string.IsNullOrEmpty(lastLocationID) && !string.IsNullOrEmpty(lastRegionID))
            {
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.PlayerLeaveEvent, context);
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.PlayerLeaveAnyPositionEvent, context);
            }

            // PlayerMoveEvent fires on every move, after the map and leave events. The context
            // goes back to the pool before the later stages, which do not use it.
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.PlayerMoveEvent, context);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
            
            // The same guards are checked again before each stage, because any earlier trigger,
            // festival or quest can queue a destination, open a QuestMessage panel or set the
            // arrested or attacked state. Each of these stops the later stages.
            if (Destinations.Count == 0 && !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage) 
                && !HasState(MapPlayerState.Arrested) && !HasState(MapPlayerState.Attacked))
            {
                SingletonMonoBehaviour<FestivalModel>.Instance.TriggerFestivalEvent();
            }

            // A region quest is tried only when TriggerQuestInMap returns false, so a map quest
            // takes precedence over one for the region.
            if (Destinations.Count == 0 && !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage) 
                && !HasState(MapPlayerState.Arrested) && !HasState(MapPlayerState.Attacked))
            {
                //触发地图任务
                if (!SingletonMonoBehaviour<QuestModel>.Instance.TriggerQuestInMap(currentLocationID))
                {
                    //触发区域任务
                    SingletonMonoBehaviour<QuestModel>.Instance.TriggerQuestInPosition(currentLocationID, currentRegionID);
                }
            }


            if (Destinations.Count == 0 && !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage) 
                && !HasState(MapPlayerState.Arrested) && !HasState(MapPlayerState.Attacked))
            {
                //实体的触发动画
                for (int i = 0; i < entityIDList.Count; i++)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityIDList[i]).Notify();
                }
            }
            
            if (Destinations.Count == 0 && !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage) 
                && !HasState(MapPlayerState.Arrested) && !HasState(MapPlayerState.Attacked))
            {
                //区域陷阱
                TriggerRegionTrap(currentLocationID, currentRegionID);
            }
        }

        // The pooled snapshot is returned whether or not the triggers ran.
        ListPool<string>.Recycle(entityIDList);
        EventDispatcher.Broadcast("MapOverview.UpdateCurrentPos");

        // Wudao handling depends on the map just left: leaving the stage map ends the tower, and
        // staying on it triggers the trap of the new region.
        if (SingletonMonoBehaviour<WudaoModel>.Instance.IsStageOn() && lastLocationID == SingletonMonoBehaviour<WudaoModel>.Instance.mGameData.MapID)
        {
            if (currentLocationID != SingletonMonoBehaviour<WudaoModel>.Instance.mGameData.MapID)
            {
                SingletonMonoBehaviour<WudaoModel>.Instance.LeaveTower();
            }
            else
            {
                //更新无道
                SingletonMonoBehaviour<WudaoModel>.Instance.TriggerTrap(mUserData.RegionID);
            }
        }

        // A move queued while an animation ran is started only now. It is started after the events
        // above, so they fire for this step first.
        if (this.Destinations.Count > 0)
        {
            DestinationData destinationData = this.Destinations.Dequeue();
            this.MoveTo(destinationData.LocatinID, destinationData.RegionID, destinationData.IsTransfer);
        }

        // Lets GameLateUpdate take the next auto-navigation step after this move has settled.
        CheckNavigation = true;
    }
    #endregion

    #region 导航
    /// <summary>
    /// Computes a route from the saved position and takes its first step at once. It is refused
    /// while animating, and when game time is stopped outside the overture the route is discarded.
    /// </summary>
    public void StartNavigation(string destinationMapId, string destinationRegionId)
    {
        if (IsMoving || IsUpdating || IsTeleporting)
        {
            return;
        }
        // Asking to navigate while a route exists cancels that route instead of starting a new
        // one.
        if (NavigationStepList.Count > 0)
        {
            this.StopNavigation();
            return;
        }
        // Clears any leftover state so the new route starts at step 0.
        this.StopNavigation();

        this.NavigationBetweenNeighboringLocations(destinationMapId, destinationRegionId, this.NavigationStepList);

        if (this.NavigationStepList.Count > 0 && (SingletonMonoBehaviour<TimeModel>.Instance.Running() || GameTempValue.IsOverture))
        {
            // NavigationStep advances after the first step is taken; the following steps come from
            // GameLateUpdate.
            this.MoveTo(this.NavigationStepList[this.NavigationStep++].Direction, false);
        }
        else
        {
            this.StopNavigation();
        }
    }

    //中断导航
    public void StopNavigation()
    {
        // Steps go back to the pool before the list is cleared, and CheckNavigation is reset so a
        // pending GameLateUpdate takes no further step.
        this.NavigationStep = 0;
        this.CheckNavigation = false;
        foreach (NavigationStep navigationStep in NavigationStepList)
        {
            this.RecycleStep(navigationStep);
        }
        this.NavigationStepList.Clear();
    }

    // A*算法核心，遍历后将寻路过程记录在results列表中
    public void NavigationBetweenNeighboringLocations(string destinationMapId, string destinationRegionId, List<NavigationStep> results)
    {
        // Searches from the saved position and appends the steps to results, which StartNavigation
        // passes empty.
        AStarNavigation(mUserData.LocationID, mUserData.RegionID, destinationMapId, destinationRegionId, ref results);
    }

    // A*算法核心，遍历后将寻路过程记录在results列表中
    public void AStarNavigation(string startMapId, string startRegionID, string targetMapId, string targetRegionId, ref List<NavigationStep> results)
    {
        // Already at the target: results stays unchanged, and StartNavigation then stops
        // navigation.
        if (startMapId == targetMapId && startRegionID == targetRegionId)
        {
            return;
        }
        // An unknown target region returns before any pooled collection is taken.
        RegionInfo targetRegion = this.GetRegionInfo(targetMapId, targetRegionId);
        if (targetRegion == null)
        {
            return;
        }

        // Every working collection comes from a pool and goes back at the end, whether or not a
        // route was found.
        List<NavigationCell> openSet = ListPool<NavigationCell>.Get();
        List<NavigationCell> closedSet = ListPool<NavigationCell>.Get();
        List<NavigationCell> cellList = ListPool<NavigationCell>.Get();
        Dictionary<string, HashSet<string>> mapRegionMap = DictionaryPool<string, HashSet<string>>.Get();
        // Keys exist only for the start and target maps. Both indexers below rely on the exit
        // filter above, which keeps every cell in one of these two maps.
        Dictionary<string, HashSet<string>> mapRegionVisitedMap = DictionaryPool<string, HashSet<string>>.Get();
        //仅记录起点和终点地图的地块，其他地图地块的访问记录则无需存储，减消耗
        mapRegionMap[startMapId] = HashSetPool<string>.Get();
        mapRegionMap[targetMapId] = HashSetPool<string>.Get();
        mapRegionVisitedMap[startMapId] = HashSetPool<string>.Get();
        mapRegionVisitedMap[targetMapId] = HashSetPool<string>.Get();

        // The start cell has no Parent, and the backtrack below stops when it reaches it, so the
        // start position never becomes a step.
        NavigationCell startCell = GetCell();
        cellList.Add(startCell);
        startCell.MapId = startMapId;
        startCell.RegionID = startRegionID;
        openSet.Add(startCell);

        mapRegionMap[startCell.MapId].Remove(startCell.RegionID);

        while (openSet.Count > 0)
        {
            // openSet is kept sorted by Cost, so index 0 is always the cheapest cell still open.
            NavigationCell cell = openSet[0];
            openSet.RemoveAt(0);
            closedSet.Add(cell);

            mapRegionVisitedMap[cell.MapId].Add(cell.RegionID);
            mapRegionMap[cell.MapId].Remove(cell.RegionID);
            if (cell.MapId == targetMapId && cell.RegionID == targetRegionId)
            {
                // Walks Parent links from the target back to the start and inserts each step at
                // the same index, so results ends up in walking order after whatever it already
                // held. For example, a route S→A→B inserts B and then A at index n, leaving A, B.
                NavigationCell node = cell;
                var insertIndex = results.Count;
                while (node != startCell)
                {
                    NavigationStep step = GetStep();
                    step.MapID = node.MapId;
                    step.RegionID = node.RegionID;
                    step.Direction = node.Direction;
                    results.Insert(insertIndex, step);
                    node = node.Parent;
                }

                break;
            }
            RegionInfo regionInfo = this.GetRegionInfo(cell.MapId, cell.RegionID);
            foreach (var exitInfo in regionInfo.ExitInfoList)
            {
                // Only exits that lead into the start map or the target map are followed, so a
                // route that has to pass through a third map is never found.
                if (exitInfo.LocationID != startMapId && exitInfo.LocationID != targetMapId)
                {
                    continue;
                }

                // Exits that the current map flags keep closed are not followed, so routes never
                // pass a locked exit.
                if (!exitInfo.IsAcitve(this.mUserData.MapFlags))
                {
                    continue;
                }

                //判读该地图该地块是否已经访问(不考虑中途经过了其他地图后再到该地图)
                if (mapRegionVisitedMap.TryGetValue(exitInfo.LocationID, out var visitedRegions) && visitedRegions.Contains(exitInfo.RegionID))
                {
                    continue;
                }

                //判断cell是否在开集列表中
                if (!mapRegionMap.TryGetValue(exitInfo.LocationID, out var opensets) || !opensets.Contains(exitInfo.RegionID))
                {
                    NavigationCell newCell = GetCell();
                    cellList.Add(newCell);
                    newCell.MapId = exitInfo.LocationID;
                    newCell.RegionID = exitInfo.RegionID;
                    newCell.Parent = cell;
                    newCell.Direction = exitInfo.Direction;
                    // Every exit costs 1, so this is a breadth-first search ordered by step count;
                    // there is no distance heuristic.
                    newCell.Cost = cell.Cost + 1;
                    // Finds the first open cell with a higher cost and inserts before it, so
                    // openSet stays sorted by Cost and cells of equal cost keep arrival order. For
                    // example, with costs [2,2,3], a new cost-2 cell goes to index 2.
                    int removeIndex = 0;
                    foreach (var opensetCell in openSet)
                    {
                        if (newCell.Cost < opensetCell.Cost)
                        {
                            break;
                        }
                        removeIndex++;
                    }
                    openSet.Insert(removeIndex, newCell);
                    mapRegionMap[exitInfo.LocationID].Add(exitInfo.RegionID);
                }
            }
        }

        // Cells on the found route are recycled too. The steps copied their map, region and
        // direction, so nothing kept refers to a pooled cell.
        foreach (NavigationCell cell in cellList)
        {
            this.RecycleCell(cell);
        }

        foreach (var kvp in mapRegionMap)
        {
            HashSetPool<string>.Recycle(kvp.Value);
        }
        DictionaryPool<string, HashSet<string>>.Recycle(mapRegionMap);

        foreach (var kvp in mapRegionVisitedMap)
        {
            HashSetPool<string>.Recycle(kvp.Value);
        }
        DictionaryPool<string, HashSet<string>>.Recycle(mapRegionVisitedMap);


        ListPool<NavigationCell>.Recycle(openSet);
        ListPool<NavigationCell>.Recycle(closedSet);
        ListPool<NavigationCell>.Recycle(cellList);
    }
    #endregion

    #region 临时标记
    /// <summary>
    /// Returns the save's two-slot array itself, so writing through it changes the mark without the
    /// tile refresh that SetTemporaryMarkedPosition sends.
    /// </summary>
    public string[] GetTemporaryMarkedPosition()
    {
        return mUserData.TemporaryMarkIds;
    }

    /// <summary>
    /// Passing null as the map ID clears the mark; OnMoveComplete does this when the player reaches
    /// it.
    /// </summary>
    public void SetTemporaryMarkedPosition(string mapId, string regionId)
    {
        string previousMapId = this.mUserData.TemporaryMarkIds[0];
        string previousRegionId = this.mUserData.TemporaryMarkIds[1];
        this.mUserData.TemporaryMarkIds[0] = mapId;
        this.mUserData.TemporaryMarkIds[1] = regionId;
        
        // Both the previous mark and the new one refresh their tiles. A null map ID means no mark.
        if (previousMapId != null)
        {
            EventDispatcher.Broadcast("MapOverview.UpdateRegionUI", previousMapId, previousRegionId);
        }
        if (mapId != null)
        {
            EventDispatcher.Broadcast("MapOverview.UpdateRegionUI", mapId, regionId);
        }
    }

    /// <summary>
    /// Compares both slots with ordinary string equality against the given position.
    /// </summary>
    public bool IsTemporaryMarkedPosition(string mapId, string regionId)
    {
        return mUserData.TemporaryMarkIds[0] == mapId && mUserData.TemporaryMarkIds[1] == regionId;
    }
    #endregion

    #region 地图标记
    /// <summary>
    /// Marks are stored as map ID → region ID → mark. Empty IDs or a missing table give false and a
    /// null mark.
    /// </summary>
    public bool TryGetMapMark(string mapId, string regionId, out MapMark mark)
    {
        if (this.mUserData.MapMarkDict == null)
        {
            mark = null;
            return false;
        }
        if (!string.IsNullOrEmpty(mapId) && !string.IsNullOrEmpty(regionId) && this.mUserData.MapMarkDict.TryGetValue(mapId, out var regionDict))
        {
            return regionDict.TryGetValue(regionId, out mark);
        }
        mark = null;
        return false;
    }

    /// <summary>
    /// Removes only the region entry; an emptied map table stays, and GetMarkedRregionList skips
    /// it.
    /// </summary>
    public void RemoveMapMark(string mapId, string regionId)
    {
        if (this.mUserData.MapMarkDict == null || !this.mUserData.MapMarkDict.TryGetValue(mapId, out var regionDict))
        {
            return;
        }
        regionDict.Remove(regionId);
        EventDispatcher.Broadcast("MapOverview.UpdateRegionUI", mapId, regionId);
    }

    /// <summary>
    /// Creates the nested tables on demand, then sets the sprite and the current colour; an
    /// existing mark keeps its Note.
    /// </summary>
    public void SetMapMark(string mapId, string regionId, string spriteName)
    {
        if (this.mUserData.MapMarkDict == null)
        {
            this.mUserData.MapMarkDict = new Dictionary<string, Dictionary<string, MapMark>>();
        }

        if (!this.mUserData.MapMarkDict.TryGetValue(mapId, out var regionDict))
        {
            regionDict = new Dictionary<string, MapMark>();
            this.mUserData.MapMarkDict[mapId] = regionDict;
        }

        if (!regionDict.TryGetValue(regionId, out var mark))
        {
            mark = new MapMark();
            regionDict[regionId] = mark;
        }
        mark.SpriteName = spriteName;
        mark.Color = CurrentMarkColor;
        EventDispatcher.Broadcast("MapOverview.UpdateRegionUI", mapId, regionId);
    }

    /// <summary>
    /// Only an existing mark takes the note; for an unmarked region the note is dropped.
    /// </summary>
    public void SetMarkNote(string mapId, string regionId, string note)
    {
        if (TryGetMapMark(mapId, regionId, out var mark))
        {
            mark.Note = note;
        }
    }

    /// <summary>
    /// Appends "map/region" strings for marks whose region still resolves, so marks on removed
    /// regions are left out without being deleted.
    /// </summary>
    public void GetMarkedRregionList(List<string> result)
    {
        if (this.mUserData.MapMarkDict == null)
        {
            return;
        }
        foreach (var mapKvp in this.mUserData.MapMarkDict)
        {
            if (mapKvp.Value.Count == 0)
            {
                continue;
            }

            string mapID = mapKvp.Key;
            foreach (var regionKvp in mapKvp.Value)
            {
                string regionID = regionKvp.Key;
                var regionInfo = GetRegionInfo(mapID, regionID);
                if (regionInfo != null)
                {
                    result.Add(Singleton<LocalizationManager>.Instance.Format("{0}/{1}", mapID, regionID));
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Looks the region up in the player's current map, or in mEditorLocationID while no save is
    /// loaded.
    /// </summary>
    public RegionInfo GetRegionInfo(string regionID)
    {
        string locationID;
        if (mUserData == null)
        {
            locationID = this.mEditorLocationID;
        }
        else
        {
            locationID = this.mUserData.LocationID;
        }
        return GetRegionInfo(locationID, regionID);
    }

    /// <summary>
    /// Saved per-save region data takes precedence over the static map definition.
    /// </summary>
    public RegionInfo GetRegionInfo(string locationID, string regionID)
    {
        // A null or empty region ID returns null. With a save loaded, TryGetMapData stores an
        // empty MapData for the map as a side effect, so even a plain lookup adds a map entry to
        // the save.
        if (string.IsNullOrEmpty(regionID))
        {
            return null;
        }
        if (TryGetMapData(locationID, out var mapData) && mapData.RegionDataDict.TryGetValue(regionID, out var regionInfo))
        {
            return regionInfo;
        }
        else if (this.GetMapInfo(locationID) is MapInfo locationInfo && locationInfo.RegionDataDict.TryGetValue(regionID, out regionInfo))
        {
            return regionInfo;
        }
        return null;
    }

    /// <summary>
    /// Same two-level check as GetRegionInfo, including the side effect of creating a MapData entry
    /// when a save is loaded.
    /// </summary>
    public bool IsRegionExist(string locationID, string regionID)
    {
        if (string.IsNullOrEmpty(regionID))
        {
            return false;
        }
        if (TryGetMapData(locationID, out var mapData) && mapData.RegionDataDict.ContainsKey(regionID))
        {
            return true;
        }
        else if (this.GetMapInfo(locationID) is MapInfo locationInfo && locationInfo.RegionDataDict.ContainsKey(regionID))
        {
            return true;
        }
        return false;
    }

    //返回当前地图信息
    public MapInfo GetCurLocation()
    {
        // Null when the current map ID is not loaded.
        MapInfo locationInfo = GetMapInfo(this.mUserData.LocationID);
        return locationInfo;
    }

    //返回当前地块信息
    public RegionInfo GetCurRegionInfo()
    {
        return GetRegionInfo(this.mUserData.LocationID, this.mUserData.RegionID);
    }

    /// <summary>
    /// Null IDs, and saves without an explored table, count as unexplored.
    /// </summary>
    public bool IsRegionExplored(string mapID, string regionID)
    {
        if (mapID == null || regionID == null)
        {
            return false;
        }
        if (this.mUserData.ExploredPositionMap == null)
        {
            return false;
        }
        // A region counts as explored when it has an entry, whatever value is stored.
        if (this.mUserData.ExploredPositionMap.TryGetValue(mapID, out var regionDict) && regionDict.TryGetValue(regionID, out var isExplored))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the nested table on demand; mapID and regionID must be non-null because they become
    /// dictionary keys.
    /// </summary>
    public bool SetRegionExplored(string mapID, string regionID)
    {
        if (this.mUserData.ExploredPositionMap == null)
        {
            this.mUserData.ExploredPositionMap = new Dictionary<string, Dictionary<string, bool>>();
        }

        if (!this.mUserData.ExploredPositionMap.TryGetValue(mapID, out var regionDict))
        {
            regionDict = new Dictionary<string, bool>();
            this.mUserData.ExploredPositionMap[mapID] = regionDict;
        }

        // Returns true only the first time, which OnMoveComplete uses to report a newly explored
        // region.
        if (!regionDict.ContainsKey(regionID))
        {
            regionDict[regionID] = true;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Removes only the region entry, so the next SetRegionExplored for it returns true again.
    /// </summary>
    public void UnsetRegionExplored(string mapID, string regionID)
    {
        if (this.mUserData.ExploredPositionMap != null && this.mUserData.ExploredPositionMap.TryGetValue(mapID, out var regionDict))
        {
            regionDict.Remove(regionID);
        }
    }

    /// <summary>
    /// Same lookup as IsRegionExplored, but on the triggered-trap table.
    /// </summary>
    public bool IsRegionTrapTriggered(string mapID, string regionID)
    {
        if (mapID == null || regionID == null)
        {
            return false;
        }
        if (this.mUserData.TriggeredTrapMap == null)
        {
            return false;
        }
        if (this.mUserData.TriggeredTrapMap.TryGetValue(mapID, out var regionDict) && regionDict.ContainsKey(regionID))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only the first time per region, like SetRegionExplored. In TriggerRegionTrap
    /// the check just before it means it returns true there.
    /// </summary>
    public bool SetRegionTrapTriggered(string mapID, string regionID)
    {
        if (this.mUserData.TriggeredTrapMap == null)
        {
            this.mUserData.TriggeredTrapMap = new Dictionary<string, Dictionary<string, bool>>();
        }
        if (!this.mUserData.TriggeredTrapMap.TryGetValue(mapID, out var regionDict))
        {
            regionDict = new Dictionary<string, bool>();
            this.mUserData.TriggeredTrapMap[mapID] = regionDict;
        }
        if (!regionDict.ContainsKey(regionID))
        {
            regionDict[regionID] = true;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Clearing the entry lets TriggerRegionTrap fire the region's trap again the next time the
    /// player enters it.
    /// </summary>
    public void UnsetRegionTrap(string mapID, string regionID)
    {
        if (this.mUserData.TriggeredTrapMap != null && this.mUserData.TriggeredTrapMap.TryGetValue(mapID, out var regionDict))
        {
            regionDict.Remove(regionID);
        }
    }

    /// <summary>
    /// Runs the trap of a TrapRoom region that has not fired yet. It picks a random trap and hit
    /// position, records the trigger text, opens a countdown dialog with one button per dodge text,
    /// and applies injuries in the callback.
    /// </summary>
    public void TriggerRegionTrap(string mapID, string regionID)
    {
        RegionInfo regionInfo = this.GetRegionInfo(mapID, regionID);
        if (regionInfo == null)
        {
            return;
        }
        if (!regionInfo.CheckAttributes(RegionAttributes.TrapRoom) || this.IsRegionTrapTriggered(mapID, regionID))
        {
            return;
        }
        // Marked as triggered before the dialog opens, so a trap room fires at most once until
        // UnsetRegionTrap clears it.
        this.SetRegionTrapTriggered(mapID, regionID);
        // Both lists are drawn from at random, so the game data must give each at least one entry.
        var trap = mGameData.RegionTrapList.GetRandomValue();
        var trapHitPos = mGameData.TrapHitPositions.GetRandomValue();
        // The dodge button that succeeds is derived from the hit position: a position Id of 1
        // makes button 2 correct, and Id 0 makes button 3 correct.
        int correctId = 3 - trapHitPos.Id;
        // The callback reads the dispatched party when the player answers, not when the trap
        // fires.
        Action<int> cb = (int id) =>
        {
            // -1 is the dialog's DefaultBtnID, which the dialog returns when the 2-unit countdown
            // runs out with no choice.
            if (id == -1)
            {
                string text = Singleton<LocalizationManager>.Instance.GetText(trap.DodgeLateTextId);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Red, text);
                foreach (int chrId in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
                {
                    Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrId);
                    // Random.Range with ints excludes the upper bound, so each dispatched
                    // character takes 100–200 × 100 = 10000–20000 injury.
                    chr.AddInjury(trap.InjuryId, UnityEngine.Random.Range(100, 201) * 100);
                }
            }
            else if (id != correctId)
            {
                // Any button other than correctId counts as a wrong direction and gives the same
                // injury range as answering too late.
                string text = Singleton<LocalizationManager>.Instance.GetText(trap.WrongDirectionTextId);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Red, text);
                foreach (int chrId in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
                {
                    Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrId);
                    chr.AddInjury(trap.InjuryId, UnityEngine.Random.Range(100, 201) * 100);
                }
            }
            else
            {
                string text = Singleton<LocalizationManager>.Instance.GetText(trapHitPos.DodgeTextId);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Cyan, text);
            }
        };
        // The trigger text embeds the hit position's text and serves both as the record line and
        // as the dialog content.
        string text1 = Singleton<LocalizationManager>.Instance.FormatTextID(trap.TriggerTextId, Singleton<LocalizationManager>.Instance.GetText(trapHitPos.TextId));
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text1);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog,
               new DialogData() { DialogID = "RegionTrap", Type = DialogType.Custom, Content = text1, Callback = cb, DefaultBtnID = -1, Countdown = 2});
        // Each dodge text gets a button whose id is its list index. The callback compares that
        // index with correctId.
        for (int i = 0; i < mGameData.DodgeTrapTexts.Count; i++)
        {            
            EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, "RegionTrap", i,
                Singleton<LocalizationManager>.Instance.GetText(mGameData.DodgeTrapTexts[i]));
        }
    }

    /// <summary>
    /// Adds the character to the dispatched party without a duplicate check, removes any schedule,
    /// then gives it a Travel dispatch through CharacterModel.
    /// </summary>
    public void DispatchChr(int chrID)
    {
        this.mUserData.DispatchedChrIDList.Add(chrID);

        SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(chrID);
        SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, (int)DispatchType.Travel, -1);
    }

    //搭马车前往另一地块
    public void TransferByCart(string locationID, string regionID)
    {
        // The arrival record reads mUserData after MoveTo. If MoveTo only queued the move, the
        // text names the current position instead of the destination.
        this.MoveTo(locationID, regionID, true);
        MapInfo locationInfo = GetMapInfo(mUserData.LocationID);
        RegionInfo regionInfo = this.GetCurRegionInfo();
        string locationName = locationInfo.GetName();
        string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.RideArrived, locationName, regionInfo.GetName());
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
    }

    //搭船前往另一地块
    public void TransferByShip(string locationID, string regionID)
    {
        // As with the cart, the record uses whatever position mUserData holds after MoveTo; the
        // ship arrival text names only the map.
        this.MoveTo(locationID, regionID, true);
        MapInfo locationInfo = GetMapInfo(mUserData.LocationID);
        string locationName = locationInfo.GetName();
        string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ShipArrived, locationName);
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
    }

    //战斗结束事件
    public void OnBattleEnd(BattleData battleData)
    {
        // Only Kill and Compete battles affect the map.
        if (battleData.Type != BattleType.Kill && battleData.Type != BattleType.Compete)
        {
            return;
        }

        // The enemy list is fetched once and used both for the entity updates and for the compete
        // rating below.
        List<int> battleEnemies = BattleManager.Instance.GetBattleEnemies();
 
        switch (battleData.Result)
        {
            case BattleResult.PlayerWin:
                if (battleData.Type == BattleType.Kill)
                {
                    Context c1 = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                    // The PlayerEvent argument encodes the outcome: 0 is a kill won, 1 a compete
                    // won, 2 a compete lost.
                    c1.SetIntArg(ContextArgType.TriggerPlayerEvent, 0);
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.PlayerEvent, c1);
                    SingletonMonoBehaviour<ContextModel>.Instance.Recycle(c1);
                }
                else
                {
                    Context c1 = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                    c1.SetIntArg(ContextArgType.TriggerPlayerEvent, 1);
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.PlayerEvent, c1);
                    SingletonMonoBehaviour<ContextModel>.Instance.Recycle(c1);
                }
                break;
            case BattleResult.PlayerLose:
                if (battleData.Type == BattleType.Kill)
                {
                    // Losing a kill battle while imprisoned returns here and skips the enemy
                    // updates and the police reset below.
                    if (SingletonMonoBehaviour<CriminalModel>.Instance.Imprisoned())
                    {
                        return;
                    }

                    // Without the ContinueOnDefeat setting, a lost kill battle ends the game; with
                    // it, the method goes on to the enemy updates.
                    if (!BattleManager.Instance.IsBattleSettingsContains(BattleSettings.ContinueOnDefeat))
                    {
                        SingletonMonoBehaviour<GlobalManager>.Instance.EndGame(true);
                    }
                }
                else
                {
                    Context c1 = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                    c1.SetIntArg(ContextArgType.TriggerPlayerEvent, 2);
                    SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.PlayerEvent, c1);
                    SingletonMonoBehaviour<ContextModel>.Instance.Recycle(c1);
                }
                break;
            case BattleResult.PlayerEscape:
                var curRegionInfo = this.GetCurRegionInfo();
                Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                // Open exits are collected until one leads back to the previous position. When
                // none does, a random collected exit is taken, so the random pick assumes at least
                // one usable exit; CanEscape tests the same condition.
                using (ListPool<ExitInfo>.Block(out List<ExitInfo> validExits))
                {
                    bool pass = false;
                    foreach (ExitInfo exit in curRegionInfo.ExitInfoList)
                    {
                        if (exit.IsAcitve(mUserData.MapFlags) && exit.CanMoveTo(leader, false))
                        {
                            // Escape goes back to the previous region when that exit is open.
                            // Otherwise a random usable exit is chosen.
                            if (exit.LocationID == mUserData.LastLocationID && exit.RegionID == mUserData.LastRegionID)
                            {
                                pass = true;
                                EventDispatcher.Broadcast<int>("Map.PlayerMoveAnim", exit.Direction);
                                MoveTo(exit.LocationID, exit.RegionID, false);
                                break;
                            }
                            validExits.Add(exit);
                        }
                    }
                    if (!pass)
                    {
                        ExitInfo exit = validExits.GetRandomValue();
                        EventDispatcher.Broadcast<int>("Map.PlayerMoveAnim", exit.Direction);
                        MoveTo(exit.LocationID, exit.RegionID, false);
                    }
                }
                break;
        }

        // Reset before the enemies' OnBattleEnd, which can add to it. The total is then passed to
        // the school.
        this.MoraGainlFromTravel = 0;
        // Enemies without a character entity, or whose entity is Dead, are skipped.
        foreach (int chr in battleEnemies)
        {
            CharacterEntity mapEntity = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chr) as CharacterEntity;
            if (mapEntity != null && mapEntity.State != EntityState.Dead)
            {
                mapEntity.OnBattleEnd(battleData.Type, battleData.Result, battleData.Settings.Contains(BattleSettings.PlayerInitiated));
            }
        }
        SingletonMonoBehaviour<SchoolModel>.Instance.GainMoralFromTravel(this.MoraGainlFromTravel);

        // A compete win raises the rating of the player side's first character and lowers the
        // enemy's; a loss does the reverse.
        if (battleData.Type == BattleType.Compete)
        {
            if (battleData.Result == BattleResult.PlayerWin)
            {
                //胜者加评价,败者减评价
                List<int> leaderChrIDs = BattleManager.Instance.GetBattlePlayers();
                // Index 0 of each side is the one whose compete rating changes; the enemy's rating
                // changes only when they belong to a school.
                Character leaderChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(leaderChrIDs[0]);
                if (leaderChr != null)
                {
                    SingletonMonoBehaviour<CharacterModel>.Instance.AddCompeteModifier(leaderChr, true, true);
                }

                MapEntityData otherEntity0 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(battleEnemies[0]);
                if (otherEntity0 != null)
                {
                    var otherChr0 = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(otherEntity0.TargetID);
                    if (otherChr0 != null && otherChr0.IsJoinedSchool())
                    {
                        SingletonMonoBehaviour<CharacterModel>.Instance.AddCompeteModifier(otherChr0, false, true);
                    }
                }
            }
            else if (battleData.Result == BattleResult.PlayerLose)
            {
                List<int> leaderChrIDs = BattleManager.Instance.GetBattlePlayers();
                Character leaderChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(leaderChrIDs[0]);
                if (leaderChr != null)
                {
                    SingletonMonoBehaviour<CharacterModel>.Instance.AddCompeteModifier(leaderChr, false, true);
                }

                MapEntityData otherEntity0 = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(battleEnemies[0]);
                if (otherEntity0 != null)
                {
                    var otherChr0 = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(otherEntity0.TargetID);
                    if (otherChr0 != null && otherChr0.IsJoinedSchool())
                    {
                        SingletonMonoBehaviour<CharacterModel>.Instance.AddCompeteModifier(otherChr0, true, true);
                    }
                }
            }
        }

        SingletonMonoBehaviour<CriminalModel>.Instance.ResetPolice();
    }

    /// <summary>
    /// True as soon as one exit is open under the map flags and passable for the leader, the same
    /// test the escape branch of OnBattleEnd uses.
    /// </summary>
    public bool CanEscape()
    {
        var curRegionInfo = this.GetCurRegionInfo();
        var leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        foreach (var exit in curRegionInfo.ExitInfoList)
        {
            if (exit.IsAcitve(this.mUserData.MapFlags) && exit.CanMoveTo(leader, false))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Keeps the list free of duplicates, so each attacker joins the frame's battle once.
    /// </summary>
    public void AddActiveAttackChr(int chrID)
    {
        if (!this.ActiveAttackChrIDList.Contains(chrID))
        {
            this.ActiveAttackChrIDList.Add(chrID);
        }
    }

    //获取指定地图中有门的地块ID
    public void GetRandomRegionIDList(string locationID, List<string> regionIDList)
    {
        // Saved dynamic regions are scanned first. A region qualifies when it is shown on the map
        // and has at least one Normal exit.
        if (TryGetMapData(locationID, out var mapData))
        {
            foreach (var kvp in mapData.RegionDataDict)
            {
                var region = kvp.Value;
                if (region.IsShownOnMap)
                {
                    bool hasDoor = false;
                    if (region.ExitInfoList.Count > 0)
                    {
                        foreach (var exit in region.ExitInfoList)
                        {
                            if (exit.Type == ExitType.Normal)
                            {
                                hasDoor = true;
                                break;
                            }
                        }
                    }
                    if (hasDoor)
                    {
                        regionIDList.Add(region.ID);
                    }
                }
            }
        }

        MapInfo locationInfo = GetMapInfo(locationID);
        if (locationInfo != null)
        {
            foreach (var kvp in locationInfo.RegionDataDict)
            {
                // Regions already listed from the saved data are skipped, so each ID appears once.
                if (mapData != null && mapData.RegionDataDict.ContainsKey(kvp.Key))
                {
                    continue;
                }
                RegionInfo region = kvp.Value;
                if (region.IsShownOnMap)
                {
                    bool hasDoor = false;
                    if (region.ExitInfoList.Count > 0)
                    {
                        foreach (var exit in region.ExitInfoList)
                        {
                            if (exit.Type == ExitType.Normal)
                            {
                                hasDoor = true;
                                break;
                            }
                        }
                    }
                    if (hasDoor)
                    {
                        regionIDList.Add(region.ID);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Needs mUserData, and both IDs must match exactly.
    /// </summary>
    public bool IsPlayerPosition(string locationID, string regionID)
    {
        return mUserData.LocationID == locationID && mUserData.RegionID == regionID;
    }

    /// <summary>
    /// For example, standing in region 3 of map A: any other region of A gives true, but region 3
    /// itself falls to the neighbour test and gives false, since SetNeighborMap never lists a map
    /// as its own neighbour.
    /// </summary>
    public bool CanNavigationTo(string targetLocationId, string targetRegionId)
    {
        // Any other region in the current map counts as reachable; other maps must be direct
        // neighbours.
        if (targetLocationId == mUserData.LocationID && targetRegionId != mUserData.RegionID)
        {
            return true;
        }
        else
        {
            MapInfo locationInfo = GetMapInfo(mUserData.LocationID);
            return locationInfo.NeighborMap.ContainsKey(targetLocationId);
        }
    }

    /// <summary>
    /// Picks among cities other than the entity's map, in random order. Without randomRegion the
    /// first city's start region is used; with it, the first city that has a spawn region. When no
    /// city has one, the entity stays where it is.
    /// </summary>
    public void MoveEntityToRandomCity(MapEntityData entityData, bool randomRegion)
    {
        List<string> cityList = GetMainCityMapList();
        using (ListPool<string>.Block(out var randomCityList))
        {
            foreach (var city in cityList)
            {
                if (city == entityData.LocationID)
                {
                    continue;
                }
                randomCityList.Add(city);
            }
            randomCityList.RandomSort();
            if (!randomRegion)
            {
                var locationInfo = GetMapInfo(randomCityList[0]);
                MoveEntity(locationInfo.ID, locationInfo.StartRegionID, entityData);
            }
            else
            { 
                foreach (var city in randomCityList)
                {
                    string rdRegionID = GetRandomSpawnRegionID(city);
                    if (!string.IsNullOrEmpty(rdRegionID))
                    {
                        MoveEntity(city, rdRegionID, entityData);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tries every city in random order and returns its first spawn region, or (null, null) when no
    /// city has one.
    /// </summary>
    public (string mapID, string regionID) GetRandomCityPosition()
    {
        var cityList = GetMainCityMapList();
        using (ListPool<string>.Block(out var randomCityList))
        {
            randomCityList.AddRange(cityList);
            randomCityList.RandomSort();
            foreach (var city in randomCityList)
            {
                var rdRegionID = GetRandomSpawnRegionID(city);
                if (!string.IsNullOrEmpty(rdRegionID))
                {
                    return (city, rdRegionID);
                }
            }
        }
        return (null, null);
    }

    /// <summary>
    /// Moves an entity between regions and keeps the region entity lists and the visible views in
    /// step. Returns false for a null entity, an item without valid data, or an unknown target. A
    /// moving item may merge into stacks and disappear.
    /// </summary>
    public bool MoveEntity(string locationID, string regionID, MapEntityData entityData)
    {
        if (entityData == null)
        {
            return false;
        }
        // Moving to the current position is a no-op that still reports success, so no show or hide
        // events fire.
        if (entityData.LocationID.Equals(locationID) && entityData.RegionID.Equals(regionID))
        {
            return true;
        }
        // The source may not resolve, in which case only the target side is updated.
        RegionInfo srcRegionInfo = this.GetRegionInfo(entityData.LocationID, entityData.RegionID);
        RegionInfo targetRegionInfo = this.GetRegionInfo(locationID, regionID);
        if (srcRegionInfo != null)
        {
            //区域实体移除
            srcRegionInfo.EntityIDList.Remove(entityData.ID);
            // The hide event is sent only when the entity was visible in the player's region.
            if (entityData.State != EntityState.Hide && entityData.State != EntityState.Dead && IsPlayerPosition(entityData.LocationID, entityData.RegionID))
            {
                EventDispatcher.Broadcast("Map.ShowEntity", entityData.ID, false);
            }
        }
        if (targetRegionInfo != null)
        {
            if (entityData.GetEntityType() == MapEntityType.Item)
            {
                ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(entityData.TargetID);
                if (itemData == null || !SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID, out var itemInfo))
                {
                    return false;
                }
                int amount = itemData.Amount;
                // Merging is tried only against other item entities, and only when the moving item
                // can stack (MaxStack above 1).
                foreach (string targetEntityID in targetRegionInfo.EntityIDList)
                {
                    MapEntityData targetNode = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(targetEntityID);
                    if (targetNode.GetEntityType() == MapEntityType.Item)
                    {
                        if (itemInfo.MaxStack > 1)
                        {
                            ItemData targetItemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(targetNode.TargetID);
                            if (SingletonMonoBehaviour<ItemModel>.Instance.CanMerge(itemData, targetItemData))
                            {
                                // Merges into existing stacks in the target region before placing
                                // the entity. For example, with MaxStack 10, a target stack of 7
                                // and 5 to drop: the target becomes 10 and 2 remain, and the
                                // search goes on. If everything fits, the moving entity is marked
                                // Dead and is not placed.
                                int canAdd = itemInfo.MaxStack - targetItemData.Amount;
                                if (canAdd > 0)
                                {
                                    if (canAdd >= amount)
                                    {
                                        targetItemData.Amount += amount;

                                        entityData.State = EntityState.Dead;
                                        entityData.CheckToReset();
                                        EventDispatcher.Broadcast("Map.ShowEntity", entityData.ID, false);
                                        if (targetNode.State == EntityState.Normal && IsPlayerPosition(locationID, regionID))
                                        {
                                            EventDispatcher.Broadcast("Map.RefreshEntityItem", targetNode.ID);
                                        }
                                        return true;
                                    }
                                    else
                                    {
                                        targetItemData.Amount = itemInfo.MaxStack;
                                        amount -= canAdd;
                                    }
                                }
                            }
                        }
                    }
                }
                // Whatever did not fit into existing stacks stays on the moving item entity, which
                // is then placed as its own stack.
                itemData.Amount = amount;
            }
            // From here the entity is placed: its position is updated, it is added to the target
            // list, and it is shown if it lands visible in the player's region.
            string srcLocationID = entityData.LocationID;
            entityData.LocationID = locationID;
            entityData.RegionID = regionID;
            if (entityData.GetEntityType() == MapEntityType.Character)
            {
                var chr = entityData.GetTarget<Character>();
                if (chr.IsJoinedSchool())
                {
                    EventDispatcher.Broadcast("Character.UpdateLocation", entityData.TargetID);
                }
            }
            targetRegionInfo.AddEntityID(entityData.ID);
            if (entityData.State != EntityState.Hide && entityData.State != EntityState.Dead && IsPlayerPosition(locationID, regionID))
            {
                EventDispatcher.Broadcast("Map.ShowEntity", entityData.ID, true);

                //触发移动到玩家位置效果
                if (entityData.GetEntityType() == MapEntityType.Character)
                {
                    // Queued for GameLateUpdate so MeetPlayer runs once per frame, after all moves
                    // have settled.
                    MovedChrEntityList.Add(entityData.ID);
                }
            }
            // OnEntityMapChanged fires only when the map changes, not for moves between regions of
            // the same map.
            if (srcLocationID != locationID)
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.OnEntityMapChanged(entityData.ID, srcLocationID, locationID);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ferries are keyed by "map/region". Configured ferries come first, then any the save added
    /// for the same key; the list is appended to, not cleared.
    /// </summary>
    public void GetFerryInfoList(string mapID, string regionID, ref List<object> ferryInfos)
    {
        var key = Singleton<LocalizationManager>.Instance.Format("{0}/{1}", mapID, regionID);
        if (mGameData.ferryInfoMap.TryGetValue(key, out var roFerryInfos))
        {
            ferryInfos.AddRange(roFerryInfos);
        }
        if (mUserData.ferryInfoMap != null && mUserData.ferryInfoMap.TryGetValue(key, out var ferryDict))
        {
            foreach (var kvp in ferryDict)
            {
                ferryInfos.Add(kvp.Value);
            }
        }
    }

    /// <summary>
    /// Unknown flags read as false. MapFlags must exist, as LoadUserData makes sure for new games.
    /// </summary>
    public bool GetFlag(string flag)
    {
        if (!this.mUserData.MapFlags.TryGetValue(flag, out bool flagBool))
        {
            flagBool = false;
        }
        return flagBool;
    }

    /// <summary>
    /// Refreshes exits and the overview even when the flag was already set.
    /// </summary>
    public void AddFlag(string flag)
    {
        this.mUserData.MapFlags[flag] = true;
        EventDispatcher.Broadcast<bool>("Map.UpdateExit", false);
        EventDispatcher.Broadcast("MapOverview.Refresh");
    }

    /// <summary>
    /// Refreshes only when a flag was actually removed.
    /// </summary>
    public void RemoveFlag(string flag)
    {
        if (this.mUserData.MapFlags.Remove(flag))
        {
            EventDispatcher.Broadcast<bool>("Map.UpdateExit", false);
            EventDispatcher.Broadcast("MapOverview.Refresh");
        }
    }

    /// <summary>
    /// For example, with InitHomeRegionAmount 4 and a tech map in which only the flag mapped to 8
    /// is set, the result is 8.
    /// </summary>
    public int GetHomeRegionAmount()
    {
        int amount = mGameData.InitHomeRegionAmount;
        // The first tech flag that is set in the map's iteration order decides the amount,
        // overriding the initial value.
        foreach (var kvp in mGameData.HomeRegionAmoutTechMap)
        {
            if (GetFlag(kvp.Key))
            {
                amount = kvp.Value;
                break;
            }
        }
        return amount;
    }

    /// <summary>
    /// Adds a region to the save's MapData, not to the static MapInfo, so it exists only in this
    /// save. Returns null for an unknown map or when no save is loaded. With NextDynamicRegionId 3
    /// on map m, the new ID is dynamic_m_3 and the counter becomes 4.
    /// </summary>
    public RegionInfo CreateDynamicRegion(string mapID, string templateID)
    {
        MapInfo mapInfo = GetMapInfo(mapID);
        if (mapInfo != null && this.TryGetMapData(mapID, out var mapData))
        {
            // IDs take the form "dynamic_<map>_<n>", with n the running per-map counter, so they
            // are never reused within a save.
            string regionID = Singleton<LocalizationManager>.Instance.Format("dynamic_{0}_{1}", mapID, mapData.NextDynamicRegionId.ToString());
            mapData.NextDynamicRegionId++;
            RegionInfo regionInfo = new RegionInfo()
            {
                MapID = mapID,
                ID = regionID,
                TemplateID = templateID,
                ExitInfoList = new List<ExitInfo>(),
                IsShownOnMap = true,
                RegionShopType = -1
            };
            mapData.RegionDataDict.Add(regionID, regionInfo);
            return regionInfo;
        }

        return null;
    }

    /// <summary>
    /// Called by OnMoveComplete after the player has left, so entities moved to the player land in
    /// the new region. Afterwards the region, its override and its restroom flag are removed from
    /// the save.
    /// </summary>
    private void RemoveDynamicRestroom(string mapID, string regionID)
    {
        RegionInfo regionInfo = this.GetRegionInfo(mapID, regionID);
        // Iterates backwards because MoveEntity removes entries from this list.
        for (int i = regionInfo.EntityIDList.Count - 1; i >= 0; i--)
        {
            string entityID = regionInfo.EntityIDList[i];

            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
            if (entityData != null)
            {
                //移除物品实体
                if (entityData.TryGetTempValue(EntityTempValue.PlaceFlag, out int placeFlag))
                {
                    (entityData as ItemEntity).PackUp(false);
                }
                //销毁角色掉落的实体
                else if (entityData.TryGetTempValue(EntityTempValue.DropFromCharacter, out placeFlag))
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.DestructEntityImmediate(entityData, EntityDestructType.Remove, true);
                }
                //跟随者与学生以外的实体移到玩家位置
                else if (!(entityData.GetEntityType() == MapEntityType.Character
                    && (SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(entityData.ID) || entityData.GetTarget<Character>().IsJoinedSchool())))
                {
                    this.MoveEntity(mUserData.LocationID, mUserData.RegionID, entityData);
                }
            }
            
        }

        if (this.TryGetMapData(mapID, out var mapData))
        {
            mapData.RegionDataDict.Remove(regionID);
            mapData.RegionOverrideDict.Remove(regionID);
        }
        if (mUserData.DynamicRestroomMap != null && mUserData.DynamicRestroomMap.TryGetValue(mapID, out var restroomDict))
        {
            restroomDict.Remove(regionID);
        }
    }

    /// <summary>
    /// Adds a one-way exit: the target region gets coordinates next to this one but no exit back. A
    /// missing target region adds nothing.
    /// </summary>
    public void ConnectDynamicRegion(RegionInfo curRegionInfo, string targetMapID, string targetRegionID, int direction)
    {
        if (curRegionInfo.ExitInfoList == null)
        {
            curRegionInfo.ExitInfoList = new List<ExitInfo>();
        }
        // An exit already in that direction leaves the region unchanged.
        foreach (var i in curRegionInfo.ExitInfoList)
        {
            if (i.Direction == direction)
            { 
                return;
            }
        }

        RegionInfo targetRegionInfo = this.GetRegionInfo(targetMapID, targetRegionID);
        if (targetRegionInfo != null)
        {
            ExitInfo exitInfo = new ExitInfo()
            {
                Direction = direction,
                LocationID = targetMapID,
                RegionID = targetRegionID
            };
            curRegionInfo.ExitInfoList.Add(exitInfo);
            // The target is placed one direction step away, for example (x+dx, y+dy).
            Direction d = this.mGameData.DirectionArray[direction];
            targetRegionInfo.CoordX = curRegionInfo.CoordX + d.x;
            targetRegionInfo.CoordY = curRegionInfo.CoordY + d.y;
        }
    }

    public void GenereateDungeon(string mapID)
    { 
        // TryGetMapData makes sure the save holds MapData for the map before generation; without a
        // save, nothing happens.
        if (!this.TryGetMapData(mapID, out var mapData))
        {
            return;
        }
        DungeonGenerator generator = new DungeonGenerator(mapID);
        generator.Generate();
    }

    /// <summary>
    /// Only flags the region; OnMoveComplete removes it through RemoveDynamicRestroom once the
    /// player leaves.
    /// </summary>
    public void SetDynamicRestroom(string mapID, string regionID)
    {
        if (string.IsNullOrEmpty(mapID) || string.IsNullOrEmpty(regionID))
        {
            return;
        }
        if (mUserData.DynamicRestroomMap == null)
        {
            mUserData.DynamicRestroomMap = new Dictionary<string, Dictionary<string, bool>>();
        }
        if (!mUserData.DynamicRestroomMap.TryGetValue(mapID, out var restroomDict))
        {
            restroomDict = new Dictionary<string, bool>();
            mUserData.DynamicRestroomMap[mapID] = restroomDict;
        }
        restroomDict[regionID] = true;
    }

    public bool IsDynamicRestroom(string mapID, string regionID)
    {
        if (string.IsNullOrEmpty(mapID) || string.IsNullOrEmpty(regionID))
        {
            return false;
        }
        if (mUserData.DynamicRestroomMap != null && mUserData.DynamicRestroomMap.TryGetValue(mapID, out var restroomDict) && restroomDict.ContainsKey(regionID))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts a trip only when the leader's work allows a dispatch; otherwise it records
    /// LeaderBusy.
    /// </summary>
    public void Travel()
    {
        var leaderWork = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
        if (leaderWork.Dispatchable())
        {
            // Building info 12 opens the location picker; without it, travel goes straight to the
            // start location.
            BuildingData galacticMap = SingletonMonoBehaviour<BuildingModel>.Instance.GetAnyBuildingByInfoID(12);
            if (galacticMap != null)
            {
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Location);
            }
            else
            {
                this.TravelTo(mGameData.StartLocationID);
            }
        }
        else
        {
            string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.LeaderBusy);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
        }
    }

    /// <summary>
    /// The move happens in the TravelPrepare panel's callback. The character IDs it passes become
    /// the dispatched party before MoveTo runs as a transfer.
    /// </summary>
    public void TravelTo(string locationID)
    {
        MapInfo locationInfo = GetMapInfo(locationID);
        Action<List<int>> callback = delegate (List<int> mChrIDList)
        {
            IsTraveling = true;
            this.mUserData.DispatchedChrIDList.Clear();
            for (int i = 0; i < mChrIDList.Count; i++)
            {
                int chrID = mChrIDList[i];
                this.DispatchChr(chrID);
            }
            MapInfo mapInfo = this.GetMapInfo(locationID);
            string regionID;
            // The home entry map uses its dedicated region instead of StartRegionID.
            if (locationID == mGameData.HomeEntryMapID)
            {
                regionID = mGameData.HomeEntryRegionID;
            }
            else
            {
                regionID = mapInfo.StartRegionID;
            }
            this.MoveTo(locationID, regionID, true);
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.TravelPrepare, callback);
    }

    /// <summary>
    /// Maps not in the table read as not connected; new games start with InitConnectedMaps
    /// connected.
    /// </summary>
    public bool IsMapConnected(string mapID)
    {
        if (!this.mUserData.ConnectedMap.TryGetValue(mapID, out var connected))
        {
            connected = false;
        }
        return connected;
    }

    /// <summary>
    /// Sets rather than adds, so connecting a map twice is harmless.
    /// </summary>
    public void ConnectMap(string mapID)
    {
        this.mUserData.ConnectedMap[mapID] = true;
    }

    /// <summary>
    /// Pops a pooled cell or makes a new one; RecycleCell clears only the links and IDs.
    /// </summary>
    public NavigationCell GetCell()
    {
        if (NavigationCells.Count > 0)
        {
            return NavigationCells.Pop();
        }
        return new NavigationCell();
    }

    public void RecycleCell(NavigationCell cell)
    {
        if (cell != null)
        {
            // Links are cleared so pooled cells hold no references to the previous search.
            cell.Parent = null;
            cell.MapId = null;
            cell.RegionID = null;
            NavigationCells.Push(cell);
        }
    }

    /// <summary>
    /// Pops a pooled step or makes a new one; AStarNavigation overwrites its map, region and
    /// direction.
    /// </summary>
    public NavigationStep GetStep()
    {
        if (NavigationSteps.Count > 0)
        {
            return NavigationSteps.Pop();
        }
        return new NavigationStep();
    }

    /// <summary>
    /// Steps are pushed back unchanged, and a null step is ignored.
    /// </summary>
    public void RecycleStep(NavigationStep step)
    {
        if (step != null)
        {
            NavigationSteps.Push(step);
        }
    }

    /// <summary>
    /// Returns the first character entity in Normal state whose character belongs to the government
    /// alliance, or null for an unknown region or when none is found.
    /// </summary>
    public CharacterEntity GetGovernmentEntity(string locationID, string regionID)
    {
        RegionInfo regionInfo = this.GetRegionInfo(locationID, regionID);
        if (regionInfo != null)
        {
            foreach (string entityID in regionInfo.EntityIDList)
            {
                var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                CharacterEntity chrEntity;
                if ((chrEntity = entityData as CharacterEntity) != null)
                {
                    var chrEntity1 = chrEntity;
                    if (chrEntity1.State == EntityState.Normal)
                    {
                        Character character = chrEntity1.GetTarget<Character>();
                        if (character?.Alliance == SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.GovernmentID)
                        {
                            return chrEntity1;
                        }
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Invalid targets return false with no change, which EnterMap uses to drop a stale pending
    /// teleport. Otherwise the target is stored in the save, so a save taken during the countdown
    /// resumes it.
    /// </summary>
    public bool DelayedTeleport(string locationID, string regionID, int delay)
    {
        MapInfo locationInfo = this.GetMapInfo(locationID);
        RegionInfo regionInfo = this.GetRegionInfo(locationID, regionID);
        if (locationInfo == null || regionInfo == null)
        {
            return false;
        }
        else
        {
            AddState(MapPlayerState.Teleporting);
            mUserData.TeleportLocationID = locationID;
            mUserData.TeleportRegionID = regionID;
            IsTeleporting = true;
            // The timer counts Time.deltaTime in Update and moves the player once delay is
            // reached.
            TeleportData.ElapsedTime = 0;
            TeleportData.Time = delay;
            return true;
        }
    }

    /// <summary>
    /// Static, so it is shared across loads. AfterLoadUserData recomputes it for each save, and
    /// MoveTo and TravelTo update it.
    /// </summary>
    public static bool IsTraveling;
    /// <summary>
    /// Unity calls Update once per frame. Time.deltaTime is in seconds, so a delay of 2 at 50
    /// frames per second fires after about 100 frames.
    /// </summary>
    private void Update()
    {
        if (IsTeleporting)
        {
            TeleportData.ElapsedTime += Time.deltaTime;
            if (TeleportData.ElapsedTime >= TeleportData.Time)
            {
                TeleportData.ElapsedTime = 0;
                IsTeleporting = false;
                RemoveState(MapPlayerState.Teleporting);
                // IsTeleporting is already false, so this MoveTo runs at once instead of being
                // queued.
                this.MoveTo(mUserData.TeleportLocationID, mUserData.TeleportRegionID, true);
                // Cleared to empty strings, which EnterMap treats the same as null.
                mUserData.TeleportLocationID = string.Empty;
                mUserData.TeleportRegionID = string.Empty;
            }
        }
    }

    /// <summary>
    /// Set by OnMoveComplete and consumed once by GameLateUpdate; StopNavigation, EnterMap and
    /// UnloadUserData clear it.
    /// </summary>
    private bool CheckNavigation = false;
    /// <summary>
    /// Index of the next step in NavigationStepList; StartNavigation takes step 0 and
    /// GameLateUpdate takes the rest.
    /// </summary>
    private int NavigationStep = 0;
    /// <summary>
    /// Runs on Time.LateUpdate in a fixed order: pending meetings, clearing Arrested, the collected
    /// battle, then the next navigation step.
    /// </summary>
    private void GameLateUpdate()
    {
        // Walks backwards over entities that reached the player's region this frame. Followers are
        // skipped, and only characters that have not joined the school play MeetPlayer.
        for (int i = MovedChrEntityList.Count - 1; i >= 0; i--)
        {
            if (SingletonMonoBehaviour<MapEntityModel>.Instance.IsFollower(MovedChrEntityList[i]))
            {
                continue;
            }
            //触发玩家附近的角色动画
            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(MovedChrEntityList[i]);
            CharacterEntity chrEntity;
            if ((chrEntity = entityData as CharacterEntity) != null)
            {
                Character chr = chrEntity.GetTarget<Character>();
                if (chr != null && !chr.IsJoinedSchool())
                {
                    chrEntity.MeetPlayer();
                }
            }
        }
        MovedChrEntityList.Clear();

        // The arrested state lasts only until the end of the frame in which it was set, so it
        // blocks the move triggers of that single OnMoveComplete.
        RemoveState(MapPlayerState.Arrested);

        // Characters collected by AddActiveAttackChr during the frame start one combined battle
        // against the whole dispatched party, and the list is then reset.
        if (this.ActiveAttackChrIDList.Count > 0)
        {
            using (ListPool<int>.Block(out var battlePlayers))
            {
                battlePlayers.AddRange(this.mUserData.DispatchedChrIDList);
                BattleManager.Instance.TryPrepareBattle(BattleType.Kill, BattleSettings.None, battlePlayers, this.ActiveAttackChrIDList);
            }
            this.ActiveAttackChrIDList.Clear();
        }

        if (this.CheckNavigation)
        {
            this.CheckNavigation = false;
            // Goes to the next step only while steps remain and game time is running, or during
            // the overture with no quest message open. Otherwise navigation is dropped.
            if (this.NavigationStepList.Count > this.NavigationStep && (SingletonMonoBehaviour<TimeModel>.Instance.Running() || GameTempValue.IsOverture && !SingletonMonoBehaviour<UIManager>.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage)))
            {
                // For a three-step route, StartNavigation takes step 0 and two later rounds take
                // steps 1 and 2; the next round finds Count 3 not above 3 and stops navigation.
                var step = this.NavigationStepList[this.NavigationStep++];
                this.MoveTo(step.Direction, false);
            }
            else
            {
                this.StopNavigation();
            }
        }
    }
    #region 地图属性查询
    /// <summary>
    /// Returns the live list, so callers that change it change the model.
    /// </summary>
    public List<string> GetMainCityMapList()
    {
        return this.MainCityList;
    }

    /// <summary>
    /// 获取指定地图下指定类型的地块ID列表
    /// </summary>
    public List<string> GetMapRegionsByAttribute(string mapID, RegionAttributes attribute)
    {
        // Reads the table that SaveMapByEditor rebuilds; null when the map, the table or the
        // attribute is missing.
        MapInfo mapInfo = GetMapInfo(mapID);
        if (mapInfo != null && mapInfo.AttributeRegionMap != null)
        {
            mapInfo.AttributeRegionMap.TryGetValue((int)attribute, out var regionIDList);
            return regionIDList;
        }
        return null;
    }

    public List<string> GetMapRegionsByShopType(string mapID, ShopType shopType)
    {
        // Same as the attribute lookup, on the shop table that SaveMapByEditor rebuilds.
        MapInfo mapInfo = GetMapInfo(mapID);
        if (mapInfo != null && mapInfo.ShopRegionMap != null)
        {
            mapInfo.ShopRegionMap.TryGetValue((int)shopType, out var regionIDList);
            return regionIDList;
        }
        return null;
    }
    #endregion

    #region 地图动作
    /// <summary>
    /// 触发动作方法
    /// </summary>
    public void ExecuteMapActionFunction(int actionType, int chrID)
    {
        if (MapActionFunctionMap.TryGetValue(actionType, out Action<int> actionFunction))
        {
            actionFunction.Invoke(chrID);
        }
    }

    /// <summary>
    /// Null when the action ID is not configured; the action methods below use the result without
    /// checks.
    /// </summary>
    public MapAction GetMapAction(int actionType)
    {
        this.mGameData.MapActionMap.TryGetValue(actionType, out var mapAction);
        return mapAction;
    }

    /// <summary>
    /// Away from a cliff, only the action's own text is recorded.
    /// </summary>
    private void Jump(int chrID)
    {
        RegionInfo regionInfo = GetCurRegionInfo();
        if (!regionInfo.CheckAttributes(RegionAttributes.Cliff))
        {
            // Action index 0 is Jump's own MapAction, and 1–4 below are Climb, Practice, Dig and
            // Play. These indices must match the data in MapActionMap.
            MapAction mapAction = GetMapAction(0);
            string text = Singleton<LocalizationManager>.Instance.GetText(mapAction.ExecuteTextID);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
            return;
        }
        string text1 = Singleton<LocalizationManager>.Instance.GetText(ConstText.JumpToDeath);
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text1);
        // Jumping from a cliff first moves to the cliff map and then schedules a teleport onward
        // after 2 time units.
        MoveTo("xuanya", "0", true);
        DelayedTeleport("xukong", "0", 2);
    }

    /// <summary>
    /// Only records the configured action text.
    /// </summary>
    private void Climb(int chrID)
    {
        MapAction mapAction = this.GetMapAction(1);
        string text = Singleton<LocalizationManager>.Instance.GetText(mapAction.ExecuteTextID);
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
    }

    /// <summary>
    /// Checks restroom, stamina and trainable skills, then opens a progress panel whose steps print
    /// practice lines and whose end applies the practice and the stamina cost.
    /// </summary>
    private void Practice(int chrID)
    {
        RegionInfo regionInfo = GetCurRegionInfo();
        if (regionInfo.CheckAttributes(RegionAttributes.RestRoom))
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1533");
            return;
        }

        // chrID names the practising character, which is not necessarily the leader.
        Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        // Practice needs at least 10000 stamina. The completion callback deducts the same 10000.
        if (character.GetCurrentValue(CharacterPropertyType.Stamina) < 1_0000)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1532");
            return;
        }

        using (ListPool<string>.Block(out var validSkills))
        {
            // A skill qualifies when its types contain the character's attack martial type and it
            // still has potential upgrades.
            int atkMartialType = character.GetAtkMartialSkillType();
            if (character?.MartialSkills != null)
            {
                foreach (var kvp in character.MartialSkills)
                {
                    var skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(kvp.Key);
                    if (skillInfo == null)
                    {
                        continue;
                    }
                    if (!skillInfo.TypeList.Contains(atkMartialType))
                    {
                        continue;
                    }
                    if (character.GetMartialPotentialUpgrades(kvp.Value, false, out var _) <= 0)
                    {
                        continue;
                    }
                    validSkills.Add(kvp.Key);
                }
            }
            if (validSkills.Count == 0)
            {
                var text = Singleton<LocalizationManager>.Instance.FormatTextID("1910", character?.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
                return;
            }

            // Shuffles the five colours each session, so the line for each progress step gets a
            // random colour.
            PracticeColorList.RandomSort();

            MapAction mapAction = GetMapAction(2);
            var martialInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(validSkills.GetRandomValue());
            string practiceText = Singleton<LocalizationManager>.Instance.FormatTextID(mapAction.ExecuteTextID, character?.GetName(), martialInfo.GetName());
            using (ListPool<string>.Block(out var plaintext))
            {
                plaintext.Add(practiceText);
                Action<int> stepcall = delegate (int step)
                {
                    this.Practicing(step, character, atkMartialType, martialInfo);
                };
                Action callback = delegate ()
                {
                    character.PracticeInMap(martialInfo.ID);
                    character.ChangeStatRawValue(CharacterPropertyType.Stamina, -1_0000);
                };

                PanelInteractionProgress.SetArgs(4, 5, plaintext, stepcall, callback);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
            }
        }
    }

    /// <summary>
    /// Builds one progress line: a random normal move's cast description, or default text when that
    /// is empty, coloured by step, with the combat placeholders filled for a practice bout.
    /// </summary>
    private void Practicing(int step, Character character, int atkMartialType, MartialSkillInfo martialInfo)
    {
        var skillData = character.GetMartialSkillDataByID(martialInfo.ID);
        // When no normal move matches, nothing is shown for this step.
        MartialMoveInfo move = skillData.GetRandomNormalMove(atkMartialType);
        if (move != null)
        {
            var sb = Util.GetStringBuilder();
            string desc = martialInfo.GetMovesText(move.ID, "CastDesc");
            if (desc.Length == 0)
            {
                desc = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PracticeDefaultDesc, character?.GetName(), martialInfo?.GetName());
            }
            // Step is used 1-based against the five-entry colour list, so it must stay between 1
            // and 5.
            sb.Append(Util.SetTextColor(PracticeColorList[step - 1], desc));
            if (sb.Length > 0)
            {
                sb.ReplaceParam("Attacker", character?.GetName());
                sb.ReplaceParam("Defender", "假想敌");
                sb.ReplaceParam("AtkWeapon", character.GetWeaponName());
                sb.ReplaceParam("DefWeapon", string.Empty);
                sb.ReplaceParam("BodyPart", SingletonMonoBehaviour<CharacterModel>.Instance.GetRandomBodyPart().GetName());
            }
            EventDispatcher.Broadcast("InteractionProgress.UpdateText", sb.ToString());
            Util.RecycleStringBuiler(sb);
        }
    }

    /// <summary>
    /// Requires 3000 leader stamina and a shovel, equipped or in the backpack. When a treasure map
    /// in the backpack points at the current position, a dialog offers a treasure dig; otherwise an
    /// ordinary dig starts.
    /// </summary>
    private void Dig(int chrID)
    {
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        if (leader.GetCurrentValue(CharacterPropertyType.Stamina) < 3000)
        {
            string text = Singleton<LocalizationManager>.Instance.GetText("1480");
            EventDispatcher.Broadcast("Record.AddFloatText", text);
            return;
        }

        // -1 means no shovel has been found yet.
        int selectedToolID = -1;
        bool isToolEquiped = false;
        // Slot 4 of EquipMap is checked for an equipped shovel first, and the backpack only when
        // none is equipped. isToolEquiped decides later whether a broken tool is unequipped.
        if (leader.EquipMap != null && leader.EquipMap.TryGetValue(4, out var equipedToolID))
        {
            var tool = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(equipedToolID);
            if (tool.InfoID == "tool-shovel")
            {
                isToolEquiped = true;
                selectedToolID = equipedToolID;
            }
        }
        if (selectedToolID == -1)
        {
            if (SingletonMonoBehaviour<ItemModel>.Instance.Inventory.TryGetItemByInfoId(InventoryType.Backpack, "tool-shovel", out var backpackItemData))
            {
                selectedToolID = backpackItemData.ID;
            }
        }
        if (selectedToolID == -1)
        {
            string text = Singleton<LocalizationManager>.Instance.GetText("1487");
            EventDispatcher.Broadcast("Record.AddFloatText", text);
            return;
        }

        ItemData selectedItem = null;
        string locationID = null;
        string regionID = null;
        // Only the Other category of the backpack is searched for treasure maps.
        InventoryList backpackList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].GetInventoryList((int)ItemType.Other);
        foreach (var itemID in backpackList)
        {
            if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetValidItemData(itemID, out var worldItem))
            {
                continue;
            }
            // Uses the first backpack item whose treasure location matches the player's current
            // map and region.
            if (worldItem.TryGetCustomStringValue(ItemStringValueType.TreasureLocation, out locationID) 
                && worldItem.TryGetCustomStringValue(ItemStringValueType.TreasureRegion, out regionID) 
                && this.IsPlayerPosition(locationID, regionID))
            {
                selectedItem = worldItem;
                break;
            }
        }

        if (selectedItem != null)
        {
            Action<int> callback = delegate (int id)
            {
                // Button 0 digs for the treasure; any other id falls back to an ordinary dig.
                if (id == 0)
                {
                    this.TreasureCallback(selectedItem, selectedToolID, isToolEquiped);
                }
                else
                {
                    this.NormalDigCallback(selectedToolID, isToolEquiped);
                }
            };

            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog,
                new DialogData() { Content = Singleton<LocalizationManager>.Instance.GetText("1482"), DialogID = "dig_treasure", Type = DialogType.Custom, Callback = callback});
            EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, "dig_treasure", 0
                , Singleton<LocalizationManager>.Instance.GetText("1483"));
            EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, "dig_treasure", 1
                , Singleton<LocalizationManager>.Instance.GetText("1484"));
        }
        else
        {
            NormalDigCallback(selectedToolID, isToolEquiped);
        }
    }

    /// <summary>
    /// Runs the dig progress. At its end, it charges stamina and durability, pays money, rolls
    /// treasure, adds to the treasure count and consumes one treasure map.
    /// </summary>
    private void TreasureCallback(ItemData treasureMap, int toolID, bool isToolEquiped)
    {
        using (ListPool<string>.Block(out var plaintext))
        {
            Action callback = delegate ()
            {
                OnDigEnd(toolID, isToolEquiped);

                // A base of two treasure rolls; a lucky roll below raises it to three.
                int treasureCount = 2;

                Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(treasureMap.InfoID, out var tempItemInfo);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1486");
                int moneyAmount;
                switch (tempItemInfo.Grade)
                {
                    case 1: moneyAmount = 1000; break;
                    case 2: moneyAmount = 3000; break;
                    case 3: moneyAmount = 9000; break;
                    default: moneyAmount = 1000; break;
                }
                //机缘影响金额
                int lucky = leader.GetCurrentValue(CharacterPropertyType.Lucky);
                // The chance grows with luck at 2% per point, so a luck of 10 gives a 20% chance
                // and luck 50 or more always succeeds. Success multiplies the money by 1.05–1.2,
                // rounded up (1000 becomes 1050–1200), and adds one extra treasure roll.
                if (UnityEngine.Random.value < lucky * 0.02f)
                {
                    moneyAmount = Mathf.CeilToInt(moneyAmount * UnityEngine.Random.Range(1.05f, 1.2f));
                    treasureCount++;
                }
                SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(moneyAmount, MsgShowType.All);

                // Each roll draws a treasure of the map's grade, with its own amount.
                for (int i = 0; i < treasureCount; i++)
                {
                    var treasure = SingletonMonoBehaviour<ItemModel>.Instance.GetTreasureItem(tempItemInfo.Grade);
                    SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(treasure.ItemInfoID, out var itemInfo);
                    int amount = treasure.GetAmount();
                    if (itemInfo.Type == 2)
                    {
                        // Item type 2 gets a minimum potential that rises with the map grade:
                        // grade 1→2, 2→3, 3→4, and any other grade→2.
                        int minPotential;
                        switch (tempItemInfo.Grade)
                        {
                            case 1: minPotential = 2; break;
                            case 2: minPotential = 3; break;
                            case 3: minPotential = 4; break;
                            default: minPotential = 2; break;
                        }
                        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, treasure.ItemInfoID, amount, minPotential, MsgShowType.All);
                    }
                    else
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, treasure.ItemInfoID, amount, 0, MsgShowType.All);
                    }
                }

                SingletonMonoBehaviour<SchoolModel>.Instance.AddTreasureCount(1);
                // Every fifth treasure dug gives one extra unique item of the same grade, drawn
                // without replacement from the per-grade list. Nothing extra is given once that
                // list is empty.
                if (SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.TreasureCount > 0 && SingletonMonoBehaviour<SchoolModel>.Instance.mUserData.TreasureCount % 5 == 0)
                {
                    if (SingletonMonoBehaviour<ItemModel>.Instance.mUserData.UniqueTreasuerMap.TryGetValue(tempItemInfo.Grade, out var uniqList) && uniqList.Count > 0)
                    {
                        string itemId = uniqList.GetRandomValue();
                        uniqList.Remove(itemId);
                        SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemId, out var itemInfo);
                        if (itemInfo.Type == 2)
                        {
                            int minPotential;
                            switch (tempItemInfo.Grade)
                            {
                                case 1: minPotential = 2; break;
                                case 2: minPotential = 3; break;
                                case 3: minPotential = 4; break;
                                default: minPotential = 2; break;
                            }
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, itemId, 1, minPotential, MsgShowType.All);
                        }
                        else
                        {
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, itemId, 1, 0, MsgShowType.All);
                        }
                    }
                }

                //消耗地图
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(InventoryType.Backpack, treasureMap.ID, 1, MsgShowType.FloatText);
            };

            plaintext.Add(Singleton<LocalizationManager>.Instance.GetText("1485"));
            PanelInteractionProgress.SetArgs(1.5f, 1, plaintext, null, callback);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }

    /// <summary>
    /// Runs the ordinary dig progress. At its end, it charges stamina and durability, may find a
    /// bonus item and adds to the dig count.
    /// </summary>
    private void NormalDigCallback(int toolID, bool isToolEquiped)
    {
        Action callback = delegate ()
        {
            OnDigEnd(toolID, isToolEquiped);

            Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
            // Each point of luck adds 1% chance of a bonus dig item, so luck 100 or more always
            // finds one.
            if (UnityEngine.Random.value < leader.GetCurrentValue(CharacterPropertyType.Lucky) * 0.01f)
            {
                string itemInfoID = SingletonMonoBehaviour<ItemModel>.Instance.GetDefaultDigItem();
                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemInfoID, out var itemInfo);
                string itemFullName = itemInfo.GetFullName(1);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1481", itemFullName);
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, itemInfoID, 1, 0, MsgShowType.None);
            }
            else
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecordWithTextID(CustomColor.Normal, "1479");
            }

            SingletonMonoBehaviour<SchoolModel>.Instance.AddDigCount(1);
        };

        using (ListPool<string>.Block(out var plaintext))
        {
            var mapAction = GetMapAction(3);
            plaintext.Add(Singleton<LocalizationManager>.Instance.GetText(mapAction.ExecuteTextID));
            PanelInteractionProgress.SetArgs(1.5f, 1, plaintext, null, callback);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
        }
    }

    /// <summary>
    /// Used by both dig outcomes. For example, a shovel at 30 durability drops to 10, and at the
    /// next dig to -10 and breaks.
    /// </summary>
    private void OnDigEnd(int toolID, bool isToolEquiped)
    {
        Character leader = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
        // Deducts the same 3000 stamina that Dig requires up front.
        leader.ChangeStatRawValue(CharacterPropertyType.Stamina, -3000);

        ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(toolID);
        // Each dig costs 20 durability. When durability reaches 0 or below, the tool is unequipped
        // if worn and then deleted.
        itemData.SetProperty(ItemProperty.Durability, itemData.GetProperty(ItemProperty.Durability, true) - 20);
        if (itemData.GetProperty(ItemProperty.Durability, true) <= 0)
        {
            var toolText = Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.ToolBrokenText), itemData.GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, toolText);
            if (isToolEquiped)
            {
                leader.UnEquipItem(itemData);
            }
            SingletonMonoBehaviour<ItemModel>.Instance.DeleteItem(itemData, ItemStorageType.Backpack);
        }
    }

    /// <summary>
    /// Requires at least one collected score and an instrument, then lets the PlayMusic panel
    /// choose player, instrument and score.
    /// </summary>
    private void Play(int chrID)
    {
        if (SingletonMonoBehaviour<MusicModel>.Instance.mUserData.CollectedMap == null 
            || SingletonMonoBehaviour<MusicModel>.Instance.mUserData.CollectedMap.Count == 0)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.GetText("1759"));
            return;
        }

        bool hasInstrument = false;
        InventoryList inventoryList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Backpack].GetInventoryList((int)ItemType.Other);
        foreach (int itemID in inventoryList)
        {
            ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
            ItemInfo itemInfo;
            // SubType 47 is the item subtype this method treats as an instrument.
            if ((SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out itemInfo)) && itemInfo.SubType == 47)
            {
                hasInstrument = true;
                break;
            }
        }
        // At home, the vault is searched for an instrument as well. While travelling, only the
        // backpack counts.
        if (!IsTraveling)
        {
            inventoryList = SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].GetInventoryList((int)ItemType.Other);
            foreach (int itemID in inventoryList)
            {
                ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                ItemInfo itemInfo;
                if ((SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out itemInfo)) && itemInfo.SubType == 47)
                {
                    hasInstrument = true;
                    break;
                }
            }
        }
        if (!hasInstrument)
        {
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, Singleton<LocalizationManager>.Instance.GetText("1197"));
            return;
        }

        Action<int, int, ItemInfo, MusicScore> callback = delegate (int playerID, int scoreLevel, ItemInfo instrument, MusicScore musicScore)
        {
            Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(playerID);
            // Every play costs the chosen player 5000 stamina, whatever the outcome.
            character.ChangeStatRawValue(CharacterPropertyType.Stamina, -5000);

            int musicLevel = character.GetKnowledgeLevel("music");
            string name;
            // Music knowledge of 100 or more counts as skilled play. The party and the mate in the
            // region get the instrument and score effects; otherwise a random other character
            // comments negatively. musicLevel / 100 also selects the play text set.
            if (musicLevel >= 100)
            {
                SingletonMonoBehaviour<AudioModel>.Instance.TryGetAudioClip("guqin.mp3", out var clip);
                SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(clip);
            }
            else
            {
                SingletonMonoBehaviour<AudioModel>.Instance.TryGetAudioClip("guqin_ugly.mp3", out var clip);
                SingletonMonoBehaviour<AudioManager>.Instance.PlayAudio(clip);
            }

            if (playerID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
            {
                name = Singleton<LocalizationManager>.Instance.GetText(ConstText.You);
            }
            else
            {
                name = character.GetName();
            }

            using (ListPool<string>.Block(out var plaintext))
            {
                // musicLevel / 100 is integer division, so a level of 250 selects text set 2.
                var playTexts = SingletonMonoBehaviour<MusicModel>.Instance.GetPlayTexts(musicLevel / 100);
                for (int i = 0; i < playTexts.Count; i++)
                {
                    string text;
                    if (i == 0)
                    {
                        text = Singleton<LocalizationManager>.Instance.FormatTextID(playTexts[i], name, instrument.GetText("Name"), musicScore.GetName());
                    }
                    else
                    {
                        text = Singleton<LocalizationManager>.Instance.FormatTextID(playTexts[i], name);
                    }
                    plaintext.Add(text);
                }
                Action progressCallback = delegate ()
                {
                    if (musicLevel >= 100)
                    {
                        using (ListPool<Character>.Block(out var chrList))
                        {
                            var regionInfo = GetCurRegionInfo();
                            foreach (var entityID in regionInfo.EntityIDList)
                            {
                                var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                                if (entityData != null && entityData.GetEntityType() == MapEntityType.Character)
                                {
                                    Character chr = entityData.GetTarget<Character>();
                                    if (chr.IsJoinedSchool())
                                    {
                                        chrList.Add(chr);
                                    }
                                    else if (SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID == entityID)
                                    {
                                        chrList.Add(chr);
                                    }
                                }
                            }

                            // The instrument effect applies only when one is configured for it;
                            // the score effect always applies at scoreLevel.
                            if (SingletonMonoBehaviour<MusicModel>.Instance.TryGetInstrumentEffect(instrument.ID, out var instrumentEffect))
                            {
                                instrumentEffect.ApplyEffect(chrList);
                            }
                            musicScore.ApplyEffect(chrList, scoreLevel);
                        }
                    }
                    else
                    {
                        using (ListPool<MapEntityData>.Block(out var chrEntityList))
                        {
                            var regionInfo = GetCurRegionInfo();
                            foreach (var entityID in regionInfo.EntityIDList)
                            {
                                var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                                if (entityData != null && entityData.GetEntityType() == MapEntityType.Character)
                                {
                                    Character chr = entityData.GetTarget<Character>();
                                    if (chr.ID == playerID)
                                    {
                                        continue;
                                    }
                                    chrEntityList.Add(entityData);
                                }
                            }
                            if (chrEntityList.Count > 0)
                            {
                                Character chr = chrEntityList.GetRandomValue().GetTarget<Character>();
                                var ndText = Singleton<LocalizationManager>.Instance.FormatTextID(SingletonMonoBehaviour<MusicModel>.Instance.mGameData.NegativeComments.GetRandomValue(), chr.GetName());
                                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, ndText);
                            }
                        }
                    }
                    var mapAction = GetMapAction(4);
                    mapAction.TryTriggerMapActionEvent(playerID);
                };

                // One progress step per play text; the effects are applied when the panel
                // finishes.
                PanelInteractionProgress.SetArgs(6, playTexts.Count, plaintext, null, progressCallback);
                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.InteractionProgress);
            }
        };

        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.PlayMusic, callback);
    }
    #endregion

    #region 位置编辑

    /// <summary>
    /// Base maps (modID 0) are not reloaded; only the editor location changes.
    /// </summary>
    public void LoadMapByEditor(string locationID, ulong modID = 0)
    {
        this.mEditorLocationID = locationID;
        if (modID != 0)
        {
            this.ReloadMap(locationID, modID);
        }
    }


    /// <summary>
    /// Replaces the in-memory map with the stored one, discarding unsaved edits, and reattaches its
    /// texts. A missing file leaves the current map in place.
    /// </summary>
    private void ReloadMap(string locationID, ulong modID)
    {
        string path = string.Format(InfoPath, locationID, locationID);
        var type = DataType.Game;
        if (modID != 0)
        {
            var modInfo = ModManager.GetModInfo(modID);
            if (modInfo.IsLocal)
            {
                type = DataType.ModProject;
            }
            else
            {
                type = DataType.Mod;
            }
        }
        var mapInfo = Singleton<DataManager>.Instance.Load<MapInfo>(path, type, null, modID);
        if (mapInfo != null)
        {
            mMapInfoDict[locationID] = mapInfo;
            LanguageData locationText = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.Map, locationID, type, modID);
            mapInfo.SetLanguageData(locationText);
            //刷地图文本
            foreach (KeyValuePair<string, RegionInfo> regionKVP in mapInfo.RegionDataDict)
            {
                RegionInfo regionInfo = regionKVP.Value;
                // Every region needs a text entry here, as with packed maps.
                LanguageData regionText = locationText.ChildMap[regionKVP.Key];
                regionInfo.SetLanguageData(regionText);
            }
        }
    }

    /// <summary>
    /// 增加地图
    /// </summary>
    public MapInfo AddMapInfo(ulong modID, string locationID)
    {
        // A new map starts with one region "0" that is both start and centre, so SetRegionPos and
        // EnterMap have a valid anchor.
        MapInfo mapInfo = new MapInfo()
        {
            ID = locationID,
            ModID = modID,
            StartRegionID = "0",
            MapCenterID = "0",
            RegionDataDict = new Dictionary<string, RegionInfo>(),
            Posx = 0,
            Posy = 0,
            IsShow = true,
        };
        //文本信息新增
        LanguageData mapText = new LanguageData()
        { 
            Type = (int)LocalizationType.Map, ID = locationID.ToString(),
            Map = new Dictionary<string, string>(),
            ChildMap = new Dictionary< string, LanguageData>()
        };
        mapText.SetText("Name", "未命名");
        mapInfo.SetLanguageData(mapText);

        RegionInfo regionInfo = new RegionInfo()
        {
            MapID = locationID,
            ID = "0",
            ExitInfoList = new List<ExitInfo>(),
            IsShownOnMap = true,
            RegionShopType = -1
        };
        LanguageData regionText = new LanguageData()
        { 
            Type = (int)LocalizationType.Map, ID = regionInfo.ID.ToString(),
            Map = new Dictionary<string, string>()
        };
        regionText.SetText("Name", "未命名");
        regionText.SetText("Desc", string.Empty);
        regionInfo.SetLanguageData(regionText);
        mapText.ChildMap[regionInfo.ID.ToString()] = regionText;
        mapInfo.RegionDataDict.Add("0", regionInfo);
        // The indexer overwrites any existing map with the same ID.
        mMapInfoDict[locationID] = mapInfo;
        return mapInfo;
    }

    /// <summary>
    /// 复制地图
    /// </summary>
    public MapInfo CopyMapInfo(ulong modID, string locationID, MapInfo target)
    {
        // The copied regions get the new map ID, and exits that pointed into the old map now point
        // into the copy.
        MapInfo mapInfo = target.CloneObject(false);
        mapInfo.ID = locationID;
        mapInfo.ModID = modID;
        mMapInfoDict[locationID] = mapInfo;

        // Each region is pointed at its copied text in the loop below, which needs a text child
        // for every region of the source.
        LanguageData mapText = target.GetLanguageData().CloneObject(true);
        mapText.ID = locationID;
        mapInfo.SetLanguageData(mapText);
        foreach (var kvp in mapInfo.RegionDataDict)
        {
            kvp.Value.MapID = locationID;
            kvp.Value.SetLanguageData(mapText.ChildMap[kvp.Key]);
            foreach (ExitInfo exitInfo in kvp.Value.ExitInfoList)
            {
                if (exitInfo.LocationID == target.ID)
                {
                    exitInfo.LocationID = locationID;
                }
            }
        }
        return mapInfo;
    }

    /// <summary>
    /// 增加地块
    /// </summary>
    public RegionInfo CreateRegionInfo(string locationID, string regionID = "", string templateID = null)
    {
        // Unknown maps return null. A given regionID is used as it is, and Add below throws if the
        // map already has it.
        if (this.GetMapInfo(locationID) is MapInfo mapInfo)
        {
            if (string.IsNullOrEmpty(regionID))
            {
                if (string.IsNullOrEmpty(templateID))
                {
                    // Picks the first free numeric ID starting at the region count. For example,
                    // with keys "0","1","3" the count is 3, "3" is taken, and "4" is used.
                    int maxID = mapInfo.RegionDataDict.Count;
                    while (mapInfo.RegionDataDict.ContainsKey(maxID.ToString()))
                    {
                        maxID++;
                    }
                    regionID = maxID.ToString();
                }
                else
                {
                    int index = 0;
                    // Template-based IDs are "<template>-0", "<template>-1", and so on up to the
                    // first free one.
                    regionID = templateID + "-" + index;
                    while (mapInfo.RegionDataDict.ContainsKey(regionID))
                    {
                        index++;
                        regionID = templateID + "-" + index;
                    }
                }
            }
            RegionInfo regionInfo = new RegionInfo()
            {
                MapID = locationID,
                ID = regionID,
                ExitInfoList = new List<ExitInfo>(),
                IsShownOnMap = true,
                RegionShopType = -1
            };
            LanguageData regionText = new LanguageData()
            {
                ID = regionInfo.ID.ToString(),
                Type = (int)LocalizationType.Map,
                Map = new Dictionary<string, string>()
            };
            // Template name and description seed the text; without a template, a placeholder name
            // ending in the region ID is used.
            var t = GetRegionTemplate(templateID);
            var regionName = t != null ? t.Name : "地块名称" + regionInfo.ID;
            regionText.SetText("Name", regionName);
            var regionDesc = t != null ? t.Desc : "地图描述";
            regionText.SetText("Desc", regionDesc);
            regionInfo.SetLanguageData(regionText);
            mapInfo.GetLanguageData().ChildMap[regionID] = regionText;
            mapInfo.RegionDataDict.Add(regionID, regionInfo);
            return regionInfo;
        }
        return null;
    }
    /// <summary>
    /// 移除地图后 清除该地图内与地块及其相关的位置设置
    /// </summary>
    public void DeleteMapInfo(string locationID)
    {
        // Deletes the map's data folder, removes the editor entities in its static regions, then
        // drops the map from memory.
        if (mMapInfoDict.TryGetValue(locationID, out var mapInfo))
        {
            DataType type = ModManager.GetDataTypeByModID(mapInfo.ModID);
            Singleton<DataManager>.Instance.DeleteDir(MapRootDir + locationID, type, modID: mapInfo.ModID);
            foreach (var kvp in mapInfo.RegionDataDict)
            {
                foreach (string entityID in kvp.Value.EntityIDList)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.RemoveEntityByEditor(entityID);
                }
            }
            mMapInfoDict.Remove(locationID);
        }
    }

    /// <summary>
    /// Saves each map that belongs to the given mod.
    /// </summary>
    public void SaveAllMaps(ulong modID)
    {
        foreach (var kvp in mMapInfoDict)
        {
            if (kvp.Value.ModID == modID)
            {
                this.SaveMapByEditor(kvp.Key, false);
            }
        }
        // The min-path table is rebuilt once after all maps are saved, which is why each map is
        // saved with setMinPath false.
        this.SetMinPathMap(modID);

        // Only base-game saves refresh the spawn lists: cities feed the alliance and random quest
        // lists, and suburbs feed the bounty and random quest lists.
        if (modID == 0)
        {
            SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.CommonSpawnLocationList.Clear();
            SingletonMonoBehaviour<BountyModel>.Instance.mGameData.SpawnMapIDList.Clear();
            SingletonMonoBehaviour<RandomQuestModel>.Instance.mGameData.SpawnMapIDList.Clear();
            foreach (var kvp in this.mMapInfoDict)
            {
                var mapInfo = kvp.Value;
                if (mapInfo.ModID == 0)
                {
                    if (mapInfo.MapType == MapInfoType.City)
                    {
                        SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.CommonSpawnLocationList.Add(mapInfo.ID);
                        SingletonMonoBehaviour<RandomQuestModel>.Instance.mGameData.SpawnMapIDList.Add(mapInfo.ID);
                    }
                    else if (mapInfo.MapType == MapInfoType.Suburd)
                    {
                        SingletonMonoBehaviour<BountyModel>.Instance.mGameData.SpawnMapIDList.Add(mapInfo.ID);
                        SingletonMonoBehaviour<RandomQuestModel>.Instance.mGameData.SpawnMapIDList.Add(mapInfo.ID);
                    }
                }
            }
            SingletonMonoBehaviour<AllianceModel>.Instance.SaveByEditor();
            SingletonMonoBehaviour<BountyModel>.Instance.SaveInfo();
            SingletonMonoBehaviour<RandomQuestModel>.Instance.SaveInfo();
        }
    }

    /// <summary>
    /// Rebuilds the attribute and shop tables from the regions and their entities, refreshes the
    /// neighbours and optionally the min-path table, then writes the map data and texts.
    /// </summary>
    public void SaveMapByEditor(string locationID, bool setMinPath = true)
    {
        MapInfo mapInfo = GetMapInfo(locationID);
        if (mapInfo == null)
        {
            return;
        }
        // Only maps belonging to the mod currently being edited are written; others are left
        // alone.
        if (mapInfo.ModID != ModManager.CurModID)
        { 
            return;
        }

        // Both tables are emptied before the rebuild, so removed regions and attributes drop out
        // of them.
        if (mapInfo.ShopRegionMap == null)
        {
            mapInfo.ShopRegionMap = new Dictionary<int, List<string>>();
        }
        else
        {
            mapInfo.ShopRegionMap.Clear();
        } 

        if (mapInfo.AttributeRegionMap == null)
        {
            mapInfo.AttributeRegionMap = new Dictionary<int, List<string>>();
        }
        else
        {
            mapInfo.AttributeRegionMap.Clear();
        }

        //重新生成Map数据
        foreach (KeyValuePair<string, RegionInfo> regionKvp in mapInfo.RegionDataDict)
        {
            RegionInfo regionInfo = regionKvp.Value;
            //地块属性设置
            foreach (int attriType in Enum.GetValues(typeof(RegionAttributes)))
            {
                if (regionInfo.CheckAttributes(attriType))
                {
                    if (!mapInfo.AttributeRegionMap.TryGetValue(attriType, out var regionList))
                    {
                        regionList = new List<string>();
                        mapInfo.AttributeRegionMap[attriType] = regionList;
                    }
                    regionList.Add(regionInfo.ID);
                }
            }

            //地块商店设置
            foreach (string entityID in regionInfo.EntityIDList)
            {
                var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetOriginData(entityID);
                if (entityData is CharacterEntity characterData)
                {
                    ShopInfo shopInfo = SingletonMonoBehaviour<ShopModel>.Instance.GetShopInfo(characterData.InfoID);
                    if (shopInfo != null)
                    {
                        // The first shop keeper with a positive type decides the region's shop
                        // type. A region with no shop keeps its previous RegionShopType.
                        if (shopInfo.Type > 0)
                        {
                            regionInfo.RegionShopType = shopInfo.Type;
                            break;
                        }
                    }
                }
            }
            if (regionInfo.RegionShopType > 0)
            {
                if (!mapInfo.ShopRegionMap.TryGetValue(regionInfo.RegionShopType, out var regionList))
                {
                    regionList = new List<string>();
                    mapInfo.ShopRegionMap[regionInfo.RegionShopType] = regionList;
                }
                regionList.Add(regionInfo.ID);
            }
        }


        // The neighbour list must be rebuilt before SetMinPathMap, which reads NeighborMap for its
        // distance-1 edges.
        this.SetNeighborMap(mapInfo);
        if (setMinPath)
        {
            this.SetMinPathMap(mapInfo.ModID);
        }

        DataType type = ModManager.GetDataTypeByModID(mapInfo.ModID);
        string path = string.Format(InfoPath, locationID, locationID);
        // Map data goes to Map/<id>/<id> with the map's own data type, and text goes through the
        // localization manager under the same ID.
        Singleton<DataManager>.Instance.Save(path, mapInfo, type, modID: mapInfo.ModID);
        Singleton<LocalizationManager>.Instance.SaveLanguageData((int)LocalizationType.Map, locationID, mapInfo.GetLanguageData(), mapInfo.ModID);
    }

    /// <summary>
    /// Looks at the region in the current or editor map; only region IDs are compared, not the
    /// exit's map.
    /// </summary>
    public bool HasTargetExitInfo(string regionID, string targetRegionID)
    {
        RegionInfo regionInfo = GetRegionInfo(regionID);
        if (regionInfo != null)
        {
            foreach (var exitInfo in regionInfo.ExitInfoList)
            {
                if (exitInfo.RegionID == targetRegionID)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Renames a region and everything that refers to it: texts, exits in all maps, stables, start
    /// and centre IDs, triggers, entities, random quests and the challenge start. It then saves
    /// each changed store, and returns false when nothing was renamed.
    /// </summary>
    public bool SetRegionID(string mapID, string srcID, string targetID)
    {
        bool res = false;
        var mapInfo = this.GetMapInfo(mapID);
        if (mapInfo != null)
        {
            // Renaming is refused when the ID is unchanged or the target ID is already used in
            // this map.
            if (!string.Equals(srcID, targetID) && !mapInfo.RegionDataDict.ContainsKey(targetID))
            {
                //需要刷新文本、出入口、驿站等信息的涉及地图
                List<string> needSetMap = new List<string>();
                // The renamed map itself is always saved again; other maps join the list when
                // their exits are rewritten.
                needSetMap.Add(mapID);
                if (mapInfo.RegionDataDict.TryGetValue(srcID, out var regionInfo))
                {
                    regionInfo.ID = targetID;
                    mapInfo.RegionDataDict[targetID] = regionInfo;
                    mapInfo.RegionDataDict.Remove(srcID);
                }
                LanguageData mapText = mapInfo.GetLanguageData();
                // The region's text child must exist; it is re-keyed under targetID and the old
                // key removed.
                mapText[srcID].ID = targetID;
                mapText.ChildMap[targetID] = mapText[srcID];
                mapText.RemoveChild(srcID);

                foreach (var otherMapInfo in mMapInfoDict.Values)
                {
                    foreach (var otherRegionInfo in otherMapInfo.RegionDataDict.Values)
                    {
                        foreach (var exitInfo in otherRegionInfo.ExitInfoList)
                        {
                            if (string.Equals(exitInfo.LocationID, mapID) && string.Equals(exitInfo.RegionID, srcID))
                            {
                                exitInfo.RegionID = targetID;
                                if (!needSetMap.Contains(otherMapInfo.ID))
                                {
                                    needSetMap.Add(otherMapInfo.ID);
                                }
                            }
                        }
                    }
                    foreach (var kvp in mGameData.stableInfoMap)
                    {
                        if (string.Equals(kvp.Value.Location, mapID) && kvp.Value.Region.Equals(srcID))
                        {
                            kvp.Value.Region = targetID;
                        }
                    }
                }
                // With no mod ID, SaveByEditor saves the base map game data, which holds the
                // stable table just updated.
                this.SaveByEditor();
                
                //检查MapInfo附带的区域ID
                if (string.Equals(mapInfo.StartRegionID, srcID))
                { 
                    mapInfo.StartRegionID = targetID;
                    if (!needSetMap.Contains(mapInfo.ID))
                    {
                        needSetMap.Add(mapInfo.ID);
                    }
                }
                if (string.Equals(mapInfo.MapCenterID, srcID))
                {
                    mapInfo.MapCenterID = targetID;
                    if (!needSetMap.Contains(mapInfo.ID))
                    {
                        needSetMap.Add(mapInfo.ID);
                    }
                }

                //刷新地图位置相关数据
                bool isTriggerChanged = false;
                var triggerDict = SingletonMonoBehaviour<TriggerModel>.Instance.GetAllTriggers();
                foreach (var trigger in triggerDict.Values)
                {
                    // Actions, conditions and events are all scanned.
                    List<CustomFunction> funcList = new List<CustomFunction>(trigger.mActions);
                    funcList.AddRange(trigger.mConditions);
                    funcList.AddRange(trigger.mEvents);
                    // Trigger arguments can hold nested functions (ValueType 0). Each pass
                    // collects those nested functions and the loop repeats until no level is left,
                    // rewriting "map/region" strings that name the old region.
                    do
                    {
                        List<CustomFunction> newFuncList = new List<CustomFunction>();
                        foreach (var function in funcList)
                        {
                            FunctionConfig functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(function.FuncType);
                            foreach (FunctionArg arg in function.ArgList)
                            {
                                if (functionConfig.ParamList.Count > arg.ParamIndex)
                                {
                                    FunctionParamConfig paramConfig = functionConfig.ParamList[arg.ParamIndex];
                                    if (paramConfig.ArgType == "MapRegion")
                                    {
                                        if (arg.ValueType == 0)
                                        {
                                            newFuncList.Add(arg.FunctionValue);
                                        }
                                        else
                                        {
                                            var splits = arg.StringValue.Split('/');
                                            if (splits.Length >= 2 && splits[0] == mapID && splits[1] == srcID)
                                            {
                                                // Only the region part changes; for example, "m/5"
                                                // renamed from 5 to 7 becomes "m/7".
                                                arg.StringValue = splits[0] + "/" + targetID;
                                                isTriggerChanged = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        funcList = newFuncList;
                    } while (funcList.Count > 0);
                }

                //刷新实体记录的地图位置
                bool isEntityChanged = false;
                // Entities placed at the old ID are moved to the new one, and a change triggers
                // one save below.
                foreach (var kvp in SingletonMonoBehaviour<MapEntityModel>.Instance.OriginEntityDict)
                {
                    MapEntityData entityData = kvp.Value;
                    if (string.Equals(entityData.LocationID, mapID) && string.Equals(entityData.RegionID, srcID))
                    {
                        entityData.RegionID = targetID;
                        isEntityChanged = true;
                    }
                }

                //刷新任务的地图位置
                var randomQuestDict = SingletonMonoBehaviour<RandomQuestModel>.Instance.GetAllQuestInfoMap();
                // Each quest is saved only if one of its entries changed.
                foreach (RandomQuestInfo info in randomQuestDict.Values)
                {
                    bool changed = false;
                    for (int i = 0; i < info.MapRegionList.Count; i++)
                    {
                        RandomQuestMapRegion mapRegion = info.MapRegionList[i];
                        foreach (MapRegion mr in mapRegion.MapRegionWeightList)
                        {
                            if (mr.MapID == mapID && mr.RegionID == srcID)
                            {
                                mr.RegionID = targetID;
                                changed = true;
                            }
                        }
                    }
                    if (changed)
                    {
                        SingletonMonoBehaviour<RandomQuestModel>.Instance.SaveQuestInfo(info.ID);
                    }
                }

                //刷新试炼的地图位置
                if (string.Equals(SingletonMonoBehaviour<ChallengeModel>.Instance.mGameData.StartLocationID, mapID)
                    && SingletonMonoBehaviour<ChallengeModel>.Instance.mGameData.StartRegionID == srcID)
                {
                    SingletonMonoBehaviour<ChallengeModel>.Instance.mGameData.StartRegionID = targetID;
                    SingletonMonoBehaviour<ChallengeModel>.Instance.SaveInfo();
                }

                //保存数据
                if (isEntityChanged)
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.SaveAllDataByEditor();
                }
                if (isTriggerChanged)
                {
                    SingletonMonoBehaviour<TriggerModel>.Instance.SaveByEditor();
                }
                SingletonMonoBehaviour<AllianceModel>.Instance.SaveByEditor();
                // Each affected map is saved with setMinPath true, which also rebuilds the
                // neighbour list and the min-path table.
                foreach (string id in needSetMap)
                {
                    this.SaveMapByEditor(id);
                }
                res = true;
            }
        }
        return res;
    }

    /// <summary>
    /// 疏散地图到另一地图
    /// </summary>
    public bool CutRegionToOtherMap(string srcMapID, string srcRegionID, string targetMapID)
    {
        var queue = new Queue<string>();
        var visit = new Dictionary<string, bool>();
        queue.Enqueue(srcRegionID);
        visit[srcRegionID] = true;
        var srcMapInfo = GetMapInfo(srcMapID);
        var targetMapInfo = GetMapInfo(targetMapID);
        // Both maps must exist, or nothing changes.
        if (srcMapInfo != null && targetMapInfo != null)
        {
            //需要处理的区域
            List<RegionInfo> regionQueue = new List<RegionInfo>();
            // Collects every region reachable from srcRegionID through exits that stay inside the
            // source map. The whole connected group moves to the target map.
            while (queue.Count > 0)
            {
                string regionID = queue.Dequeue();
                var region = GetRegionInfo(srcMapID, regionID);
                // Regions are processed in the breadth-first order in which they were found from
                // srcRegionID.
                regionQueue.Add(region);
                foreach (var exitInfo in region.ExitInfoList)
                {
                    if (exitInfo.LocationID == srcMapID && !visit.ContainsKey(exitInfo.RegionID))
                    {
                        queue.Enqueue(exitInfo.RegionID);
                        visit[exitInfo.RegionID] = true;
                    }
                }
            }

            //需要刷新文本、出入口、驿站等信息的涉及地图
            List<string> needSetMap = new List<string>();
            needSetMap.Add(srcMapID);
            needSetMap.Add(targetMapID);

            bool isTriggerChanged = false;
            bool isEntityChanged = false;
            for (int i = 0; i < regionQueue.Count; i++)
            {
                RegionInfo region = regionQueue[i];
                // srcRegionID now holds the old ID of the region being moved, for the rest of this
                // iteration.
                srcRegionID = region.ID;
                string targetRegionID = region.ID;
                // Renames on collision by appending a counter to the original ID: if "5" exists,
                // it tries "51", then "52", and so on.
                if (targetMapInfo.RegionDataDict.ContainsKey(targetRegionID))
                {
                    int index = 0;
                    while (targetMapInfo.RegionDataDict.ContainsKey(targetRegionID))
                    {
                        index++;
                        targetRegionID = region.ID + index.ToString();
                    }
                }
                region.ID = targetRegionID;

                //移除原地图中的该地块记录，添加至目标地图
                srcMapInfo.RegionDataDict.Remove(srcRegionID);
                targetMapInfo.RegionDataDict.Add(targetRegionID, region);

                //文本迁移
                LanguageData srcText = srcMapInfo.GetLanguageData();
                LanguageData targetText = targetMapInfo.GetLanguageData();
                LanguageData regionText = srcText[srcRegionID];
                regionText.ID = targetRegionID;
                targetText.ChildMap[targetRegionID] = regionText;
                srcText.RemoveChild(srcRegionID);

                //寻找所有指向该地块的出入口，并转移到新的位置
                foreach (var otherMapInfo in mMapInfoDict.Values)
                {
                    foreach (var otherRegionInfo in otherMapInfo.RegionDataDict.Values)
                    {
                        foreach (var exitInfo in otherRegionInfo.ExitInfoList)
                        {
                            // Rewrites every exit in all maps that pointed at the moved region,
                            // and records their maps so they are saved again at the end.
                            if (exitInfo.LocationID == srcMapID && exitInfo.RegionID == srcRegionID)
                            {
                                exitInfo.LocationID = targetMapID;
                                exitInfo.RegionID = targetRegionID;
                                if (!needSetMap.Contains(otherMapInfo.ID))
                                {
                                    needSetMap.Add(otherMapInfo.ID);
                                }
                            }
                        }
                    }
                }

                //刷新stable的地图位置
                if (mGameData.stableInfoMap.TryGetValue(srcMapID, out var stableInfo) && stableInfo.Region == srcRegionID)
                {
                    mGameData.stableInfoMap.Remove(srcMapID);
                    stableInfo.Location = targetMapID;
                    stableInfo.Region = targetRegionID;
                    mGameData.stableInfoMap[targetMapID] = stableInfo;
                }

                //检查MapInfo附带的区域ID
                SaveByEditor();
                
                // When the start or centre region has moved, the source map takes its first
                // remaining key, in enumeration order, instead.
                if (srcMapInfo.StartRegionID == srcRegionID)
                {
                    var enumerator = srcMapInfo.RegionDataDict.GetEnumerator();
                    enumerator.MoveNext();
                    srcMapInfo.StartRegionID = enumerator.Current.Key;
                }
                if (srcMapInfo.MapCenterID == srcRegionID)
                {
                    var enumerator = srcMapInfo.RegionDataDict.GetEnumerator();
                    enumerator.MoveNext();
                    srcMapInfo.MapCenterID = enumerator.Current.Key;
                }

                //刷新地图位置相关数据
                var triggerDict = SingletonMonoBehaviour<TriggerModel>.Instance.GetAllTriggers();
                foreach (var trigger in triggerDict.Values)
                {
                    List<CustomFunction> funcList = new List<CustomFunction>(trigger.mActions);
                    funcList.AddRange(trigger.mConditions);
                    funcList.AddRange(trigger.mEvents);
                    do
                    {
                        List<CustomFunction> newFuncList = new List<CustomFunction>();
                        foreach (var function in funcList)
                        {
                            FunctionConfig functionConfig = SingletonMonoBehaviour<FunctionModel>.Instance.GetFunctionConfig(function.FuncType);
                            foreach (FunctionArg arg in function.ArgList)
                            {
                                if (functionConfig.ParamList.Count > arg.ParamIndex)
                                {
                                    FunctionParamConfig paramConfig = functionConfig.ParamList[arg.ParamIndex];
                                    if (paramConfig.ArgType == "MapRegion")
                                    {
                                        if (arg.ValueType == 0)
                                        {
                                            newFuncList.Add(arg.FunctionValue);
                                        }
                                        else
                                        {
                                            var splits = arg.StringValue.Split('/');
                                            if (splits.Length >= 2 && splits[0] == srcMapID && splits[1] == srcRegionID)
                                            {
                                                // Both parts are rewritten here; for example, "a/5"
                                                // moved to map b as 51 becomes "b/51".
                                                arg.StringValue = targetMapID + "/" + targetRegionID;
                                                isTriggerChanged = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        funcList = newFuncList;
                    } while (funcList.Count > 0);
                }

                //刷新实体记录的地图位置
                foreach (var kvp in SingletonMonoBehaviour<MapEntityModel>.Instance.OriginEntityDict)
                {
                    MapEntityData entityData = kvp.Value;
                    if (string.Equals(entityData.LocationID, srcMapID) && string.Equals(entityData.RegionID, srcRegionID))
                    {
                        entityData.LocationID = targetMapID;
                        entityData.RegionID = targetRegionID;
                        isEntityChanged = true;
                    }
                }

                //刷新试炼的地图位置
                if (string.Equals(SingletonMonoBehaviour<ChallengeModel>.Instance.mGameData.StartLocationID, srcMapID)
                    && string.Equals(SingletonMonoBehaviour<ChallengeModel>.Instance.mGameData.StartRegionID, srcRegionID))
                {
                    SingletonMonoBehaviour<ChallengeModel>.Instance.mGameData.StartLocationID = targetMapID;
                    SingletonMonoBehaviour<ChallengeModel>.Instance.mGameData.StartRegionID = targetRegionID;
                }
            }
            // Challenge data is saved once after all regions, whether or not its start changed.
            SingletonMonoBehaviour<ChallengeModel>.Instance.SaveInfo();

            //保存数据
            if (isEntityChanged)
            {
                SingletonMonoBehaviour<MapEntityModel>.Instance.SaveAllDataByEditor();
            }
            if (isTriggerChanged)
            {
                SingletonMonoBehaviour<TriggerModel>.Instance.SaveByEditor();
            }
            SingletonMonoBehaviour<AllianceModel>.Instance.SaveByEditor();
            // Saving each affected map also rebuilds its neighbours and the min-path table.
            foreach (var id in needSetMap)
            {
                this.SaveMapByEditor(id);
            }
        }

        return false;
    }

    /// <summary>
    /// Lays out coordinates breadth-first from MapCenterID, each exit offsetting by
    /// DirectionArray[direction]. Exits into other maps only widen the bounds and are not walked.
    /// The bounds start at 0, so they always include the centre tile.
    /// </summary>
    public void SetRegionPos(string locationID, bool dynamic)
    {
        //根据MapCenterID 地图初始位置 生成所有地块位置信息
        var queue = QueuePool<string>.Get();
        var visit = DictionaryPool<string, bool>.Get();
        var queueCoordX = QueuePool<int>.Get();
        var queueCoordY = QueuePool<int>.Get();

        int maxCoordX = 0;
        int maxCoordY = 0;
        int minCoordX = 0;
        int minCoordY = 0;
        // Sets the editor location as a side effect, which the one-argument GetRegionInfo falls
        // back to when no user data is loaded.
        this.mEditorLocationID = locationID;
        // The indexer throws for an unknown map.
        var mapInfo = this.mMapInfoDict[locationID];
        queue.Enqueue(mapInfo.MapCenterID);
        // The centre keeps its stored coordinates, and every other region is placed relative to
        // them.
        var startRegion = GetRegionInfo(locationID, mapInfo.MapCenterID);
        queueCoordX.Enqueue(startRegion.CoordX);
        queueCoordY.Enqueue(startRegion.CoordY);
        visit.Add(mapInfo.MapCenterID, true);
        while (queue.Count > 0)
        {
            RegionInfo region = this.GetRegionInfo(locationID, queue.Dequeue());
            if (region == null)
            { 
                return;
            }
            int coordX = queueCoordX.Dequeue();
            int coordY = queueCoordY.Dequeue();
            region.CoordX = coordX;
            region.CoordY = coordY;

            // For example, a centre at (0,0) with one exit whose direction offset is (1,0) and
            // another with (0,-1) gives X 0..1 and Y -1..0.
            if (coordX > maxCoordX)
            {
                maxCoordX = coordX;
            }
            else if (coordX < minCoordX)
            {
                minCoordX = coordX;
            }
            if (coordY > maxCoordY)
            {
                maxCoordY = coordY;
            }
            else if (coordY < minCoordY)
            {
                minCoordY = coordY;
            }

            if (region != null)
            {
                foreach (var exitInfo in region.ExitInfoList)
                {
                    var exitRegion = this.GetRegionInfo(exitInfo.LocationID, exitInfo.RegionID);
                    // Hidden or missing targets are not placed and do not widen the bounds.
                    if (exitRegion != null && exitRegion.IsShownOnMap)
                    {
                        // An exit to another map is always processed even if its region ID was
                        // seen in this map, because visit is keyed by region ID alone.
                        if (!visit.ContainsKey(exitInfo.RegionID) || !exitInfo.LocationID.Equals(locationID))
                        {
                            Direction d = mGameData.DirectionArray[exitInfo.Direction];
                            if (exitInfo.LocationID.Equals(locationID))
                            {
                                visit[exitInfo.RegionID] = true;
                                queue.Enqueue(exitInfo.RegionID);
                                queueCoordX.Enqueue(coordX + d.x);
                                queueCoordY.Enqueue(coordY + d.y);
                            }
                            else
                            {
                                int nCoordX = coordX + d.x;
                                int nCoordY = coordY + d.y;
                                if (nCoordX > maxCoordX)
                                {
                                    maxCoordX = nCoordX;
                                }
                                else if (nCoordX < minCoordX)
                                {
                                    minCoordX = nCoordX;
                                }
                                if (nCoordY > maxCoordY)
                                {
                                    maxCoordY = nCoordY;
                                }
                                else if (nCoordY < minCoordY)
                                {
                                    minCoordY = nCoordY;
                                }
                            }
                        }
                    }
                }
            }
        }
        // dynamic writes bounds to the saved per-save MapData; otherwise they go into the static
        // MapInfo.
        if (!dynamic)
        {
            mapInfo.MinCoordX = minCoordX;
            mapInfo.MaxCoordX = maxCoordX;
            mapInfo.MinCoordY = minCoordY;
            mapInfo.MaxCoordY = maxCoordY;
        }
        else
        {
            if (TryGetMapData(locationID, out var mapData))
            {
                mapData.MinCoordX = minCoordX;
                mapData.MaxCoordX = maxCoordX;
                mapData.MinCoordY = minCoordY;
                mapData.MaxCoordY = maxCoordY;
            }
        }
        QueuePool<string>.Recycle(queue);
        DictionaryPool<string, bool>.Recycle(visit);
        QueuePool<int>.Recycle(queueCoordX);
        QueuePool<int>.Recycle(queueCoordY);
    }

    public Dictionary<string, RegionTemplate> GetRegionTemplateMap()
    {
        return this.mGameData.RegionTemplateMap;
    }

    /// <summary>
    /// Null or empty IDs return null before the lookup, which CreateRegionInfo relies on when no
    /// template is given.
    /// </summary>
    public RegionTemplate GetRegionTemplate(string ID)
    {
        if (!string.IsNullOrEmpty(ID))
        {
            this.mGameData.RegionTemplateMap.TryGetValue(ID, out var t);
            return t;
        }
        return null;
    }

    /// <summary>
    /// Groups every exit that leaves the map by target map, one entry per exit, so two exits into
    /// the same neighbour make a list of two.
    /// </summary>
    public void SetNeighborMap(MapInfo mapInfo)
    {
        if (mapInfo.NeighborMap == null)
        {
            mapInfo.NeighborMap = new Dictionary<string, List<MapNeighborInfo>>();
        }
        else
        {
            mapInfo.NeighborMap.Clear();
        }
        foreach (var regionKvp in mapInfo.RegionDataDict)
        {
            string regionID = regionKvp.Key;
            RegionInfo regionInfo = regionKvp.Value;
            foreach (var exitInfo in regionInfo.ExitInfoList)
            {
                if (exitInfo.LocationID != mapInfo.ID)
                {
                    if (!mapInfo.NeighborMap.TryGetValue(exitInfo.LocationID, out var neighbors))
                    {
                        neighbors = new List<MapNeighborInfo>();
                        mapInfo.NeighborMap[exitInfo.LocationID] = neighbors;
                    }
                    MapNeighborInfo neighborInfo = new MapNeighborInfo()
                    {
                        MapID = mapInfo.ID,
                        RegionID = regionID,
                        TargetMapID = exitInfo.LocationID,
                        TargetRegionID = exitInfo.RegionID,
                        Direction = exitInfo.Direction
                    };
                    neighbors.Add(neighborInfo);
                }
            }
        }
    }

    /// <summary>
    /// Builds all-pairs shortest routes between the maps of one mod (0 for the base game). Direct
    /// neighbours cost 1 and all others MapDistanceMax, and then each map is tried as an
    /// intermediate.
    /// </summary>
    public void SetMinPathMap(ulong modID)
    {
        Dictionary<string, Dictionary<string, string>> minPathMap;
        if (modID == 0)
        {
            if (mGameData.MinPathMap == null)
            {
                mGameData.MinPathMap = new Dictionary<string, Dictionary<string, string>>();
            }
            minPathMap = mGameData.MinPathMap;
        }
        else
        {
            MapModGameData modInfo = GetModGameData(modID);
            if (modInfo == null)
            {
                return;
            }
            if (modInfo.MinPathMap == null)
            {
                modInfo.MinPathMap = new Dictionary<string, Dictionary<string, string>>();
            }
            minPathMap = modInfo.MinPathMap;
        }
        // Cleared first, so maps removed since the last build leave no stale rows.
        minPathMap.Clear();

        Dictionary<string, Dictionary<string, int>> map = new Dictionary<string, Dictionary<string, int>>();
        foreach (var mapKvp in this.mMapInfoDict)
        {
            if (mapKvp.Value.ModID != modID)
            {
                continue;
            }
            string nodeID1 = mapKvp.Key;
            minPathMap[nodeID1] = new Dictionary<string, string>();
            MapInfo mapInfo = this.mMapInfoDict[nodeID1];

            map[nodeID1] = new Dictionary<string, int>();
            foreach (var mapKvp2 in this.mMapInfoDict)
            {
                if (mapKvp2.Value.ModID != modID)
                {
                    continue;
                }
                string nodeID2 = mapKvp2.Key;
                if (nodeID1 == nodeID2)
                {
                    map[nodeID1][nodeID2] = 0;
                    minPathMap[nodeID1][nodeID2] = nodeID1;
                    continue;
                }
                else
                {
                    // Only mapInfo's own exits count, so an exit from B to A does not make A
                    // adjacent to B.
                    if (mapInfo.NeighborMap.ContainsKey(nodeID2))
                    {
                        map[nodeID1][nodeID2] = 1;
                        minPathMap[nodeID1][nodeID2] = nodeID1;
                        continue;
                    }
                }
                // Maps with no direct exit get MapDistanceMax as their "unreachable" distance.
                // Their minPathMap entry is left unset, so GetMapPath finds no key and adds
                // nothing.
                map[nodeID1][nodeID2] = MapDistanceMax;
            }
        }


        //计算加工每对节点的最短距离
        foreach (var mapKvp in this.mMapInfoDict)
        {
            if (mapKvp.Value.ModID != modID)
            {
                continue;
            }
            // Maps with no neighbours cannot be an endpoint or an intermediate of a shorter path,
            // so they are skipped at every level. This keeps the triple loop smaller.
            if (mapKvp.Value.NeighborMap.Count == 0)
            {
                continue;
            }

            // The intermediate map is the outermost loop, as Floyd–Warshall requires.
            string nodeID0 = mapKvp.Key;
            foreach (var mapKvp1 in this.mMapInfoDict)
            {
                if (mapKvp1.Value.ModID != modID)
                {
                    continue;
                }
                if (mapKvp1.Value.NeighborMap.Count == 0)
                {
                    continue;
                }

                string nodeID1 = mapKvp1.Key;
                foreach (var mapKvp2 in this.mMapInfoDict)
                {
                    if (mapKvp2.Value.ModID != modID)
                    {
                        continue;
                    }
                    if (mapKvp2.Value.NeighborMap.Count == 0)
                    {
                        continue;
                    }

                    string nodeID2 = mapKvp2.Key;
                    // Floyd–Warshall relaxation with nodeID0 as the intermediate map.
                    // minPathMap[i][j] holds the map visited just before j on the shortest route
                    // from i. When going through 0 is shorter, j's predecessor is taken from the
                    // 0→j route.
                    if (map[nodeID1][nodeID2] > (map[nodeID1][nodeID0] + map[nodeID0][nodeID2]))
                    {
                        map[nodeID1][nodeID2] = map[nodeID1][nodeID0] + map[nodeID0][nodeID2];
                        minPathMap[nodeID1][nodeID2] = minPathMap[nodeID0][nodeID2];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Appends to path and then reverses the whole list, so path must be empty on entry for the
    /// result to run from start to target.
    /// </summary>
    public void GetMapPath(string startMapID, string targetMapID, ref List<string> path)
    {
        if (string.IsNullOrEmpty(startMapID) || string.IsNullOrEmpty(targetMapID))
        {
            return;
        }
        var mapInfo = GetMapInfo(startMapID);
        if (mapInfo == null)
        {
            return;
        }

        Dictionary<string, Dictionary<string, string>> minPathMap;
        // The table comes from the start map's owner: mGameData for base maps, the mod's data
        // otherwise.
        if (mapInfo.ModID == 0)
        {
            minPathMap = mGameData.MinPathMap;
        }
        else
        {
            MapModGameData modInfo = GetModGameData(mapInfo.ModID);
            if (modInfo == null)
            {
                return;
            }
            minPathMap = modInfo.MinPathMap;
        }
        // Follows predecessors back from the target, then reverses. For example, on A–B–C,
        // [A][C]=B and [A][B]=A, so path gets C,B,A and then becomes A,B,C. When start equals
        // target, next is the start and only the target and start are added.
        if (minPathMap.TryGetValue(startMapID, out var map)
            && map.TryGetValue(targetMapID, out var next))
        {
            if (string.IsNullOrEmpty(next))
            {
                return;
            }
            path.Add(targetMapID);
            // Unreachable targets have no key, so nothing is added for them.
            while (next != startMapID)
            {
                path.Add(next);
                next = map[next];
            }
            path.Add(startMapID);
            path.Reverse();
        }
    }
    #endregion

}
