/*
 * Tracks which common regions the player owns and ties each one to a building and to the forest,
 * stope, stable, shop or theatre system that runs it. Region definitions come from game data
 * loaded through GlobalManager, while ownership lives in user data saved through DataManager under
 * the name set in InitModel. LoadGameData must run before LoadUserData, because a fresh save is
 * seeded by calling AddRegion for every key of InitRegionDataMap. A quarter-tick listener
 * periodically makes owned shops and theatres consume. A second group of methods edits the
 * game-data definitions themselves, and SaveInfo writes them back.
 */
using System.Collections.Generic;

public class CommonRegionModel : ModelBase<CommonRegionModel>, IModel
{
    private ILogService mLogService;

    /// <summary>
    /// Per-save state holding owned region IDs, per-region data and the quarter counter; it is null
    /// after UnloadUserData until the next LoadUserData.
    /// </summary>
    public CommonRegionUserData mUserData;
    public CommonRegionGameData mGameData;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        // mName serves as the DataManager save key and as the prefix of the load error message.
        mName = "CommonRegion";
        // OnQuarterChanged dereferences mUserData, so it depends on user data being loaded
        // whenever this event fires.
        EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
    }

    void IModel.LoadGameData()
    {
        // On failure only an error is logged and loading carries on.
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.CommonRegion, out mGameData))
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

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path starts a new game; otherwise the save at path is tried first.
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<CommonRegionUserData>(mName, DataType.User, path);
            // If no saved data exists for this model at path, it falls back to the same fresh
            // state as a new game.
            if (mUserData == null)
            {
                mUserData = new CommonRegionUserData()
                {
                    BuildingRegionMap = new Dictionary<int, List<string>>(),
                    PlayerRegionList = new List<string>(),
                    RegionDataMap = new Dictionary<string, CommonRegionData>(),
                };
                // Only the keys are used. Each starting region goes through AddRegion, which also
                // creates buildings and areas in other models during the load.
                foreach (var pair in mGameData.InitRegionDataMap)
                {
                    var regionID = pair.Key;
                    AddRegion(regionID);
                }
            }
        }
        else
        {
            mUserData = new CommonRegionUserData()
            {
                BuildingRegionMap = new Dictionary<int, List<string>>(),
                PlayerRegionList = new List<string>(),
                RegionDataMap = new Dictionary<string, CommonRegionData>(),
            };
            foreach (var pair in mGameData.InitRegionDataMap)
            {
                var regionID = pair.Key;

                AddRegion(regionID);
            }
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
    }
    void IModel.SaveGame(string path)
    {
        // Only user data is saved here; edits to the definitions are written by SaveInfo.
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    public Dictionary<string, CommonRegionData> GetAllRegionDataMap()
    {
        // Returns the live dictionary, so changes made by callers change saved state.
        return mUserData.RegionDataMap;
    }

    public CommonRegionData GetRegionData(string ID)
    {
        // A missing ID returns null; a null ID is passed straight to the dictionary, which throws
        // ArgumentNullException.
        mUserData.RegionDataMap.TryGetValue(ID, out var data);
        return data;
    }

    public CommonRegionInfo GetRegionInfo(string ID)
    {
        // Null is looked up as the empty key because Dictionary keys cannot be null, so a null or
        // unknown ID returns null instead of throwing.
        mGameData.RegionInfoMap.TryGetValue(ID ?? "", out var info);
        return info;
    }

    public Dictionary<string, CommonRegionInfo> GetAllCommonRegionInfoMap()
    {
        return mGameData.RegionInfoMap;
    }

    public Dictionary<string, List<string>> GetShopRegionListMap()
    {
        return mGameData.ShopRegionListMap;
    }

    public List<string> GetShopRegionList(string mapID)
    {
        // Returns null for a map with no entry; AddMap and AddMapRegion create entries.
        mGameData.ShopRegionListMap.TryGetValue(mapID, out var regionList);
        return regionList;
    }

    public bool BuyRegion(string regionID)
    {
        var regionInfo = GetRegionInfo(regionID);
        // Money must be strictly above the price, so with 10000 money and a price of 10000 the
        // purchase fails.
        if (SingletonMonoBehaviour<ItemModel>.Instance.GetMoney() > regionInfo.Price)
        {
            SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-regionInfo.Price, MsgShowType.All);
            AddRegion(regionID);
            return true;
        }
        else
        {
            // On failure nothing changes except that a localized not-enough-money record is added.
            var notEnoughMoney = Singleton<LocalizationManager>.Instance.GetText(ConstText.NotEnoughMoney);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, notEnoughMoney);
            return false;
        }
    }

    public void AddRegion(string regionID)
    {
        var regionInfo = GetRegionInfo(regionID);
        mUserData.PlayerRegionList.Add(regionID);
        // An existing RegionDataMap entry is reused so its fields, such as ChrList, are kept;
        // otherwise a new entry starts with an empty character list.
        if (!mUserData.RegionDataMap.TryGetValue(regionID, out var data))
        {
            data = new CommonRegionData()
            {
                ID = regionID,
                ChrList = new List<int>()
            };
        }
           
        // The enum value from RegionBuildingTypeMap doubles as the building info ID passed to
        // AddBuilding in the shop and theatre branches.
        var buildingType = GetBuildingTypeByRegionType(regionInfo.Type);
        var buildingInfoID = (int)buildingType;
        switch (regionInfo.Type)
        {
            case CommonRegionType.Forest:
                // Forest, stope and stable regions register an area in their model and link to an
                // existing building found by info ID; if none is found, BuildingID is not set
                // here.
                SingletonMonoBehaviour<ForestModel>.Instance.AddArea(regionID, regionInfo.ForestAreaID);
                var forestBuilding = SingletonMonoBehaviour<BuildingModel>.Instance.GetAnyBuildingByInfoID(15);
                if (forestBuilding != null)
                {
                    data.BuildingID = forestBuilding.ID;
                }
                break;
            case CommonRegionType.Stope:
                SingletonMonoBehaviour<StopeModel>.Instance.AddArea(regionID, regionInfo.StopeAreaID);
                var stopeBuilding = SingletonMonoBehaviour<BuildingModel>.Instance.GetAnyBuildingByInfoID(15);
                if (stopeBuilding != null)
                {
                    data.BuildingID = stopeBuilding.ID;
                }
                break;
            case CommonRegionType.Shop:
                // Shop and theatre regions instead get a new building on the region's map, which
                // is finished at once, and its shop or theatre record is pointed back at this
                // region.
                var buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.AddBuilding(buildingInfoID, regionInfo.MapID, regionInfo.RegionID);
                SingletonMonoBehaviour<BuildingModel>.Instance.FinishBuilding(buildingData);
                data.BuildingID = buildingData.ID;
                var shopData = SingletonMonoBehaviour<SchoolShopModel>.Instance.GetShopData(buildingData.ID);
                shopData.CommonRegionID = regionID;
                break;
            case CommonRegionType.Stable:
                SingletonMonoBehaviour<StableModel>.Instance.AddArea(regionID, regionInfo.StableAreaID);
                var stableBuilding = SingletonMonoBehaviour<BuildingModel>.Instance.GetAnyBuildingByInfoID(12);
                if (stableBuilding != null)
                {
                    data.BuildingID = stableBuilding.ID;
                }
                break;
            case CommonRegionType.Theatre:
                var theatreBuildingData = SingletonMonoBehaviour<BuildingModel>.Instance.AddBuilding(buildingInfoID, regionInfo.MapID, regionInfo.RegionID);
                SingletonMonoBehaviour<BuildingModel>.Instance.FinishBuilding(theatreBuildingData);
                data.BuildingID = theatreBuildingData.ID;
                var theatreData = SingletonMonoBehaviour<SchoolTheatreModel>.Instance.GetTheatreData(theatreBuildingData.ID);
                theatreData.CommonRegionID = regionID;
                break;
        }

        // Every added region takes the player's alliance, overwriting any alliance stored on a
        // reused entry.
        data.AllianceID = mGameData.PlayerAllianceID;
        mUserData.RegionDataMap[regionID] = data;
    }

    public BuildingType GetBuildingTypeByRegionType(CommonRegionType regionType)
    {
        // A region type missing from the map yields default(BuildingType), the enum's zero value.
        mGameData.RegionBuildingTypeMap.TryGetValue((int)regionType, out var buildingType);
        return buildingType;
    }

    /// <summary>
    /// Several regions can share one building, for example forest regions linked to the same
    /// building by info ID, so all matches are collected; the list is empty when none match.
    /// </summary>
    public List<string> GetRegionsByBuildingID(int buildingID)
    {
        var list = new List<string>();

        foreach (var pair in mUserData.RegionDataMap)
        {
            var regionData = pair.Value;
            if (regionData.BuildingID == buildingID)
            {
                list.Add(pair.Key);
            }
        }

        return list;
    }

    private void OnQuarterChanged()
    {
        // The counter lives in user data, so progress toward the next update is saved with the
        // game.
        mUserData.UpdateCountdown++;
        // With UpdateInterval 4, the fourth quarter event brings the counter to 4, triggers
        // consumption and resets it to 0; an interval of 0 or 1 triggers on every event.
        if (mUserData.UpdateCountdown >= mGameData.UpdateInterval)
        {
            mUserData.UpdateCountdown = 0;
            foreach (var pair in mUserData.RegionDataMap)
            {
                var regionID = pair.Key;

                var regionData = pair.Value;
                if (regionData.BuildingID == -1)
                {
                    continue;
                }

                var regionInfo = GetRegionInfo(regionID);
                // Only shops and theatres consume; other region types do nothing on the tick.
                switch (regionInfo.Type)
                {
                    case CommonRegionType.Shop:
                        SingletonMonoBehaviour<SchoolShopModel>.Instance.Consume(regionID, regionData.BuildingID);
                        break;
                    case CommonRegionType.Theatre:
                        SingletonMonoBehaviour<SchoolTheatreModel>.Instance.Consume(regionData.BuildingID);
                        break;
                }
            }
        }
    }

    public void SaveInfo()
    {
        // Each region listed under a map gets that map's ID as SellLocationId before the game data
        // is written; a region listed under two maps ends with the ID of whichever map is
        // enumerated last.
        foreach (var pair in mGameData.ShopRegionListMap)
        {
            var mapID = pair.Key;
            foreach (var regionID in pair.Value)
            {
                var regionInfo = GetRegionInfo(regionID);
                regionInfo.SellLocationId = mapID;
            }
        }
        SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.CommonRegion);
    }

    public CommonRegionInfo AddRegionInfo()
    {
        // Post-increment, so with NextRegionID 7 the new region is "7" and the counter becomes 8.
        // Access goes through the singleton instance rather than this object.
        var id = SingletonMonoBehaviour<CommonRegionModel>.Instance.mGameData.NextRegionID++;
        var ID = id.ToString();
        var commonRegionInfo = new CommonRegionInfo()
        {
            ID = ID,
            MapID = "yangzhou",
            Price = 10000,
            Type = CommonRegionType.Shop
        };
        // Indexer assignment replaces any existing definition with the same ID.
        SingletonMonoBehaviour<CommonRegionModel>.Instance.mGameData.RegionInfoMap[ID] = commonRegionInfo;
        return commonRegionInfo;
    }

    public void AddMapRegion(string mapID, string regionID)
    {
        if (!SingletonMonoBehaviour<CommonRegionModel>.Instance.mGameData.ShopRegionListMap.TryGetValue(mapID, out var shopList))
        {
            shopList = new List<string>();
            SingletonMonoBehaviour<CommonRegionModel>.Instance.mGameData.ShopRegionListMap[mapID] = shopList;
        }
        // Keeps each region at most once per map list.
        if (!shopList.Contains(regionID))
        {
            shopList.Add(regionID);
        }
    }

    public bool SetRegionID(string srcID, string newID)
    {
        bool isSucceed = false;
        var regionInfo = GetRegionInfo(srcID);
        // Fails without changes when srcID is unknown, newID is null or empty, or newID is already
        // used; the last check also rejects renaming an ID to itself.
        if (regionInfo != null && !string.IsNullOrEmpty(newID) && !mGameData.RegionInfoMap.ContainsKey(newID))
        {
            regionInfo.ID = newID;
            // The entry is added under the new key before the old one is removed; the info object
            // itself is kept, with its ID field updated.
            mGameData.RegionInfoMap.Add(newID, regionInfo);
            mGameData.RegionInfoMap.Remove(srcID);
            foreach (var pair in mGameData.ShopRegionListMap)
            {
                // IndexOf replaces the first occurrence in each map's list; lists built by
                // AddMapRegion hold each ID once.
                var index = pair.Value.IndexOf(srcID);
                if (index >= 0)
                {
                    pair.Value[index] = newID;
                }
            }
            // Starting regions keep their seed entry under the new ID.
            if (mGameData.InitRegionDataMap.Remove(srcID, out var initData))
            {
                mGameData.InitRegionDataMap.Add(newID, initData);
            }
            isSucceed = true;
        }
        return isSucceed;
    }

    public void AddMap(string mapID)
    {
        if (!SingletonMonoBehaviour<CommonRegionModel>.Instance.mGameData.ShopRegionListMap.ContainsKey(mapID))
        {
            SingletonMonoBehaviour<CommonRegionModel>.Instance.mGameData.ShopRegionListMap[mapID] = new List<string>();
        }
    }

    public void RemoveRegion(string regionID)
    {
        // Removes the definition and strips the ID from every map's shop list, where List.Remove
        // drops the first occurrence.
        SingletonMonoBehaviour<CommonRegionModel>.Instance.mGameData.RegionInfoMap.Remove(regionID);
        foreach (var pair in SingletonMonoBehaviour<CommonRegionModel>.Instance.mGameData.ShopRegionListMap)
        {
            var regionList = pair.Value;
            if (regionList.Contains(regionID))
            {
                regionList.Remove(regionID);
            }
        }
    }

    public string GetRegionByAreaID(string areaID, CommonRegionType type)
    {
        // A linear scan that returns the first region of the given type whose matching area ID
        // equals areaID. Shop and Theatre types have no case, so they always give null, as does a
        // search with no match.
        foreach (var pair in mGameData.RegionInfoMap)
        {
            var regionInfo = pair.Value;
            if (regionInfo.Type == type)
            {
                switch (type)
                {
                    case CommonRegionType.Forest:
                        if(regionInfo.ForestAreaID == areaID)
                        {
                            return regionInfo.ID;
                        }
                        break;
                    case CommonRegionType.Stope:
                        if (regionInfo.StopeAreaID == areaID)
                        {
                            return regionInfo.ID;
                        }
                        break;
                    case CommonRegionType.Stable:
                        if (regionInfo.StableAreaID == areaID)
                        {
                            return regionInfo.ID;
                        }
                        break;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Supplies no mod content: no files are counted, and mod loading and saving do nothing.
    /// </summary>
    void IModel.SaveMod(ulong modID)
    {
    }

    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
    }
}
