/*
 * Tracks which characters train in each training-room building and turns their accumulated
 * training time into martial practice. InitModel registers the singleton with BuildingModel under
 * the TrainingRoom building type and subscribes GameUpdate to the "GameUpdate" broadcast.
 * ScheduleChr adds a trainee to a room, stores the chosen martial ID on the character and
 * schedules them with the Train dispatch; the UnScheduleChr overloads, OnDiscipleQuitSchool and
 * OnBuildingDestroyed take trainees back out and broadcast building updates. The saved state also
 * holds collected martial summaries keyed by martial ID, which AfterLoadUserData prunes and
 * GetSummaryFactor reads.
 */
using System;
using System.Collections.Generic;
using Custom.Distribution;
using LitJson;

/// <summary>
/// One room's saved state: its building ID and its trainees, keyed by character ID.
/// </summary>
public class TrainingRoomData
{
    public int ID;
    public Dictionary<int, TrainingData> TrainingChrMap;

    /// <summary>
    /// Unschedules every trainee through CharacterModel and then empties the map; the stored room
    /// entry itself is left in place.
    /// </summary>
    public void StopWork()
    {
        var iter = TrainingChrMap.GetEnumerator();

        while (iter.MoveNext())
        {
            CharacterModel.Instance.UnScheduleChr(iter.Current.Key);
        }

        // The map is cleared only after the loop, because removing entries while enumerating a
        // Dictionary throws.
        TrainingChrMap.Clear();
    }
}

/// <summary>
/// Saved state: rooms keyed by building ID, plus the summaries collected so far keyed by martial
/// ID; CollectSummary only ever stores true.
/// </summary>
public class TrainingRoomUserData
{
    public Dictionary<int, TrainingRoomData> TrainingRoomDataMap;
    public Dictionary<string, bool> CollectedSummaryMap;
}

public class TrainingRoomModel : ModelBase<TrainingRoomModel>, IBuildingModel, IModel
{
    private ILogService mLogService;

    public TrainingRoomUserData mUserData;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "TrainingRoom";
        // Registers the singleton as the building model for the TrainingRoom building type.
        BuildingModel.Instance.AddModel((int)BuildingType.TrainingRoom, TrainingRoomModel.Instance);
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
        // A null path and a load that returns null both fall back to fresh, empty maps.
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<TrainingRoomUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new TrainingRoomUserData
                {
                    TrainingRoomDataMap = new Dictionary<int, TrainingRoomData>(),
                    CollectedSummaryMap = new Dictionary<string, bool>()
                };
            }
        }
        else
        {
            mUserData = new TrainingRoomUserData
            {
                TrainingRoomDataMap = new Dictionary<int, TrainingRoomData>(),
                CollectedSummaryMap = new Dictionary<string, bool>()
            };
        }
    }

    void IModel.AfterLoadUserData()
    {
        // Summaries whose martial ID no longer resolves to a skill are gathered first and removed
        // after the loop, since removing while enumerating throws.
        using (ListPool<string>.Block(out List<string> removeList))
        {
            foreach (var item in mUserData.CollectedSummaryMap)
            {
                if (MartialSkillModel.Instance.GetSkillInfoByID(item.Key) == null)
                {
                    removeList.Add(item.Key);
                }
            }

            foreach (var item in removeList)
            {
                mUserData.CollectedSummaryMap.Remove(item);
            }
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    private void GameUpdate()
    {
        bool hasSkillToSummary = false;
        foreach (KeyValuePair<int, TrainingRoomData> item in mUserData.TrainingRoomDataMap)
        {
            TrainingRoomData trainingRoomData = item.Value;
            foreach (KeyValuePair<int, TrainingData> trainingData in trainingRoomData.TrainingChrMap)
            {
                int chrID = trainingData.Key;
                WorkData workData = SchoolModel.Instance.GetWorkData(chrID);
                // Characters still listed in a room but sent to another job build up no progress.
                if (workData.Dispatch != DispatchType.Train)
                {
                    continue;
                }

                Character chr = CharacterModel.Instance.GetChrByID(chrID);
                // At this rate progress hits 1 after 3 units of game time, and Practice then gets
                // about 3 times the stored value, roughly the game time that has passed.
                workData.Progress += TimeModel.Instance.DeltaGameTime / 3f;
                if (workData.Progress >= 1f)
                {
                    // With no martial ID set, only the leader is flagged for unscheduling; any
                    // other trainee just has its progress reset.
                    if (!string.IsNullOrEmpty(chr.GetTrainingMartialID()))
                    {
                        chr.Practice(workData.Progress * 3f);
                    }
                    else if (chrID == CharacterModel.Instance.mUserData.LeaderChrID)
                    {
                        hasSkillToSummary = true;
                    }

                    // Progress is reset to 0, not reduced by 1, so the overshoot is not carried
                    // into the next cycle; it is counted once in the Practice amount instead, e.g.
                    // progress 1.02 gives Practice(3.06).
                    workData.Progress = 0f;
                }
            }
        }

        // The leader is unscheduled only after the loops finish, because UnScheduleChr removes
        // entries from the maps being enumerated.
        if (hasSkillToSummary)
        {
            UnScheduleChr(CharacterModel.Instance.mUserData.LeaderChrID);
        }
    }

    public bool ScheduleChr(int buildingID, int chrID, string martialID)
    {
        TrainingRoomData trainingRoomData = GetTrainingRoomData(buildingID);
        // Returns false only when the character is already listed in this room; other rooms are
        // not checked, so the same character can be added to two rooms.
        if (trainingRoomData != null && !trainingRoomData.TrainingChrMap.ContainsKey(chrID))
        {
            TrainingData trainingData = new TrainingData();
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            // The martial ID is stored on the character before scheduling, because GameUpdate and
            // GetDispatchName read it back from the character.
            chr.SetTrainingMartialID(martialID);
            trainingRoomData.TrainingChrMap[chrID] = trainingData;
            CharacterModel.Instance.ScheduleChr(chrID, (int)DispatchType.Train, buildingID);
            EventDispatcher.Broadcast("TrainingRoom.InitChrItem", buildingID, chrID);
            EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs the removal and its broadcasts for every room, including rooms that never held this
    /// character.
    /// </summary>
    public void UnScheduleChr(int chrID)
    {
        foreach (KeyValuePair<int, TrainingRoomData> item in mUserData.TrainingRoomDataMap)
        {
            // The overload runs once per room, so CharacterModel.UnScheduleChr and both broadcasts
            // also fire once per room.
            UnScheduleChr(item.Key, chrID);
        }
    }

    public void UnScheduleChr(int buildingID, int chrID)
    {
        TrainingRoomData trainingRoomData = GetTrainingRoomData(buildingID);
        // Dictionary.Remove on a missing key just returns false, so the unscheduling and the
        // broadcasts still happen.
        trainingRoomData.TrainingChrMap.Remove(chrID);
        CharacterModel.Instance.UnScheduleChr(chrID);
        EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
        EventDispatcher.Broadcast("TrainingRoom.RemoveChrItem", buildingID, chrID);
    }

    /// <summary>
    /// Unlike UnScheduleChr, this only removes the character from each room's map and broadcasts;
    /// CharacterModel.UnScheduleChr is not called.
    /// </summary>
    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        foreach (KeyValuePair<int, TrainingRoomData> item in mUserData.TrainingRoomDataMap)
        {
            int buildingID = item.Key;
            TrainingRoomData trainingRoomData = item.Value;
            trainingRoomData.TrainingChrMap.Remove(chrID);
            EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
            EventDispatcher.Broadcast("TrainingRoom.RemoveChrItem", buildingID, chrID);
        }
    }

    public TrainingRoomData GetTrainingRoomData(int buildingID)
    {
        // A building with no stored entry gets a fresh, unsaved empty room, so callers never
        // receive null, and anything they add to it is lost.
        if (!mUserData.TrainingRoomDataMap.TryGetValue(buildingID, out TrainingRoomData trainingRoomData))
        {
            trainingRoomData = new TrainingRoomData
            {
                ID = buildingID,
                TrainingChrMap = new Dictionary<int, TrainingData>()
            };
        }

        return trainingRoomData;
    }

    public void AddBuilding(int buildingID)
    {
        TrainingRoomData trainingRoomData = new TrainingRoomData
        {
            ID = buildingID,
            TrainingChrMap = new Dictionary<int, TrainingData>()
        };

        // Replaces any existing entry, which clears the trainees already recorded for that
        // building.
        mUserData.TrainingRoomDataMap[buildingID] = trainingRoomData;
    }

    public List<int> GetChrList(int buildingID)
    {
        // A new list is built on each call, so callers can change it without touching the room's
        // map.
        List<int> list = new List<int>();
        TrainingRoomData trainingRoomData = GetTrainingRoomData(buildingID);
        var iter = trainingRoomData.TrainingChrMap.GetEnumerator();
        while (iter.MoveNext())
        {
            list.Add(iter.Current.Key);
        }

        return list;
    }

    public string GetBuildingName()
    {
        return BuildingModel.Instance.GetBuildingName((int)BuildingType.TrainingRoom);
    }

    public void OnBuildingDestroyed(int buildingID)
    {
        // For a building with no stored entry, StopWork runs on the temporary empty room and so
        // does nothing.
        TrainingRoomData trainingRoomData = GetTrainingRoomData(buildingID);
        trainingRoomData.StopWork();
        EventDispatcher.Broadcast("Building.UpdateBuildingItem", buildingID);
    }

    int IBuildingModel.GetChrCount(int buildingID)
    {
        // An unknown building reports 0 through the temporary empty room.
        TrainingRoomData trainingRoomData = GetTrainingRoomData(buildingID);
        return trainingRoomData.TrainingChrMap.Count;
    }

    public string GetDispatchName(int buildingID, int chrID)
    {
        string dispatchName;
        Character chr = CharacterModel.Instance.GetChrByID(chrID);
        WorkData workData = SchoolModel.Instance.GetWorkData(chrID);
        // A character listed in a room but dispatched elsewhere shows the name of that other job.
        if (workData.Dispatch == DispatchType.Train)
        {
            string martialID = chr.GetTrainingMartialID();
            if (string.IsNullOrEmpty(martialID))
            {
                // An empty martial ID means the trainee is idle, so the free-state text is shown.
                dispatchName = LocalizationManager.Instance.GetText(ConstText.TrainingRoomFreeState);
            }
            else
            {
                string trainingFormat = LocalizationManager.Instance.GetText(ConstText.TrainingRoomBusyState);
                // The martial ID must resolve to a skill here, because the returned info is
                // dereferenced with no null check.
                MartialSkillInfo martialSkillInfo = MartialSkillModel.Instance.GetSkillInfoByID(martialID);
                dispatchName = LocalizationManager.Instance.Format(trainingFormat, martialSkillInfo.GetName());
            }
        }
        else
        {
            dispatchName = CharacterModel.Instance.GetDispatchNameByType((int)workData.Dispatch);
        }

        return dispatchName;
    }

    public bool CollectSummary(string martialID)
    {
        // Only the first collection of a martial ID returns true; a repeat returns false and
        // leaves the map unchanged.
        if (!mUserData.CollectedSummaryMap.ContainsKey(martialID))
        {
            mUserData.CollectedSummaryMap[martialID] = true;
            return true;
        }

        return false;
    }

    public bool HasCollectSummary(string martialID)
    {
        // Does the same lookup as ContainsSummary; the two always return the same result.
        return mUserData.CollectedSummaryMap.ContainsKey(martialID);
    }

    public float GetSummaryFactor(string martialID)
    {
        // A collected summary multiplies the factor by 1.5; without one it stays at 1.0.
        if (mUserData.CollectedSummaryMap.ContainsKey(martialID))
        {
            // The factor depends only on whether the summary has been collected, not on how many
            // times CollectSummary was called.
            return 1.5f;
        }

        return 1.0f;
    }

    public bool ContainsSummary(string martialID)
    {
        return mUserData.CollectedSummaryMap.ContainsKey(martialID);
    }
    /// <summary>
    /// The mod hooks do nothing, and GetModFileCount reports zero files for any mod.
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
