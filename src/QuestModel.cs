/*
 * Keeps quest definitions (QuestInfo by quest ID) and the player's progress (QuestUserData), and
 * moves quests from stage to stage. Once user data loads, AfterLoadUserData checks saved progress
 * against the current definitions and rebuilds four trigger indexes, keyed by entity, map, map
 * plus region, and mod plus battle, each mapping a quest ID to its stage IDs. The Trigger* and
 * entity query methods read those indexes, check the prerequisite quest, the current stage and any
 * condition, then call SetQuestStage. SetQuestStage queues the stage; ProcessQuestQueue shows its
 * messages, and OnStageFinish applies the stage, grants rewards, runs triggers, queues NextStage
 * and then dequeues, so only the head of QuestQueue is active. Editor-side methods load, save,
 * create, clone, rename and delete definitions per mod.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QuestModel : ModelBase<QuestModel>, IModel
{
    private ILogService mLogService;
    /// <summary>
    /// Localization type used to load and save quest text, and stamped on every LanguageData this
    /// model creates or loads.
    /// </summary>
    private int mLanguageType = (int)LocalizationType.Quest;

    /// <summary>
    /// Per-save progress. It is null after UnloadUserData until LoadUserData runs, and the progress
    /// queries read it directly, so they need user data to be loaded.
    /// </summary>
    public QuestUserData mUserData;
    /// <summary>
    /// Definitions keyed by quest ID. LoadAllInfoFromApplicationPath replaces the whole map;
    /// LoadQuestInfo, CreateQuestInfo, CloneQuestInfo and SetQuestID add to it.
    /// </summary>
    public Dictionary<string, QuestInfo> mQuestInfoMap;

    /// <summary>
    /// Trigger entity ID to quest ID to the IDs of that quest's Entity-triggered stages.
    /// CacheQuestTriggerData fills it. AfterLoadUserData clears the innermost lists but keeps the
    /// keys, so a quest can remain here with an empty list.
    /// </summary>
    private Dictionary<string, Dictionary<string, List<int>>> EntityQuestMap;
    /// <summary>
    /// Trigger map ID to quest ID to Map-triggered stage IDs, built and cleared the same way as
    /// EntityQuestMap.
    /// </summary>
    private Dictionary<string, Dictionary<string, List<int>>> MapQuestMap;
    /// <summary>
    /// Keyed by the (map ID, region ID) pair; a stage appears here only if both IDs were non-empty.
    /// </summary>
    private Dictionary<(string, string), Dictionary<string, List<int>>> PositionQuestMap;
    /// <summary>
    /// Keyed by the owning quest's ModID plus the battle ID, so the same battle ID used by two mods
    /// indexes separate stage sets.
    /// </summary>
    private Dictionary<(ulong, string), Dictionary<string, List<int>>> BattleQuestMap;

    /// <summary>
    /// Pending (quest ID, stage) pairs. The head is the stage being shown; OnDisplayMessage and
    /// OnStageFinish read it with Peek, and it is dequeued only at the end of OnStageFinish.
    /// </summary>
    private Queue<KeyValuePair<string, int>> QuestQueue;

    /// <summary>
    /// Creates empty containers and subscribes to the unload-mod and new-game events. It needs to
    /// run before any other member, because all of them use these collections.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mQuestInfoMap = new Dictionary<string, QuestInfo>();
        QuestQueue = new Queue<KeyValuePair<string, int>>();
        EntityQuestMap = new Dictionary<string, Dictionary<string, List<int>>>();
        MapQuestMap = new Dictionary<string, Dictionary<string, List<int>>>();
        BattleQuestMap = new Dictionary<(ulong, string), Dictionary<string, List<int>>>();
        PositionQuestMap = new Dictionary<(string, string), Dictionary<string, List<int>>>();

        mLogService = logService;
        mName = "Quest";

        // The ulong argument is the mod ID; UnloadModGameData treats 0 as every mod.
        EventDispatcher.AddListener<ulong>("UnloadModGameData", UnloadModGameData);
        EventDispatcher.AddListener("NewGameStepTwo", NewGameStepTwo);
    }

    /// <summary>
    /// A null path means there is no save to read. Whether no path was given or the load returned
    /// null, progress begins as an empty map and an empty accepted list, so both collections are
    /// non-null afterwards.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<QuestUserData>(mName, DataType.User, path);

            if (mUserData == null)
            {
                mUserData = new QuestUserData
                {
                    QuestDataMap = new Dictionary<string, QuestData>(),
                    AcceptedQuestList = new List<string>(),
                };
            }
        }
        else
        {
            mUserData = new QuestUserData
            {
                QuestDataMap = new Dictionary<string, QuestData>(),
                AcceptedQuestList = new List<string>(),
            };
        }
    }

    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    /// <summary>
    /// Checks loaded progress against the current definitions, then rebuilds the trigger indexes.
    /// It needs both mUserData and mQuestInfoMap to be filled, and it discards any queued stage
    /// changes left from a previous session.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        QuestQueue.Clear();

        // Entries whose definition no longer exists are collected and removed after the loop.
        // Removing from QuestDataMap while enumerating it would throw.
        using (ListPool<QuestData>.Block(out var invalidDataList))
        {
            foreach (var kv in mUserData.QuestDataMap)
            {
                var questId = kv.Key;
                var questData = kv.Value;
                var questInfo = GetQuestInfo(questId);
                if (questInfo == null)
                {
                    invalidDataList.Add(questData);
                    // Changing AcceptedQuestList here is allowed because the loop enumerates
                    // QuestDataMap, not the list.
                    mUserData.AcceptedQuestList.Remove(questData.ID);
                }
                else
                {
                    // -1 is the preStage the trigger methods use for a quest with no data, so a
                    // quest at -1 is left as is.
                    if (questData.Stage != -1)
                    {
                        // A quest that has a stage but is no longer in the accepted list is marked
                        // finished.
                        if (!mUserData.AcceptedQuestList.Contains(questId))
                        {
                            questData.IsOver = true;
                        }
                        else
                        {
                            // If the saved stage is obsolete, it moves to ReplaceStage and the end
                            // flag is read again from the replacement. For example, saved stage 3
                            // is obsolete with ReplaceStage 5, and stage 5 has EndStage set, so
                            // the quest becomes over and leaves the accepted list. If stage 5 is
                            // missing, end is false and the quest stays accepted.
                            if (questInfo.TryGetStage(questData.Stage, out var stage))
                            {
                                var end = stage.EndStage;
                                if (stage.Obsolete)
                                {
                                    questData.Stage = stage.ReplaceStage;
                                    end = questInfo.TryGetStage(questData.Stage, out stage) && stage.EndStage;
                                }

                                if (end)
                                {
                                    questData.IsOver = true;
                                    mUserData.AcceptedQuestList.Remove(questId);
                                }
                            }
                        }
                    }

                    // Repeatable quests that are finished are reset here, just as
                    // SetQuestStageWithoutMessage and OnStageFinish do after a stage is applied.
                    if (questData.IsOver && questInfo.RepeatQuest)
                    {
                        questData.Reset();
                    }
                }
            }

            for (var i = 0; i < invalidDataList.Count; i++)
            {
                var data = invalidDataList[i];
                mUserData.QuestDataMap.Remove(data.ID);
            }
        }

        // The index lists are emptied before re-caching. Without this, each load would add the
        // same stage IDs again and every stage would appear more than once.
        foreach (var kv1 in EntityQuestMap)
        {
            foreach (var kv2 in kv1.Value)
            {
                kv2.Value.Clear();
            }
        }

        foreach (var kv1 in PositionQuestMap)
        {
            foreach (var kv2 in kv1.Value)
            {
                kv2.Value.Clear();
            }
        }

        foreach (var kv1 in MapQuestMap)
        {
            foreach (var kv2 in kv1.Value)
            {
                kv2.Value.Clear();
            }
        }

        foreach (var kv1 in BattleQuestMap)
        {
            foreach (var kv2 in kv1.Value)
            {
                kv2.Value.Clear();
            }
        }

        // Rebuilds all four indexes from every definition now in memory.
        foreach (var kv in mQuestInfoMap)
        {
            CacheQuestTriggerData(kv.Value);
        }
    }

    void IModel.LoadGameData() { }

    /// <summary>
    /// Game definitions come from the single packed file, not from per-quest directories.
    /// </summary>
    void IModel.LoadInfo()
    {
        LoadAllInfoFromApplicationPath();
    }

    void IModel.AfterLoadGameData() { }

    /// <summary>
    /// Writes every definition, plus each quest's language data under the same quest ID, as one
    /// BuildPackData. This is the DataMap/TextMap shape that LoadAllInfoFromApplicationPath reads
    /// back. Because the keys come from a dictionary, TextMap.Add cannot hit a duplicate.
    /// </summary>
    public override void PackGameData()
    {
        var data = new BuildPackData<QuestInfo>
        {
            DataMap = mQuestInfoMap,
            TextMap = new Dictionary<string, LanguageData>(),
        };

        foreach (var kv in mQuestInfoMap)
        {
            data.TextMap.Add(kv.Key, kv.Value.GetLanguageData());
        }

        LitJson.JsonMapper.ToJson(SingletonMonoBehaviour<GlobalManager>.Instance.GetPackGameDataDir("QuestInfo"), data, true, false);
    }

    void IModel.SaveMod(ulong modID)
    {
        SaveAllQuestInfo(modID);
    }

    /// <summary>
    /// Both placeholders receive the quest ID, so quest "abc" is stored at "QuestInfo/abc/abc".
    /// </summary>
    public const string QuestInfoDir = "QuestInfo/";
    public const string QuestInfoPath = "QuestInfo/{0}/{1}";

    /// <summary>
    /// Loads one mod's quests from the directory names listed in modInfo for this model.
    /// </summary>
    public void LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {
        (var dataType, var modID) = Custom.Distribution.ModManager.GetDataTypeAndModID(modInfo);
        LoadAllQuestInfo(dataType, modID, modInfo.GetModPaths(mName));
    }

    /// <summary>
    /// Clears the path list from modInfo.GetModPaths(mName) and fills it with the directory names
    /// under QuestInfo/ for the mod, so the count is the number of quest directories.
    /// LoadModGameData passes a list from the same GetModPaths(mName) call to LoadAllQuestInfo.
    /// </summary>
    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        (var dataType, var modID) = Custom.Distribution.ModManager.GetDataTypeAndModID(modInfo);
        var pathList = modInfo.GetModPaths(mName);
        pathList.Clear();
        Singleton<DataManager>.Instance.GetAllDirName(ref pathList, QuestInfoDir, dataType, -1, modID);
        return pathList.Count;
    }

    /// <summary>
    /// Drops mod-owned definitions from memory. Base-game quests (ModID 0) are never removed. modID
    /// 0 removes every mod quest, while a nonzero modID removes only that mod's quests: with quests
    /// of ModID 0, 7 and 9, modID 7 removes one of them and modID 0 removes two. User progress and
    /// the trigger indexes are left untouched.
    /// </summary>
    private void UnloadModGameData(ulong modID)
    {
        using (ListPool<string>.Block(out var invalidDataList))
        {
            foreach (var kv in mQuestInfoMap)
            {
                var questInfo = kv.Value;
                if (questInfo.ModID > 0 && (modID == 0 || modID == questInfo.ModID))
                {
                    invalidDataList.Add(questInfo.ID);
                }
            }

            for (var i = 0; i < invalidDataList.Count; i++)
            {
                var id = invalidDataList[i];
                mQuestInfoMap.Remove(id);
            }
        }
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// On a new game, starts the workshop quest at stage 0 through the normal queued path, so its
    /// messages and rewards run.
    /// </summary>
    private void NewGameStepTwo()
    {
        SetQuestStage("build_workshop", 0);
    }

    /// <summary>
    /// Adds each stage of one quest to the index for its trigger type. Obsolete stages are skipped,
    /// so they can never be triggered, and so is any stage missing the ID its type needs. Stage IDs
    /// are appended, so calling this twice without clearing lists each stage twice.
    /// </summary>
    private void CacheQuestTriggerData(QuestInfo questInfo)
    {
        if (questInfo.QuestStageMap != null)
        {
            foreach (var kv1 in questInfo.QuestStageMap)
            {
                var stageInfo = kv1.Value;
                if (stageInfo.Obsolete)
                {
                    continue;
                }

                switch (stageInfo.TriggerType)
                {
                    case QuestTriggerType.Entity:
                        if (!string.IsNullOrEmpty(stageInfo.TriggerEntityID))
                        {
                            if (!EntityQuestMap.TryGetValue(stageInfo.TriggerEntityID, out var dict))
                            {
                                dict = new Dictionary<string, List<int>>();
                                EntityQuestMap[stageInfo.TriggerEntityID] = dict;
                            }

                            if (!dict.TryGetValue(questInfo.ID, out var stageList))
                            {
                                stageList = new List<int>();
                                dict[questInfo.ID] = stageList;
                            }

                            stageList.Add(stageInfo.ID);
                        }
                        break;
                    case QuestTriggerType.Region:
                        if (!string.IsNullOrEmpty(stageInfo.TriggerMapID) && !string.IsNullOrEmpty(stageInfo.TriggerRegionID))
                        {
                            var key = (stageInfo.TriggerMapID, stageInfo.TriggerRegionID);
                            if (!PositionQuestMap.TryGetValue(key, out var dict))
                            {
                                dict = new Dictionary<string, List<int>>();
                                PositionQuestMap[key] = dict;
                            }

                            if (!dict.TryGetValue(questInfo.ID, out var stageList))
                            {
                                stageList = new List<int>();
                                dict[questInfo.ID] = stageList;
                            }

                            stageList.Add(stageInfo.ID);
                        }
                        break;
                    case QuestTriggerType.Map:
                        if (!string.IsNullOrEmpty(stageInfo.TriggerMapID))
                        {
                            if (!MapQuestMap.TryGetValue(stageInfo.TriggerMapID, out var dict))
                            {
                                dict = new Dictionary<string, List<int>>();
                                MapQuestMap[stageInfo.TriggerMapID] = dict;
                            }

                            if (!dict.TryGetValue(questInfo.ID, out var stageList))
                            {
                                stageList = new List<int>();
                                dict[questInfo.ID] = stageList;
                            }

                            stageList.Add(stageInfo.ID);
                        }
                        break;
                    case QuestTriggerType.Battle:
                        if (!string.IsNullOrEmpty(stageInfo.TriggerBattleID))
                        {
                            if (!BattleQuestMap.TryGetValue((questInfo.ModID, stageInfo.TriggerBattleID), out var dict))
                            {
                                dict = new Dictionary<string, List<int>>();
                                BattleQuestMap[(questInfo.ModID, stageInfo.TriggerBattleID)] = dict;
                            }

                            if (!dict.TryGetValue(questInfo.ID, out var stageList))
                            {
                                stageList = new List<int>();
                                dict[questInfo.ID] = stageList;
                            }

                            stageList.Add(stageInfo.ID);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Starts at most one stage after a battle. Quests are checked in dictionary order; a quest is
    /// skipped if its definition is missing, its prerequisite quest is not over, or it is already
    /// over. A stage qualifies when its PreStage equals the quest's current stage, it is not an
    /// already-triggered TriggerOnly stage, its required battle result matches, and its condition
    /// passes. The first stage that qualifies is queued through SetQuestStage, and the method
    /// returns.
    /// </summary>
    public void TriggerQuestAfterBattle(ulong modId, string battleID, BattleResult result)
    {
        if (!BattleQuestMap.TryGetValue((modId, battleID), out var questMap))
        {
            return;
        }

        foreach (var kv in questMap)
        {
            var questID = kv.Key;
            var questInfo = GetQuestInfo(kv.Key);
            if (questInfo == null)
            {
                continue;
            }

            if (!string.IsNullOrEmpty(questInfo.PreQuest))
            {
                var prequest = GetQuestData(questInfo.PreQuest);
                if (prequest == null || !prequest.IsOver) continue;
            }

            var questData = GetQuestData(kv.Key);
            // A quest with no data gets preStage -1, so only stages whose PreStage is -1 can start
            // a new quest.
            var preStage = -1;
            if (questData != null)
            {
                if (questData.IsOver) continue;
                preStage = questData.Stage;
            }

            var stageIDList = kv.Value;
            foreach (var stageID in stageIDList)
            {
                var stage = questInfo.GetStage(stageID);
                if (stage == null || stage.PreStage != preStage)
                {
                    continue;
                }

                // A TriggerOnly stage is skipped once the quest data reports it as triggered,
                // which stops it from firing again on every match.
                if (stage.TriggerOnly && questData != null && questData.IsStageTriggered(stageID))
                {
                    continue;
                }

                if (stage.RequiredBattleResult != result)
                {
                    continue;
                }

                var condition = true;
                if (!string.IsNullOrEmpty(stage.ConditionTrigger))
                {
                    // The context comes from the ContextModel pool and is recycled right after the
                    // check; the party leader is passed as the triggering player.
                    var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                    context.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
                    condition = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(stage.ConditionTrigger, false, context);
                    SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                }

                if (condition)
                {
                    SetQuestStage(questInfo.ID, stageID);
                    return;
                }
            }
        }
    }

    // Return whether to trigger quest process.
    public bool TriggerQuestInMap(string mapID)
    {
        // Same filtering as TriggerQuestAfterBattle, without the battle-result test; the result is
        // true only when a stage was queued.
        if (!MapQuestMap.TryGetValue(mapID, out var questMap))
        {
            return false;
        }

        foreach (var kv in questMap)
        {
            var questID = kv.Key;
            var questInfo = GetQuestInfo(kv.Key);
            if (questInfo == null)
            {
                continue;
            }

            if (!string.IsNullOrEmpty(questInfo.PreQuest))
            {
                var prequest = GetQuestData(questInfo.PreQuest);
                if (prequest == null || !prequest.IsOver) continue;
            }

            var questData = GetQuestData(kv.Key);
            var preStage = -1;
            if (questData != null)
            {
                if (questData.IsOver) continue;
                preStage = questData.Stage;
            }

            var stageIDList = kv.Value;
            foreach (var stageID in stageIDList)
            {
                var stage = questInfo.GetStage(stageID);
                if (stage == null || stage.PreStage != preStage)
                {
                    continue;
                }

                if (stage.TriggerOnly && questData != null && questData.IsStageTriggered(stageID))
                {
                    continue;
                }

                var condition = true;
                if (!string.IsNullOrEmpty(stage.ConditionTrigger))
                {
                    var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                    context.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
                    condition = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(stage.ConditionTrigger, false, context);
                    SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                }

                // SetQuestStage's own result is ignored, so true means a qualifying stage was
                // found and passed to it.
                if (condition)
                {
                    SetQuestStage(questInfo.ID, stageID);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same selection as TriggerQuestInMap, but the lookup needs both the map ID and the region ID
    /// to match a Region-triggered stage.
    /// </summary>
    public void TriggerQuestInPosition(string mapID, string regionID)
    {
        var key = (mapID, regionID);
        if (!PositionQuestMap.TryGetValue(key, out var questMap))
        {
            return;
        }

        foreach (var kv in questMap)
        {
            var questID = kv.Key;
            var questInfo = GetQuestInfo(kv.Key);
            if (questInfo == null)
            {
                continue;
            }

            if (!string.IsNullOrEmpty(questInfo.PreQuest))
            {
                var prequest = GetQuestData(questInfo.PreQuest);
                if (prequest == null || !prequest.IsOver)
                {
                    continue;
                }
            }

            var questData = GetQuestData(kv.Key);
            var preStageID = -1;
            if (questData != null)
            {
                if (questData.IsOver) continue;
                preStageID = questData.Stage;
            }

            var stageIDList = kv.Value;
            foreach (var stageID in stageIDList)
            {
                var stage = questInfo.GetStage(stageID);
                if (stage == null || stage.PreStage != preStageID)
                {
                    continue;
                }

                if (stage.TriggerOnly && questData != null && questData.IsStageTriggered(stageID))
                {
                    continue;
                }

                var condition = true;
                if (!string.IsNullOrEmpty(stage.ConditionTrigger))
                {
                    var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                    context.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
                    condition = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(stage.ConditionTrigger, false, context);
                    SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                }

                if (condition)
                {
                    SetQuestStage(questInfo.ID, stageID);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Appends (quest ID, stage ID) for every stage of this entity that could start now. It uses
    /// the same prerequisite, PreStage and TriggerOnly filters as the trigger methods but checks no
    /// ConditionTrigger. It does not clear result, and one quest can add several stages.
    /// </summary>
    public void GetEntityQuestList(string entityID, List<KeyValuePair<string, int>> result)
    {
        if (EntityQuestMap.TryGetValue(entityID, out var questMap))
        {
            foreach (var kv in questMap)
            {
                var questInfo = GetQuestInfo(kv.Key);
                if (questInfo == null)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(questInfo.PreQuest))
                {
                    var prequest = GetQuestData(questInfo.PreQuest);
                    if (prequest == null || !prequest.IsOver)
                    {
                        continue;
                    }
                }

                var questData = GetQuestData(kv.Key);
                var preStage = -1;
                if (questData != null)
                {
                    if (questData.IsOver) continue;
                    preStage = questData.Stage;
                }

                var stageIDList = kv.Value;
                foreach (var stageID in stageIDList)
                {
                    var stage = questInfo.GetStage(stageID);
                    if (stage == null || stage.PreStage != preStage)
                    {
                        continue;
                    }

                    if (stage.TriggerOnly && questData != null && questData.IsStageTriggered(stageID))
                    {
                        continue;
                    }

                    result.Add(new KeyValuePair<string, int>(kv.Key, stageID));
                }
            }
        }
    }

    /// <summary>
    /// Looks for a talk line for the entity in the current stage of each accepted, unfinished
    /// quest. The first quest in AcceptedQuestList order whose stage maps this entity wins, and the
    /// text is resolved through the quest's stage text.
    /// </summary>
    public bool TryGetEntityQuestTalkMsg(string entityID, out string msg)
    {
        msg = null;

        if (string.IsNullOrEmpty(entityID))
        {
            return false;
        }

        foreach (var questID in mUserData.AcceptedQuestList)
        {
            var questInfo = GetQuestInfo(questID);
            if (questInfo == null)
            {
                continue;
            }

            var data = GetQuestData(questID);
            if (data == null || data.IsOver)
            {
                continue;
            }

            var stageInfo = questInfo.GetStage(data.Stage);
            if (stageInfo?.EntityTalkMsgMap == null)
            {
                continue;
            }

            if (stageInfo.EntityTalkMsgMap.TryGetValue(entityID, out var textID))
            {
                msg = questInfo.GetStageText(data.Stage, textID);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A loose test: true when some defined, unfinished quest has any stage indexed for this
    /// entity. Prerequisites, the current stage and conditions are not checked. The Count test
    /// matters because reloading empties these lists without removing them.
    /// </summary>
    public bool HasQuest(string entityID)
    {
        var hasQuest = false;

        if (!string.IsNullOrEmpty(entityID) && EntityQuestMap.TryGetValue(entityID, out var questMap))
        {
            foreach (var kv in questMap)
            {
                var questInfo = GetQuestInfo(kv.Key);
                if (questInfo == null)
                {
                    continue;
                }

                var questData = GetQuestData(kv.Key);
                if (questData != null && questData.IsOver) continue;
                if (kv.Value.Count > 0)
                {
                    hasQuest = true;
                    break;
                }
            }
        }

        return hasQuest;
    }

    /// <summary>
    /// Like GetEntityQuestList, except it stops at the first qualifying stage and checks
    /// ConditionTrigger with both the entity's data and the leader in the context. It does not look
    /// at IsStageTriggered.
    /// </summary>
    public bool HasShownQuest(string entityID)
    {
        if (EntityQuestMap.TryGetValue(entityID, out var questMap))
        {
            foreach (var kv in questMap)
            {
                var questInfo = GetQuestInfo(kv.Key);
                if (questInfo == null)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(questInfo.PreQuest))
                {
                    var prequest = GetQuestData(questInfo.PreQuest);
                    if (prequest == null || !prequest.IsOver)
                    {
                        continue;
                    }
                }

                var questData = GetQuestData(kv.Key);
                var preStage = -1;
                if (questData != null)
                {
                    if (questData.IsOver) continue;
                    preStage = questData.Stage;
                }

                var stageIDList = kv.Value;
                foreach (var stageID in stageIDList)
                {
                    var stage = questInfo.GetStage(stageID);
                    if (stage == null || stage.PreStage != preStage)
                    {
                        continue;
                    }

                    var condition = true;
                    if (!string.IsNullOrEmpty(stage.ConditionTrigger))
                    {
                        var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                        context.SetObjectArg(ContextArgType.TriggerMapEntity, entityData);
                        context.SetIntArg(ContextArgType.TriggerPlayer, SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID);
                        condition = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(stage.ConditionTrigger, false, context);
                        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                    }

                    if (condition)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The null guard is needed because Dictionary lookups throw on a null key, and callers pass
    /// values such as PreQuest directly.
    /// </summary>
    public QuestInfo GetQuestInfo(string questID)
    {
        if (questID == null)
        {
            return null;
        }

        mQuestInfoMap.TryGetValue(questID, out var result);
        return result;
    }

    /// <summary>
    /// Reads "QuestInfo/{id}/{id}" for the given data type and mod. The result is kept only if the
    /// stored ModID equals the requested modID, so a file that names another mod is dropped. A kept
    /// quest gets its language data attached and replaces any entry with the same ID.
    /// </summary>
    public void LoadQuestInfo(string questID, DataType dataType, ulong modID)
    {
        if (string.IsNullOrEmpty(questID))
        {
            return;
        }

        var path = string.Format(QuestInfoPath, questID, questID);
        var data = Singleton<DataManager>.Instance.Load<QuestInfo>(path, dataType, null, modID);

        if (data != null && data.ModID == modID)
        {
            var languageData = Singleton<LocalizationManager>.Instance.LoadLanguageData(mLanguageType, questID, dataType, modID);
            data.SetLanguageData(languageData);
            mQuestInfoMap[questID] = data;
        }
    }

    /// <summary>
    /// Deletes the quest's directory under the data type of the mod that owns it, then removes the
    /// definition from memory. An ID not in the map deletes nothing on disk.
    /// </summary>
    public void RemoveQuestInfo(string questID)
    {
        if (mQuestInfoMap.TryGetValue(questID, out var info))
        {
            DataType dataType = Custom.Distribution.ModManager.GetDataTypeByModID(info.ModID);
            Singleton<DataManager>.Instance.DeleteDir(QuestInfoDir + questID, dataType, null, info.ModID);
        }

        mQuestInfoMap.Remove(questID);
    }

    /// <summary>
    /// Saves one definition and its text. MainQuest is recalculated on every save: it is true only
    /// for a base-game quest whose Catalog equals the literal below. Empty text entries are removed
    /// from each child map before the language data is written.
    /// </summary>
    public void SaveQuestInfo(string questID)
    {
        var info = GetQuestInfo(questID);
        if (info == null) return;

        // 主线任务
        if(info.ModID == 0 && info.Catalog == "主线")
        {
            info.MainQuest = true;
        }
        else
        {
            info.MainQuest = false;
        }

        var languageData = info.GetLanguageData();

        DataType dataType = Custom.Distribution.ModManager.GetDataTypeByModID(info.ModID);
        var path = Singleton<LocalizationManager>.Instance.Format(QuestInfoPath, questID, questID);
        Singleton<DataManager>.Instance.Save(path, info, dataType, null, info.ModID);

        foreach (var kv1 in languageData.ChildMap)
        {
            var dict = kv1.Value.Map;
            // Empty keys are collected first and removed afterwards, because removing from a
            // dictionary while enumerating it throws.
            using (ListPool<string>.Block(out var list))
            {
                foreach (var kv2 in dict)
                {
                    if (kv2.Value == null || kv2.Value.Length == 0)
                    {
                        list.Add(kv2.Key);
                    }
                }
                foreach (var k in list)
                {
                    dict.Remove(k);
                }
            }
        }
        Singleton<LocalizationManager>.Instance.SaveLanguageData(mLanguageType, questID, languageData, info.ModID);
    }

    /// <summary>
    /// Saves only the definitions owned by modID, with 0 selecting base-game quests. SaveQuestInfo
    /// leaves mQuestInfoMap unchanged, so enumerating it here is allowed.
    /// </summary>
    public void SaveAllQuestInfo(ulong modID)
    {
        foreach (var kv in mQuestInfoMap)
        {
            if (kv.Value.ModID == modID)
            {
                SaveQuestInfo(kv.Key);
            }
        }
    }

    /// <summary>
    /// Returns the live map, so callers that change it change the model's definitions.
    /// </summary>
    public Dictionary<string, QuestInfo> GetAllQuestInfoMap()
    {
        return mQuestInfoMap;
    }

    /// <summary>
    /// When no paths are given, the directory names under QuestInfo/ are listed. Each name is used
    /// as a quest ID, because LoadQuestInfo builds the file path from it.
    /// </summary>
    public void LoadAllQuestInfo(DataType dataType, ulong modID, List<string> pathList)
    {
        if (pathList == null)
        {
            pathList = new List<string>();
            Singleton<DataManager>.Instance.GetAllDirName(ref pathList, QuestInfoDir, dataType, -1, modID);
        }

        foreach (var path in pathList)
        {
            LoadQuestInfo(path, dataType, modID);
        }
    }

    /// <summary>
    /// Replaces the whole definition map with the packed game data and attaches each quest's text
    /// from TextMap, stamped with mLanguageType. If the pack fails to load, an error is logged and
    /// the previous map is kept.
    /// </summary>
    private void LoadAllInfoFromApplicationPath()
    {
        var data = Singleton<DataManager>.Instance.Load<BuildPackData<QuestInfo>>("QuestInfo/QuestInfo", DataType.Game);
        if (data == null)
        {
            mLogService.LogError(mName + "读取游戏数据失败。");
            return;
        }

        mQuestInfoMap = data.DataMap;
        foreach (var kv in mQuestInfoMap)
        {
            if (data.TextMap.TryGetValue(kv.Key, out var langData))
            {
                langData.Type = mLanguageType;
                kv.Value.SetLanguageData(langData);
            }
        }

        data.TextMap = null; // 释放内存。
    }

    /// <summary>
    /// Returns null when the quest has no progress yet; mUserData must be loaded.
    /// </summary>
    public QuestData GetQuestData(string questID)
    {
        mUserData.QuestDataMap.TryGetValue(questID, out var result);
        return result;
    }

    /// <summary>
    /// False for an unknown quest; true only while its data exists and is not over. IsQuestOver
    /// below is the opposite test, and it is also false for an unknown quest.
    /// </summary>
    public bool IsQuestProcessing(string questID)
    {
        return mUserData.QuestDataMap.TryGetValue(questID, out var data) && !data.IsOver;
    }

    public bool IsQuestOver(string questID)
    {
        return mUserData.QuestDataMap.TryGetValue(questID, out var data) && data.IsOver;
    }

    /// <summary>
    /// Applies a stage at once, bypassing the queue, so no messages, rewards, triggers or NextStage
    /// run. Quest data is created even if the stage is not defined; in that case only a Remove
    /// trace update is sent. For a defined non-end stage, the trace update is Add if the quest was
    /// not accepted yet and Refresh if it was. An EndStage marks the quest over and un-accepts it.
    /// </summary>
    public bool SetQuestStageWithoutMessage(string questID, int stage)
    {
        if (stage <= -1) return false;

        var questInfo = GetQuestInfo(questID);
        if (questInfo == null) return false;

        if (!mUserData.QuestDataMap.TryGetValue(questID, out var info))
        {
            info = new QuestData { ID = questID };
            mUserData.QuestDataMap[questID] = info;
        }

        // Remove is the default that is used when the stage is not defined.
        var questTraceUpdateType = PanelTraceLog.UpdateType.Remove;

        var stageInfo = questInfo.GetStage(stage);
        if (stageInfo != null)
        {
            // A TriggerOnly stage is recorded as triggered and leaves the current Stage unchanged,
            // so PreStage matching still uses the previous stage.
            if (!stageInfo.TriggerOnly)
            {
                info.Stage = stage;
            }
            else
            {
                info.SetTriggeredStage(stage);
            }

            if (!stageInfo.EndStage)
            {
                if (!mUserData.AcceptedQuestList.Contains(questInfo.ID))
                {
                    questTraceUpdateType = PanelTraceLog.UpdateType.Add;
                    mUserData.AcceptedQuestList.Add(questInfo.ID);
                }
                else
                {
                    questTraceUpdateType = PanelTraceLog.UpdateType.Refresh;
                }
            }
            else
            {
                questTraceUpdateType = PanelTraceLog.UpdateType.Remove;
                info.IsOver = true;
                mUserData.AcceptedQuestList.Remove(questInfo.ID);
            }

            info.ResetTriggeredStages(stageInfo.ResetStages);

            // 任务状态变更时 检查实体任务状态
            EventDispatcher.Broadcast("Map.UpdateEntityList", false);
        }

        //add tracelog
        EventDispatcher.Broadcast("TraceLog.UpdateQuestTrace", questTraceUpdateType, info);

        // The repeat reset comes after the trace broadcast, so the broadcast still sees the
        // finished state.
        if (info.IsOver && questInfo.RepeatQuest)
        {
            info.Reset();
        }

        return true;
    }

    /// <summary>
    /// Validates the stage, makes sure quest data exists, and queues the change. Processing starts
    /// only when the queue was empty. For example, OnStageFinish queues NextStage while its own
    /// entry is still at the head, so the count is 2 and nothing recurses; after its Dequeue the
    /// count is 1 and ProcessQuestQueue runs the new stage. A stage of -1 or below, such as an
    /// unset NextStage, returns false and queues nothing.
    /// </summary>
    public bool SetQuestStage(string questID, int stage)
    {
        if (stage <= -1) return false;

        var questInfo = GetQuestInfo(questID);
        if (questInfo == null) return false;

        var questStage = questInfo.GetStage(stage);
        if (questStage == null) return false;

        if (!mUserData.QuestDataMap.ContainsKey(questID))
        {
            var data = new QuestData
            {
                ID = questID,
            };
            mUserData.QuestDataMap[questID] = data;
        }

        QuestQueue.Enqueue(new KeyValuePair<string, int>(questID, stage));
        if (QuestQueue.Count == 1) ProcessQuestQueue();

        return true;
    }

    /// <summary>
    /// Shows the head stage's messages. Messages whose Condition fails are dropped. SetIndex stores
    /// each message's position in stage.MessageList, the list OnDisplayMessage indexes into. For
    /// example, with messages 0, 1 and 2 where 1 fails, the shown messages keep indices 0 and 2.
    /// </summary>
    private void ProcessQuestQueue()
    {
        var questInfo = GetQuestInfo(QuestQueue.Peek().Key);
        var stageIndex = QuestQueue.Peek().Value;

        var stage = questInfo.GetStage(stageIndex);
        using (ListPool<QuestMessage>.Block(out var messageList))
        {
            if (stage.MessageList != null)
            {
                for (var index = 0; index < stage.MessageList.Count; index++)
                {
                    var message = stage.MessageList[index];
                    if (!string.IsNullOrEmpty(message.Condition))
                    {
                        var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                        var condition = SingletonMonoBehaviour<TriggerModel>.Instance.CheckCondition(message.Condition, false, context);
                        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                        if (!condition)
                        {
                            continue;
                        }
                    }

                    message.SetIndex(index);
                    messageList.Add(message);
                }
            }

            // If no message survives, the stage finishes immediately in this call, including the
            // dequeue and any further queued stages.
            if (messageList.Count == 0)
            {
                OnStageFinish();
                return;
            }

            var data = PanelQuestMessage.GetQuestMessageData(QuestMessageType.Quest);
            data.OnDisplayMessage = OnDisplayMessage;
            data.OnFinish = OnStageFinish;

            // Each option queues the stage named by its LinkStage when clicked. The lambda
            // captures questInfo and the current option item.
            if (stage.Options != null)
            {
                foreach (var item in stage.Options)
                {
                    var option = new QuestMessageOption();
                    option.Text = questInfo.GetStageText(stageIndex, item.TextID);
                    option.ConditionTriggerId = item.Condition;

                    option.OnClick = () => { SetQuestStage(questInfo.ID, item.LinkStage); };

                    data.Options.Add(option);
                }
            }

            foreach (var message in messageList)
            {
                var text = questInfo.GetStageText(stageIndex, message.TextID);
                data.AddMessage(message, text);
            }

            // Control passes to the message panel; the chain continues only when it calls
            // OnFinish, so the head stays queued until then.
            SingletonMonoBehaviour<RecordModel>.Instance.ShowQuestMessage(data);
        }
    }

    /// <summary>
    /// Runs the TriggerID of the message at the given index in the head stage's full MessageList,
    /// using a pooled context.
    /// </summary>
    private void OnDisplayMessage(int index)
    {
        var questInfo = GetQuestInfo(QuestQueue.Peek().Key);
        var stageIndex = QuestQueue.Peek().Value;
        var stage = questInfo.GetStage(stageIndex);
        var message = stage.MessageList[index];
        if (!string.IsNullOrEmpty(message.TriggerID))
        {
            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(message.TriggerID, false, context, false);
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
        }
    }

    /// <summary>
    /// Completes the head stage. It records the stage, updates the accepted list as
    /// SetQuestStageWithoutMessage does, and resets triggered stages. It then grants prestige,
    /// potential, items, favor and alliance changes, unlocks any achievement, and runs the quest
    /// event and the stage's EndTrigger. Finally it queues NextStage, sends the update broadcasts,
    /// resets a finished repeatable quest, dequeues, and continues with the next queued stage.
    /// </summary>
    private void OnStageFinish()
    {
        var questInfo = GetQuestInfo(QuestQueue.Peek().Key);
        var stageIndex = QuestQueue.Peek().Value;
        var stageInfo = questInfo.GetStage(stageIndex);

        var questData = GetQuestData(questInfo.ID);

        var questTraceUpdateType = PanelTraceLog.UpdateType.Remove;

        if (stageInfo != null)
        {
            if (!stageInfo.TriggerOnly)
            {
                questData.Stage = stageIndex;
            }
            else
            {
                questData.SetTriggeredStage(stageIndex);
            }

            if (!stageInfo.EndStage)
            {
                if (!mUserData.AcceptedQuestList.Contains(questInfo.ID))
                {
                    questTraceUpdateType = PanelTraceLog.UpdateType.Add;
                    mUserData.AcceptedQuestList.Add(questInfo.ID);
                }
                else
                {
                    questTraceUpdateType = PanelTraceLog.UpdateType.Refresh;
                }
            }
            else
            {
                questTraceUpdateType = PanelTraceLog.UpdateType.Remove;
                questData.IsOver = true;
                mUserData.AcceptedQuestList.Remove(questInfo.ID);
            }

            questData.ResetTriggeredStages(stageInfo.ResetStages);

            // 奖励
            if (stageInfo.GainPrestige > 0)
            {
                SingletonMonoBehaviour<SchoolModel>.Instance.ChangePrestige(stageInfo.GainPrestige);
            }
            // Potential goes to each dispatched character in the map model, followed by one
            // summary message.
            if (stageInfo.GainPotential > 0)
            {
                for (int i = 0; i < SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList.Count; i++)
                {
                    var chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList[i]);
                    chr.AddPotential(stageInfo.GainPotential);
                }
                SingletonMonoBehaviour<RecordModel>.Instance.ShowTravePotentialGainMsg(stageInfo.GainPotential);
            }
            if (stageInfo.RewardItemMap != null)
            {
                foreach (var kv in stageInfo.RewardItemMap)
                {
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(kv.Key, out var itemInfo))
                    {
                        // Equipment is added one unit per AddItem call with a count of 1, while
                        // other items are added in one call. For example, an equipment reward of 3
                        // makes three calls; a material reward of 3 makes one call for 3.
                        if (itemInfo.Type == (int)ItemType.Equipment)
                        {
                            for (int i = 0; i < kv.Value; i++)
                            {
                                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, kv.Key, 1, 1);
                            }
                        }
                        else
                        {
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack, kv.Key, kv.Value);
                        }
                    }
                }
            }

            if (stageInfo.FavorMap != null)
            {
                foreach (var kv in stageInfo.FavorMap)
                {
                    var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(kv.Key);
                    if (entityInfo != null && entityInfo is CharacterEntity chrEntity)
                    {
                        chrEntity.ChangeImpressionOfLeader(kv.Value);
                    }
                }
            }

            if (stageInfo.AllianceRelations != null)
            {
                foreach (var kv in stageInfo.AllianceRelations)
                {
                    // A positive value uses Increase mode. Zero or a negative value uses Decrease
                    // mode, and the raw value is passed unchanged.
                    if (kv.Value > 0)
                    {
                        SingletonMonoBehaviour<SchoolModel>.Instance.ChangeAllianceRelationValue(kv.Key, kv.Value, ValueAlterMode.Increase, MsgShowType.Record, true);
                    }
                    else
                    {
                        SingletonMonoBehaviour<SchoolModel>.Instance.ChangeAllianceRelationValue(kv.Key, kv.Value, ValueAlterMode.Decrease, MsgShowType.Record, true);
                    }
                }
            }

            // 解锁成就
            if (!string.IsNullOrEmpty(stageInfo.AchievementID))
            {
                var channel = Custom.Distribution.DistributionManager.Instance.Channel;
                // The achievement is unlocked only when the distribution channel exists and has
                // finished initializing.
                if (channel != null && channel.InitOK)
                {
                    channel.UnlockAchievement(stageInfo.AchievementID, true);
                }
            }

            // 执行触发器。
            var context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
            // The context carries the quest ID and stage for QuestEvent listeners. The same
            // context is cleared and reused for EndTrigger and is recycled once, afterwards.
            context.SetObjectArg(ContextArgType.TriggerQuest, questInfo.ID);
            context.SetIntArg(ContextArgType.TriggerQuestStage, stageIndex);
            SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(CustomFunctionType.QuestEvent, context);
            if (!string.IsNullOrEmpty(stageInfo.EndTrigger))
            {
                context.ClearCache();

                var trigger = SingletonMonoBehaviour<TriggerModel>.Instance.GetTrigger(stageInfo.EndTrigger);
                SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(trigger, context);
            }
            SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);

            // Queues NextStage while this entry is still at the head, so it runs after the Dequeue
            // below rather than recursively.
            SetQuestStage(questInfo.ID, stageInfo.NextStage);

            // 任务状态变更时 检查实体任务状态
            EventDispatcher.Broadcast("Map.UpdateEntityList", false);
        }
        else
        {
            questTraceUpdateType = PanelTraceLog.UpdateType.Remove;
        }

        EventDispatcher.Broadcast("TraceLog.UpdateQuestTrace", questTraceUpdateType, questData);

        // Reset after the broadcast, so trace listeners see the quest as over before a repeatable
        // quest is cleared.
        if (questData.IsOver && questInfo.RepeatQuest)
        {
            questData.Reset();
        }

        // The dequeue must come after every Peek in this chain; the next queued stage, such as the
        // NextStage queued above, then starts.
        QuestQueue.Dequeue();
        if (QuestQueue.Count > 0) ProcessQuestQueue();
    }

    /// <summary>
    /// Removes the quest's progress and sends a trace removal. AcceptedQuestList is not changed;
    /// the lookups over that list skip IDs that have no data.
    /// </summary>
    public void RemoveQuest(string questID)
    {
        if (mUserData.QuestDataMap.TryGetValue(questID, out var info))
        {
            EventDispatcher.Broadcast("TraceLog.UpdateQuestTrace", PanelTraceLog.UpdateType.Remove, info);
            mUserData.QuestDataMap.Remove(questID);
        }
    }

    // Map location ID -> Map region ID -> Quest ID
    public void GetQuestMapInLocation(string locationID, Dictionary<string, List<string>> questMap)
    {
        // For each accepted quest, it uses the current stage's region if the stage is in this
        // location. Otherwise it uses the region of the stage's entity, when that entity is in
        // this location. Extra trace entities and positions are then added, without listing the
        // quest twice in one region. New lists come from ListPool, and existing entries in
        // questMap are appended to.
        foreach (var questID in mUserData.AcceptedQuestList)
        {
            var data = GetQuestData(questID);
            var info = GetQuestInfo(questID);
            if (info != null && data != null)
            {
                var stage = info.GetStage(data.Stage);
                if (stage == null)
                {
                    continue;
                }

                if (stage.LocationID == locationID)
                {
                    if (!questMap.TryGetValue(stage.RegionID, out var list))
                    {
                        list = ListPool<string>.Get();
                        questMap[stage.RegionID] = list;
                    }
                    list.Add(questID);
                }
                else
                {
                    var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(stage.EntityID);
                    if (entityInfo != null && entityInfo.LocationID == locationID)
                    {
                        if (!questMap.TryGetValue(entityInfo.RegionID, out var list))
                        {
                            list = ListPool<string>.Get();
                            questMap[entityInfo.RegionID] = list;
                        }
                        list.Add(questID);
                    }
                }

                // 额外追踪点位
                if (data.ExtraTraceEntityIDList != null)
                {
                    foreach (var entityID in data.ExtraTraceEntityIDList)
                    {
                        var entityInfo = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
                        if (entityInfo != null && entityInfo.LocationID == locationID)
                        {
                            if (!questMap.TryGetValue(entityInfo.RegionID, out var list))
                            {
                                list = ListPool<string>.Get();
                                questMap[entityInfo.RegionID] = list;
                            }

                            if (!list.Contains(questID))
                            {
                                list.Add(questID);
                            }
                        }
                    }
                }

                // 额外追踪位置
                if (data.ExtraTracePosList != null)
                {
                    foreach (var region in data.ExtraTracePosList)
                    {
                        // A trace position is matched by comparing its MapID with the location ID.
                        if (region.MapID == locationID)
                        {
                            if (!questMap.TryGetValue(region.RegionID, out var list))
                            {
                                list = ListPool<string>.Get();
                                questMap[region.RegionID] = list;
                            }

                            if (!list.Contains(questID))
                            {
                                list.Add(questID);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves the definitions owned by modID.
    /// </summary>
    public void SaveInfo(ulong modID)
    {
        SaveAllQuestInfo(modID);
    }

    /// <summary>
    /// Returns null if the ID is taken. A new quest starts with an empty stage map and a Name text
    /// built from the literal prefix plus the ID. It exists only in memory until SaveQuestInfo
    /// writes it.
    /// </summary>
    public QuestInfo CreateQuestInfo(string questID, ulong modID)
    {
        if (!mQuestInfoMap.ContainsKey(questID))
        {
            var info = new QuestInfo()
            {
                ID = questID,
                ModID = modID,
                QuestStageMap = new Dictionary<int, QuestStage>(),
            };

            var textData = new LanguageData
            {
                ID = questID,
                Type = mLanguageType,
                ChildMap = new Dictionary<string, LanguageData>(),
                Map = new Dictionary<string, string>(),
            };
            textData.SetText("Name", "任务名称" + questID);

            info.SetLanguageData(textData);
            mQuestInfoMap.Add(info.ID, info);

            return info;
        }

        return null;
    }

    /// <summary>
    /// Copies a definition and its language data under newID and assigns it to modID. It returns
    /// null without changes if newID is already used.
    /// </summary>
    public QuestInfo CloneQuestInfo(QuestInfo orginInfo, string newID, ulong modID)
    {
        if (!mQuestInfoMap.ContainsKey(newID))
        {
            var info = orginInfo.CloneObject(false);
            info.ID = newID;
            info.ModID = modID;
            mQuestInfoMap.Add(info.ID, info);

            var textData = orginInfo.GetLanguageData().CloneObject(true);
            textData.ID = newID;
            info.SetLanguageData(textData);

            return info;
        }

        return null;
    }

    /// <summary>
    /// Renames a definition. A null target deletes the source from disk and memory. When the target
    /// ID is free, the same object is renamed, trigger references are rewritten, and it is saved
    /// under the new path. RemoveQuestInfo(srcID) runs last: the old key still points to the
    /// object, whose ModID selects the data type of the old directory to delete. An existing target
    /// leaves everything unchanged and returns false.
    /// </summary>
    public bool SetQuestID(string srcID, string targetID, ulong modID)
    {
        if (targetID == null)
        {
            RemoveQuestInfo(srcID);
            return true;
        }

        var target = GetQuestInfo(targetID);
        if (target == null)
        {
            var oldInfo = GetQuestInfo(srcID);
            oldInfo.ID = targetID;
            var oldData = oldInfo.GetLanguageData();
            oldData.ID = targetID;

            SingletonMonoBehaviour<TriggerModel>.Instance.ReplaceTriggerProperty("Quest", srcID, targetID, oldInfo.ModID);

            mQuestInfoMap.Add(targetID, oldInfo);
            SaveQuestInfo(targetID);
            RemoveQuestInfo(srcID);

            return true;
        }

        Debug.Log("任务[" + targetID + "]已存在");
        return false;
    }
}
