/*
 * Tracks House buildings and who lives in them. Saved data maps building ID to a HouseData with an
 * owner (-1 for none) and a Using flag. A runtime map from character ID to building ID is rebuilt
 * after loading and kept in step by SetHouseOwner and RemoveHouse. Dispatch and recall toggle
 * Using and broadcast UI refresh events. Each GameUpdate sets sleeping characters' progress from
 * their stamina.
 */
using UnityEngine;
using System.Collections.Generic;
using Custom;
using Custom.Distribution;

public class HouseData
{
    public int ID;

    public int OwnerChrID;

    public bool Using;
}

public class HouseUserData
{
    public Dictionary<int, HouseData> HouseDataMap;
}

public class HouseModel : ModelBase<HouseModel>, IBuildingModel, IModel
{
    private ILogService mLogService;
    public HouseUserData mUserData;

    /// <summary>
    /// Reverse index from character ID to house building ID. It is not saved; AfterLoadUserData
    /// rebuilds it from HouseDataMap, so one character maps to at most one house.
    /// </summary>
    private Dictionary<int, int> HouseOwnerMap = new Dictionary<int, int>();
    void IModel.InitModel(ILogService logService)
    {
        this.mLogService = logService;

        this.mName = "House";

        BuildingModel.Instance.AddModel((int)BuildingType.House, Instance);

        // GameUpdate refreshes sleeping progress each time the "GameUpdate" event is broadcast.
        EventDispatcher.AddListener("GameUpdate", GameUpdate);

    }

    void IModel.LoadGameData()
    {

    }

    void IModel.LoadInfo()
    {

    }

    void IModel.AfterLoadGameData()
    {

    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        //存档
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<HouseUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new HouseUserData()
                {
                    HouseDataMap = new Dictionary<int, HouseData>()
                };
            }
        }
        //新游戏
        else
        {
            mUserData = new HouseUserData()
            {
                HouseDataMap = new Dictionary<int, HouseData>()
            };
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
        // The field lives across loads, so it is cleared before rebuilding to drop owners from the
        // previous save.
        HouseOwnerMap.Clear();
        // Removals are collected first because removing from a Dictionary while enumerating it
        // throws an InvalidOperationException.
        using var block = ListPool<int>.Block(out List<int> removeHouseIDList);
        foreach (var item in mUserData.HouseDataMap)
        {
            var buildingData = BuildingModel.Instance.GetBuildingDataByID(item.Key);
            // Drops records whose building no longer exists or is no longer a House.
            if(buildingData==null||buildingData.InfoID != (int)BuildingType.House)
            {
                //删除
                removeHouseIDList.Add(item.Key);
            }
            else
            {
                // An owner who no longer exists is reset to -1 before indexing.
                if (CharacterModel.Instance.GetChrByID(item.Value.OwnerChrID) == null)
                {
                    item.Value.OwnerChrID = -1;
                }
                if (item.Value.OwnerChrID != -1)
                {
                    // Each owner must appear in at most one house, since Add throws on a duplicate
                    // key.
                    HouseOwnerMap.Add(item.Value.OwnerChrID, item.Key);
                }
            }
        }
        foreach (var item in removeHouseIDList)
        {
            mUserData.HouseDataMap.Remove(item);
        }
    }
    /// <summary>
    /// 保存游戏
    /// </summary>
    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    private void GameUpdate()
    {
        foreach (var item in CharacterModel.Instance.mUserData.PlayerChrIDList)
        {
            var workData = SchoolModel.Instance.GetWorkData(item);
            // Only characters whose dispatch is Sleeping get their progress updated.
            if (workData.Dispatch == DispatchType.Sleeping)
            {
                var chr = CharacterModel.Instance.GetChrByID(item);
                int stamina = chr.GetCurrentValue(CharacterPropertyType.Stamina);
                int stamina_max = chr.GetMaxValue(CharacterPropertyType.Stamina);

                // The float cast avoids integer division: stamina 30 of max 120 gives 0.25.
                workData.Progress = (float)stamina / stamina_max;
            }
        }
    }

    #region 人物安排

    /// <summary>
    /// 是否有住处
    /// </summary>
    /// <param name="chrID"></param>
    /// <returns>false为没有住处</returns>
    public bool HasHouse(int chrID)
    {
        // Answers from the runtime index only, so it is valid after AfterLoadUserData has run.
        return HouseOwnerMap.ContainsKey(chrID);
    }

    /// <summary>
    /// 获取人物的住处
    /// </summary>
    /// <param name="chrID"></param>
    /// <returns>null为没有住处</returns>
    public HouseData GetHouseByChrID(int chrID)
    {
        if(HouseOwnerMap.TryGetValue(chrID,out var buildingID))
        {
            var house = GetHouseByBuildingID(buildingID);
            return house;
        }
        return null;
    }
    /// <summary>
    /// Creates a missing record on demand for a building that is a House. Returns null for an
    /// unknown or non-House building.
    /// </summary>
    public HouseData GetHouseByBuildingID(int buildingID)
    {
        if(!mUserData.HouseDataMap.TryGetValue(buildingID, out var house))
        {
            var buildingData = BuildingModel.Instance.GetBuildingDataByID(buildingID);
            if(buildingData!=null&& buildingData.InfoID == (int)BuildingType.House)
            {
                AddBuilding(buildingID);
                house = mUserData.HouseDataMap[buildingID];
            }
        }
        return house;
    }
    /// <summary>
    /// 安排弟子
    /// </summary>
    /// <param name="buildingID"></param>
    /// <param name="chrID"></param>
    public void DispatchChr(int buildingID, int chrID)
    {
        CharacterModel.Instance.DispatchChr(chrID, (int)BuildingType.House, buildingID);

        var workData = SchoolModel.Instance.GetWorkData(chrID);
        // Records the building on the work data so the character's dispatch points at this house.
        workData.DispatchBuildingID = buildingID;

        //预约住处人物
        var house = GetHouseByBuildingID(buildingID);
        // Using marks the house as currently occupied, separately from ownership.
        house.Using = true;

        EventDispatcher.Broadcast("House.UpdateHouseInfo", buildingID);
    }

    /// <summary>
    /// 召回弟子
    /// </summary>
    /// <param name="buildingID"></param>
    /// <param name="chrID"></param>
    public void RecallChr(int buildingID, int chrID)
    {
        // Restores the character's previous schedule. The house flag is cleared only if a record
        // exists.
        CharacterModel.Instance.RecoverSchedule(chrID);
        var house = GetHouseByBuildingID(buildingID);
        if (house != null)
        {
            house.Using = false;
            EventDispatcher.Broadcast("House.UpdateHouseInfo", buildingID);
        }
    }

    public void UnScheduleChr(int chrID)
    {
        var house = GetHouseByChrID(chrID);
        if (house != null)
        {
            // Acts only when the character is the owner of the house the index points to.
            if (house.OwnerChrID == chrID)
            {
                house.Using = false;

                CharacterModel.Instance.UnScheduleChr(chrID);

                EventDispatcher.Broadcast("House.UpdateHouseInfo", house.ID);
            }
        }
    }

    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        // Leaving the school clears the character's house ownership and Using flag through
        // SetHouseOwner.
        if(HouseOwnerMap.TryGetValue(chrID, out int buildingID))
        {
            SetHouseOwner(buildingID, -1);
        }
    }

    #endregion

    #region 住处
    public void AddBuilding(int buildingID)
    {
        // Replaces any existing record for this ID with an unowned one whose Using is false.
        HouseData house = new HouseData();
        house.ID = buildingID;
        house.OwnerChrID = -1;
        mUserData.HouseDataMap[buildingID] = house;
    }

    /// <summary>
    /// Returns the first unowned house in dictionary enumeration order, or -1 if every house has an
    /// owner. Using is not checked.
    /// </summary>
    public int GetEmptyHouse()
    {
        int emptyHouse = -1;
        foreach (var item in mUserData.HouseDataMap.Keys)
        {
            var house = mUserData.HouseDataMap[item];
            if (house.OwnerChrID == -1)
            {
                emptyHouse = item;
                break;
            }
        }
        return emptyHouse;
    }

    public int GetHouseAmount()
    {
        return mUserData.HouseDataMap.Count;
    }

    public void RemoveHouse(int buildingId)
    {
        // An occupied owner is recalled first. The owner mapping, the house record and the
        // building itself are then removed.
        var house = GetHouseByBuildingID(buildingId);
        if (house.OwnerChrID != -1 && house.Using)
        {
            RecallChr(buildingId, house.OwnerChrID);
        }
        HouseOwnerMap.Remove(house.OwnerChrID);
        mUserData.HouseDataMap.Remove(buildingId);
        BuildingModel.Instance.RemoveBuilding(buildingId);

    }
    /// <summary>
    /// Unlike RemoveHouse, the record and ownership are kept; only an occupying owner is recalled.
    /// </summary>
    public void OnBuildingDestroyed(int buildingID)
    {
        var house = GetHouseByBuildingID(buildingID);
        if (house.OwnerChrID != -1 && house.Using)
        {
            RecallChr(buildingID, house.OwnerChrID);
        }
        EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
    }

    /// <summary>
    /// 设置住处主人
    /// </summary>
    /// <param name="buildingID"></param>
    /// <param name="chrID"></param>
    public void SetHouseOwner(int buildingID, int chrID)
    {
        var house = GetHouseByBuildingID(buildingID);
        // -1 clears the current owner from the index and frees the house.
        if (chrID == -1)
        {
            HouseOwnerMap.Remove(house.OwnerChrID);
            house.Using = false;
        }
        else
        {
            //该弟子已经在某处住处的话
            if (HouseOwnerMap.TryGetValue(chrID, out var oldBuildingID))
            {
                var oldHouse = GetHouseByBuildingID(oldBuildingID);
                oldHouse.OwnerChrID = -1;
                oldHouse.Using = false;
            }
            HouseOwnerMap[chrID] = buildingID;
        }
        house.OwnerChrID = chrID;
        EventDispatcher.Broadcast("House.UpdateHouseInfo", buildingID);
        EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);

    }

    public List<int> GetHomelessChrList()
    {
        List<int> homelessChrList = new List<int>();

        var chrIDList = CharacterModel.Instance.GetPlayerChrIDList();
        foreach (var item in chrIDList)
        {
            // Goes through the runtime index, so a character counts as homeless when it has no
            // owned house. A new list is built each call.
            if (GetHouseByChrID(item) == null)
            {
                homelessChrList.Add(item);
            }
        }
        return homelessChrList;
    }
    #endregion

    int IBuildingModel.GetChrCount(int buildingID)
    {
        return 0;
    }

    public string GetDispatchName(int buildingID,int chrID)
    {
        // The name comes from the character's current dispatch type alone; the building ID plays
        // no part.
        var workData = SchoolModel.Instance.GetWorkData(chrID);
        string name = CharacterModel.Instance.GetDispatchNameByType((int)workData.Dispatch);
        return name;
    }

    public bool IsWorking(int buildingID)
    {
        return false;
    }

    #region Mod相关

    /// <summary>
    /// 保存模组信息
    /// </summary>
    /// <param name="modID"></param>
    void IModel.SaveMod(ulong modID)
    {

    }

    /// <summary>
    /// 获取mod中的文件数
    /// </summary>
    /// <param name="modInfo"></param>
    /// <returns></returns>
    int IModel.GetModFileCount(ModInfo modInfo)
    {
        return 0;
    }

    void IModel.LoadModGameData(ModInfo modInfo)
    {

    }

    #endregion
}
