/*
 * Holds the alliance definitions and each save's alliance state, and runs alliance behavior during
 * play. Definitions reach AllianceInfoMap from one packed base-game file or from per-alliance
 * folders of mods. LoadUserData then reconciles the saved AllianceData map with those definitions,
 * and AfterLoadUserData links leaders, prunes dead members, builds the pending spawn list and
 * collects the demand item candidates. The registered event handlers then spawn or prune the
 * members of one pending alliance per frame, advance skill competitions, and refresh family
 * demands and start competitions each quarter. Player actions, including hitting, killing, buying
 * and invading, change relation values, criminal value and favor through other models.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Custom;
using Custom.Distribution;

/// <summary>
/// The IModel members are implemented explicitly, so they can only be called through an IModel
/// reference, not through an AllianceModel variable.
/// </summary>
public class AllianceModel : ModelBase<AllianceModel>, IModel
{
    /// <summary>
    /// Definitions keyed by alliance ID, covering base-game entries (ModID 0) and mod entries.
    /// LoadAllAllianceInfoFromApplicationPath reassigns this field instead of filling it, so a
    /// dictionary obtained from GetAllAllianceInfo before that call is not the one used afterwards.
    /// </summary>
    public Dictionary<string, AllianceInfo> AllianceInfoMap = new Dictionary<string, AllianceInfo>();

    private ILogService mLogService;

    /// <summary>
    /// Per-save state. It is null between UnloadUserData and LoadUserData, and most runtime methods
    /// dereference it without a check, so they need a loaded save.
    /// </summary>
    public AllianceUserData mUserData;
    /// <summary>
    /// Configured tuning values, read once by LoadGameData and used by nearly every gameplay method
    /// here.
    /// </summary>
    public AllianceGameData mGameData;

    /// <summary>
    /// Item IDs that may be drawn as family demands. It is built in AfterLoadUserData and reordered
    /// in place by each demand update, so its order changes between calls.
    /// </summary>
    private List<string> OptionalDemandItemList;

    // 帮派信息路径
    private const string AllianceInfoPath = "Alliance/";

    /// <summary>
    /// This must run before any of the registered events fire, because it creates
    /// PendingUpdateAllianceList, which GameUpdate and AfterLoadUserData use. mName is the key for
    /// the pack file, the mod paths and the user save file.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "Alliance";

        // The handler takes a mod ID, and 0 means every mod.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
        EventDispatcher.AddListener("Time.UpdateQuarter", OnQuarterChanged);
        EventDispatcher.AddListener("NewGameStepTwo", NewGameStepTwo);
        EventDispatcher.AddListener("GameUpdate", GameUpdate);

        // The list is created once here and only cleared on later user loads, so GameUpdate can
        // read it even before a save is loaded.
        PendingUpdateAllianceList = new List<string>();
    }

    void IModel.LoadGameData()
    {
        // A failure is only logged, and loading continues.
        if (!GlobalManager.Instance.TryGetGameData<AllianceGameData>(GameDataType.Alliance, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
        }
    }

    void IModel.LoadInfo()
    {
        // Base-game definitions come from the single packed file written by PackGameData, not from
        // per-alliance folders.
        LoadAllAllianceInfoFromApplicationPath();
    }

    void IModel.AfterLoadGameData()
    {

    }

    /// <summary>
    /// Writes every definition and its language data into one pack structure. DataMap is the live
    /// map, and TextMap is keyed by the same IDs, so LoadAllAllianceInfoFromApplicationPath can
    /// pair each text entry with its alliance.
    /// </summary>
    public override void PackGameData()
    {
        BuildPackData<AllianceInfo> packData = new BuildPackData<AllianceInfo>
        {
            DataMap = AllianceInfoMap,
            TextMap = new Dictionary<string, LanguageData>(),
        };

        foreach (var kv in AllianceInfoMap)
        {
            // Add cannot hit a duplicate key here, because the keys come from the dictionary being
            // enumerated.
            packData.TextMap.Add(kv.Key, kv.Value.GetLanguageData());
        }

        JsonMapper.ToJson(GlobalManager.Instance.GetPackGameDataDir(mName), packData, true);
    }

    /// <summary>
    /// Each mod path entry is passed to LoadAllianceInfo as an alliance ID. The list returned by
    /// GetModPaths(mName) is the one that GetModFileCount refills with folder names, so that call
    /// has to come first for the list to hold them.
    /// </summary>
    void IModel.LoadModGameData(ModInfo modInfo)
    {
        (DataType dataType, ulong modID) = ModManager.GetDataTypeAndModID(modInfo);
        List<string> modPaths = modInfo.GetModPaths(mName);

        for (var i = 0; i < modPaths.Count; i++)
        {
            var path = modPaths[i];
            // Entries whose stored ModID differs from this mod's ID are rejected. An accepted
            // entry with an existing ID replaces the map entry.
            LoadAllianceInfo(path, dataType, modID);
        }
    }

    int IModel.GetModFileCount(ModInfo modInfo)
    {
        (DataType dataType, ulong modID) = ModManager.GetDataTypeAndModID(modInfo);

        List<string> dirPathList = modInfo.GetModPaths(mName);
        // The path list for this model is cleared and refilled in place with the mod's directory
        // names. The count returned is the number of alliance folders the mod holds.
        dirPathList.Clear();
        DataManager.Instance.GetAllDirName(ref dirPathList, AllianceInfoPath, dataType, -1, modID);
        return dirPathList.Count;
    }

    /// <summary>
    /// Only definitions are removed. Saved AllianceData entries for these IDs stay in mUserData
    /// until the next LoadUserData drops those without a definition.
    /// </summary>
    private void UnloadModGameData(ulong modID)
    {
        List<string> removeDataIDList;
        using (ListPool<string>.Block(out removeDataIDList))
        {
            foreach (var kv in AllianceInfoMap)
            {
                var dataInfo = kv.Value;
                // Base-game entries have ModID 0 and are never removed here. Passing modID 0
                // removes every mod-added entry at once.
                if (dataInfo.ModID <= 0)
                    continue;

                if (modID == 0 || dataInfo.ModID == modID)
                {
                    removeDataIDList.Add(dataInfo.ID);
                }
            }

            // Removal is deferred to this second loop because the dictionary cannot be modified
            // while it is being enumerated.
            for (int i = 0; i < removeDataIDList.Count; i++)
            {
                var id = removeDataIDList[i];
                AllianceInfoMap.Remove(id);
            }
        }
    }

    /// <summary>
    /// The folder and the file share the ID, so ID "A1" is read from "Alliance/A1/A1". On rejection
    /// the map is left unchanged, which means an entry loaded earlier under the same ID survives.
    /// </summary>
    public AllianceInfo LoadAllianceInfo(string ID, DataType dataType = DataType.Game, ulong modID = 0)
    {
        string path = AllianceInfoPath + ID + "/" + ID;

        AllianceInfo info = Singleton<DataManager>.Instance.Load<AllianceInfo>(path, dataType, null, modID);
        // An entry is kept only when its stored ModID matches the mod being loaded. Any other
        // result is discarded and null is returned.
        if (info != null && info.ModID == modID)
        {
            // The text is read with the same data type and mod ID, so a mod alliance takes its
            // text from that mod.
            LanguageData languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData((int)LocalizationType.Alliance, ID, dataType, modID);
            info.SetLanguageData(languageData);

            // The indexer overwrites an existing entry with the same ID instead of throwing.
            AllianceInfoMap[ID] = info;
        }
        else
        {
            info = null;
        }
        return info;
    }

    /// <summary>
    /// Lists the alliance folders for the given data type and mod, then loads each one. Folders
    /// rejected by LoadAllianceInfo are skipped without an error.
    /// </summary>
    public void LoadAllAllianceInfo(DataType dataType = DataType.Game, ulong modID = 0)
    {
        List<string> dirPathList = new List<string>();
        DataManager.Instance.GetAllDirName(ref dirPathList, AllianceInfoPath, dataType, -1, modID);

        for (int i = 0; i < dirPathList.Count; ++i)
        {
            string ID = dirPathList[i];
            LoadAllianceInfo(ID, dataType, modID);
        }
    }

    /// <summary>
    /// Reads the packed file that PackGameData writes. On a read failure the error is logged and
    /// AllianceInfoMap keeps its current contents.
    /// </summary>
    private void LoadAllAllianceInfoFromApplicationPath()
    {
        BuildPackData<AllianceInfo> packData = Singleton<DataManager>.Instance.Load<BuildPackData<AllianceInfo>>("Alliance/AllianceInfo", DataType.Game);
        if (packData == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
            return;
        }

        // Every entry loaded earlier is discarded, because the map object itself is replaced.
        AllianceInfoMap = packData.DataMap;

        foreach (var kv in AllianceInfoMap)
        {
            // An alliance without an entry in the text map keeps whatever language data it was
            // deserialized with.
            if (packData.TextMap.TryGetValue(kv.Key, out LanguageData langData))
            {
                // Packed language data is tagged with the alliance data type before it is
                // attached.
                langData.Type = (int)LocalizationType.Alliance;
                kv.Value.SetLanguageData(langData);
            }
        }

        // The text map is dropped once its language data has been attached to each alliance.
        packData.TextMap = null;
    }

    /// <summary>
    /// Later calls that read mUserData need LoadUserData to run again first.
    /// </summary>
    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    /// <summary>
    /// Builds mUserData from the save at path. A null path (a new game) and a failed load both
    /// start from an empty alliance map. The saved map is then reconciled with AllianceInfoMap:
    /// missing alliances are added, alliances without a definition are removed, and relations are
    /// filled in for the new ones.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            // The save file is looked up by the model name inside the user data folder given by
            // path.
            mUserData = Singleton<DataManager>.Instance.Load<AllianceUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                mUserData = new AllianceUserData
                {
                    AllianceDataMap = new Dictionary<string, AllianceData>(),
                };
            }
        }
        else
        {
            mUserData = new AllianceUserData
            {
                AllianceDataMap = new Dictionary<string, AllianceData>(),
            };
        }

        // A save that has no CompeteDataMap gets an empty one, so GameUpdate and AfterLoadUserData
        // can enumerate it.
        if (mUserData.CompeteDataMap == null)
        {
            mUserData.CompeteDataMap = new Dictionary<int, AllianceCompeteData>();
        }

        foreach (var kv in AllianceInfoMap)
        {
            // The jiazu template lists are rebuilt on every user load, before any spawn reads them
            // through GetJiazuTemplateIDList.
            kv.Value.InitJiazuTemplateIDList();
        }

        // Used only as a set of IDs; the bool values are never read.
        Dictionary<string, bool> missingAllianceMap;
        using (DictionaryPool<string, bool>.Block(out missingAllianceMap))
        {
            List<AllianceData> newAllianceList;
            using (ListPool<AllianceData>.Block(out newAllianceList))
            {
                // 将用户数据中的帮派信息补全（因为Mod会添加新的帮派信息和已有帮派模板ID列表）
                foreach (var kv in mUserData.AllianceDataMap)
                {
                    // Every saved alliance starts out as missing. Those still present in
                    // AllianceInfoMap are struck off below, and whatever is left belongs to
                    // alliances whose definition no longer exists.
                    missingAllianceMap.Add(kv.Key, true);
                }

                foreach (var kv in AllianceInfoMap)
                {
                    string allianceID = kv.Key;
                    AllianceInfo allianceInfo = kv.Value;

                    // Remove does nothing for alliances that were not in the save.
                    missingAllianceMap.Remove(kv.Key);

                    AllianceData allianceData;
                    if (!mUserData.AllianceDataMap.TryGetValue(allianceID, out allianceData))
                    {
                        // A newly added alliance starts with empty relation and entity lists. Its
                        // relations are filled in by the new-alliance loop below.
                        allianceData = new AllianceData
                        {
                            ID = allianceID,
                            RelationMap = new Dictionary<string, AllianceRelation>(),
                            RandomEntityIDList = new List<string>(),
                            JiazuEntityIDList = new List<string>(),
                        };
                        mUserData.AllianceDataMap[allianceID] = allianceData;
                        newAllianceList.Add(allianceData);
                    }

                    // Jiazu alliances, both new and saved, get a NextJiazuChrList here, because
                    // CheckAndCreateJiazuEntity reads its Count without a null check.
                    if (allianceInfo.IsJiazu && allianceData.NextJiazuChrList == null)
                    {
                        allianceData.NextJiazuChrList = new List<int>();
                    }
                }

                // Saved alliances without a definition are dropped, together with every other
                // alliance's relation entry pointing at them.
                foreach (var kv in missingAllianceMap)
                {
                    // Removing from AllianceDataMap is allowed here because the loop enumerates
                    // missingAllianceMap, not AllianceDataMap.
                    mUserData.AllianceDataMap.Remove(kv.Key);
                    foreach (var kv2 in mUserData.AllianceDataMap)
                    {
                        kv2.Value.RelationMap.Remove(kv.Key);
                    }
                }

                // Relations for newly added alliances are filled in both directions. The new
                // alliance takes its configured relation toward each other alliance, or 0 when
                // none is configured. The other alliance takes its own configured relation toward
                // the new one, or else mirrors the new alliance's value. Clones keep the two sides
                // from sharing one relation object.
                foreach (var item in newAllianceList)
                {
                    string allianceID1 = item.ID;
                    // This lookup finds a definition, because every new entry was created from an
                    // AllianceInfoMap key.
                    AllianceInfo allianceInfo1 = GetAllianceInfo(allianceID1);
                    // Other new alliances are included in this loop, so a pair of new alliances is
                    // written twice and the later pass wins. For example, if only A is configured
                    // with -20 toward B and A is processed first, the result is A at -20 toward B
                    // and B at 0 toward A. If B is processed first, both end at -20.
                    foreach (var kv in mUserData.AllianceDataMap)
                    {
                        string allianceID2 = kv.Key;
                        AllianceData allianceData2 = kv.Value;
                        if (allianceID2 == allianceID1)
                            continue;

                        if (allianceInfo1.RelationMap.TryGetValue(allianceID2, out AllianceRelation relation1))
                        {
                            item.RelationMap[allianceID2] = relation1.CloneObject(true);
                        }
                        else
                        {
                            item.RelationMap[allianceID2] = new AllianceRelation { RelationValue = 0 };
                        }
                        // Every remaining saved alliance has a definition, because those without
                        // one were removed above.
                        AllianceInfo allianceInfo2 = GetAllianceInfo(allianceID2);
                        if (allianceInfo2.RelationMap.TryGetValue(allianceID1, out AllianceRelation relation2))
                        {
                            allianceData2.RelationMap[allianceID1] = relation2.CloneObject(true);
                        }
                        else
                        {
                            allianceData2.RelationMap[allianceID1] = item.RelationMap[allianceID2].CloneObject(true);
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Reads MapEntityModel, CharacterModel, ItemModel and TimeModel state, so those models must
    /// already hold the loaded save. It links family leaders to scene entities, prunes dead
    /// members, builds the spawn list and builds the demand candidate list.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        Dictionary<string, AllianceInfo> leaderInfoMap;
        using (DictionaryPool<string, AllianceInfo>.Block(out leaderInfoMap))
        {
            foreach (var kv in mUserData.AllianceDataMap)
            {
                // The definition lookup relies on LoadUserData having removed saved alliances that
                // have no definition.
                AllianceInfo allianceInfo = GetAllianceInfo(kv.Key);
                if (allianceInfo.IsFamily)
                {
                    if (kv.Value.NextDemandTime == 0)
                    {
                        // The first demand of a family is staggered by 1 to 48 quarters, because
                        // the int Range excludes its maximum, so families do not all ask at once.
                        kv.Value.NextDemandTime = TimeModel.Instance.TotalQuarters + UnityEngine.Random.Range(1, 49);
                    }

                    // The map is keyed by the leader's entity InfoID. If two families share one
                    // LeaderID, the family enumerated later wins.
                    leaderInfoMap[allianceInfo.LeaderID] = allianceInfo;
                }
            }

            // A static, non-Dynamic scene entity whose InfoID is a family leader's ID and whose
            // ModID matches becomes that family's LeaderEntityID. The leader key is removed after
            // the first match, so only one entity is linked per leader.
            Dictionary<string, MapEntityData> dataMap = MapEntityModel.Instance.GetAllEntityDataMap();
            foreach (var kv in dataMap)
            {
                if (!leaderInfoMap.TryGetValue(kv.Value.InfoID, out AllianceInfo allianceInfo))
                {
                    continue;
                }
                // 随从帮派的首领位置看看是否场景中已有，有的话更新到
                if (kv.Value.Dynamic)
                    continue;

                if (kv.Value.ModID != allianceInfo.ModID)
                {
                    continue;
                }

                mUserData.AllianceDataMap[allianceInfo.ID].LeaderEntityID = kv.Value.ID;
                leaderInfoMap.Remove(allianceInfo.LeaderID);
            }
        }

        // The spawn rotation restarts from the first alliance of the list rebuilt below.
        CurUpdateIndex = 0;
        PendingUpdateAllianceList.Clear();

        if(mUserData.NextCompeteTime == 0)
        {
            // The int Range excludes its maximum, so the value lies in [CompeteIntervalMin,
            // CompeteIntervalMax - 1]. This first value is stored as it is, while OnQuarterChanged
            // adds TotalQuarters to later draws.
            mUserData.NextCompeteTime = UnityEngine.Random.Range(mGameData.CompeteIntervalMin, mGameData.CompeteIntervalMax);
        }
        foreach(var kv in mUserData.CompeteDataMap)
        {
            if(kv.Value.AllianceID == null || GetAllianceInfo(kv.Value.AllianceID) == null)
            {
                // A competition whose alliance has disappeared is pointed at "0" so it can still
                // finish.
                kv.Value.AllianceID = "0";
            }
        }


        foreach (var kv in mUserData.AllianceDataMap)
        {
            AllianceData allianceData = kv.Value;

            // Walking backwards keeps RemoveAt from shifting entries that have not been checked
            // yet. An entry is dropped when its entity is gone, is not a CharacterEntity, or has
            // no Character target.
            if (allianceData.RandomEntityIDList != null)
            {
                for (int i = allianceData.RandomEntityIDList.Count - 1; i >= 0; --i)
                {
                    var entityData = MapEntityModel.Instance.GetEntityData(allianceData.RandomEntityIDList[i]) as CharacterEntity;
                    Character character = entityData?.GetTarget<Character>();
                    if (entityData == null || character == null)
                    {
                        MapEntityModel.Instance.AddToDestructionList(allianceData.RandomEntityIDList[i], false);
                        allianceData.RandomEntityIDList.RemoveAt(i);
                    }
                }
            }

            // Jiazu members get the same pruning. CheckAllianceEntityList prunes only
            // RandomEntityIDList during play, so this is where dead jiazu entries are removed.
            if (allianceData.JiazuEntityIDList != null)
            {
                for (int i = allianceData.JiazuEntityIDList.Count - 1; i >= 0; --i)
                {
                    var entityData = MapEntityModel.Instance.GetEntityData(allianceData.JiazuEntityIDList[i]) as CharacterEntity;
                    Character character = entityData?.GetTarget<Character>();
                    if (entityData == null || character == null)
                    {
                        MapEntityModel.Instance.AddToDestructionList(allianceData.JiazuEntityIDList[i], false);
                        allianceData.JiazuEntityIDList.RemoveAt(i);
                    }
                }
            }

            bool shouldUpdateEntityList = false;
            AllianceInfo allianceInfo = GetAllianceInfo(allianceData.ID);
            // The idle-man alliance always joins the spawn rotation, whatever its presets say.
            if (allianceInfo.ID == mGameData.IdleManAllianceID)
            {
                shouldUpdateEntityList = true;
            }
            else
            {
                // 存在实体，或实体现在生成数量不为0或为家族
                if (allianceInfo.MemberPrestList != null)
                {
                    foreach (var prest in allianceInfo.MemberPrestList)
                    {
                        // Non-jiazu presets with a GenerateCount of 0 do not make an alliance
                        // eligible for spawning, while every jiazu preset does.
                        if (!allianceInfo.IsJiazu && prest.GenerateCount == 0)
                            continue;

                        // A preset whose template has no character info does not count, so an
                        // alliance whose presets all lack info is never spawned.
                        var chrInfo = CharacterModel.Instance.GetChrInfoByID(prest.TemplateID);
                        if (chrInfo != null)
                        {
                            shouldUpdateEntityList = true;
                            break;
                        }
                    }
                }
            }

            if (shouldUpdateEntityList)
            {
                PendingUpdateAllianceList.Add(allianceData.ID);
            }
        }

        // The same list object is reused across loads, so demand updates keep their reference to
        // it.
        if (OptionalDemandItemList == null)
        {
            OptionalDemandItemList = new List<string>();
        }
        else
        {
            OptionalDemandItemList.Clear();
        }

        foreach (var kv in ItemModel.Instance.mItemInfoMap)
        {
            ItemInfo itemInfo = kv.Value;
            // Only base-game items that carry the demand attribute, match a demand subtype and
            // meet the minimum price can be demanded.
            if (itemInfo.ModID != 0)
                continue;

            if (!mGameData.DemandItemTypes.ContainsKey(itemInfo.SubType))
                continue;

            // The value is read before the attribute check but is only used once that check has
            // passed.
            int value = itemInfo.GetProperty(ItemProperty.Value);
            if (!itemInfo.CheckAttributes(ItemInfoAttributes.AllianceDemand))
                continue;

            if (value < mGameData.DemandMinPrice)
                continue;

            OptionalDemandItemList.Add(itemInfo.ID);
        }
    }

    void IModel.SaveMod(ulong modID)
    {
        SaveAllAllianceInfo(modID);
    }

    /// <summary>
    /// Runs the first demand draw for every family at once. It needs OptionalDemandItemList from
    /// AfterLoadUserData, and it replaces the staggered NextDemandTime set there with the fuller
    /// schedule from UpdateAlliancesDemand.
    /// </summary>
    private void NewGameStepTwo()
    {
        List<AllianceData> createFamilyList;
        using (ListPool<AllianceData>.Block(out createFamilyList))
        {
            foreach (var kv in mUserData.AllianceDataMap)
            {
                AllianceData allianceData = kv.Value;
                AllianceInfo allianceInfo = GetAllianceInfo(allianceData.ID);
                if (!allianceInfo.IsFamily)
                    continue;

                createFamilyList.Add(allianceData);
            }

            UpdateAlliancesDemand(createFamilyList);
        }
    }

    void IModel.SaveGame(string path)
    {
        // Saves mUserData under the model name, the same name LoadUserData reads.
        DataManager.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// Scans the ranges in order with inclusive bounds, and the first match wins. For example, with
    /// ranges [-100, -1] and [0, 100], the value 0 picks the second entry and -1 picks the first.
    /// </summary>
    public AllianceRelationInfo GetRelationInfo(int relationValue)
    {
        // 先从少的找
        for (int i = 0; i < mGameData.RelationInfos.Length; i++)
        {
            AllianceRelationInfo relationInfo = mGameData.RelationInfos[i];
            if (relationValue <= relationInfo.MaxValue && relationValue >= relationInfo.MinValue)
            {
                return relationInfo;
            }
        }

        // A value outside every configured range falls back to the last entry.
        return mGameData.RelationInfos[mGameData.RelationInfos.Length - 1];
    }

    public AllianceRelationInfo GetRelationInfo(AllianceRelationLevel relationLevel)
    {
        // RelationInfos is ordered by level, with the lowest level at index 0. The +3 offset means
        // the lowest level is -3 and needs seven entries for the range -3 to 3.
        int index = (int)relationLevel + 3;
        return mGameData.RelationInfos[index];
    }

    /// <summary>
    /// 获取帮派信息
    /// </summary>
    public AllianceInfo GetAllianceInfo(string allianceID)
    {
        AllianceInfo allianceInfo = null;
        if (!string.IsNullOrEmpty(allianceID))
        {
            AllianceInfoMap.TryGetValue(allianceID, out allianceInfo);
        }
        return allianceInfo;
    }

    public Dictionary<string, AllianceInfo> GetAllAllianceInfo()
    {
        return AllianceInfoMap;
    }

    /// <summary>
    /// The ID must not be null, because Dictionary.TryGetValue throws on a null key. An unknown ID
    /// returns null.
    /// </summary>
    public AllianceData GetAllianceData(string aliianceID)
    {
        mUserData.AllianceDataMap.TryGetValue(aliianceID, out AllianceData data);
        return data;
    }

    /// <summary>
    /// Returns null when the save has no idle-man alliance entry.
    /// </summary>
    public AllianceData GetIdleManAllianceData()
    {
        mUserData.AllianceDataMap.TryGetValue(mGameData.IdleManAllianceID, out AllianceData data);
        return data;
    }

    public Dictionary<string, AllianceData> GetAllAllianceDataMap()
    {
        return mUserData.AllianceDataMap;
    }

    /// <summary>
    /// Family alliances lose relation with the player's school, and other alliances add criminal
    /// value to the player's battle characters. Unknown alliance IDs are ignored.
    /// </summary>
    public void OnMemberHitByPlayer(string allianceID, int generation)
    {
        AllianceInfo info = GetAllianceInfo(allianceID);
        if (info == null)
            return;
        if (info.IsFamily)
        {
            // When no relation record exists, TryGetAllianceRelation is false and the stepwise
            // decrease below is applied.
            if (SchoolModel.Instance.TryGetAllianceRelation(allianceID, out var relationInfo) && relationInfo.RelationValue >= 0)
            {
                // A family that is not hostile (relation value 0 or more) is set straight to the
                // invasion threshold instead of being lowered step by step.
                SchoolModel.Instance.ChangeAllianceRelationValue(allianceID, mGameData.InvadeRelationValue, ValueAlterMode.Set, MsgShowType.Record);
            }
            else
            {
                // The penalty grows with generation and uses integer division. For example,
                // HitConstant 100, generation 2 and MaxGenerationCount 9 give 100 * 3 / 9 = 33.
                // The penalty is doubled to 66 when the player stands on the family's map.
                int changeValue = mGameData.HitConstant * (generation + 1) / mGameData.MaxGenerationCount;
                if (MapModel.Instance.mUserData.LocationID == info.FamilyMapID)
                {
                    changeValue = changeValue * 2;
                }
                SchoolModel.Instance.ChangeAllianceRelationValue(allianceID, changeValue, ValueAlterMode.Decrease, MsgShowType.Record);
            }
        }
        else
        {
            if (info.GainCriminalValue > 0)
            {
                // Alliances with GainCriminalValue 0 or less add nothing.
                CriminalModel.Instance.AddCriminalValue(BattleManager.Instance.PlayerChrIDList, info.GainCriminalValue);
            }
        }
    }

    /// <summary>
    /// The owning alliance is not known, so the entity ID is removed from both lists of every
    /// alliance.
    /// </summary>
    public void RemoveAllianceEntity(string entityID)
    {
        foreach (var kv in mUserData.AllianceDataMap)
        {
            kv.Value.RandomEntityIDList?.Remove(entityID);
            kv.Value.JiazuEntityIDList?.Remove(entityID);
        }
    }

    /// <summary>
    /// Works like OnMemberHitByPlayer, but uses KillConstant and has no doubling for the family's
    /// map. For example, KillConstant 300, generation 0 and MaxGenerationCount 9 give 300 * 1 / 9 =
    /// 33.
    /// </summary>
    public void OnMemberKilledByPlayer(string allianceID, int generation)
    {
        AllianceInfo info = GetAllianceInfo(allianceID);
        if (info == null)
            return;
        if (info.IsFamily)
        {
            if (SchoolModel.Instance.TryGetAllianceRelation(allianceID, out var relationInfo) && relationInfo.RelationValue >= 0)
            {
                SchoolModel.Instance.ChangeAllianceRelationValue(allianceID, mGameData.InvadeRelationValue, ValueAlterMode.Set, MsgShowType.Record);
            }
            else
            {
                int changeValue = mGameData.KillConstant * (generation + 1) / mGameData.MaxGenerationCount;
                SchoolModel.Instance.ChangeAllianceRelationValue(allianceID, changeValue, ValueAlterMode.Decrease, MsgShowType.Record);
            }
        }
        else
        {
            if (info.GainCriminalValue > 0)
            {
                // Killing a non-family member costs five times the criminal value of hitting one.
                CriminalModel.Instance.AddCriminalValue(BattleManager.Instance.PlayerChrIDList, info.GainCriminalValue * 5);
            }
        }
    }

    /// <summary>
    /// A new list is built on each call, so adding or removing items in it leaves AllianceInfoMap
    /// unchanged.
    /// </summary>
    public List<AllianceInfo> GetAllianceInfoList()
    {
        return new List<AllianceInfo>(AllianceInfoMap.Values);
    }

    /// <summary>
    /// The candidate items are filtered once, and each alliance then draws its own item at random
    /// from the same filtered list, so two families can demand the same item.
    /// </summary>
    private void UpdateAlliancesDemand(List<AllianceData> alliances)
    {
        List<ItemInfo> randomItemList;
        using (ListPool<ItemInfo>.Block(out randomItemList))
        {
            OptionalDemandItemList.RandomSort();
            foreach (var item in OptionalDemandItemList)
            {
                if (!ItemModel.Instance.TryGetItemInfo(item, out ItemInfo itemInfo))
                    continue;
                // Only the recipe at index 0 of the item is checked.
                if (SingletonMonoBehaviour<RecipeModel>.Instance.TryGetRecipeByIndex(item, 0, out var recipeInfoID))
                {
                    RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(recipeInfoID);
                    // Items whose base-game recipe book has not been collected yet are never
                    // demanded.
                    if (recipeInfo != null && recipeInfo.ModID == 0 && !RecipeModel.Instance.HasCollected(recipeInfoID))
                        continue;
                }
                else
                {
                    // 如果没有书，则要看等级限制：大于3级的
                    if (itemInfo.Grade >= 3)
                    {
                        // 没有书限制
                        int val = SchoolModel.Instance.GetSchoolLevel();
                        // Items of grade 3 or higher without a recipe book are allowed only up to
                        // two grades above the school level. For example, school level 1 allows at
                        // most grade 3.
                        if (itemInfo.Grade - val > 2)
                            continue;
                    }
                }

                randomItemList.Add(itemInfo);
            }

            foreach (var alliance in alliances)
            {
                // At least one item must survive the filters, since randomItem is dereferenced
                // without a check.
                ItemInfo randomItem = randomItemList.GetRandomValue();
                alliance.DemandItemInfoID = randomItem.ID;
                // 计算掐头试剂的价格
                int totalPrice = UnityEngine.Random.Range(mGameData.DemandValueMin, mGameData.DemandValueMax);
                // One day is 96 quarters (4 * 24). The next demand therefore comes after the
                // configured number of days plus a random 1 to 48 quarter offset.
                alliance.NextDemandTime = TimeModel.Instance.TotalQuarters + UnityEngine.Random.Range(1, 49) + mGameData.DemandUpdateIntervalDays.GetValue() * 96; // 96 == 4 * 24
                int val = randomItem.GetProperty(ItemProperty.Value);
                // The amount is rounded up so the goods cover the drawn total price. For example,
                // a total of 1000 with an item value of 300 gives 4.
                alliance.DemandItemAmount = Mathf.CeilToInt(totalPrice * 1.0f / val);
                EventDispatcher.Broadcast("Alliance.UpdateDemand", alliance.ID);
            }
        }
    }

    /// <summary>
    /// After the reorder, the first candidate that passes the filters is taken, which makes the
    /// pick random. If none passes, the previous DemandItemInfoID and DemandItemAmount stay and no
    /// event is broadcast.
    /// </summary>
    private void UpdateAllianceDemand(AllianceData allianceData)
    {
        OptionalDemandItemList.RandomSort();
        foreach (var item in OptionalDemandItemList)
        {
            if (!ItemModel.Instance.TryGetItemInfo(item, out ItemInfo itemInfo))
                continue;

            if (SingletonMonoBehaviour<RecipeModel>.Instance.TryGetRecipeByIndex(item, 0, out var recipeInfoID))
            {
                RecipeInfo recipeInfo = RecipeModel.Instance.GetRecipeInfoByID(recipeInfoID);
                if (recipeInfo != null && recipeInfo.ModID == 0 && !RecipeModel.Instance.HasCollected(recipeInfoID))
                    continue;
            }
            else
            {
                // This single-alliance update filters differently from the batch version above.
                // Only grade 4 items without a book are held back, and only while the school level
                // is below 2.
                if (itemInfo.Grade == 4)
                {
                    // 如果没有书，则要看等级限制：大于3级的
                    int schoolLevel = SchoolModel.Instance.GetSchoolLevel();
                    if (schoolLevel < 2)
                        continue;
                }
            }

            // The stored ID is the list entry itself, which is the same ID that TryGetItemInfo
            // just resolved.
            allianceData.DemandItemInfoID = item;
            int totalPrice = UnityEngine.Random.Range(mGameData.DemandValueMin, mGameData.DemandValueMax);
            int val = itemInfo.GetProperty(ItemProperty.Value);
            // For example, a total of 500 with an item value of 120 gives CeilToInt(4.17) = 5.
            allianceData.DemandItemAmount = Mathf.CeilToInt(totalPrice * 1.0f / val);
            EventDispatcher.Broadcast("Alliance.UpdateDemand", allianceData.ID);
            break;
        }
    }

    /// <summary>
    /// Returns the relation gain for giving amount units of an item.
    /// </summary>
    public int GetPresentBonus(string itemInfoID, int amount)
    {
        int value = 0;
        float bonus = 1.0f;
        if (ItemModel.Instance.TryGetItemInfo(itemInfoID, out ItemInfo itemInfo))
        {
            // The present value is scaled by the rate and a grade bonus. For example, value 100 x
            // 3 at grade 3 with GiftRelationRate 0.4 gives 300 * 0.4 * 1.15 = 138. An unknown item
            // gives 0.
            value += itemInfo.GetProperty(ItemProperty.Value) * amount;
            // Grades other than 2, 3 and 4 keep a bonus of 1.
            if (itemInfo.Grade == 2)
            {
                bonus = 1.05f;
            }
            else if (itemInfo.Grade == 3)
            {
                bonus = 1.15f;
            }
            else if (itemInfo.Grade == 4)
            {
                bonus = 1.30f;
            }
        }
        // Mathf.RoundToInt rounds a value ending in .5 to the even integer, so 137.5 becomes 138
        // and 136.5 becomes 136.
        int afterBonusValue = Mathf.RoundToInt(value * mGameData.GiftRelationRate * bonus);

        return afterBonusValue;
    }

    /// <summary>
    /// Position in PendingUpdateAllianceList, shared by the even-frame and odd-frame steps of
    /// GameUpdate. AfterLoadUserData resets it to 0.
    /// </summary>
    int CurUpdateIndex = 0;
    /// <summary>
    /// IDs of the alliances that spawn members. It is created in InitModel and rebuilt only by
    /// AfterLoadUserData.
    /// </summary>
    List<string> PendingUpdateAllianceList;

    /// <summary>
    /// Runs every frame. Each active skill competition advances, and one pending alliance gets
    /// either a spawn step or a prune step, depending on frame parity.
    /// </summary>
    void GameUpdate()
    {
        List<int> removeChrList;
        using (ListPool<int>.Block(out removeChrList))
        {
            foreach(var kv in mUserData.CompeteDataMap)
            {
                AllianceCompeteData data = kv.Value;
                // For example, with CompeteSpeed 2 and DeltaGameTime 0.5, progress grows by 1 per
                // frame, so a TotalCompeteProgress of 100 finishes after 100 such frames.
                data.Progress += TimeModel.Instance.DeltaGameTime * mGameData.CompeteSpeed;
                int chrID = kv.Key;
                if (data.Progress >= mGameData.TotalCompeteProgress)
                {
                    // This runs while CompeteDataMap is being enumerated, so OnSkillCompeteFinish
                    // must not add or remove entries of that map.
                    OnSkillCompeteFinish(data);
                    removeChrList.Add(chrID);
                }
                else
                {
                    // The competing character needs work data, which SkillCompeteAgree sets up by
                    // scheduling the character with the Compete dispatch type.
                    WorkData workData = SchoolModel.Instance.GetWorkData(chrID);
                    // The displayed work progress is the competition fraction, from 0 to 1.
                    workData.Progress = data.Progress / mGameData.TotalCompeteProgress;
                }
            }
            // Finished competitions are removed after the loop, because the map cannot change
            // while it is being enumerated.
            for(int i = 0; i < removeChrList.Count; i++)
            {
                mUserData.CompeteDataMap.Remove(removeChrList[i]);
            }
        }

        // Updates alternate by frame parity. Even frames may create an entity for the alliance at
        // CurUpdateIndex, and odd frames prune dead entries of that same alliance. The index only
        // advances on even frames, so each pending alliance gets one create step and then one
        // check step before the next one.
        var n = Time.frameCount % 2;
        if (n == 0)
        {
            if (PendingUpdateAllianceList.Count > CurUpdateIndex)
            {
                string allianceID = PendingUpdateAllianceList[CurUpdateIndex];
                if (mUserData.AllianceDataMap.TryGetValue(allianceID, out var allianceData))
                {
                    CheckAndCreateAllianceEntity(allianceData);
                }
            }
            else
            {
                CurUpdateIndex = 0;
            }

            // The index wraps to 0 after the last pending alliance. With an empty pending list it
            // stays at 0 and nothing runs.
            CurUpdateIndex++;
            if (CurUpdateIndex >= PendingUpdateAllianceList.Count)
            {
                CurUpdateIndex = 0;
            }
        }
        else
        {
            if (PendingUpdateAllianceList.Count > CurUpdateIndex)
            {
                string allianceID = PendingUpdateAllianceList[CurUpdateIndex];
                if (mUserData.AllianceDataMap.TryGetValue(allianceID, out var allianceData))
                {
                    CheckAllianceEntityList(allianceData);
                }
            }
            else
            {
                CurUpdateIndex = 0;
            }
        }
    }

    /// <summary>
    /// Runs each game quarter. Families whose demand time has come get a new demand and a rumor
    /// record, and once NextCompeteTime is reached, one eligible family may challenge the school to
    /// a skill competition.
    /// </summary>
    void OnQuarterChanged()
    {
        foreach (var kv in mUserData.AllianceDataMap)
        {
            AllianceData allianceData = kv.Value;
            AllianceInfo allianceInfo = GetAllianceInfo(allianceData.ID);
            // Saved alliances without a definition and non-family alliances have no demands.
            if (allianceInfo == null || !allianceInfo.IsFamily)
                continue;

            if (TimeModel.Instance.mUserData.TotalQuarters >= allianceData.NextDemandTime)
            {
                // The next demand time is fixed before the new demand is drawn. Unlike the initial
                // scheduling, it carries no random quarter offset.
                allianceData.NextDemandTime = TimeModel.Instance.mUserData.TotalQuarters + mGameData.DemandUpdateIntervalDays.GetValue() * 96;
                // The rumor below is built from whatever DemandItemInfoID holds afterwards, which
                // is the old demand when UpdateAllianceDemand finds no candidate.
                UpdateAllianceDemand(allianceData);
                string allianceName = allianceInfo.GetName();
                if (ItemModel.Instance.TryGetItemInfo(allianceData.DemandItemInfoID, out ItemInfo itemInfo))
                {
                    string demandName = itemInfo.GetFullName(allianceData.DemandItemAmount);
                    string msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.AllianceDemandMsg, allianceName, demandName);
                    RecordModel.Instance.AddRecord(RecordType.Rumor, msg);
                }
            }
        }

        // The next competition time is rescheduled before the check for candidates, so a quarter
        // with no eligible family still waits a full interval before trying again.
        if(TimeModel.Instance.TotalQuarters >= mUserData.NextCompeteTime)
        {
            mUserData.NextCompeteTime = TimeModel.Instance.TotalQuarters + UnityEngine.Random.Range(mGameData.CompeteIntervalMin, mGameData.CompeteIntervalMax);
            List<string> availableAllianceList;
            using (ListPool<string>.Block(out availableAllianceList))
            {
                var allianceDataMap = GetAllAllianceDataMap();
                foreach (var kv in allianceDataMap)
                {
                    var allianceData = kv.Value;
                    var allianceInfo = GetAllianceInfo(kv.Key);
                    // Families without a relation record in SchoolModel are never eligible.
                    if(SchoolModel.Instance.TryGetAllianceRelation(kv.Key, out var relation))
                    {
                        if(allianceInfo.IsFamily && relation.GetActualLevel() >= AllianceRelationLevel.Neutral)
                        {
                            availableAllianceList.Add(kv.Key);
                        }
                    }
                }
                if(availableAllianceList.Count > 0)
                {
                    string allianceID = availableAllianceList.GetRandomValue();
                    // Only a dialog is opened here. The competition starts only if the player
                    // accepts and then picks a character.
                    AllianceCompeteSkill(allianceID);
                }
            }
        }
    }

    /// <summary>
    /// Spawns one idle man at a random common location. A record line is written if he appears
    /// where the player stands, and he is tracked in RandomEntityIDList, which counts toward the
    /// cap of 30 checked in CheckAndCreateAllianceEntity.
    /// </summary>
    private void CreateIdleMan(AllianceData allianceData)
    {
        string locationID = mGameData.CommonSpawnLocationList.GetRandomValue();
        string regionID = MapModel.Instance.GetRandomSpawnRegionID(locationID);

        CharacterEntity entityData = SchoolModel.Instance.CreateNewIdleMan();
        MapModel.Instance.MoveEntity(locationID, regionID, entityData);
        if (MapModel.Instance.IsPlayerPosition(locationID, regionID))
        {
            Character targetChr = entityData.GetTarget<Character>();
            RecordModel.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetCharacterMoveDesc(targetChr));
        }

        allianceData.RandomEntityIDList.Add(entityData.ID);
    }

    /// <summary>
    /// Marries chr if he or she is unmarried and old enough. A gender-0 chr also gets children.
    /// Every character created here is added to allianceChrList so the caller can spawn an entity
    /// for it. A queued child who is already married or under the drawn marrying age produces no
    /// one, and that spawn pass creates no entity.
    /// </summary>
    private void DeriveJiazuCharacter(Character chr, AllianceData allianceData, AllianceInfo allianceInfo, List<int> allianceChrList)
    {
        ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(chr.ID);

        if (socialData.HasMate())
            return;

        // 娶亲
        List<string> jiazuTemplateIDList = allianceInfo.GetJiazuTemplateIDList();

        // MarryAge.GetValue() is drawn again on each call, so one character can pass the age check
        // on one call and fail it on another.
        int chrMarryAge = mGameData.MarryAge.GetValue();
        if (chr.GetRealAge() < chrMarryAge)
            return;

        int addRandomAge = chr.GetRealAge() - chrMarryAge;
        int mateRelativeAge = mGameData.MateAge.GetValue();
        // The mate's age is the character's age plus a drawn offset, and it is never below the
        // minimum marrying age plus the years the character has spent past marrying age. For
        // example, age 30, drawn marrying age 20 (so addRandomAge 10), minimum 18 and offset -3
        // give 27, which is clamped up to 28.
        int mateAge = UnityEngine.Mathf.Clamp(chr.GetRealAge() + mateRelativeAge, mGameData.MarryAge.Min + addRandomAge, 1000);

        // The mate belongs to the same generation as chr and uses the template at that generation
        // index.
        int mateGen = chr.Gen;
        // The template list is indexed by generation. Because the ancestor uses index 8, a jiazu
        // template list needs at least nine entries.
        string mateTemplateID = jiazuTemplateIDList[mateGen];
        // Genders are 0 and 1, so 1 - Gender gives the opposite one.
        Character mateChr = CharacterModel.Instance.GenerateCharacter(mateTemplateID, 1 - chr.Gender);
        mateChr.Gen = mateGen;
        mateChr.UpdateAttainment();
        mateChr.Name = Singleton<LocalizationManager>.Instance.GenerateChineseName(mateChr.Gender);
        mateChr.SetAge(mateAge);

        allianceChrList.Add(mateChr.ID);

        ChrSocialData mateSocialData = SocialContactModel.Instance.GetSocialData(mateChr.ID);
        // The mate gets a new blood ID of her or his own, and only the founder and married-in
        // mates receive new IDs.
        mateSocialData.BloodList.Add(mUserData.NextBloodID++);
        socialData.AddMate(mateChr);
        mateSocialData.AddMate(chr);

        // The social label "h" or "w" is chosen by chr's gender.
        if (chr.Gender == 0)
        {
            SocialContactModel.Instance.SetRelateSocial(mateChr, chr, "h");
        }
        else
        {
            SocialContactModel.Instance.SetRelateSocial(mateChr, chr, "w");
        }

        // The int Range excludes 50, so both values lie between 1 and 49.
        chr.SetStatRawValue(CharacterPropertyType.SexTimes, UnityEngine.Random.Range(1, 50));
        mateChr.SetStatRawValue(CharacterPropertyType.SexTimes, UnityEngine.Random.Range(1, 50));

        // The same impression, from MarryAgreeImpressionMin to 99999, is set in both directions.
        int impression = UnityEngine.Random.Range(SocialContactModel.Instance.mGameData.MarryAgreeImpressionMin, 100000);
        mateSocialData.SetImpression(chr.ID, impression);
        socialData.SetImpression(mateChr.ID, impression);

        // 人生育下一代
        if (chr.Gender == 0)
        {
            // Only gender-0 characters produce children here. They must have been past marrying
            // age long enough that addRandomAge - 1 is at least 15.
            int minChrDuration = addRandomAge - 1;
            // For example, age 40 with a drawn marrying age of 20 gives addRandomAge 20 and
            // minChrDuration 19, so children are made. Age 30 with the same draw gives 9, so none
            // are made.
            if (minChrDuration >= 15)
            {
                int childCount = mGameData.GenerationChildCount.GetValue();
                bool hadSonFlag = false;

                // Children get older-to-younger ages. Each child is 0 to 2 years younger than the
                // one before, starting from minChrDuration, and no child is younger than 14. For
                // example, 19 can give 18, 16 and then 16 again.
                int curAge = minChrDuration;
                for (int i = 0; i < childCount; i++)
                {
                    // 孙子辈的年龄更低
                    curAge -= UnityEngine.Random.Range(0, 3);
                    if (curAge <= 0)
                        break;
                    if (curAge < 14)
                        curAge = 14;

                    // The int Range(-2, 1) yields -2, -1 or 0. A child's generation is therefore
                    // the parent's or up to two lower, kept within 0 to 8 so it stays a valid
                    // template index.
                    int childGen = UnityEngine.Mathf.Clamp(UnityEngine.Random.Range(-2, 1) + chr.Gen, 0, 8);
                    // 确保至少有一个男孩
                    int childGender;
                    // The first child is always a son, so the line can continue through a gender-0
                    // heir.
                    if (!hadSonFlag)
                    {
                        childGender = 0;
                        hadSonFlag = true;
                    }
                    else
                    {
                        childGender = UnityEngine.Random.Range(0, 2);
                    }

                    string childTemplateID = jiazuTemplateIDList[childGen];
                    Character childChr = CharacterModel.Instance.GenerateCharacter(childTemplateID, childGender);
                    childChr.Gen = childGen;
                    childChr.UpdateAttainment();
                    childChr.Name = Singleton<LocalizationManager>.Instance.GenerateChineseName(childChr.Gender, allianceInfo.SurName);
                    childChr.SetAge(curAge);

                    allianceChrList.Add(childChr.ID);
                    // Each child is queued in NextJiazuChrList. A later spawn pass starts from a
                    // queued child instead of creating a new ancestor.
                    allianceData.NextJiazuChrList.Add(childChr.ID);

                    // A single value from 50000 to 99999 is drawn per child and used for all four
                    // directions between the child and each parent.
                    impression = UnityEngine.Random.Range(50000, 100000);
                    ChrSocialData childSocialData = SocialContactModel.Instance.GetSocialData(childChr.ID);
                    // The child holds every blood ID of both parents, so relatedness can be traced
                    // through shared IDs.
                    foreach (var bloodID in socialData.BloodList)
                    {
                        childSocialData.BloodList.Add(bloodID);
                    }
                    foreach (var bloodID in mateSocialData.BloodList)
                    {
                        childSocialData.BloodList.Add(bloodID);
                    }

                    childSocialData.AddRelation(chr.ID, "f");
                    childSocialData.AddRelation(mateChr.ID, "m");

                    // The parents' label for the child, "s" or "d", is chosen by the child's
                    // GetGender() result.
                    if (childChr.GetGender() == 0)//儿子
                    {
                        socialData.AddRelation(childChr.ID, "s");
                        mateSocialData.AddRelation(childChr.ID, "s");
                    }
                    else//女儿
                    {
                        socialData.AddRelation(childChr.ID, "d");
                        mateSocialData.AddRelation(childChr.ID, "d");
                    }

                    SocialContactModel.Instance.SetRelateSocial(childChr, chr, "f");
                    SocialContactModel.Instance.SetRelateSocial(childChr, mateChr, "m");
                    childSocialData.SetImpression(chr.ID, impression);
                    childSocialData.SetImpression(mateChr.ID, impression);
                    mateSocialData.SetImpression(childChr.ID, impression);
                    socialData.SetImpression(childChr.ID, impression);
                }
            }
        }
    }

    /// <summary>
    /// Creates at most one member per call. The entity kind depends on the alliance: jiazu
    /// alliances spawn family characters, the idle-man alliance spawns idle men, and other
    /// alliances fill their presets one generation at a time.
    /// </summary>
    private void CheckAndCreateAllianceEntity(AllianceData allianceData)
    {
        AllianceInfo allianceInfo = GetAllianceInfo(allianceData.ID);
        if (!allianceInfo.IsJiazu)
        {
            if (allianceInfo.ID != mGameData.IdleManAllianceID)
            {
                // 检查每个等级的帮派成员数量，如果少于就创建一个，每次只创建一个
                if (allianceInfo.MemberPrestList != null)
                {
                    CheckAndCreateNonFamilyEntity(allianceData, allianceInfo);
                }
            }
            else
            {
                // The idle-man alliance is capped at 30 living entities, and one is added per
                // pass.
                if (allianceData.RandomEntityIDList.Count < 30)
                {
                    CreateIdleMan(allianceData);
                }
            }
        }
        else
        {
            // 随从帮派特殊处理
            if (allianceData.JiazuEntityIDList.Count < 30)
            {
                CheckAndCreateJiazuEntity(allianceData);
            }
        }
    }

    /// <summary>
    /// Continues a family line from a queued child, or founds a new line with an ancestor. The
    /// family is grown through DeriveJiazuCharacter, and then each newly created character is
    /// placed on the map as a tracked jiazu entity.
    /// </summary>
    private void CheckAndCreateJiazuEntity(AllianceData allianceData)
    {
        AllianceInfo allianceInfo = GetAllianceInfo(allianceData.ID);

        List<string> jiazuTemplateIDList = allianceInfo.GetJiazuTemplateIDList();
        // Alliances without jiazu templates spawn nothing.
        if (jiazuTemplateIDList == null || jiazuTemplateIDList.Count == 0)
            return;

        Character chr = null;

        // Queued ids are taken from the end of the list. Ids whose character no longer exists are
        // discarded until a living one is found. If none is found, chr stays null and a new
        // ancestor is made.
        for (int i = allianceData.NextJiazuChrList.Count - 1; i >= 0; i--)
        {
            chr = CharacterModel.Instance.GetChrByID(allianceData.NextJiazuChrList[i]);
            // The found child is also removed, so each queued child is used once.
            allianceData.NextJiazuChrList.RemoveAt(i);
            if (chr != null)
                break;
        }

        List<int> allianceChrList;
        using (ListPool<int>.Block(out allianceChrList))
        {
            // A new ancestor is always gender 0 at generation 8, aged AncestorAge, so
            // DeriveJiazuCharacter can give him children once he is old enough.
            if (chr == null)
            {
                // 如果当前没有祖宗，要创建一个
                // 随从直接繁衍
                string templateID = jiazuTemplateIDList[8];
                chr = CharacterModel.Instance.GenerateCharacter(templateID, 0);
                chr.Gen = 8;
                chr.UpdateAttainment();
                // 随机一个家族名
                ChrSocialData socialData = SocialContactModel.Instance.GetSocialData(chr.ID);
                // NextBloodID only increments, so every founder and every married-in mate gets a
                // blood ID no one else holds. Children inherit the blood IDs of both parents.
                socialData.BloodList.Add(mUserData.NextBloodID++);

                chr.SetAge(mGameData.AncestorAge.GetValue());

                chr.Name = Singleton<LocalizationManager>.Instance.GenerateChineseName(chr.Gender, allianceInfo.SurName);

                allianceChrList.Add(chr.ID);
            }

            // Character是初代成员，从Character开始循环扩散产生后代
            DeriveJiazuCharacter(chr, allianceData, allianceInfo, allianceChrList);

            List<MapEntityData> dataList;
            using (ListPool<MapEntityData>.Block(out dataList))
            {
                // Only characters created in this call are placed. A reused queued child already
                // has an entity from an earlier pass and is not in this list.
                foreach (var chrID in allianceChrList)
                {
                    dataList.Clear();
                    var curChr = CharacterModel.Instance.GetChrByID(chrID);
                    // 让场景里也有他们的数据
                    MapEntityModel.Instance.CreateEntityDataWithTargetID(curChr.InfoID, 1, dataList, chrID);
                    // Exactly one entity was requested, so the first entry is the new one.
                    CharacterEntity entity = dataList[0] as CharacterEntity;

                    string locationID;
                    if (allianceInfo.SpawnLocationMap != null && allianceInfo.SpawnLocationMap.Count > 0)
                    {
                        locationID = allianceInfo.SpawnLocationMap.GetRandomByWeight();
                    }
                    else
                    {
                        locationID = mGameData.CommonSpawnLocationList.GetRandomValue();
                    }

                    string regionID = MapModel.Instance.GetRandomSpawnRegionID(locationID);
                    // If the chosen location has no spawn region, the entity is placed at a random
                    // common location instead.
                    if (regionID == null)
                    {
                        locationID = mGameData.CommonSpawnLocationList.GetRandomValue();
                        regionID = MapModel.Instance.GetRandomSpawnRegionID(locationID);
                    }
                    MapModel.Instance.MoveEntity(locationID, regionID, entity);

                    allianceData.JiazuEntityIDList.Add(entity.ID);

                    // The ActiveAttack setting of a preset applies only when the character's
                    // generation indexes into MemberPrestList.
                    if (curChr.Gen >= 0 && curChr.Gen < allianceInfo.MemberPrestList.Count)
                    {
                        entity.ActiveAttack = allianceInfo.MemberPrestList[curChr.Gen].ActiveAttack;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts living members per generation, then fills presets. For example, with GenerateCount 2
    /// for generation 0 and 3 for generation 1, and living counts of 2 and 1, one generation-1
    /// member is created.
    /// </summary>
    private void CheckAndCreateNonFamilyEntity(AllianceData allianceData, AllianceInfo allianceInfo)
    {
        Dictionary<int, int> generationCountMap;
        using (DictionaryPool<int, int>.Block(out generationCountMap))
        {
            foreach (var entityID in allianceData.RandomEntityIDList)
            {
                CharacterEntity charEntity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
                if (charEntity == null)
                {
                    continue;
                }

                Character itChr = charEntity.GetTarget<Character>();

                if (itChr != null)
                {
                    // Entities whose Character target is missing are skipped and not counted.
                    generationCountMap.TryGetValue(itChr.Gen, out int count);
                    generationCountMap[itChr.Gen] = count + 1;
                }
            }

            // At most one entity is created per call. It goes to the lowest generation whose
            // living count is below its GenerateCount.
            for (int generation = 0; generation < allianceInfo.MemberPrestList.Count; ++generation) //向前查找
            {
                AllianceEntityInfo entityInfo = allianceInfo.MemberPrestList[generation];

                // Presets without a template ID are skipped, so their generation is never filled.
                if (string.IsNullOrEmpty(entityInfo.TemplateID))
                    continue;

                generationCountMap.TryGetValue(generation, out int curNum);
                if (entityInfo.GenerateCount - curNum > 0)
                {
                    string entityID = CreateAllianceEntity(allianceInfo, generation);
                    // An empty id means the character could not be generated, so nothing is
                    // recorded.
                    if (entityID.Length > 0)
                    {
                        allianceData.RandomEntityIDList.Add(entityID);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs on odd frames for the current pending alliance. Only RandomEntityIDList is pruned, in
    /// reverse so RemoveAt does not skip entries, and dead entities are queued for destruction.
    /// </summary>
    private void CheckAllianceEntityList(AllianceData allianceData)
    {
        for (int i = allianceData.RandomEntityIDList.Count - 1; i >= 0; --i)
        {
            string entityID = allianceData.RandomEntityIDList[i];
            CharacterEntity charEntity = MapEntityModel.Instance.GetEntityData(entityID) as CharacterEntity;
            if (charEntity == null || charEntity.GetTarget<Character>() == null)
            {
                MapEntityModel.Instance.AddToDestructionList(entityID, false);
                allianceData.RandomEntityIDList.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Generates a character from the preset of the given generation and places it at a weighted
    /// alliance location, falling back to a common location. Returns the new entity ID, or an empty
    /// string when no character could be generated.
    /// </summary>
    private string CreateAllianceEntity(AllianceInfo allianceInfo, int generation)
    {
        AllianceEntityInfo entityInfo = allianceInfo.MemberPrestList[generation];
        Character chr = CharacterModel.Instance.GenerateCharacter(entityInfo.TemplateID);
        if (chr == null)
            return string.Empty;

        string locationID;
        if (allianceInfo.SpawnLocationMap != null && allianceInfo.SpawnLocationMap.Count > 0)
        {
            locationID = allianceInfo.SpawnLocationMap.GetRandomByWeight();
        }
        else
        {
            locationID = mGameData.CommonSpawnLocationList.GetRandomValue();
        }

        string regionID = MapModel.Instance.GetRandomSpawnRegionID(locationID);
        if (regionID == null)
        {
            locationID = mGameData.CommonSpawnLocationList.GetRandomValue();
            regionID = MapModel.Instance.GetRandomSpawnRegionID(locationID);
        }

        List<MapEntityData> dataList;
        using (ListPool<MapEntityData>.Block(out dataList))
        {
            MapEntityModel.Instance.CreateEntityDataWithTargetID(chr.InfoID, 1, dataList, chr.ID);
            CharacterEntity entity = dataList[0] as CharacterEntity;

            MapModel.Instance.MoveEntity(locationID, regionID, entity);
            // A record line is written only when the new member appears at the player's position.
            if (MapModel.Instance.IsPlayerPosition(locationID, regionID))
            {
                RecordModel.Instance.AddRecord(CustomColor.Normal, Singleton<LocalizationManager>.Instance.GetCharacterMoveDesc(chr));
            }

            entity.ActiveAttack = entityInfo.ActiveAttack;
            return entity.ID;
        }
    }

    /// <summary>
    /// 将随机街头打手实体标记为已生成
    /// </summary>
    public void AddIdleMan(string entityID)
    {
        AllianceData allianceData = GetAllianceData(mGameData.IdleManAllianceID);
        if (allianceData == null)
            return;

        // The same entity is never listed twice.
        if (allianceData.RandomEntityIDList.Contains(entityID))
            return;

        allianceData.RandomEntityIDList.Add(entityID);
    }

    /// <summary>
    /// Unlisting the entity does not destroy it.
    /// </summary>
    public void RemoveIdleMan(string entityID)
    {
        AllianceData allianceData = GetAllianceData(mGameData.IdleManAllianceID);
        if (allianceData == null)
            return;

        allianceData.RandomEntityIDList.Remove(entityID);
    }

    /// <summary>
    /// Tries to start one invasion. It returns false while the player is under attack, a quest
    /// message is open, or the map is moving, updating or teleporting. Otherwise it picks a random
    /// alliance whose CanInvade allows it and chooses a tier, returning true only when SetInvade
    /// was called.
    /// </summary>
    public bool TryInvade()
    {
        // 如果玩家正在被攻击中，则不入侵
        if (MapModel.Instance.HasState(MapPlayerState.Attacked) || MapModel.Instance.ActiveAttackChrIDList.Count > 0)
        {
            return false;
        }

        // 有弹窗，则不入侵
        if (UIManager.Instance.IsUniquePanelOpened(PanelEnum.QuestMessage))
        {
            // 任务窗口弹出来的时候不入侵
            return false;
        }

        // 正在移动中或者正在加载，则不入侵
        if (MapModel.Instance.IsMoving || MapModel.Instance.IsUpdating || MapModel.Instance.IsTeleporting)
        {
            return false;
        }

        List<string> allianceIDList;
        using (ListPool<string>.Block(out allianceIDList))
        {
            foreach (var kv in mUserData.AllianceDataMap)
            {
                AllianceData data = kv.Value;
                if (!data.CanInvade())
                    continue;

                allianceIDList.Add(data.ID);
            }

            if (allianceIDList.Count > 0)
            {
                string allianceID = allianceIDList.GetRandomValue();
                AllianceInfo allianceInfo = GetAllianceInfo(allianceID);
                // An IntruderContrastType other than Wealth or Prestige leaves the contrast at 0,
                // which selects the first intruder entry.
                int intrusionContrast = 0;
                switch (allianceInfo.IntruderContrastType)
                {
                    case IntruderContrastType.Wealth:
                        intrusionContrast = SchoolModel.Instance.GetAllWealth(); break;
                    case IntruderContrastType.Prestige:
                        intrusionContrast = SchoolModel.Instance.GetPrestige(); break;
                }

                if (allianceInfo.IntruderList.Count > 0)
                {
                    // Entries are scanned in ascending order, and the first whose ContrastValue is
                    // above the player's value wins, with the last entry as a fallback. For
                    // example, with ContrastValues 100, 500 and 1000, a wealth of 300 picks index
                    // 1 and a wealth of 2000 picks index 2.
                    for (int i = 0; i < allianceInfo.IntruderList.Count; i++)
                    {
                        IntruderInfo intruder = allianceInfo.IntruderList[i];
                        // 强盗和势力模板一致，以后如果需要区两者的刷新，把此处代码拆分成两个
                        if (intrusionContrast < intruder.ContrastValue || i + 1 == allianceInfo.IntruderList.Count)
                        {
                            SchoolModel.Instance.SetInvade(allianceID, i);
                            return true;
                        }
                    }
                }
                else if (allianceInfo.ModID == 0)
                {
                    // 走系统入侵逻辑
                    if (SchoolModel.Instance.TryGetAllianceRelation(allianceID, out var relationData) && relationData.GetActualValue() <= mGameData.InvadeRelationValue)
                    {
                        // Tiers are scanned from highest to lowest, and the highest one whose
                        // requirement is met is chosen. If none is met, there is no invasion.
                        for (int i = mGameData.SystemRevengeIntruderInfos.Count - 1; i >= 0; --i)
                        {
                            SystemIntruderInfo info = mGameData.SystemRevengeIntruderInfos[i];
                            // The tier threshold is compared with the contrast value, which may be
                            // wealth rather than prestige. For example, requirements 0, 200 and
                            // 800 with a contrast of 500 pick index 1.
                            if (intrusionContrast >= info.RequirePrestige)
                            {
                                SchoolModel.Instance.SetInvade(allianceID, i, true);
                                return true;
                            }
                        }
                    }
                    else
                    {
                        for (int i = mGameData.SystemNormalIntruderInfos.Count - 1; i >= 0; --i)
                        {
                            SystemIntruderInfo info = mGameData.SystemNormalIntruderInfos[i];
                            if (intrusionContrast >= info.RequirePrestige)
                            {
                                SchoolModel.Instance.SetInvade(allianceID, i);
                                return true;
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// AllianceTitleColors must hold at least one entry, because the fallback reads index 0.
    /// </summary>
    public string GetTitleColor(int generation)
    {
        if (generation >= 0 && generation < mGameData.AllianceTitleColors.Length)
        {
            return mGameData.AllianceTitleColors[generation];
        }

        // An out-of-range generation uses the first title color.
        return mGameData.AllianceTitleColors[0];
    }

    /// <summary>
    /// Marks a family member on the map as betrayed. Non-character entities, characters without a
    /// target, characters already in the school and members of non-family alliances are ignored.
    /// </summary>
    public void EntityBetray(string entityID)
    {
        MapEntityData entityData = MapEntityModel.Instance.GetEntityData(entityID);

        if (entityData is CharacterEntity charEntity)
        {
            Character chr = charEntity.GetTarget<Character>();
            if (chr == null)
            {
                return;
            }
            if (chr.IsJoinedSchool())
            {
                return;
            }

            AllianceInfo allianceInfo = GetAllianceInfo(chr.Alliance);
            if (allianceInfo == null || !allianceInfo.IsFamily)
            {
                return;
            }

            AllianceData allianceData = GetAllianceData(chr.Alliance);
            if (allianceData != null && allianceData.RandomEntityIDList.Contains(entityID))
            {
                // The member stops being tracked, so the spawn step may create a replacement for
                // that generation.
                allianceData.RandomEntityIDList.Remove(entityID);
            }
            chr.Betrayed = true;
            if (MapModel.Instance.IsPlayerPosition(entityData.LocationID, entityData.RegionID))
            {
                // The entity is refreshed on screen only when it stands where the player is.
                EventDispatcher.Broadcast("Map.RefreshEntityItem", entityID);
            }
        }
    }

    /// <summary>
    /// Picks a random skill from SkillCompeteNameMap, which must not be empty, and asks the player
    /// with a dialog whether to accept the alliance's challenge.
    /// </summary>
    public void AllianceCompeteSkill(string allianceID)
    {
        string knowledgeID;
        using(ListPool<string>.Block(out var strList))
        {
            foreach(var kv in SingletonMonoBehaviour<KnowledgeModel>.Instance.mGameData.SkillCompeteNameMap)
            {
                strList.Add(kv.Key);
            }
            knowledgeID = strList.GetRandomValue();
        }
        
        AllianceInfo info = GetAllianceInfo(allianceID);
        string localSkillName = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetSkillCompeteName(knowledgeID);
        string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.AllianceSkillCompete, info.GetName(), localSkillName);
        // allianceID and knowledgeID are captured by the callback, so the chosen values reach
        // SkillCompeteAgree when the player answers.
        Action<int> callBack = (id) =>
        {
            // Button 0 is "Yes".
            if (id == 0)//确认
            {
                SkillCompeteAgree(allianceID, knowledgeID);
            }
        };
        // The dialog defaults to button 1, "No". When the 30-second countdown runs out, the
        // challenge is declined.
        UIManager.Instance.OpenUnique(PanelEnum.Dialog, new DialogData
        {
            Content = text,
            DialogID = nameof(ConstText.AllianceSkillCompete),
            Callback = callBack,
            Type = DialogType.Custom,
            DefaultBtnID = 1,
            Countdown = 30f,
        });
        // The two custom buttons are added by broadcast after the dialog opens, and their order
        // gives "Yes" as button 0 and "No" as button 1, which match the callback and DefaultBtnID.
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, nameof(ConstText.AllianceSkillCompete), (int)DialogButtonType.CustomBtn0, Singleton<LocalizationManager>.Instance.GetText(ConstText.Yes));
        EventDispatcher.Broadcast<ulong, string, int, string>("Dialog.CreateNoTooltipButton", 0, nameof(ConstText.AllianceSkillCompete), (int)DialogButtonType.CustomBtn1, Singleton<LocalizationManager>.Instance.GetText(ConstText.No));
    }

    /// <summary>
    /// Opens a single-choice character picker. Its callback registers the chosen character's
    /// competition in CompeteDataMap, and GameUpdate then advances it each frame.
    /// </summary>
    public void SkillCompeteAgree(string allianceID, string knowledgeID)
    {
        //弹选人面板选择最喜欢或最讨厌
        Func<int, string> extraTextFunc = (chrID) =>
        {
            Character chr = CharacterModel.Instance.GetChrByID(chrID);
            KnowledgeSkillInfo info = KnowledgeModel.Instance.GetKnowledgeInfoByID(knowledgeID);
            // Flag 1 leaves the extra text empty, flag 2 adds FavorText, and any other value adds
            // HateText.
            int favorFlag = chr.GetKnowledgeFavorFlag(knowledgeID);
            int level = chr.GetKnowledgeLevel(knowledgeID);
            if(favorFlag == 1)
            {
                return Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.SelectChrFlag_Skill), info.GetName(), level.ToString(), string.Empty);
            }
            else if(favorFlag == 2)
            {
                return Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.SelectChrFlag_Skill), info.GetName(), level.ToString(), Singleton<LocalizationManager>.Instance.GetText(ConstText.FavorText));
            }
            else
            {
                return Singleton<LocalizationManager>.Instance.Format(Singleton<LocalizationManager>.Instance.GetText(ConstText.SelectChrFlag_Skill), info.GetName(), level.ToString(), Singleton<LocalizationManager>.Instance.GetText(ConstText.HateText));
            }
        };
        // Candidates who favor the skill more are listed first, and ties are ordered by higher
        // skill level.
        Comparison<int> sortComparison = (chrID1, chrID2) =>
        {
            Character chr1 = CharacterModel.Instance.GetChrByID(chrID1);
            Character chr2 = CharacterModel.Instance.GetChrByID(chrID2);
            int flag1 = chr1.GetKnowledgeFavorFlag(knowledgeID);
            int flag2 = chr2.GetKnowledgeFavorFlag(knowledgeID);
            if(flag1 == flag2)
            {
                return chr2.GetKnowledgeLevel(knowledgeID).CompareTo(chr1.GetKnowledgeLevel(knowledgeID));
            }
            else
            {
                // Flags sort in descending order, so flag 2 comes before 1, which comes before 0.
                return flag2.CompareTo(flag1);
            }
        };
        Action<List<int>> callback =  (chrList) => 
        {
            // Cancelling returns an empty list, and then no competition starts.
            if (chrList.Count > 0)
            {
                int chrID = chrList[0];
                Character chr = CharacterModel.Instance.GetChrByID(chrID);
                AllianceCompeteData competeData = new AllianceCompeteData { ChrID = chrID, AllianceID = allianceID, Progress = 0, KnowledgeID = knowledgeID };
                // The map is keyed by character ID, so a new competition for the same character
                // replaces the earlier one.
                mUserData.CompeteDataMap[chrID] = competeData;
                // The character is removed from the regular schedule before being set to compete.
                SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(chrID);
                SingletonMonoBehaviour<CharacterModel>.Instance.ScheduleChr(chrID, (int)DispatchType.Compete, -1);
            }
        }; 
        
        using(ListPool<int>.Block(out var chrList))
        {
            // Only characters that can be dispatched for competition are offered, and MaxCount 1
            // means only the first entry of the returned list is used.
            SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchableChrList((int)DispatchType.Compete, chrList, true);
            SelectCharacterArgs args = new SelectCharacterArgs
            {
                SortComparison = sortComparison,
                ExtraTextFunc = extraTextFunc,
                Callback = callback,
                CanCancel = true,
                MaxCount = 1,
                ChrIDList = chrList,
            };
            UIManager.Instance.OpenUnique(PanelEnum.SelectCharacter, args);
        }
       
    }

    /// <summary>
    /// Ends a finished competition. A rank is drawn from the character's skill level, and the
    /// reward, the record message and the prestige change for that rank are applied. The character
    /// is then unscheduled, and GameUpdate removes the entry afterwards.
    /// </summary>
    private void OnSkillCompeteFinish(AllianceCompeteData competeData)
    {
        int chrID = competeData.ChrID;
        string knowledgeID = competeData.KnowledgeID;
        string allianceID = competeData.AllianceID;
        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
        // The knowledge level is cut into steps of 25, and each step lowers the random rank rate.
        // For example, level 50 gives charLevel 2 and a rate in [0.90, 0.92], so expRank is 3.
        // Level 0 gives a rate of exactly 1, so expRank is 4. CompeteReward and
        // CompeteRewardPrestige must therefore hold at least five entries.
        int charLevel = chr.GetKnowledgeLevel(knowledgeID) / 25;
        // The float Range includes both ends. Rank 2 first becomes possible at charLevel 6 (level
        // 150), where the rate spans about 0.70 to 0.76. Ranks 0 and 1 need charLevel 11 or more
        // (level 275).
        float rate = UnityEngine.Random.Range(1 - charLevel * 0.05f, 1 - charLevel * 0.04f);
        // A lower expRank is a better placing. Ranks 0 and 1 use the champion message further
        // down, and expScale doubles per rank (rank 3 gives 8).
        int expRank = (int)(rate * 4);
        string msg;

        AllianceInfo info = GetAllianceInfo(allianceID);
        string localSkillName = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetSkillCompeteName(knowledgeID);
        int expScale = (int)UnityEngine.Mathf.Pow(2, expRank);
        // The same CompeteReward value is passed to AddMoney and shown in the message.
        int itemID = mGameData.CompeteReward[expRank];
        ItemModel.Instance.AddMoney(itemID, MsgShowType.All);

        if (expRank <= 1)
        {
            msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.AllianceSkillCompeteChampion, chr.GetName(), info.GetName(), localSkillName, expScale, itemID);
        }
        else
        {
            msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.AllianceSkillCompeteRank, chr.GetName(), info.GetName(), localSkillName, expScale, itemID);

        }
        SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, msg);
        int prestigeValue = mGameData.CompeteRewardPrestige[expRank];
        SingletonMonoBehaviour<SchoolModel>.Instance.ChangePrestige(prestigeValue, MsgShowType.Record);
    }

    /// <summary>
    /// Returns the definition's own list, so changes to it change the definition. Unknown alliances
    /// give null.
    /// </summary>
    public List<AllianceGoodsInfo> GetGoodsList(string allianceID)
    {
        AllianceInfo info = GetAllianceInfo(allianceID);
        if(info != null)
        {
            return info.GoodsInfoList;
        }
        return null;
    }

    /// <summary>
    /// Buys goods with the alliance's favor. When the item info is unknown, nothing is given and no
    /// favor is spent. When favor is short, only the tip is shown.
    /// </summary>
    public void BuyGoods(string allianceID, AllianceGoodsInfo goodsInfo, int amount, bool fromMainHall)
    {
        AllianceData data = GetAllianceData(allianceID);
        AllianceInfo info = GetAllianceInfo(allianceID);
        if(data != null)
        {
            // Purchases need enough favor for price times amount. When favor is short, only a
            // float-text tip is shown.
            int cost = goodsInfo.Price * amount;
            if (data.OwnFavor >= cost)
            {
                if(ItemModel.Instance.TryGetItemInfo(goodsInfo.ItemInfoID, out var itemInfo))
                {
                    // Purchases from the main hall go to the vault, and all others go to the
                    // backpack.
                    if (!fromMainHall)
                    {
                        // Type 2 items are added one at a time so each unit gets its own random
                        // quality.
                        if (itemInfo.Type == 2)
                        {
                            for (int i = 0; i < amount; i++)
                            {
                                ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, goodsInfo.ItemInfoID, 1, ItemModel.Instance.RandomQuality());
                            }
                        }
                        else
                        {
                            ItemModel.Instance.Inventory.AddItem(InventoryType.Backpack, goodsInfo.ItemInfoID, amount);
                        }
                    }
                    else
                    {
                        if (itemInfo.Type == 2)
                        {
                            for (int i = 0; i < amount; i++)
                            {
                                ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, goodsInfo.ItemInfoID, 1, ItemModel.Instance.RandomQuality());
                            }
                        }
                        else
                        {
                            ItemModel.Instance.Inventory.AddItem(InventoryType.Vault, goodsInfo.ItemInfoID, amount);
                        }
                    }
                    // The cost is a positive Decrease, so the Qifu_Flag doubling in
                    // ChangeAllianceOwnFavor never applies to purchases.
                    ChangeAllianceOwnFavor(allianceID, cost, ValueAlterMode.Decrease, MsgShowType.All);
                }
            }
            else
            {
                string tip = Singleton<LocalizationManager>.Instance.FormatTextID("792", info.GetName());
                EventDispatcher.Broadcast("Record.AddFloatText", tip);

            }
        }
    }

    /// <summary>
    /// Changes an alliance's favor, then broadcasts AllianceFavorChanged and optionally reports the
    /// change. Unknown alliances are ignored.
    /// </summary>
    public void ChangeAllianceOwnFavor(string allianceID, int favor, ValueAlterMode alterMode, MsgShowType msgShowType, int msgBuildingID = -1)
    {
        AllianceData data = GetAllianceData(allianceID);
        if (data != null)
        {
            AllianceInfo info = GetAllianceInfo(allianceID);
            switch (alterMode)
            {
                case ValueAlterMode.Increase:
                    // While Qifu_Flag is 4, only favor gains are doubled. These are a positive
                    // Increase or a negative Decrease. Losses stay as they are.
                    if (favor > 0 && SchoolModel.Instance.mUserData.Qifu_Flag == 4)
                    {
                        favor *= 2;
                    }
                    data.OwnFavor += favor;
                    break;
                case ValueAlterMode.Decrease:
                    if (favor < 0 && SchoolModel.Instance.mUserData.Qifu_Flag == 4)
                    {
                        favor *= 2;
                    }
                    data.OwnFavor -= favor;
                    break;
                case ValueAlterMode.Set:
                    data.OwnFavor = favor;
                    break;
            }
            // Favor is always kept between 0 and FavorLimit after any change.
            data.OwnFavor = Mathf.Clamp(data.OwnFavor, 0, mGameData.FavorLimit);
            EventDispatcher.Broadcast(Events.EventType.AllianceFavorChanged);
            // With MsgShowType.None but a building ID, the message goes only to that building's
            // record.
            if(msgShowType != MsgShowType.None || msgBuildingID >= 0)
            {
                switch (alterMode)
                {
                    case ValueAlterMode.Increase:
                        if (favor != 0)
                        {
                            string msg;
                            if (favor > 0)
                            {
                                msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.AllianceOwnFavorIncrease, info.GetName(), favor);
                            }
                            else
                            {
                                msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.AllianceOwnFavorDecrease, info.GetName(), -favor);
                            }

                            switch (msgShowType)
                            {
                                case MsgShowType.Record:
                                    RecordModel.Instance.AddRecord(RecordType.School, msg);
                                    break;
                                case MsgShowType.FloatText:
                                    RecordModel.Instance.AddFloatText(msg);
                                    break;
                                case MsgShowType.All:
                                    RecordModel.Instance.AddRecord(RecordType.School, msg);
                                    RecordModel.Instance.AddFloatText(msg);
                                    break;
                            }

                            if (msgBuildingID >= 0)
                            {
                                BuildingModel.Instance.AddRecord(msgBuildingID, msg);
                            }
                        }

                        break;
                    case ValueAlterMode.Decrease:
                        if (favor != 0)
                        {
                            string msg;
                            // A negative decrease is a gain and is reported with the increase
                            // message.
                            if (favor < 0)
                            {
                                msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.AllianceOwnFavorIncrease, info.GetName(), -favor);
                            }
                            else
                            {
                                msg = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.AllianceOwnFavorDecrease, info.GetName(), favor);
                            }
                            switch (msgShowType)
                            {
                                case MsgShowType.Record:
                                    RecordModel.Instance.AddRecord(RecordType.School,  msg);
                                    break;
                                case MsgShowType.FloatText:
                                    RecordModel.Instance.AddFloatText(msg);
                                    break;
                                case MsgShowType.All:
                                    RecordModel.Instance.AddRecord(RecordType.School, msg);
                                    RecordModel.Instance.AddFloatText(msg);
                                    break;
                            }

                            if (msgBuildingID >= 0)
                            {
                                BuildingModel.Instance.AddRecord(msgBuildingID,  msg);
                            }
                        }

                        break;
                    case ValueAlterMode.Set:
                        // The Set message shows the stored value after clamping, not the requested
                        // one.
                        string msg1 = Singleton<LocalizationManager>.Instance.FormatTextID("1419", info.GetName(), data.OwnFavor);
                        switch (msgShowType)
                        {
                            case MsgShowType.Record:
                                RecordModel.Instance.AddRecord(RecordType.School, msg1);
                                break;
                            case MsgShowType.FloatText:
                                RecordModel.Instance.AddFloatText(msg1);
                                break;
                            case MsgShowType.All:
                                RecordModel.Instance.AddRecord(RecordType.School, msg1);
                                RecordModel.Instance.AddFloatText(msg1);
                                break;
                        }

                        if (msgBuildingID >= 0)
                        {
                            BuildingModel.Instance.AddRecord(msgBuildingID, msg1);
                        }

                        break;
                }
            }
        }

    }

    /// <summary>
    /// Links each family's leader to a static scene entity, using the same rule as the leader step
    /// in AfterLoadUserData.
    /// </summary>
    private void SetAllianceLeader()
    {
        Dictionary<string, AllianceInfo> leaderInfoMap;
        using (DictionaryPool<string, AllianceInfo>.Block(out leaderInfoMap))
        {
            foreach (var kv in mUserData.AllianceDataMap)
            {
                AllianceInfo allianceInfo = GetAllianceInfo(kv.Key);
                if (allianceInfo.IsFamily)
                {
                    leaderInfoMap[allianceInfo.LeaderID] = allianceInfo;
                }
            }

            Dictionary<string, MapEntityData> dataMap = MapEntityModel.Instance.GetAllEntityDataMap();
            foreach (var kv in dataMap)
            {
                if (!leaderInfoMap.TryGetValue(kv.Value.InfoID, out AllianceInfo allianceInfo))
                {
                    continue;
                }
                // 随从帮派的首领位置看看是否场景中已有，有的话更新到
                if (kv.Value.Dynamic)
                    continue;

                if (kv.Value.ModID != allianceInfo.ModID)
                {
                    continue;
                }

                mUserData.AllianceDataMap[allianceInfo.ID].LeaderEntityID = kv.Value.ID;
                leaderInfoMap.Remove(allianceInfo.LeaderID);
            }
        }
    }

    /// <summary>
    /// Saves the whole Alliance game data type through GlobalManager.
    /// </summary>
    public void SaveByEditor()
    {
        GlobalManager.Instance.SaveGameData(GameDataType.Alliance);
    }

    /// <summary>
    /// Writes one definition and its language data back to the folder that LoadAllianceInfo reads.
    /// The data type comes from the definition's ModID. The goods list is sorted first, so the
    /// saved order follows the comparison below.
    /// </summary>
    public void SaveAllianceInfo(string allianceID)
    {
        AllianceInfo allianceInfo = GetAllianceInfo(allianceID);
        if (allianceInfo == null)
            return;

        if (allianceInfo.GoodsInfoList != null)
        {
            // Goods are ordered with known items first, then by item subtype, price and item ID.
            allianceInfo.GoodsInfoList.Sort((item1, item2) =>
            {
                 bool itemInfo1Exist = ItemModel.Instance.TryGetItemInfo(item1.ItemInfoID, out ItemInfo itemInfo1);
                 bool itemInfo2Exist = ItemModel.Instance.TryGetItemInfo(item2.ItemInfoID, out ItemInfo itemInfo2);
                 if (itemInfo1Exist != itemInfo2Exist)
                 {
                     return itemInfo1Exist ? -1 : 1;
                 }
                 else
                 {
                     // When both items are unknown, the subtype step is skipped and the price
                     // decides.
                     if (itemInfo1Exist && itemInfo1.SubType != itemInfo2.SubType)
                     {
                         return itemInfo1.SubType.CompareTo(itemInfo2.SubType);
                     }
                     else
                     {
                         if (item1.Price != item2.Price)
                         {
                             return item1.Price.CompareTo(item2.Price);
                         }
                         else
                         {
                             // The final tie uses string.CompareTo, which compares by the current
                             // culture.
                             return item1.ItemInfoID.CompareTo(item2.ItemInfoID);
                         }
                     }
                 }
            });
        }

        LanguageData languageData = allianceInfo.GetLanguageData();
        Singleton<LocalizationManager>.Instance.SaveLanguageData((int)LocalizationType.Alliance, allianceID, languageData, allianceInfo.ModID);

        DataType dataType = ModManager.GetDataTypeByModID(allianceInfo.ModID);
        string path = AllianceInfoPath + $"{allianceID.ToString()}/{allianceID.ToString()}";
        Singleton<DataManager>.Instance.Save(path, allianceInfo, dataType, null, allianceInfo.ModID);
    }

    /// <summary>
    /// Saves only the definitions owned by modID. Passing 0 saves the base-game definitions.
    /// </summary>
    public void SaveAllAllianceInfo(ulong modID)
    {
        foreach (var kv in AllianceInfoMap)
        {
            if (kv.Value.ModID == modID)
            {
                SaveAllianceInfo(kv.Key);
            }
        }
    }

    /// <summary>
    /// Deletes the alliance's folder and its map entry, removes references to it from other
    /// definitions, and moves characters that belonged to it. Saved AllianceData entries are not
    /// touched here.
    /// </summary>
    public void RemoveAllianceInfo(string allianceID)
    {
        if (AllianceInfoMap.TryGetValue(allianceID, out AllianceInfo info))
        {
            DataType dataType = ModManager.GetDataTypeByModID(info.ModID);
            // The folder is deleted from the data type that matches the alliance's ModID, the same
            // place SaveAllianceInfo writes to.
            Singleton<DataManager>.Instance.DeleteDir(AllianceInfoPath + allianceID, dataType, null, info.ModID);
            AllianceInfoMap.Remove(allianceID);

            // Other alliances' relations and assist lists lose every reference to the removed
            // alliance.
            foreach (var kv in AllianceInfoMap)
            {
                kv.Value.RelationMap?.Remove(allianceID);
                kv.Value.AssistAllianceIDList?.Remove(allianceID);
            }
            foreach (var kv in CharacterModel.Instance.mChrInfoMap)
            {
                if (kv.Value.AllianceID == allianceID)
                {
                    // Characters of the removed alliance are moved to the quest alliance and
                    // saved.
                    kv.Value.AllianceID = mGameData.QuestAllianceID;
                    CharacterModel.Instance.SaveChrInfo(kv.Value);
                }
            }
        }
    }
}
