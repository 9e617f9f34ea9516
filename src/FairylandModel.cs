/*
 * Tracks each area's state in user data (Open, Finish or Close) and reads its fixed settings from
 * game data. FinishFairyland marks an area done. On each quarter, OnQuarterChanged closes a
 * finished area once the player's location is outside its ResetMapIDList, and resets a closed area
 * once TotalQuarters reaches its ResetTime. A reset restores entities, applies map flags and
 * reopens the area through OpenFairyland, which also creates state entries on first use.
 * GetRewardItem draws an item from a per-index weight table.
 */
using System.Collections.Generic;
using System;

public class FairylandData
{
    public string ID;
    public FairylandState State;
    /// <summary>
    /// Absolute quarter count at which a closed area resets, set by CloseFairyLand.
    /// </summary>
    public int ResetTime; 
}
public class FairylandInfo
{
    public string ID;
    public string NameID;
    public List<string> ResetMapIDList;
    /// <summary>
    /// A value of true adds the map's flag on reset, and false removes it.
    /// </summary>
    public Dictionary<string, bool> ResetMapFlagDict;
    public List<string> ResetEntityIDList;
    /// <summary>
    /// One weight table per reward index, used by GetRewardItem.
    /// </summary>
    public List<Dictionary<string, int>> ItemWeightMapList;
    /// <summary>
    /// Number of quarters between closing and resetting.
    /// </summary>
    public int ResetInternal;
    public string FinishText;
    public string CloseText;
    public string ResetText;
}

public class FairylandUserData
{
    public Dictionary<string, FairylandData> FairylandDataMap;
}

public class FairylandGameData : BaseGameData
{
    public Dictionary<string, FairylandInfo> FairylandInfoMap;
}

public class FairylandModel : ModelBase<FairylandModel>, IModel
{
    private ILogService mLogService;

    public FairylandUserData mUserData;
    public FairylandGameData mGameData;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Fairyland";

        EventDispatcher.AddListener(EventString.Time_UpdateQuarter, OnQuarterChanged);
    }

    void IModel.LoadGameData()
    {
        GlobalManager globalMgr = SingletonMonoBehaviour<GlobalManager>.Instance;
        if (!globalMgr.TryGetGameData(GameDataType.Fairyland, out mGameData))
        {
            mLogService.LogError($"{mName}Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo() { }

    void IModel.AfterLoadGameData() { }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<FairylandUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new FairylandUserData();
            }
        }
        else
        {
            mUserData = new FairylandUserData();
        }

        if (mUserData.FairylandDataMap == null)
        {
            mUserData.FairylandDataMap = new Dictionary<string, FairylandData>();
        }
    }

    void IModel.AfterLoadUserData() { }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    public void FinishFairyland(string fairylandID)
    {
        FairylandData fairylandData = GetFairylandData(fairylandID);
        if (fairylandData != null)
        {
            fairylandData.State = FairylandState.Finish;
            FairylandInfo fairylandInfo = GetFairylandInfo(fairylandID);
            if (!string.IsNullOrEmpty(fairylandInfo.FinishText))
            {
                string record = Singleton<LocalizationManager>.Instance.GetText(fairylandInfo.FinishText);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, record);
            }
        }
    }

    public void CloseFairyLand(string id)
    {
        FairylandData fairyLandData = GetFairylandData(id);
        // Already closed areas are skipped, so calling this again does not push back their
        // ResetTime.
        if (fairyLandData != null && fairyLandData.State != FairylandState.Close)
        {
            CloseFairyLand(fairyLandData);
        }
    }

    private void CloseFairyLand(FairylandData fairylandData)
    {
        var manager = SingletonMonoBehaviour<TimeModel>.Instance;
        var fairylandInfo = GetFairylandInfo(fairylandData.ID);
        fairylandData.State = FairylandState.Close;
        // Example: closing at quarter 40 with a ResetInternal of 8 sets ResetTime to 48.
        fairylandData.ResetTime = manager.TotalQuarters + fairylandInfo.ResetInternal;

        if (!string.IsNullOrEmpty(fairylandInfo.CloseText))
        {
            string record = Singleton<LocalizationManager>.Instance.GetText(fairylandInfo.CloseText);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, record);
        }
    }

    public void ResetFairyland(string fairylandID)
    {
        FairylandInfo fairylandInfo = GetFairylandInfo(fairylandID);

        // 清除掉落物
        if (fairylandInfo.ResetEntityIDList != null)
        {
            for (int i = 0; i < fairylandInfo.ResetEntityIDList.Count; i++)
            {
                string entityID = fairylandInfo.ResetEntityIDList[i];
                MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                if (entityData != null)
                {
                    entityData.Reset(true);
                }   
            }
        }

        // 地图施加Flag
        if (fairylandInfo.ResetMapFlagDict != null)
        {
            foreach (var pair in fairylandInfo.ResetMapFlagDict)
            {
                string mapID = pair.Key;
                bool flag = pair.Value;
                if (flag)
                {
                    SingletonMonoBehaviour<MapModel>.Instance.AddFlag(mapID);
                }
                else
                {
                    SingletonMonoBehaviour<MapModel>.Instance.RemoveFlag(mapID);
                }
            }
        }

        // The state becomes Open again. A new entry is created if none exists.
        OpenFairyland(fairylandID);

        if (!string.IsNullOrEmpty(fairylandInfo.ResetText))
        {
            string record = Singleton<LocalizationManager>.Instance.GetText(fairylandInfo.ResetText);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Travel, record);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = record,
                Buttons = PromptButton.Yes,
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm)
            });
        }
    }

    public void OpenFairyland(string ID)
    {
        FairylandData fairylandData = GetFairylandData(ID);
        if (fairylandData == null)
        {
            fairylandData = new FairylandData() { ID = ID };
            mUserData.FairylandDataMap[ID] = fairylandData;
        }
        fairylandData.State = FairylandState.Open;
    }

    private void OnQuarterChanged()
    {
        // ResetFairyland reaches OpenFairyland, which finds the existing entry here and only
        // changes its State. The map is not modified during this loop.
        foreach (var pair in mUserData.FairylandDataMap)
        {
            FairylandData fairylandData = pair.Value;
            if (fairylandData.State == FairylandState.Close)
            {
                // With ResetTime 48, the reset happens on the first quarter change at 48 or later.
                if (SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters >= fairylandData.ResetTime)
                {
                    ResetFairyland(pair.Key);
                }
            }
            else if (fairylandData.State == FairylandState.Finish)
            {
                FairylandInfo fairylandInfo = GetFairylandInfo(fairylandData.ID);
                // A finished area closes only once the player is outside all of its maps, so it
                // does not close while still being visited.
                if (!fairylandInfo.ResetMapIDList.Contains(SingletonMonoBehaviour<MapModel>.Instance.mUserData.LocationID))
                {
                    CloseFairyLand(fairylandData);
                }
            }
        }
    }

    public FairylandData GetFairylandData(string ID)
    {
        // Returns null when the area has never been opened.
        mUserData.FairylandDataMap.TryGetValue(ID, out var data);
        return data;
    }

    public FairylandInfo GetFairylandInfo(string ID)
    {
        // A null or empty ID returns null without a lookup.
        if (string.IsNullOrEmpty(ID))
        {
            return null;
        }

        mGameData.FairylandInfoMap.TryGetValue(ID, out var info);
        return info;
    }

    public string GetRewardItem(string fairylandID, int rewardIndex)
    {
        FairylandInfo fairylandInfo = GetFairylandInfo(fairylandID);

        // The index must be within the list. Otherwise, or when there is no table, the empty
        // string is returned.
        if(fairylandInfo != null && fairylandInfo.ItemWeightMapList != null
            && fairylandInfo.ItemWeightMapList.Count > rewardIndex)
        {
            Dictionary<string, int> itemWeightMap = fairylandInfo.ItemWeightMapList[rewardIndex];
            string itemID = Custom.Util.GetRandomByWeight<string>(itemWeightMap);
            return itemID;
        }
        return string.Empty;
    }

    void IModel.SaveMod(ulong modID) { }
    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo) => 0;
    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo) { }
}
