/*
 * Keeps the save-file state for each classroom building and drives it from game events. InitModel
 * registers this model with BuildingModel under the ClassRoom building type and subscribes to the
 * per-update and per-quarter events. LoadUserData and AfterLoadUserData must run before the event
 * handlers and lookups, because they read mUserData.ClassRoomDataMap. GameUpdate advances writing
 * and reading in each classroom, and UpdateQuarter now and then posts a line about what a reading
 * character studies. The Populate methods filter martial skills into candidates for recording or
 * summarizing, and the manual scheduling methods pass those candidates to a selection panel whose
 * callback creates a WriteSchedule.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClassRoomModel : ModelBase<ClassRoomModel>, IBuildingModel, IModel
{
    private ILogService mLogService;
    public ClassRoomUserData mUserData;
    public ClassRoomGameData mGameData;

    /// <summary>
    /// Quarters left until UpdateQuarter next posts reading messages. After each posting it is
    /// reset to a random 5 to 10.
    /// </summary>
    public int ReadingMsgInterval;

    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "ClassRoom";

        // Registers this instance so BuildingModel can route building callbacks to it by building
        // type.
        SingletonMonoBehaviour<BuildingModel>.Instance.AddModel((int)BuildingType.ClassRoom, SingletonMonoBehaviour<ClassRoomModel>.Instance);

        EventDispatcher.AddListener("GameUpdate", GameUpdate);
        EventDispatcher.AddListener("Time.UpdateQuarter", UpdateQuarter);
    }

    void IModel.LoadGameData()
    {
        var globalModel = SingletonMonoBehaviour<GlobalManager>.Instance;
        // On failure this only logs an error, and mGameData keeps whatever TryGetGameData wrote to
        // its out parameter.
        if (!globalModel.TryGetGameData<ClassRoomGameData>(GameDataType.ClassRoom, out mGameData))
        {
            mLogService.LogError($"{mName + "Model 游戏数据加载失败"}");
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
        // A null path means there is no save to load, so the map starts empty. A save that loads
        // as null also falls back to an empty map, so later code can assume mUserData and its map
        // exist.
        if (path != null)
        {
            mUserData = Singleton<DataManager>.Instance.Load<ClassRoomUserData>(mName, DataType.User, path, 0);
            if (mUserData == null)
            {
                mUserData = new ClassRoomUserData
                {
                    ClassRoomDataMap = new Dictionary<int, ClassRoomData>(),
                };
            }
        }
        else
        {
            mUserData = new ClassRoomUserData
            {
                ClassRoomDataMap = new Dictionary<int, ClassRoomData>(),
            };
        }
    }
    void IModel.AfterLoadUserData()
    {
        // The dictionary key is the building ID, so it is copied into each entry's ID before
        // Validate runs on that entry.
        foreach (var pair in mUserData.ClassRoomDataMap)
        {
            pair.Value.ID = pair.Key;
            pair.Value.Validate();
        }
    }
    void IModel.UnloadUserData()
    {
        // After this, the update handlers and lookups would fail until LoadUserData runs again.
        mUserData = null;
    }
    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path, 0);
    }

    /// <summary>
    /// Creates a blank entry through AddBuilding when none exists, so the result is never missing.
    /// Even read-only callers such as GetChrCount add an entry this way.
    /// </summary>
    public ClassRoomData GetClassRoomData(int buildingID)
    {
        ClassRoomData result;
        if (!mUserData.ClassRoomDataMap.TryGetValue(buildingID, out result))
        {
            AddBuilding(buildingID);
            result = mUserData.ClassRoomDataMap[buildingID];
        }
        return result;
    }

    public void ScheduleReading(int buildingID, Character character)
    {
        ClassRoomData classRoom = GetClassRoomData(buildingID);
        classRoom.ScheduleReading(character);
    }

    /// <summary>
    /// Appends each of the character's skills that is not yet collected, not basic, has info
    /// without ForbidWrite, and is at level 500 or above. A level 499 skill is skipped and a level
    /// 500 skill is added. The result list is not cleared first.
    /// </summary>
    public void PopulateListWithRecordableMatialIds(Character character, List<string> result)
    {
        foreach (var pair in character.MartialSkills)
        {
            string martialID = pair.Key;
            var martialSkillData = pair.Value;
            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedSkillMap.ContainsKey(martialID))
            {
                continue;
            }

            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(martialID))
            {
                continue;
            }

            MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
            if (skillInfo == null || skillInfo.ForbidWrite)
            {
                continue;
            }

            if (martialSkillData.Lvl < 500)
            {
                continue;
            }

            result.Add(martialID);
        }
    }

    public void PopulateListWithRecordableMatialIds(List<WriteSchedule> scheduleList, List<string> result)
    {
        // Pooled set used twice over: it is seeded with skills already queued for Record so they
        // are not offered again, and it gains each accepted ID so a skill known by two characters
        // appears once. It goes back to the pool at the end.
        var buff = HashSetPool<string>.Get();

        foreach (var schedule in scheduleList)
        {
            if (schedule.WriteType != MartialWriteType.Record)
            {
                continue;
            }

            buff.Add(schedule.MartialID);
        }

        // Applies the same filter as the single-character overload across all player characters.
        // IDs that TryGetCharacter cannot resolve are skipped.
        List<int> chrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList();
        for (int i = 0, imax = chrIDList.Count; i < imax; i++)
        {
            int chrID = chrIDList[i];
            if (!SingletonMonoBehaviour<CharacterModel>.Instance.TryGetCharacter(chrID, out var character))
            {
                continue;
            }
            foreach (var pair in character.MartialSkills)
            {
                string martialID = pair.Key;
                var martialSkillData = pair.Value;
                if (buff.Contains(martialID) || SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedSkillMap.ContainsKey(martialID))
                {
                    continue;
                }

                if (SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(martialID))
                {
                    continue;
                }

                MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
                if (skillInfo == null || skillInfo.ForbidWrite)
                {
                    continue;
                }

                if (martialSkillData.Lvl < 500)
                {
                    continue;
                }

                buff.Add(martialID);
                result.Add(martialID);
            }
        }

        HashSetPool<string>.Recycle(buff);
    }

    /// <summary>
    /// This is the inverse of recording with respect to collection. The skill must already be
    /// collected and must not yet have a summary in TrainingRoomModel. The basic-skill, ForbidWrite
    /// and level-500 checks are the same as for recording.
    /// </summary>
    public void PopulateListWithSummarizableMatialIds(Character character, List<string> result)
    {
        foreach (var pair in character.MartialSkills)
        {
            string martialID = pair.Key;
            var martialSkillData = pair.Value;
            if (SingletonMonoBehaviour<TrainingRoomModel>.Instance.ContainsSummary(martialID))
            {
                continue;
            }

            if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedSkillMap.ContainsKey(martialID))
            {
                continue;
            }

            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(martialID))
            {
                continue;
            }

            MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
            if (skillInfo == null || skillInfo.ForbidWrite)
            {
                continue;
            }

            if (martialSkillData.Lvl < 500)
            {
                continue;
            }

            result.Add(pair.Key);
        }
    }

    public void PopulateListWithSummarizableMatialIds(List<WriteSchedule> scheduleList, List<string> result)
    {
        var buff = HashSetPool<string>.Get();

        // A null scheduleList is accepted and simply seeds nothing into the set.
        if (scheduleList != null)
        {
            foreach (var schedule in scheduleList)
            {
                if (schedule.WriteType != MartialWriteType.Summary)
                {
                    continue;
                }

                buff.Add(schedule.MartialID);
            }
        }

        List<int> chrIDList = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrIDList();
        for (int i = 0, imax = chrIDList.Count; i < imax; i++)
        {
            int chrID = chrIDList[i];
            if (!SingletonMonoBehaviour<CharacterModel>.Instance.TryGetCharacter(chrID, out var character))
            {
                continue;
            }
            foreach (var pair in character.MartialSkills)
            {
                string martialID = pair.Key;
                var martialSkillData = pair.Value;
                if (buff.Contains(martialID) || SingletonMonoBehaviour<TrainingRoomModel>.Instance.ContainsSummary(martialID))
                {
                    continue;
                }

                if (!SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedSkillMap.ContainsKey(martialID))
                {
                    continue;
                }

                if (SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(martialID))
                {
                    continue;
                }

                MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
                if (skillInfo == null || skillInfo.ForbidWrite)
                {
                    continue;
                }

                if (martialSkillData.Lvl < 500)
                {
                    continue;
                }
                buff.Add(martialID);
                result.Add(pair.Key);
            }
        }

        HashSetPool<string>.Recycle(buff);
    }
    
    /// <summary>
    /// Returns without doing anything when no finished classroom exists, signalled by a negative
    /// ID. Otherwise it gathers candidates for this one character. If there are any, it opens the
    /// selection panel; if not, it posts a system record with localized text.
    /// </summary>
    public void ScheduleRecordingManually(Character character)
    {
        int buildingID = SingletonMonoBehaviour<BuildingModel>.Instance.GetFinishedBuildingID((int)BuildingType.ClassRoom);
        if (buildingID < 0)
        {
            return;
        }

        ClassRoomData classRoomData = GetClassRoomData(buildingID);
        using (ListPool<string>.Block(out var martialIdList))
        {
            PopulateListWithRecordableMatialIds(character, martialIdList);
            if (martialIdList.Count > 0)
            {
                // Runs when the player confirms a choice, and uses only the first selected ID. The
                // steps are: remove the character from its current schedule, add a Record
                // schedule, free any worker already on that schedule, then assign this character
                // to it.
                System.Action<List<string>> onSelectOver = delegate (List<string> selectMartialList)
                {
                    SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(character.ID);
                    WriteSchedule newSchedule = classRoomData.AddSchedule(MartialWriteType.Record, selectMartialList[0]);
                    if (newSchedule.WorkerChrID >= 0)
                    {
                        classRoomData.UnscheduleWritingChr(newSchedule.WorkerChrID);
                    }
                    classRoomData.ScheduleWriting(character.ID, newSchedule);
                };

                PanelSelectMartialList.SetArgs(-1, 1, martialIdList, onSelectOver);

                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialList);
            }
            else
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText("946"));
            }
        }
    }

    /// <summary>
    /// Mirrors ScheduleRecordingManually for summaries. It uses the Summary write type, the
    /// summarizable filter and its own localized message when nothing qualifies.
    /// </summary>
    public void ScheduleSummaryingManually(Character character)
    {
        int buildingID = SingletonMonoBehaviour<BuildingModel>.Instance.GetFinishedBuildingID((int)BuildingType.ClassRoom);
        if (buildingID < 0)
        {
            return;
        }

        ClassRoomData classRoomData = GetClassRoomData(buildingID);

        using (ListPool<string>.Block(out var martialIdList))
        {
            PopulateListWithSummarizableMatialIds(character, martialIdList);
            if (martialIdList.Count > 0)
            {
                System.Action<List<string>> onSelectOver = delegate (List<string> selectMartialList)
                {
                    SingletonMonoBehaviour<ScheduleModel>.Instance.UnScheduleChr(character.ID);
                    WriteSchedule newSchedule = classRoomData.AddSchedule(MartialWriteType.Summary, selectMartialList[0]);
                    if (newSchedule.WorkerChrID >= 0)
                    {
                        classRoomData.UnscheduleWritingChr(newSchedule.WorkerChrID);
                    }
                    classRoomData.ScheduleWriting(character.ID, newSchedule);
                };

                PanelSelectMartialList.SetArgs(-1, 1, martialIdList, onSelectOver);

                SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.SelectMartialList);
            }
            else
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, Singleton<LocalizationManager>.Instance.GetText("947"));
            }
        }
    }

    void UpdateQuarter()
    {
        // Counts down once per quarter, and messages are posted only when the count reaches zero
        // or below. The integer Random.Range(5, 11) excludes 11, so the next wait is 5 to 10
        // quarters.
        ReadingMsgInterval--;
        if (ReadingMsgInterval > 0)
        {
            return;
        }

        ReadingMsgInterval = Random.Range(5, 11);

        // For each classroom with readers, one random reader is picked. That reader is skipped
        // unless their work dispatch is still Reading and their knowledge info resolves.
        foreach (var dataPair in mUserData.ClassRoomDataMap)
        {
            ClassRoomData classRoomData = dataPair.Value;
            if (classRoomData.ReadingChrList.Count == 0)
            {
                continue;
            }

            int chrID = classRoomData.ReadingChrList.GetRandomValue();
            WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
            if (workData == null || workData.Dispatch != DispatchType.Reading)
            {
                continue;
            }

            Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            KnowledgeSkillInfo knowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(character?.playerData?.KnowledgeID);
            if (knowledgeInfo == null)
            {
                continue;
            }
            BuildingData buildingData = SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(classRoomData.ID);
            MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(buildingData.EntityID);

            // Finds the first book whose half-open range MinLvl to MaxLvl holds the character's
            // level. For example, level 40 matches a book for levels 40 to 60 but not one for 20
            // to 40. The loop stops at that first match even when no message is posted.
            int chrLvl = character.GetKnowledgeLevel(knowledgeInfo.ID);
            foreach (KnowledgeBook book in knowledgeInfo.KnowledgeBooks)
            {
                if (book.MinLvl <= chrLvl && chrLvl < book.MaxLvl)
                {
                    if (book.ContentTexts != null && book.ContentTexts.Count > 0)
                    {
                        // The message is posted only when the classroom's map location is the
                        // player's current position.
                        if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entityData.LocationID, entityData.RegionID))
                        {
                            // A random template is filled with the character's name and a random
                            // content line from the matching book.
                            string msg = ConstText.ClassRoomReadText[Random.Range(0, ConstText.ClassRoomReadText.Length)];
                            string content = knowledgeInfo.GetBookContent(book.InfoID, book.ContentTexts.GetRandomValue());
                            msg = Singleton<LocalizationManager>.Instance.FormatTextID(msg, character.GetName(), content);
                            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Teal, msg);
                        }
                    }
                    break;
                }
            }
        }
    }

    void GameUpdate()
    {
        // Each classroom processes writing before reading on every update.
        foreach (var pair in mUserData.ClassRoomDataMap)
        {
            ClassRoomData classRoom = pair.Value;
            classRoom.ProcessWriting();
            classRoom.ProcessReading();
        }
    }

    /// <summary>
    /// Replaces any existing entry for the ID with a fresh one, which discards that entry's
    /// schedules.
    /// </summary>
    public void AddBuilding(int buildingID)
    {
        ClassRoomData newClassRoom = new ClassRoomData();
        newClassRoom.ID = buildingID;
        mUserData.ClassRoomDataMap[buildingID] = newClassRoom;
    }
    void IBuildingModel.OnBuildingDestroyed(int buildingID)
    {

    }


    /// <summary>
    /// In each classroom, removal from writing is tried first. Reading removal is attempted only
    /// when UnscheduleWritingChr returns false.
    /// </summary>
    public void UnScheduleChr(int chrID)
    {
        foreach (var pair in mUserData.ClassRoomDataMap)
        {
            if (!pair.Value.UnscheduleWritingChr(chrID))
            {
                pair.Value.UnscheduleReadingChr(chrID);
            }
        }
    }

    void IBuildingModel.OnDiscipleQuitSchool(int chrID)
    {
        UnScheduleChr(chrID);
    }

    int IBuildingModel.GetChrCount(int buildingID)
    {
        ClassRoomData classRoom = GetClassRoomData(buildingID);
        return classRoom.GetCharacterCount();
    }

    /// <summary>
    /// Picks the label by dispatch type. Writing shows the write type's text with the skill name,
    /// or idle text when there is no schedule or no skill info. Reading shows the knowledge name.
    /// Any other dispatch uses CharacterModel's label for that type.
    /// </summary>
    public string GetDispatchName(int buildingID, int chrID)
    {
        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(chrID);
        if (workData.Dispatch == DispatchType.Writing)
        {
            ClassRoomData classRoom = GetClassRoomData(buildingID);
            if (classRoom.TryGetWritingSchedule(chrID, out var schedule))
            {
                MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(schedule.MartialID);
                if (schedule != null && skillInfo != null)
                {
                    // ClassRoomWriteDispatchText is indexed by the integer value of the schedule's
                    // write type.
                    return Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.ClassRoomWriteDispatchText[(int)schedule.WriteType], skillInfo.GetName());
                }
                else
                {
                    return Singleton<LocalizationManager>.Instance.GetText(ConstText.ClassRoomIdleText);
                }
            }
            else
            {
                return Singleton<LocalizationManager>.Instance.GetText(ConstText.ClassRoomIdleText);
            }
        }
        else if (workData.Dispatch == DispatchType.Reading)
        {
            Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            KnowledgeSkillInfo knowledgeInfo = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(character?.playerData?.KnowledgeID);
            return Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.LearningKnowledgeText, knowledgeInfo?.GetName());
        }
        return SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchNameByType((int)workData.Dispatch);
    }

    void IModel.SaveMod(ulong modID)
    {

    }
    /// <summary>
    /// Reports no mod files for this model.
    /// </summary>
    int IModel.GetModFileCount(Custom.Distribution.ModInfo modInfo)
    {
        return 0;
    }
    void IModel.LoadModGameData(Custom.Distribution.ModInfo modInfo)
    {

    }
}
