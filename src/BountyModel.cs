/*
 * Keeps bounty definitions and a save's active bounties, and creates and retires bounty targets on
 * the game clock. Definitions come from one packed file at load or from per-ID files, and are
 * cached in mBountyInfoMap, while mBountyInfoIDList feeds random picks. On each quarter tick, once
 * NextBountyTime is reached, GenerateBounty tops the active map up to MaxBountyCount, and expired
 * bounties are then removed. CheckBounty moves a finished bounty's reward into unclaimed totals,
 * and Submit pays those out and clears them. User data must be loaded before the first tick,
 * because the tick handler reads mUserData directly.
 */
using System.Collections.Generic;
using System.Text;
using Custom;
using LitJson;
using UnityEngine;

/// <summary>
/// Tuning values read once in LoadGameData. Several lists are indexed directly by bounty level, so
/// each must cover every level a definition can produce.
/// </summary>
public class BountyGameData : BaseGameData
{
    public string ContributionInfoID;
    /// <summary>
    /// Quarters added to the current time to get the next generation check after a batch is
    /// created.
    /// </summary>
    public int BountyUpdateInterval;
    public List<int> LevelTextID;
    public List<string> TemplateIDList;
    public List<string> CoagentTemplateIDList;
    public List<string> SpawnMapIDList;
    public int MaxBountyCount;
    public string SubmitEntityInfoID;
    /// <summary>
    /// Three per-level weight rows. GenerateBounty uses row 0 for a leader rank below 3, row 1 for
    /// a rank below 5, and row 2 otherwise.
    /// </summary>
    public List<List<int>> LevelWeightList;
}

public class BountyModel : ModelBase<BountyModel>, IModel
{
    private ILogService mLogService;
    private const string InfoPath = "Bounty/";

    /// <summary>
    /// Definitions by ID. The packed load replaces this map wholesale, while LoadBountyInfo and
    /// CreateBountyInfo add single entries.
    /// </summary>
    public Dictionary<string, BountyInfo> mBountyInfoMap = new Dictionary<string, BountyInfo>();
    /// <summary>
    /// IDs that GenerateBounty draws from. Only the two bulk loaders append here, so a definition
    /// loaded singly or made by CreateBountyInfo is not picked.
    /// </summary>
    public List<string> mBountyInfoIDList = new List<string>();

    public BountyUserData mUserData;
    public BountyGameData mGameData;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;

        mName = "Bounty";

        // Registered once at init. The handler dereferences mUserData and mGameData, so both must
        // exist before the first quarter event.
        EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
    }

    void IModel.LoadGameData()
    {
        if (!GlobalManager.Instance.TryGetGameData<BountyGameData>(GameDataType.Bounty, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
        LoadAllBountyInfoFromApplicationPath();
    }

    void IModel.AfterLoadGameData()
    {
    }

    /// <summary>
    /// Writes every cached definition plus its text, keyed by the same ID, into the single file
    /// that LoadAllBountyInfoFromApplicationPath reads back.
    /// </summary>
    public override void PackGameData()
    {
        //Dump all data
        BuildPackData<BountyInfo> activityInfoPackData = new BuildPackData<BountyInfo>()
        {
            DataMap = mBountyInfoMap,
            TextMap = new Dictionary<string, LanguageData>()
        };

        //Dump text data
        foreach (var pair in mBountyInfoMap)
        {
            // Keys come from a dictionary, so each is unique and Add cannot throw on a duplicate.
            activityInfoPackData.TextMap.Add(pair.Key, pair.Value.GetLanguageData());
        }

        string filePath = GlobalManager.Instance.GetPackGameDataDir("Bounty");
        JsonMapper.ToJson(filePath, activityInfoPackData, true, false);
    }

    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        // A null path starts a fresh save. A load that returns null also starts empty, so
        // BountyDataMap is never null after this method.
        if (path != null)
        {
            mUserData = DataManager.Instance.Load<BountyUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new BountyUserData
                {
                    BountyDataMap = new Dictionary<int, BountyData>()
                };
            }
        }
        else
        {
            mUserData = new BountyUserData
            {
                BountyDataMap = new Dictionary<int, BountyData>()
            };
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.AfterLoadUserData()
    {
        // Zero marks an unset schedule, and the first generation is then set 48 quarters after the
        // current count.
        if (mUserData.NextBountyTime == 0)
        {
            mUserData.NextBountyTime = TimeModel.Instance.TotalQuarters + 48;
        }

        // Keys are gathered first and removed after the loop, because removing from a Dictionary
        // while enumerating it throws.
        using (ListPool<int>.Block(out List<int> removeList))
        {
            // A bounty is dropped when its target entity, that entity's map or its region cannot
            // be resolved.
            foreach (var pair in mUserData.BountyDataMap)
            {
                MapEntityData entityData = MapEntityModel.Instance.GetEntityData(pair.Value.TargetEntityID);
                if (entityData == null)
                {
                    removeList.Add(pair.Key);
                    continue;
                }

                MapInfo mapInfo = MapModel.Instance.GetMapInfo(entityData.LocationID);
                if (mapInfo == null)
                {
                    removeList.Add(pair.Key);
                    continue;
                }

                RegionInfo regionInfo = MapModel.Instance.GetRegionInfo(entityData.LocationID, entityData.RegionID);
                if (regionInfo == null)
                {
                    removeList.Add(pair.Key);
                    continue;
                }
            }

            foreach (int key in removeList)
            {
                mUserData.BountyDataMap.Remove(key);
            }
        }
    }

    void IModel.SaveGame(string path)
    {
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    public void SaveInfo()
    {
        GlobalManager.Instance.SaveGameData(GameDataType.Bounty);
    }

    public void SaveBountyInfos()
    {
        foreach (var pair in mBountyInfoMap)
        {
            SaveBountyInfo(pair.Key);
        }
    }

    private void OnQuarterChanged()
    {
        // Generation tops the map up in one batch, at most once per interval. For example, a
        // maximum of 5 with 2 active creates 3. The expiry pass below runs on every tick
        // regardless.
        if (TimeModel.Instance.TotalQuarters >= mUserData.NextBountyTime
            && mUserData.BountyDataMap.Count < mGameData.MaxBountyCount)
        {
            int needCreateBountyCount = mGameData.MaxBountyCount - mUserData.BountyDataMap.Count;
            // The next check is measured from now, not from the old NextBountyTime, so missed
            // intervals do not pile up.
            mUserData.NextBountyTime = TimeModel.Instance.TotalQuarters + mGameData.BountyUpdateInterval;
            for (int i = 0; i < needCreateBountyCount; i++)
            {
                GenerateBounty();
            }

            RecordModel.Instance.AddRecord(RecordType.Rumor, Singleton<LocalizationManager>.Instance.GetText("652"));
            GuideModel.Instance.TryGuide((int)GuideType.Bounty);
        }

        // A bounty expires once the current quarter reaches EndTime. Expired bounties are
        // collected before removal for the same enumeration reason, and are passed as unfinished
        // so traced ones log an end message.
        using (ListPool<BountyData>.Block(out List<BountyData> removeList))
        {
            foreach (var pair in mUserData.BountyDataMap)
            {
                BountyData bountyData = pair.Value;
                if (TimeModel.Instance.TotalQuarters >= bountyData.EndTime)
                {
                    removeList.Add(pair.Value);
                }
            }

            if (removeList.Count > 0)
            {
                foreach (BountyData bountyData in removeList)
                {
                    mUserData.BountyDataMap.Remove(bountyData.ID);
                    OnBountyRemove(bountyData, false);
                }
            }
        }
    }

    /// <summary>
    /// Looks in the cache first, then on disk, and returns null if neither has the ID.
    /// </summary>
    public BountyInfo GetBountyInfo(string ID)
    {
        if (!mBountyInfoMap.TryGetValue(ID, out BountyInfo info))
        {
            info = LoadBountyInfo(ID);
        }

        return info;
    }

    /// <summary>
    /// Every directory name under Bounty/ is appended to the pick list whether or not its file
    /// loaded. A repeated call appends duplicates, which raises those IDs' odds.
    /// </summary>
    public void LoadAllBountyInfo()
    {
        List<string> dirNameList = new List<string>();
        DataManager.Instance.GetAllDirName(ref dirNameList, InfoPath);
        for (int i = 0; i < dirNameList.Count; i++)
        {
            string bountyID = dirNameList[i];
            LoadBountyInfo(bountyID);
            mBountyInfoIDList.Add(bountyID);
        }
    }

    private void LoadAllBountyInfoFromApplicationPath()
    {
        // Reads the single packed file written by PackGameData.
        BuildPackData<BountyInfo> activityInfoPackData = DataManager.Instance.Load<BuildPackData<BountyInfo>>(InfoPath + "BountyInfo", DataType.Game);
        if (activityInfoPackData == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
            return;
        }

        // Replaces the cache with the loaded map instead of merging into it.
        mBountyInfoMap = activityInfoPackData.DataMap;
        foreach (var pair in mBountyInfoMap)
        {
            if (activityInfoPackData.TextMap.TryGetValue(pair.Key, out LanguageData data))
            {
                // Text is tagged with the bounty localization type before being attached, and a
                // definition without a text entry gets none.
                data.Type = (int)LocalizationType.Bounty;
                pair.Value.SetLanguageData(data);
            }

            mBountyInfoIDList.Add(pair.Key);
        }

        // Each definition now holds its own text, so the pack's copy is released.
        activityInfoPackData.TextMap = null;
    }

    public BountyInfo LoadBountyInfo(string ID)
    {
        // The layout is Bounty/<ID>/<ID>, which is the same path SaveBountyInfo builds with
        // "{0}{1}/{1}".
        string commonPath = InfoPath + ID + "/" + ID;
        BountyInfo bountyInfo = DataManager.Instance.Load<BountyInfo>(commonPath, DataType.Game);
        if (bountyInfo != null)
        {
            LanguageData languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.Bounty, ID, DataType.Game);
            bountyInfo.SetLanguageData(languageData);
            // The indexer overwrites any cached definition with the same ID.
            mBountyInfoMap[ID] = bountyInfo;
        }

        return bountyInfo;
    }

    public void SaveBountyInfo(string ID)
    {
        // Goes through GetBountyInfo, so an uncached ID is loaded from disk before it is written
        // back.
        BountyInfo bountyInfo = GetBountyInfo(ID);
        if (bountyInfo != null)
        {
            string commonPath = Singleton<LocalizationManager>.Instance.Format("{0}{1}/{1}", InfoPath, ID);
            DataManager.Instance.Save(commonPath, bountyInfo, DataType.Game);
            Singleton<LocalizationManager>.Instance.SaveLanguageData((int)LocalizationType.Bounty, ID, bountyInfo.GetLanguageData());
        }
    }

    public Dictionary<string, BountyInfo> GetAllBountyInfoMap()
    {
        return mBountyInfoMap;
    }

    public BountyData GetBountyData(int ID)
    {
        mUserData.BountyDataMap.TryGetValue(ID, out BountyData bountyData);
        return bountyData;
    }

    public BountyData GenerateBounty()
    {
        // Requires a non-empty pick list whose IDs resolve to definitions, because bountyInfo is
        // used unchecked below.
        string bountyInfoID = mBountyInfoIDList.GetRandomValue();
        BountyInfo bountyInfo = GetBountyInfo(bountyInfoID);

        // 确定发生地图
        string locationMapID = string.Empty;
        string locationPosition = string.Empty;
        // With no fixed positions, a random spawn map and a random spawn region on it are used.
        if (bountyInfo.PositionMap == null || bountyInfo.PositionMap.Count == 0)
        {
            locationMapID = mGameData.SpawnMapIDList.GetRandomValue();
            locationPosition = MapModel.Instance.GetRandomSpawnRegionID(locationMapID);
        }
        else
        {
            // A dictionary has no positional index, so a random count is walked down during
            // enumeration. For example, with Count 3 and needIndex 2, the third pair visited is
            // chosen.
            int needIndex = UnityEngine.Random.Range(0, bountyInfo.PositionMap.Count);
            foreach (var pair in bountyInfo.PositionMap)
            {
                if (needIndex == 0)
                {
                    locationMapID = pair.Key;
                    locationPosition = pair.Value.GetRandomValue();
                    break;
                }
                
                needIndex--;
            }
        }
        
        // Unity's integer Random.Range excludes the maximum, so the lifetime runs from DurationMin
        // to DurationMax-1 quarters. The defaults 192 and 288 give 192 to 287.
        int destructTime = TimeModel.Instance.TotalQuarters +
                           UnityEngine.Random.Range(bountyInfo.DurationMin, bountyInfo.DurationMax);
        // This is the fallback level when the weighted pick below matches nothing.
        int bountyLevel = bountyInfo.MinLevel;

        int weightSum = 0;
        int leaderRank = CharacterModel.Instance.GetLeader().GetRank();
        List<int> weightList;
        if (leaderRank < 3)
        {
            weightList = mGameData.LevelWeightList[0];
        }
        else if (leaderRank < 5)
        {
            weightList = mGameData.LevelWeightList[1];
        }
        else
        {
            weightList = mGameData.LevelWeightList[2];
        }

        // Rows are indexed by absolute level, so the chosen row needs at least MaxLevel+1 entries.
        for (int level = bountyInfo.MinLevel; level <= bountyInfo.MaxLevel; level++)
        {
            int levelWeight = weightList[level];
            weightSum += levelWeight;
        }

        // If every weight in range is 0, Range(0,0) returns 0, no level matches, and bountyLevel
        // stays at MinLevel.
        int randomValue = UnityEngine.Random.Range(0, weightSum);
        // Weighted pick. For example, weights 5, 3 and 2 for levels 1 to 3 sum to 10. A roll of 6
        // fails level 1 and drops to 1, then 1 < 3 picks level 2.
        for (int level = bountyInfo.MinLevel; level <= bountyInfo.MaxLevel; level++)
        {
            int levelWeight = weightList[level];
            if (randomValue < levelWeight)
            {
                bountyLevel = level;
                break;
            }
            
            randomValue -= levelWeight;
        }

        MapEntityData targetEntityData = GenerateBountyEntity(bountyLevel, locationMapID, locationPosition, destructTime, false);
        targetEntityData.CustomDesc = bountyInfo.GetEntityDesc();

        // CoagentCountList, like Rewards, is indexed by the level's offset from MinLevel, so it
        // needs MaxLevel-MinLevel+1 entries.
        int coagentCount = bountyInfo.CoagentCountList[bountyLevel - bountyInfo.MinLevel];
        if (coagentCount > 0)
        {
            // The target and all of its helpers share one fresh team ID, and the post-increment
            // leaves a new value for the next team.
            int teamID = MapEntityModel.Instance.mUserData.NextTeamID++;
            ((CharacterEntity)targetEntityData).Team = teamID;
            for (int i = 0; i < coagentCount; i++)
            {
                MapEntityData coagentEntitydata = GenerateBountyEntity(bountyLevel, locationMapID, locationPosition, destructTime, true);
                ((CharacterEntity)coagentEntitydata).Team = teamID;
                coagentEntitydata.CustomDesc = bountyInfo.GetCoagentDesc();
            }
        }

        // The ID is taken from NextBountyID before it is incremented, so IDs stay unique within
        // the save and the Add below does not collide.
        BountyData bountyData = new BountyData
        {
            ID = mUserData.NextBountyID++,
            InfoID = bountyInfoID,
            StartTime = TimeModel.Instance.TotalQuarters,
            EndTime = destructTime,
            TargetEntityID = targetEntityData.ID,
            TargetName = targetEntityData.GetName(),
            Level = bountyLevel,
            IsTrace = false,
        };
        mUserData.BountyDataMap.Add(bountyData.ID, bountyData);

        return bountyData;
    }

    /// <summary>
    /// Builds one character from the level's target or helper template, spawns its entity, stamps
    /// the bounty end time on it as a temporary value and moves it into place. A record is added
    /// when it lands at the player's position.
    /// </summary>
    private MapEntityData GenerateBountyEntity(int bountyLevel, string mapID, string regionID, int destructTime, bool isCoagent)
    {
        using (ListPool<MapEntityData>.Block(out List<MapEntityData> entityDataList))
        {
            Character character = null;
            if (!isCoagent)
            {
                character = CharacterModel.Instance.GenerateCharacter(mGameData.TemplateIDList[bountyLevel]);
            }
            else
            {
                character = CharacterModel.Instance.GenerateCharacter(mGameData.CoagentTemplateIDList[bountyLevel]);
            }
            // Fills the pooled list, and only its first entry is used.
            MapEntityModel.Instance.CreateEntityDataWithTargetID(character.InfoID, 1, entityDataList, character.ID);
            MapEntityData entityData = entityDataList[0];
            entityData.SetTemporaryValue(EntityTempValue.DestructTime, destructTime);
            MapModel.Instance.MoveEntity(mapID, regionID, entityData);
            if (MapModel.Instance.IsPlayerPosition(mapID, regionID))
            {
                RecordModel.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetCharacterMoveDesc(character));
            }
            return entityData;
        }
    }

    public string GetLevelText(int level)
    {
        // The level indexes LevelTextID directly.
        int textID = mGameData.LevelTextID[level];
        return Singleton<LocalizationManager>.Instance.GetText(textID);
    }

    public void AddBountyContribution(int amount, bool showMsg, int buildingID = -1)
    {
        // Contribution accumulates as points in the point store entry named by ContributionInfoID.
        PointStoreModel.Instance.SetAccumulatePoint(mGameData.ContributionInfoID, amount, ValueAlterMode.Increase, showMsg, buildingID);
    }

    public bool Submit(MapEntityData submitEntityData)
    {
        // Pays out only for the configured submit entity and only while unclaimed money is
        // positive. Otherwise it returns false and the totals stay as they are, including any
        // prestige or potential.
        if (submitEntityData.InfoID.Equals(mGameData.SubmitEntityInfoID)
            && mUserData.UnClaimedMoney > 0)
        {
            Character leader = CharacterModel.Instance.GetLeader();
            Character entity = submitEntityData.GetTarget<Character>();
            StringBuilder sb = Util.GetStringBuilder();
            sb.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.FinishBountyDesc));
            sb.ReplaceParam("ENTITY", entity.GetName());
            sb.ReplaceParam("RESPECT", Singleton<LocalizationManager>.Instance.GetRespect(entity, leader));
            RecordModel.Instance.AddRecord(CustomColor.Normal, sb.ToString());
            Util.RecycleStringBuiler(sb);
            
            if (SchoolModel.Instance.mUserData.Qifu_Flag == 1)  // 提交悬赏奖励翻倍
            {
                // Doubling writes into the stored total, which is paid and then reset below, so it
                // does not carry over to later payouts.
                mUserData.UnClaimedMoney *= 2;
            }
            
            ItemModel.Instance.AddMoney(mUserData.UnClaimedMoney);
            SchoolModel.Instance.ChangePrestige(mUserData.UnClaimedPrestige, MsgShowType.Record);
            AddBountyContribution(mUserData.UnClaimedContribution, true);
            // Every dispatched character receives the unclaimed potential, or 10% more when the
            // luck check passes. For example, 20 becomes 22.
            for (int i = 0; i < MapModel.Instance.mUserData.DispatchedChrIDList.Count; i++)
            {
                Character character = CharacterModel.Instance.GetChrByID(MapModel.Instance.mUserData.DispatchedChrIDList[i]);
                int lucky = character.GetCurrentValue(CharacterPropertyType.Lucky);
                
                if (Util.IsLuckEffected(lucky))
                {
                    character.AddPotential(mUserData.UnClaimedPotential * 1.1f, false);
                }
                else
                {
                    character.AddPotential(mUserData.UnClaimedPotential, false);
                }
            }
            RecordModel.Instance.ShowTravePotentialGainMsg(mUserData.UnClaimedPotential);
            // The totals are reset only after every reward has been handed out.
            mUserData.UnClaimedContribution = 0;
            mUserData.UnClaimedMoney = 0;
            mUserData.UnClaimedPrestige = 0;
            mUserData.UnClaimedPotential = 0;
            
            return true;
        }

        return false;
    }

    public void CheckBounty(MapEntityData entity)
    {
        // Only the first bounty targeting the entity is credited. Its reward goes into the
        // unclaimed totals, and nothing is paid until Submit.
        BountyData checkBountyData = null;
        foreach (var pair in mUserData.BountyDataMap)
        {
            BountyData bountyData = pair.Value;
            if (bountyData.TargetEntityID.Equals(entity.ID))
            {
                BountyInfo bountyInfo = GetBountyInfo(bountyData.InfoID);
                int level = bountyData.Level;
                // Rewards are indexed by the level's offset from MinLevel.
                BountyReward reward = bountyInfo.Rewards[level - bountyInfo.MinLevel];
                mUserData.UnClaimedMoney += reward.Money;
                mUserData.UnClaimedPrestige += reward.Prestige;
                mUserData.UnClaimedContribution += reward.Contribution;
                mUserData.UnClaimedPotential += reward.Potential;

                string desc = Singleton<LocalizationManager>.Instance.GetText(ConstText.BountyDoneTip);
                RecordModel.Instance.AddRecord(CustomColor.Normal, desc);
                SchoolModel.Instance.AddBountyCount(1);
                checkBountyData = bountyData;
                break;
            }
        }

        // Removal waits until after the loop, because the map was being enumerated.
        if (checkBountyData != null)
        {
            mUserData.BountyDataMap.Remove(checkBountyData.ID);
            OnBountyRemove(checkBountyData, true);
        }
    }

    private void OnBountyRemove(BountyData bounty, bool finished)
    {
        // Only unfinished, traced bounties log an end message. Every removal, finished or not, is
        // broadcast to the trace log.
        if (!finished && bounty.IsTrace)
        {
            string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.EndBountyMsg, bounty.TargetName);
            RecordModel.Instance.AddRecord(RecordType.System, msg);
        }

        EventDispatcher.Broadcast("TraceLog.UpdateBountyTrace", PanelTraceLog.UpdateType.Remove, bounty);
    }

    /// <summary>
    /// Groups traced bounties whose target is on mapId by region into the caller's dictionary.
    /// Existing lists in that dictionary are appended to, so results from several calls merge.
    /// </summary>
    public void GetBountyDatasByMapId(string mapId, Dictionary<string, List<BountyData>> map)
    {
        foreach (var pair in mUserData.BountyDataMap)
        {
            var bountyData = pair.Value;
            if (!bountyData.IsTrace)
            {
                continue;
            }
            
            MapEntityData entityData = MapEntityModel.Instance.GetEntityData(bountyData.TargetEntityID);
            // For a non-null mapId, a missing target entity yields a null location and is skipped.
            if (entityData?.LocationID != mapId)
            {
                continue;
            }

            if (!map.TryGetValue(entityData.RegionID, out List<BountyData> list))
            {
                list = ListPool<BountyData>.Get();
                map[entityData.RegionID] = list;
            }
            list.Add(bountyData);
        }
    }
    
    public BountyInfo CreateBountyInfo(string bountyID)
    {
        // Returns null if the ID already exists. A new definition gets duration bounds of 192 to
        // 288 quarters, empty reward and helper lists and placeholder texts, and it is not added
        // to the pick list.
        if (!mBountyInfoMap.ContainsKey(bountyID))
        {
            BountyInfo bountyInfo = new BountyInfo
            {
                ID = bountyID,
                DurationMin = 192,
                DurationMax = 288,
                Rewards = new List<BountyReward>(),
                CoagentCountList = new List<int>(),
            };

            LanguageData defaultData = new LanguageData
            {
                Type = (int)LocalizationType.Bounty,
                ID = bountyID,
                Map = new Dictionary<string, string>(),
            };

            defaultData.SetText("Desc", "悬赏描述");
            defaultData.SetText("EntityDesc", "目标描述");
            defaultData.SetText("CoagentDesc", "帮手描述");
            bountyInfo.SetLanguageData(defaultData);
            mBountyInfoMap[bountyID] = bountyInfo;

            return bountyInfo;
        }

        return null;
    }

    /// <summary>
    /// Renames a bounty and its text; returns false instead of overwriting an ID that already exists.
    /// </summary>
    public bool SetBountyID(string srcID, string targetID)
    {
        if (srcID != targetID && !mBountyInfoMap.ContainsKey(targetID))
        {
            BountyInfo bountyInfo = GetBountyInfo(srcID);
            bountyInfo.ID = targetID;
            // The text's ID moves with the definition, so SaveBountyInfo stores the text under the
            // new ID.
            bountyInfo.GetLanguageData().ID = targetID;
            // Adding before removing cannot collide, since targetID was checked to be absent
            // above.
            mBountyInfoMap.Add(targetID, bountyInfo);
            mBountyInfoMap.Remove(srcID);
            // A loaded bounty stays in the random-pick list under its new ID.
            int index = mBountyInfoIDList.IndexOf(srcID);
            if (index >= 0)
            {
                mBountyInfoIDList[index] = targetID;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// The mod hooks do nothing, and this model reports zero mod files.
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
