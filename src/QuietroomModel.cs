/*
 * Tracks which character sits in each quiet-room building, keyed by building ID, in a user-data
 * map that the IModel hooks load, reset and save. InitModel registers the model with BuildingModel
 * under key 14 and subscribes GameUpdate. A room is free while its ChrID is -1: AddBuilding
 * creates rooms in that state, ScheduleChr fills one and dispatches the character through
 * CharacterModel, and the unschedule paths and OnBuildingDestroyed set it back. Schedule,
 * unschedule and quit paths each broadcast "Building.UpdateBuildingItem" with the building ID.
 */
using System.Collections.Generic;
using Custom.Distribution;

public class QuietroomData
{
    public int ID;
    public int ChrID;
}

public class QuietroomUserData
{
    public Dictionary<int, QuietroomData> QuietroomDataMap;
}

public class QuietroomModel : ModelBase<QuietroomModel>, IBuildingModel, IModel
{
    #region IModel
    private ILogService mLogService;
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;

        // Used as the key under which DataManager loads and saves this model's user data.
        mName = "Quietroom";

        // 注册服务
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel(14, SingletonMonoBehaviour<QuietroomModel>.Instance);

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

    public QuietroomUserData mUserData;
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path starts with an empty map; a path whose load returns null also falls back to
        // an empty map.
        if(path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<QuietroomUserData>(mName, DataType.User, path, 0, false);
            if(mUserData == null)
            {
                mUserData = new QuietroomUserData() { QuietroomDataMap = new Dictionary<int, QuietroomData>() };
            }
        }
        else
        {
            mUserData = new QuietroomUserData() { QuietroomDataMap = new Dictionary<int, QuietroomData>() };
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
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path, 0, false);
    }
    #endregion

    private void GameUpdate()
    {
    }

    public QuietroomData GetQuietroomData(int buildingID)
    {
        QuietroomData data;
        // TryGetValue leaves data null for an unknown building, so callers get null rather than an
        // exception.
        mUserData.QuietroomDataMap.TryGetValue(buildingID, out data);

        return data;
    }

    /// <summary>
    /// Returns the first room with ChrID -1 in dictionary enumeration order, or null when all rooms
    /// are taken or there are none.
    /// </summary>
    public QuietroomData GetEmptyRoom()
    {
        foreach (KeyValuePair<int, QuietroomData> pair in mUserData.QuietroomDataMap)
        {
            int buildingID = pair.Key;
            QuietroomData data = pair.Value;

            if (data.ChrID == -1)
            {
                return data;
            }
        }

        return null;
    }

    public void ScheduleChr(int buildingID, int chrID)
    {
        // buildingID must already be registered through AddBuilding, since the result is
        // dereferenced without a null check.
        QuietroomData data = GetQuietroomData(buildingID);
        data.ChrID = chrID;

        Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);

        // The character is handed to CharacterModel with DispatchType.Zazen and the building ID.
        SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, (int)DispatchType.Zazen, buildingID);

        EventDispatcher.Broadcast("Quietroom.UpdateQuietroom", buildingID);
        EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
    }

    public void UnScheduleChr(int chrID)
    {
        // Only the ChrID field of each value changes while iterating, so the dictionary itself is
        // not modified during enumeration.
        foreach (KeyValuePair<int, QuietroomData> pair in mUserData.QuietroomDataMap)
        {
            if (pair.Value.ChrID == chrID)
            {
                UnScheduleChr(pair.Key, chrID);
            }
        }
    }

    public void UnScheduleChr(int buildingID, int chrID)
    {
        QuietroomData data = GetQuietroomData(buildingID);
        // For an unknown building the room reset and quiet-room broadcast are skipped, but the
        // character is still unscheduled and the building event still fires.
        if (data != null)
        {
            data.ChrID = -1;
            EventDispatcher.Broadcast("Quietroom.UpdateQuietroom", buildingID);
        }

        SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);

        EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
    }

    /// <summary>
    /// Unlike UnScheduleChr, this clears every matching room without calling
    /// CharacterModel.UnScheduleChr.
    /// </summary>
    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        foreach (KeyValuePair<int, QuietroomData> pair in mUserData.QuietroomDataMap)
        {
            int buildingID = pair.Key;
            QuietroomData data = pair.Value;

            if (data.ChrID == chrID)
            {
                data.ChrID = -1;
                EventDispatcher.Broadcast("Quietroom.UpdateQuietroom", buildingID);
                EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
            }
        }
    }

    public void AddBuilding(int buildingID)
    {
        QuietroomData data = new QuietroomData();
        data.ID = buildingID;
        data.ChrID = -1;

        // The indexer overwrites an existing entry, so re-adding a building resets it to empty.
        mUserData.QuietroomDataMap[buildingID] = data;
    }

    public List<int> GetEmptyQuietroomList()
    {
        List<int> list = new List<int>();
        Dictionary<int, QuietroomData>.Enumerator enumerator = mUserData.QuietroomDataMap.GetEnumerator();
        while (enumerator.MoveNext())
        {
            int buildingID = enumerator.Current.Key;
            // The value is fetched again by key rather than taken from enumerator.Current.
            QuietroomData data = mUserData.QuietroomDataMap[buildingID];
            if (data.ChrID == -1)
            {
                list.Add(buildingID);
            }
        }

        return list;
    }

    public int GetQuietroomAmount()
    {
        return mUserData.QuietroomDataMap.Count;
    }

    public void OnBuildingDestroyed(int buildingID)
    {
        QuietroomData data = GetQuietroomData(buildingID);
        // An occupied room is released through UnScheduleChr before removal, so the character is
        // unscheduled and events fire while the entry still exists.
        if (data.ChrID != -1)
        {
            UnScheduleChr(buildingID, data.ChrID);
        }

        mUserData.QuietroomDataMap.Remove(buildingID);
    }

    int IBuildingModel.GetChrCount(int buildingID)
    {
        return 0;
    }

    public string GetDispatchName(int buildingID, int chrID)
    {
        // The name comes from the dispatch type in the character's WorkData held by SchoolModel,
        // translated by CharacterModel.
        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        string dispatchName = SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);

        return dispatchName;
    }

    public bool IsWorking(int buildingID)
    {
        return false;
    }

    /// <summary>
    /// Returns the first room holding chrID; passing -1 returns a free room, as GetEmptyRoom does.
    /// </summary>
    public QuietroomData GetRoomByChrID(int chrID)
    {
        foreach(KeyValuePair<int, QuietroomData> pair in mUserData.QuietroomDataMap)
        {
            QuietroomData data = pair.Value;
            if(data.ChrID == chrID)
            {
                return data;
            }
        }

        return null;
    }

#region IModel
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
}
