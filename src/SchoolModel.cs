/*
 * Keeps the school's saved state and game tables, and runs the school's rules: prestige, the moral
 * average, the roster of candidate disciples, enrollment, relations with alliances, raids on the
 * school and weighted random school events. Setup runs through the IModel hooks in order:
 * InitModel subscribes to time and battle events, LoadGameData fetches the tables,
 * AfterLoadGameData builds per-group event weight totals and binds event function names to private
 * methods, and LoadUserData and AfterLoadUserData restore or create the save and reconcile it with
 * the character and alliance models. During play, OnDayChanged refreshes the roster, moral and
 * family relations and re-arms the daily event, while LateUpdateQuarter either advances the raid
 * timer or rolls that event. A raid goes through Invade, a prompt and a character picker, then a
 * battle whose end OnBattleEnd routes into DefendSuccess or DefendFailed. EnrollChrIDSet mirrors
 * mUserData.EnrollChrIDList, so the two are always changed together.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using Custom;
using Custom.Distribution;
using DG.Tweening;
using Object = UnityEngine.Object;

/// <summary>
/// Other code reaches this model as SchoolModel.Instance, and AfterLoadGameData binds every event
/// delegate to that instance rather than to whichever object runs the binding.
/// </summary>
public class SchoolModel : ModelBase<SchoolModel>, IModel
{
    /// <summary>
    /// Stored by InitModel and used here only to report a failed game-data load.
    /// </summary>
    private ILogService mLogService;
    /// <summary>
    /// Holds each event group's total roll range, which is the sum of its weights divided by
    /// EventProbability. For example, weights 30 and 20 with EventProbability 0.5 give 100.
    /// TriggerSchoolEvent rolls from 0 to 99, so 50 of the 100 outcomes select no event.
    /// </summary>
    private Dictionary<string, int> mEventTotalWeightMap = new Dictionary<string, int>();
    /// <summary>
    /// Maps an event's FunctionName to a delegate bound to a private instance method, filled once
    /// in AfterLoadGameData. Dictionary.Add throws on a repeated key, so a FunctionName may appear
    /// only once across all event groups.
    /// </summary>
    private Dictionary<string, Action> SchoolEventFunctionMap = new Dictionary<string, Action>();
    /// <summary>
    /// Dispatch types, stored as ints, that make a character eligible for TalentEvent. It is filled
    /// at the end of AfterLoadGameData.
    /// </summary>
    private HashSet<int> TalentEventRequiredDispatchMap = new HashSet<int>();
    /// <summary>
    /// An in-memory mirror of mUserData.EnrollChrIDList for constant-time membership checks. It is
    /// not saved: LoadUserData rebuilds it from the list, and AddEnrollChr and RemoveEnrollChr keep
    /// both in step.
    /// </summary>
    private HashSet<int> EnrollChrIDSet = new HashSet<int>();
    public SchoolUserData mUserData;
    public SchoolGameData mGameData;
    /// <summary>
    /// Backed by the save data, so it persists. The setter is private, so inside this class only
    /// UpdateMoral writes it, storing the integer average of the player characters' current moral.
    /// </summary>
    public int Moral
    {
        get { return mUserData.Moral; }
        private set { mUserData.Moral = value; }
    }

    /// <summary>
    /// Only wires up the name and the event subscriptions. The handlers read mUserData and
    /// mGameData, so these events are expected to fire only after the game and user data have been
    /// loaded.
    /// </summary>
    void IModel.InitModel(ILogService logService)
    {
        mLogService = logService;
        mName = "School";
        // The day handler refreshes the roster and relations, the quarter handler ends the Qifu
        // effect, the late-quarter handler drives raids and the daily event, and the battle
        // handler settles raids.
        EventDispatcher.AddListener<int>("Time.OnDayChanged", OnDayChanged);
        EventDispatcher.AddListener("Time.UpdateQuarter", UpdateQuarter);
        EventDispatcher.AddListener("Time.LateUpdateQuarter", LateUpdateQuarter);
        EventDispatcher.AddListener<BattleData>("Battle.OnBattleEnd", OnBattleEnd);
    }

    /// <summary>
    /// On failure it only logs an error; loading of the other hooks is not stopped here.
    /// </summary>
    void IModel.LoadGameData()
    {
        if (!SingletonMonoBehaviour<GlobalManager>.Instance.TryGetGameData(GameDataType.School, out mGameData))
        {
            mLogService.LogError(mName + "Model 游戏数据加载失败");
            return;
        }
    }

    void IModel.LoadInfo()
    {
    }

    /// <summary>
    /// Runs once the tables exist. It computes each event group's roll range and binds FunctionName
    /// strings to methods of this class by reflection, so TriggerSchoolEvent can call them by name.
    /// </summary>
    void IModel.AfterLoadGameData()
    {
        Type type = typeof(SchoolModel);
        foreach (KeyValuePair<string, List<SchoolEvent>> pair in mGameData.SchoolEvents)
        {
            int totalWeight = 0;
            foreach (SchoolEvent schoolEvent in pair.Value)
            {
                totalWeight += schoolEvent.Weight;
                // Events without a FunctionName are expected to carry a TriggerID instead.
                // TriggerSchoolEvent checks TriggerID first and falls back to this map.
                if (schoolEvent.FunctionName != null)
                {
                    // Instance | NonPublic matches only non-public instance methods, which is why
                    // the event handlers such as HappyEvent and DiseaseEvent are private. A public
                    // method with that name would not be found, and the event would get no map
                    // entry.
                    MethodInfo methodInfo =
                        type.GetMethod(schoolEvent.FunctionName, BindingFlags.Instance | BindingFlags.NonPublic);
                    if (methodInfo != null)
                    {
                        // Binding to typeof(Action) requires a parameterless void method, and
                        // CreateDelegate throws if the signature differs. The target is the
                        // singleton instance, so the delegates act on that object's state.
                        Action action =
                            (Action)Delegate.CreateDelegate(typeof(Action), SchoolModel.Instance, methodInfo);
                        SchoolEventFunctionMap.Add(schoolEvent.FunctionName, action);
                    }
                }
            }

            // The sum is a whole number divided by a float, and the cast truncates. For example,
            // 50 / 0.3 = 166.67 becomes 166. With EventProbability 1 the range equals the sum, so
            // some event in the group is always chosen, unless it is cooling down.
            totalWeight = (int)(totalWeight / mGameData.EventProbability);
            mEventTotalWeightMap[pair.Key] = totalWeight;
        }

        // Only these seven dispatch types qualify a character for TalentEvent; its switch looks
        // only at the character's current dispatch.
        TalentEventRequiredDispatchMap.Add((int)DispatchType.Mine);
        TalentEventRequiredDispatchMap.Add((int)DispatchType.Alchemy);
        TalentEventRequiredDispatchMap.Add((int)DispatchType.Train);
        TalentEventRequiredDispatchMap.Add((int)DispatchType.Sleeping);
        TalentEventRequiredDispatchMap.Add((int)DispatchType.Writing);
        TalentEventRequiredDispatchMap.Add((int)DispatchType.Cutdown);
        TalentEventRequiredDispatchMap.Add((int)DispatchType.Hunt);
    }

    /// <summary>
    /// A null path means a new game, so a fresh save is built instead of read. The set is cleared
    /// first, so no IDs carry over from a previous session.
    /// </summary>
    void IModel.LoadUserData(string path, List<ulong> srcModList, List<ulong> newModList)
    {
        EnrollChrIDSet.Clear();
        if (path != null)
        {
            // A null result counts as a failed load. The global VerificationFailed flag is raised,
            // and the method returns with mUserData null and the set empty.
            mUserData = Singleton<DataManager>.Instance.Load<SchoolUserData>(mName, DataType.User, path);
            if (mUserData == null)
            {
                GlobalManager.VerificationFailed = true;
                return;
            }
        }
        else
        {
            // Defaults for a new game. The first raid check is scheduled 960 quarters after the
            // current total, so LateUpdateQuarter does nothing raid-related before then.
            mUserData = new SchoolUserData()
            {
                EnrollChrIDList = new List<int>(),
                EnrollEntityIDList = new List<string>(),
                WorkDataMap = new Dictionary<int, WorkData>(),
                NextInvadeTime = SingletonMonoBehaviour<TimeModel>.Instance.mUserData.TotalQuarters + 960,
                RelationMap = new Dictionary<string, AllianceRelationForSchool>(),
            };
        }

        // A loaded save may lack this map, and TriggerSchoolEvent reads it without a null check,
        // so it is created empty here.
        if (mUserData.EventIntervalMap == null)
        {
            mUserData.EventIntervalMap = new Dictionary<string, int>();
        }

        // Rebuilds the lookup set from the saved list. Repeated IDs in the list collapse to one
        // entry in the set.
        foreach (int chrID in mUserData.EnrollChrIDList)
        {
            EnrollChrIDSet.Add(chrID);
        }
    }

    /// <summary>
    /// Runs after every model has loaded its save. It makes RelationMap hold exactly one entry per
    /// alliance in AllianceModel, drops roster IDs whose character no longer exists, and
    /// re-attaches alliance data to each relation.
    /// </summary>
    void IModel.AfterLoadUserData()
    {
        // idMap starts with every saved alliance ID, and each ID still present in AllianceInfoMap
        // is struck off, so what remains is stale. For example, saved {A, B} and live {B, C} give:
        // C added with value 0, and A removed.
        using (DictionaryPool<string, bool>.Block(out var idMap))
        {
            foreach (KeyValuePair<string, AllianceRelationForSchool> pair in mUserData.RelationMap)
            {
                idMap.Add(pair.Key, true);
            }

            foreach (KeyValuePair<string, AllianceInfo> pair in SingletonMonoBehaviour<AllianceModel>.Instance
                         .AllianceInfoMap)
            {
                idMap.Remove(pair.Key);
                if (!mUserData.RelationMap.ContainsKey(pair.Key))
                {
                    mUserData.RelationMap[pair.Key] = new AllianceRelationForSchool()
                    {
                        RelationValue = 0,
                    };
                }
            }

            // The stale IDs are removed in a separate pass over idMap, so RelationMap is never
            // changed while it is being enumerated.
            foreach (KeyValuePair<string, bool> pair in idMap)
            {
                mUserData.RelationMap.Remove(pair.Key);
            }
        }

        // Walks backwards so RemoveAt does not shift entries that have not been visited yet. The
        // set is updated at the same time to keep the mirror exact.
        for (int i = mUserData.EnrollChrIDList.Count - 1; i >= 0; i--)
        {
            int chrID = mUserData.EnrollChrIDList[i];
            Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            if (character == null)
            {
                mUserData.EnrollChrIDList.RemoveAt(i);
                EnrollChrIDSet.Remove(chrID);
            }
        }

        // Runs after the map is final, so relations added above also get their alliance data
        // attached.
        foreach (KeyValuePair<string, AllianceRelationForSchool> pair in mUserData.RelationMap)
        {
            pair.Value.SetAllianceData(pair.Key);
        }
    }

    /// <summary>
    /// Only drops the save. EnrollChrIDSet keeps its contents until the next LoadUserData clears
    /// it.
    /// </summary>
    void IModel.UnloadUserData()
    {
        mUserData = null;
    }

    void IModel.SaveGame(string path)
    {
        Singleton<DataManager>.Instance.Save(mName, mUserData, DataType.User, path);
    }

    /// <summary>
    /// 此函数目前只是为了确保驻守的玩家弟子是有正确派遣状态的
    /// </summary>
    public void CheckWorkData()
    {
        // IDs are collected first and unscheduled after the loop, so WorkDataMap is not touched
        // while it is being enumerated.
        using (ListPool<int>.Block(out var removeChrIDList))
        {
            foreach (KeyValuePair<int, WorkData> pair in mUserData.WorkDataMap)
            {
                // Only Escort assignments are checked, and one is released when EscortAgencyModel
                // says that character is not working.
                if (pair.Value.Dispatch == DispatchType.Escort &&
                    !SingletonMonoBehaviour<EscortAgencyModel>.Instance.IsCharacterWorking(pair.Key))
                {
                    removeChrIDList.Add(pair.Key);
                }
            }

            foreach (int chrID in removeChrIDList)
            {
                SingletonMonoBehaviour<CharacterModel>.Instance.UnScheduleChr(chrID);
            }
        }
    }

    /// <summary>
    /// This and the four counters below share one pattern. The saved counter always changes by
    /// value, while the achievement stat is pushed only when a distribution channel exists and
    /// reports InitOK, so offline play still counts locally.
    /// </summary>
    public void AddTreasureCount(int value)
    {
        mUserData.TreasureCount += value;
        var channel = DistributionManager.Instance.Channel;
        if (channel != null && channel.InitOK)
        {
            // The same value is forwarded unchanged to the channel's stat of the matching name.
            channel.AddAchievement("stat_treasure", value);
        }
    }

    public void AddBountyCount(int value)
    {
        mUserData.BountyCount += value;
        var channel = DistributionManager.Instance.Channel;
        if (channel != null && channel.InitOK)
        {
            channel.AddAchievement("stat_bounty", value);
        }
    }

    public void AddDigCount(int value)
    {
        mUserData.DigCount += value;
        var channel = DistributionManager.Instance.Channel;
        if (channel != null && channel.InitOK)
        {
            channel.AddAchievement("stat_dig", value);
        }
    }

    public void AddRandomQuestCount(int value)
    {
        mUserData.RandomQuestCount += value;
        var channel = DistributionManager.Instance.Channel;
        if (channel != null && channel.InitOK)
        {
            channel.AddAchievement("stat_randomquest", value);
        }
    }

    public void AddStealCount(int value)
    {
        mUserData.StealCount += value;
        var channel = DistributionManager.Instance.Channel;
        if (channel != null && channel.InitOK)
        {
            channel.AddAchievement("stat_steal", value);
        }
    }

    /// <summary>
    /// Setup for a new game. It fills the vault from InitialItemMap, then prepares each starting
    /// player character: it adds the JoinSchool static modifier with arguments 14400 and 1, and
    /// fills equipment slots.
    /// </summary>
    public void SetStartValue()
    {
        foreach (KeyValuePair<string, int> pair in mGameData.InitialItemMap)
        {
            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, pair.Key, pair.Value);
        }

        CharacterModel characterModel = SingletonMonoBehaviour<CharacterModel>.Instance;
        foreach (int id in characterModel.mUserData.PlayerChrIDList)
        {
            Character character = characterModel.GetChrByID(id);
            character.AddModifier(SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("JoinSchool"),
                14400, 1);
            // For each of the eight martial slot types 0 to 7, the character's highest-level
            // special martial of that type is equipped. Types that return null keep their current
            // entry.
            for (int type = 0; type < 8; type++)
            {
                string specialMartialID = character.GetMaxLevelSpecialMartialID(type);
                if (specialMartialID != null)
                {
                    character.EquipMartials[type] = specialMartialID;
                }
            }

            // Stats are recalculated after the modifier and equipment changes, and then the
            // martial rank is updated from them.
            SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateAllStat(character);
            character.UpdateMartialRank();
        }
    }

    public int GetPrestige()
    {
        return mUserData.Prestige;
    }

    public int GetSchoolLevel()
    {
        // The school level is read from the technology value with this key and truncated to an
        // int.
        return (int)SingletonMonoBehaviour<TechnologyModel>.Instance.GetValue("mainhall_schoollevel");
    }

    /// <summary>
    /// A zero change returns at once, without a broadcast or message. Otherwise the change is
    /// applied, the result is clamped to PrestigeInterval, listeners are told, and a message may be
    /// routed to records, float text and a building's log.
    /// </summary>
    public void ChangePrestige(int amount, MsgShowType msgShowType = MsgShowType.Record, int msgBuildingID = -1)
    {
        if (amount == 0)
        {
            return;
        }

        // While Qifu_Flag is 2, gains are doubled and losses are not. For example, +15 becomes +30
        // and -15 stays -15.
        if (amount > 0 && mUserData.Qifu_Flag == 2)
        {
            amount = amount * 2;
        }

        mUserData.Prestige += amount;
        // The message reports the requested (possibly doubled) amount, not the clamped change. For
        // example, prestige 990 with a cap of 1000 and +30 ends at 1000, but the text still says
        // 30.
        mUserData.Prestige = Mathf.Clamp(mUserData.Prestige, mGameData.PrestigeInterval[0],
            mGameData.PrestigeInterval[1]);
        EventDispatcher.Broadcast("School.UpdatePrestige");
        // A message is produced when a show type is given or a building ID is non-negative. With
        // MsgShowType.None plus a building ID, the else branch below also adds float text.
        if (msgShowType != MsgShowType.None || msgBuildingID >= 0)
        {
            string content;
            if (amount > 0)
            {
                content = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PrestigeIncrease,
                    amount);
            }
            else
            {
                // A loss is shown as a positive number under the decrease text, for example -20 is
                // shown as 20.
                content = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PrestigeDecrease,
                    -amount);
            }

            if (msgShowType == MsgShowType.Record)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, content);
            }
            else
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(content);
            }

            if (msgBuildingID >= 0)
            {
                SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(msgBuildingID, content);
            }
        }
    }

    /// <summary>
    /// Removes a fraction of the current prestige, never less than minValue. For example, prestige
    /// 200 with factor 0.1 loses 20. Prestige 30 with factor 0.1 and minValue 5 gives 3, which is
    /// raised to 5. Float.MaxValue only makes the clamp one-sided.
    /// </summary>
    public void LostPrestigeByPercentage(float factor, int minValue = 0, MsgShowType msgShowType = MsgShowType.Record, int msgBuildingID = -1)
    {
        // At exactly zero prestige nothing happens, and no broadcast or message is sent, even when
        // minValue is above zero.
        if (mUserData.Prestige == 0)
        {
            return;
        }

        int prestigeValue = (int)Mathf.Clamp(mUserData.Prestige * factor, minValue,
            float.MaxValue);
        mUserData.Prestige -= prestigeValue;
        mUserData.Prestige = Mathf.Clamp(mUserData.Prestige, mGameData.PrestigeInterval[0],
            mGameData.PrestigeInterval[1]);
        EventDispatcher.Broadcast("School.UpdatePrestige");
        if (msgShowType != MsgShowType.None || msgBuildingID >= 0)
        {
            // The text shows the computed loss before the final interval clamp, so it can exceed
            // the real drop when the lower bound stops it.
            string content = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PrestigeDecrease,
                prestigeValue);
            if (msgShowType == MsgShowType.Record)
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, content);
            }
            else
            {
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(content);
            }

            if (msgBuildingID >= 0)
            {
                SingletonMonoBehaviour<BuildingModel>.Instance.AddRecord(msgBuildingID, content);
            }
        }
    }

    /// <summary>
    /// Takes a candidate off the roster and then removes the candidate from the world through
    /// OnEnrollChrLeave.
    /// </summary>
    public void RejectChr(int chrID)
    {
        RemoveEnrollChr(chrID);
        OnEnrollChrLeave(chrID);
    }

    public void AddEnrollChr(int chrID)
    {
        // HashSet.Add returns false for an ID that is already present, so the saved list never
        // gets a duplicate.
        if (EnrollChrIDSet.Add(chrID))
        {
            mUserData.EnrollChrIDList.Add(chrID);
        }
    }

    public void RemoveEnrollChr(int chrID)
    {
        // The list is touched only when the set held the ID, so the two stay in step.
        if (EnrollChrIDSet.Remove(chrID))
        {
            mUserData.EnrollChrIDList.Remove(chrID);
        }
    }

    public bool IsEnrollChr(int chrID)
    {
        return EnrollChrIDSet.Contains(chrID);
    }

    /// <summary>
    /// A candidate that has a CharacterEntity on the map is handed to the entity destruction list.
    /// One without such an entity is removed straight from CharacterModel.
    /// </summary>
    private void OnEnrollChrLeave(int chrID)
    {
        if (SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrID) is CharacterEntity entity)
        {
            SingletonMonoBehaviour<MapEntityModel>.Instance.AddToDestructionList(entity.ID);
        }
        else
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.RemoveChr(chrID);
        }
    }

    /// <summary>
    /// Generates count candidates whose stat tables are capped by current prestige, registers each
    /// one on the roster, and places its entity on the home map at region "0".
    /// </summary>
    private void CreateNewEnrollChr(int count)
    {
        using (ListPool<int>.Block(out var maxPointIndexList))
        {
            // For each stat group, the loop counts how many prestige thresholds in order the
            // current prestige has reached, starting from -1 and stopping at the first unmet
            // threshold or at index 8. For example, with limits 0, 100 and 300 and prestige 150,
            // the result is 1.
            for (int i = 0; i < mGameData.CharacterPointPrestiges.Count; i++)
            {
                maxPointIndexList.Add(-1);
                var pointPrestiges = mGameData.CharacterPointPrestiges[i];
                foreach (var pointPrestige in pointPrestiges)
                {
                    if (mUserData.Prestige < pointPrestige.UpperLimit)
                    {
                        break;
                    }

                    maxPointIndexList[i]++;
                    if (maxPointIndexList[i] == 8)
                    {
                        break;
                    }
                }
            }

            // The entry appended here gets its bound from PointInfoTable[2]. The loop below
            // indexes PointInfoTable[j] by list position, so the two line up when
            // CharacterPointPrestiges has exactly two groups, and this last group can use its
            // whole table.
            maxPointIndexList.Add(mGameData.PointInfoTable[2].Length - 1);

            for (int i = 0; i < count; i++)
            {
                using (ListPool<CharacterPointInfo>.Block(out var pointInfoList))
                {
                    // The integer overload of Random.Range excludes its upper bound, so only group
                    // 0 or group 1 can be picked for the boosted roll.
                    int extraPointIndex = UnityEngine.Random.Range(0, 2);
                    for (int j = 0; j < maxPointIndexList.Count; j++)
                    {
                        int index;
                        if (extraPointIndex == j)
                        {
                            // The boosted group draws its index from the EnrollLevelList
                            // distribution for that group's cap, instead of a uniform pick.
                            index = mGameData.EnrollLevelList[maxPointIndexList[j]].GetValue();
                        }
                        else
                        {
                            // The +1 makes the cap inclusive. For example, a cap of 3 picks
                            // uniformly from 0 to 3. When the cap and the minimum are equal,
                            // Range(0, 0) returns 0.
                            index = UnityEngine.Random.Range(0, (maxPointIndexList[j] + 1));
                        }

                        pointInfoList.Add(mGameData.PointInfoTable[j][index]);
                    }

                    Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GenerateCharacter(
                        SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.PlayerChrInfoID,
                        pointInfoList);
                    // The boosted group's cap, clamped to 0 to 6, becomes the character's Gen. For
                    // example, a cap of 8 gives Gen 6.
                    int gen = Mathf.Clamp(maxPointIndexList[extraPointIndex], 0, 6);
                    chr.Gen = gen;

                    // The character is put on the roster before its entity exists, so
                    // OnEnrollChrLeave can find and remove it on the next refresh.
                    AddEnrollChr(chr.ID);
                    using (ListPool<MapEntityData>.Block(out var entityList))
                    {
                        // Creates one entity bound to the character's ID and moves it to the home
                        // map at region "0".
                        SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(chr.InfoID,
                            1, entityList, chr.ID);
                        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(
                            SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, "0", entityList[0]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a random character with a uniform index into each of the first three point tables,
    /// and sets Gen from the largest index clamped to 0 to 6. For example, indices 2, 5 and 1 give
    /// Gen 5. The entity is created but not moved or added to the roster.
    /// </summary>
    public CharacterEntity CreateNewIdleMan()
    {
        using (ListPool<int>.Block(out var indexList))
        {
            int maxIndex = 0;
            for (int i = 0; i < 3; i++)
            {
                int index = UnityEngine.Random.Range(0, mGameData.PointInfoTable[i].Length);
                indexList.Add(index);
                if (maxIndex < index)
                {
                    maxIndex = index;
                }
            }

            using (ListPool<CharacterPointInfo>.Block(out var pointInfoList))
            {
                for (int i = 0; i < 3; i++)
                {
                    pointInfoList.Add(mGameData.PointInfoTable[i][indexList[i]]);
                }

                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GenerateCharacter(
                    SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.PlayerChrInfoID,
                    pointInfoList);
                int gen = Mathf.Clamp(maxIndex, 0, 6);
                chr.Gen = gen;

                using (ListPool<MapEntityData>.Block(out var entityList))
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(chr.InfoID, 1,
                        entityList, chr.ID);
                    // The as cast yields null if the created entity is not a CharacterEntity.
                    return entityList[0] as CharacterEntity;
                }
            }
        }
    }

    /// <summary>
    /// Same prestige-capped scheme as CreateNewEnrollChr, for one character, with three
    /// differences: the cap is 10 instead of 8, the boosted group takes its cap index directly
    /// instead of an EnrollLevelList draw, and the result is neither added to the roster nor moved
    /// on the map.
    /// </summary>
    public CharacterEntity CreateNewEnrollChrForWulinCompetition()
    {
        using (ListPool<int>.Block(out var maxPointIndexList))
        {
            for (int i = 0; i < mGameData.CharacterPointPrestiges.Count; i++)
            {
                maxPointIndexList.Add(-1);
                var pointPrestiges = mGameData.CharacterPointPrestiges[i];
                foreach (var pointPrestige in pointPrestiges)
                {
                    if (mUserData.Prestige < pointPrestige.UpperLimit)
                    {
                        break;
                    }

                    maxPointIndexList[i]++;
                    if (maxPointIndexList[i] == 10)
                    {
                        break;
                    }
                }
            }

            maxPointIndexList.Add(mGameData.PointInfoTable[2].Length - 1);

            using (ListPool<CharacterPointInfo>.Block(out var pointInfoList))
            {
                int extraPointIndex = UnityEngine.Random.Range(0, 2);
                for (int j = 0; j < maxPointIndexList.Count; j++)
                {
                    // The boosted group keeps its cap as the index; every other group is
                    // overwritten with a uniform pick from 0 to its cap.
                    int index = maxPointIndexList[j];
                    if (extraPointIndex != j)
                    {
                        index = UnityEngine.Random.Range(0, (maxPointIndexList[j] + 1));
                    }

                    pointInfoList.Add(mGameData.PointInfoTable[j][index]);
                }

                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GenerateCharacter(
                    SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.PlayerChrInfoID,
                    pointInfoList);
                int gen = Mathf.Clamp(maxPointIndexList[extraPointIndex], 0, 6);
                chr.Gen = gen;
                using (ListPool<MapEntityData>.Block(out var entityList))
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(chr.InfoID,
                        1, entityList, chr.ID);
                    return entityList[0] as CharacterEntity;
                }
            }
        }
    }

    /// <summary>
    /// Replaces the whole roster. Every current candidate leaves the world, both collections are
    /// cleared, and, unless enrollment is disabled, a fresh batch is generated. Listeners are
    /// notified in every case.
    /// </summary>
    private void UpdateEnrollList()
    {
        foreach (int chrID in mUserData.EnrollChrIDList)
        {
            OnEnrollChrLeave(chrID);
        }

        mUserData.EnrollChrIDList.Clear();
        EnrollChrIDSet.Clear();
        if (!mUserData.DisableEnroll)
        {
            int count = 0;
            // The first entry whose MaxPrestige is at least the current prestige sets the count,
            // so table order decides. For example, with limits 100 and 500 and prestige 250, the
            // second entry's Count is rolled. If prestige is above every limit, count stays 0.
            for (int i = 0; i < mGameData.EnrollCountList.Count; i++)
            {
                EnrollCount enrollCount = mGameData.EnrollCountList[i];
                if (mUserData.Prestige > enrollCount.MaxPrestige)
                {
                    continue;
                }

                count = enrollCount.Count.GetValue();
                break;
            }

            // A zero or negative roll skips creation, the record and the guide step entirely.
            if (count > 0)
            {
                CreateNewEnrollChr(count);
                string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NewDisciple);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                
                SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(17);
            }
        }

        // Sent even when enrollment is disabled or nobody was created, because the old roster was
        // cleared above.
        EventDispatcher.Broadcast("MainHall.UpdateEnrollList");
    }

    public List<int> GetEnrollList()
    {
        return mUserData.EnrollChrIDList;
    }

    /// <summary>
    /// Accepts a candidate by ID, provided the number of player characters is below the number of
    /// finished House buildings. For example, 4 characters and 5 houses pass, while 5 and 5 log
    /// NotEnoughHouse and return false.
    /// </summary>
    public bool EnrollChr(int chrID)
    {
        int chrAmount = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrAmount();
        int houseAmount =
            SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingCount((int)BuildingType.House,
                CityBuildStatus.Finished);
        if (chrAmount < houseAmount)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            var entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityByChrID(chrID);
            // A candidate without a map entity gets one created and moved home. If none could be
            // created, the method returns false and the character is not added.
            if (entityData == null)
            {
                using (ListPool<MapEntityData>.Block(out var entityList))
                {
                    SingletonMonoBehaviour<MapEntityModel>.Instance.CreateEntityDataWithTargetID(chr.InfoID, 1, entityList,
                        chr.ID);
                    if (entityList.Count > 0)
                    {
                        entityData = entityList[0];
                        SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(
                            SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, "0", entityData);
                    }
                }
            }

            if (entityData != null)
            {
                // The character is added as a player character before OnEntityEnroll clears the
                // entity's candidate state and takes it off the roster.
                SingletonMonoBehaviour<CharacterModel>.Instance.AddPlayerChr(chr);
                OnEntityEnroll(entityData);
                // The map item is refreshed only when the entity is at the player's current
                // location and region.
                if (SingletonMonoBehaviour<MapModel>.Instance.IsPlayerPosition(entityData.LocationID, entityData.RegionID))
                {
                    EventDispatcher.Broadcast("Map.RefreshEntityItem", entityData.ID);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NotEnoughHouse);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
            return false;
        }
    }

    /// <summary>
    /// Enrolls the character behind a map entity. An invitation (byTrigger false) must pass the
    /// prestige, impression and house checks and logs dialogue for each outcome. A trigger-driven
    /// call skips every check, including house capacity.
    /// </summary>
    public void EnrollChr(string entityID, bool byTrigger)
    {
        MapEntityData entityData = SingletonMonoBehaviour<MapEntityModel>.Instance.GetEntityData(entityID);
        if (entityData == null)
        {
            return;
        }

        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(entityData.TargetID);
        // Unknown characters and characters that already joined return silently, without any
        // message.
        if (chr == null || chr.IsJoinedSchool())
        {
            return;
        }

        bool isSuccess = false;
        if (!byTrigger)
        {
            // One pooled builder is used for every message in this branch; it is cleared between
            // messages and recycled at the end.
            StringBuilder stringBuilder = Util.GetStringBuilder();
            stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_Invite));
            stringBuilder.ReplaceParam("ENTITY", chr.Name);
            stringBuilder.ReplaceParam("School", mUserData.SchoolName);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, stringBuilder.ToString());
            stringBuilder.Clear();
            // The check passes at equality. For example, a requirement of 300 with prestige 300
            // passes.
            if (chr.GetEnrollPrestige() <= mUserData.Prestige)
            {
                ChrSocialData socialData =
                    SingletonMonoBehaviour<SocialContactModel>.Instance.GetSocialData(chr.ID);
                // The candidate's impression of the current leader must reach 100000; otherwise
                // the low-favor line is logged.
                if (socialData.GetImpression(SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID) >=
                    100000)
                {
                    int chrAmount = SingletonMonoBehaviour<CharacterModel>.Instance.GetPlayerChrAmount();
                    int houseAmount =
                        SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingCount((int)BuildingType.House,
                            CityBuildStatus.Finished);
                    if (chrAmount < houseAmount)
                    {
                        isSuccess = true;
                        InitEnrollChr(chr);
                        Character leaderChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                        stringBuilder.Append(
                            Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_InviteSuccess));
                        stringBuilder.ReplaceParam("ENTITY", chr.Name);
                        stringBuilder.ReplaceParam("School", mUserData.SchoolName);
                        stringBuilder.ReplaceParam("SELF",
                            Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(chr));
                        stringBuilder.ReplaceParam("RESPECT",
                            Singleton<LocalizationManager>.Instance.GetRespect(chr, leaderChr));
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal,
                            stringBuilder.ToString());
                        stringBuilder.Clear();
                        stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.JoinSchoolText));
                        stringBuilder.ReplaceParam("ENTITY", chr.Name);
                        stringBuilder.ReplaceParam("School", mUserData.SchoolName);
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School,
                            stringBuilder.ToString());
                        // InitEnrollChr ran first, so the character has player data when it is
                        // added to the player list.
                        SingletonMonoBehaviour<CharacterModel>.Instance.AddPlayerChr(chr);
                    }
                    else
                    {
                        string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.NotEnoughHouse);
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
                    }
                }
                else
                {
                    stringBuilder.Append(
                        Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_LowFavor));
                    stringBuilder.ReplaceParam("ENTITY", chr.Name);
                    stringBuilder.ReplaceParam("SELF",
                        Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(chr));
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal,
                        stringBuilder.ToString());
                }
            }
            else
            {
                Character leaderChr = SingletonMonoBehaviour<CharacterModel>.Instance.GetLeader();
                stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.IdleMan_LowPrestige));
                stringBuilder.ReplaceParam("ENTITY", chr.Name);
                stringBuilder.ReplaceParam("School", mUserData.SchoolName);
                stringBuilder.ReplaceParam("SELF",
                    Singleton<LocalizationManager>.Instance.GetSelfPoliteAppellation(chr));
                stringBuilder.ReplaceParam("RESPECT",
                    Singleton<LocalizationManager>.Instance.GetRespect(chr, leaderChr));
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, stringBuilder.ToString());
            }

            Util.RecycleStringBuiler(stringBuilder);
        }
        else
        {
            isSuccess = true;
            InitEnrollChr(chr);
            StringBuilder stringBuilder = Util.GetStringBuilder();
            stringBuilder.Append(Singleton<LocalizationManager>.Instance.GetText(ConstText.JoinSchoolText));
            stringBuilder.ReplaceParam("ENTITY", chr.Name);
            stringBuilder.ReplaceParam("School", mUserData.SchoolName);
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, stringBuilder.ToString());
            SingletonMonoBehaviour<CharacterModel>.Instance.AddPlayerChr(chr);
            Util.RecycleStringBuiler(stringBuilder);
        }

        // Entity cleanup and the move home happen only on success; a refused candidate stays where
        // it was.
        if (isSuccess)
        {
            OnEntityEnroll(entityData);
            SingletonMonoBehaviour<MapModel>.Instance.MoveEntity(
                SingletonMonoBehaviour<MapModel>.Instance.mGameData.HomeMapID, "0", entityData);
        }
    }

    /// <summary>
    /// Strips an entity of its candidate and world state once its character joins. It takes the
    /// entity off the roster, resets its property masks, trigger flags, custom values, alliance
    /// lists, random quests, destructible entry, state and temp values, and clears any hostage,
    /// mate, follower or assistant role.
    /// </summary>
    private void OnEntityEnroll(MapEntityData entityData)
    {
        RemoveEnrollChr(entityData.TargetID);
        entityData.AddedProperty = 0;
        entityData.RemovedProperty = 0;
        SingletonMonoBehaviour<TriggerModel>.Instance.RemoveEntityFlags(entityData.ID);
        SingletonMonoBehaviour<TriggerModel>.Instance.RemoveEntityCustomValues(entityData.ID);
        SingletonMonoBehaviour<AllianceModel>.Instance.RemoveIdleMan(entityData.ID);
        SingletonMonoBehaviour<AllianceModel>.Instance.RemoveAllianceEntity(entityData.ID);
        SingletonMonoBehaviour<RandomQuestModel>.Instance.OnEntityDestructed(entityData.ID, true);
        SingletonMonoBehaviour<MapEntityModel>.Instance.mDestructableMap?.Remove(entityData.ID);
        entityData.State = EntityState.Normal;
        entityData.TempValues.Clear();
        if (SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.HostageID == entityData.ID)
        {
            SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.HostageID = null;
        }

        // A mate is handled only by UnsetMate; the follower and assistant flags are cleared only
        // for entities that are not the mate.
        if (SingletonMonoBehaviour<MapEntityModel>.Instance.mUserData.MateID == entityData.ID)
        {
            SingletonMonoBehaviour<MapEntityModel>.Instance.UnsetMate();
        }
        else
        {
            SingletonMonoBehaviour<MapEntityModel>.Instance.SetFollower(entityData.ID, false);
            SingletonMonoBehaviour<MapEntityModel>.Instance.SetAssistant(entityData.ID, false);
        }
    }

    /// <summary>
    /// Player data is created only when it is missing, so a character that already has player data
    /// keeps it. Validate runs right after the new data is attached.
    /// </summary>
    private void InitEnrollChr(Character character)
    {
        if (character.playerData == null)
        {
            character.playerData = new PlayerCharacterData();
            character.Validate();
        }
    }

    public bool TryGetAllianceRelation(string allianceID, out AllianceRelationForSchool allianceRelation)
    {
        // A null or empty ID returns false with a null result. Dictionary lookups throw on a null
        // key, so the guard is needed.
        if (string.IsNullOrEmpty(allianceID))
        {
            allianceRelation = null;
            return false;
        }

        return mUserData.RelationMap.TryGetValue(allianceID, out allianceRelation);
    }

    /// <summary>
    /// Changes the school's relation with an alliance, adding a relation entry if needed. It clamps
    /// the value to FriendinessInterval, reports the change and any level change, and may trigger a
    /// guide step for hostile family alliances. Unknown alliances are ignored.
    /// </summary>
    public void ChangeAllianceRelationValue(string allianceID, int value, ValueAlterMode alterMode,
        MsgShowType msgShowType, bool rewardFavor = true)
    {
        AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(allianceID);
        if (allianceInfo == null)
        {
            return;
        }

        if (!mUserData.RelationMap.TryGetValue(allianceID, out AllianceRelationForSchool allianceRelation))
        {
            allianceRelation = new AllianceRelationForSchool();
            mUserData.RelationMap[allianceID] = allianceRelation;
            allianceRelation.SetAllianceData(allianceID);
        }

        // The level is captured before the change, so the level-change message below can compare
        // before and after.
        AllianceRelationLevel oldLevel = allianceRelation.GetActualLevel();
        switch (alterMode)
        {
            case ValueAlterMode.Increase:
                allianceRelation.RelationValue += value;
                // A positive increase can also raise the alliance's own favor by twice the amount.
                // For example, +10 relation gives +20 favor. Decreases and Set never do.
                if (rewardFavor && value > 0)
                {
                    SingletonMonoBehaviour<AllianceModel>.Instance.ChangeAllianceOwnFavor(allianceID,
                        value * 2, ValueAlterMode.Increase, msgShowType);
                }

                break;
            case ValueAlterMode.Decrease:
                allianceRelation.RelationValue -= value;
                break;
            case ValueAlterMode.Set:
                allianceRelation.RelationValue = value;
                break;
        }

        // The messages below report the requested value, not the clamped change. For example,
        // relation 95 with a cap of 100 and +10 ends at 100 but still reports 10.
        allianceRelation.RelationValue = Mathf.Clamp(allianceRelation.RelationValue,
            SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.FriendinessInterval[0],
            SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.FriendinessInterval[1]);
        AllianceRelationInfo newInfo =
            SingletonMonoBehaviour<AllianceModel>.Instance.GetRelationInfo(allianceRelation.RelationValue);
        if (msgShowType != MsgShowType.None)
        {
            StringBuilder stringBuilder = Util.GetStringBuilder();
            switch (alterMode)
            {
                case ValueAlterMode.Increase:
                    stringBuilder.AppendFormat(
                        Singleton<LocalizationManager>.Instance.GetText(ConstText.AllianceRelationBetter),
                        value.ToString());
                    break;
                case ValueAlterMode.Decrease:
                    stringBuilder.AppendFormat(
                        Singleton<LocalizationManager>.Instance.GetText(ConstText.AllianceRelationWorsen),
                        value.ToString());
                    break;
            }

            // The builder is empty after a Set, so only the level-change message can appear for
            // that mode. Show types other than Record and FloatText produce no text.
            if (stringBuilder.Length > 0)
            {
                string name = allianceInfo.GetName();
                stringBuilder.ReplaceParam("Alliance", name);
                string text = stringBuilder.ToString();
                if (msgShowType == MsgShowType.Record)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                }
                else if (msgShowType == MsgShowType.FloatText)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
                }
            }

            if (allianceRelation.GetActualLevel() != oldLevel)
            {
                stringBuilder.Clear();
                string name = allianceInfo.GetName();
                stringBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.AllianceRelationChanged), Singleton<LocalizationManager>.Instance.GetText(newInfo.NameID));
                stringBuilder.ReplaceParam("Alliance", name);
                string text = stringBuilder.ToString();
                if (msgShowType == MsgShowType.Record)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                }
                else if (msgShowType == MsgShowType.FloatText)
                {
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
                }
            }

            Util.RecycleStringBuiler(stringBuilder);
        }

        // Runs after any change, including a Set with no message: family alliances whose actual
        // value is at or below InvadeRelationValue try guide step 13.
        if (allianceInfo.IsFamily &&
            allianceRelation.GetActualValue() <= SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.InvadeRelationValue)
        {
            SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(13);
        }
    }

    /// <summary>
    /// The daily tick. It rebuilds the roster only if the first MainHall found is finished,
    /// recomputes moral, decays relations with family alliances of the opposite moral sign, and
    /// re-arms the daily event at chance 0.
    /// </summary>
    private void OnDayChanged(int elapsedDays)
    {
        bool needUpdate = false;
        foreach (KeyValuePair<int, BuildingData> building in SingletonMonoBehaviour<BuildingModel>.Instance
                     .mUserData.BuildingDataMap)
        {
            // The loop stops at the first MainHall, whatever its state, so only that building
            // decides whether the roster refreshes.
            if (building.Value.InfoID == (int)BuildingType.MainHall)
            {
                if (building.Value.BuildStatus == (int)CityBuildStatus.Finished)
                {
                    needUpdate = true;
                }

                break;
            }
        }

        if (needUpdate)
        {
            UpdateEnrollList();
        }

        UpdateMoral();

        // 每日结帮派关系
        foreach (KeyValuePair<string, AllianceRelationForSchool> pair in mUserData.RelationMap)
        {
            AllianceInfo allianceInfo = SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(pair.Key);
            if (allianceInfo == null)
            {
                continue;
            }

            if (!allianceInfo.IsFamily)
            {
                continue;
            }

            // Only positive relations decay. The product is negative only when the two morals have
            // opposite signs, so a zero moral on either side stops decay.
            if (pair.Value.RelationValue > 0)
            {
                if (allianceInfo.Moral * Moral < 0)
                {
                    // The result is clamped at 0, so it never turns hostile this way. For example,
                    // with a reduction of 3, a value of 5 drops to 2 and then to 0, and stays
                    // there. Only a field on the relation object changes, so enumerating
                    // RelationMap stays valid.
                    pair.Value.RelationValue = Mathf.Clamp(
                        pair.Value.RelationValue - mGameData.RelationReduceValue, 0,
                        SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.FriendinessInterval[1]);
                }
            }
        }

        // Re-arms the daily event; LateUpdateQuarter raises the chance from 0 by 0.02 each quarter
        // until the event fires.
        mUserData.EnableDailyEvent = true;
        mUserData.DailyEventChance = 0;
    }

    /// <summary>
    /// Ends the Qifu effect once the current total quarters reach the stored end time. For flag 3
    /// it removes the qifu_buff modifier from every player character. Resetting the flag to 0 also
    /// ends the doubled prestige gains that ChangePrestige applies for flag 2.
    /// </summary>
    private void UpdateQuarter()
    {
        if (mUserData.Qifu_End_Time > 0)
        {
            if (SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters >= mUserData.Qifu_End_Time)
            {
                mUserData.Qifu_End_Time = 0;
                if(mUserData.Qifu_Flag == 3) {
                    foreach (int id in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList) {
                        Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
                        chr.RemoveModifier("qifu_buff", true);
                    }
                }

                mUserData.Qifu_Flag = 0;
                string text = Singleton<LocalizationManager>.Instance.GetText("1431");
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
            }
        }
    }

    /// <summary>
    /// Does nothing while time is stopped. Otherwise a raid that is due takes priority; in those
    /// quarters the daily event does not roll.
    /// </summary>
    private void LateUpdateQuarter()
    {
        if (SingletonMonoBehaviour<TimeModel>.Instance.TimeStop != 0)
        {
            return ;
        }

        if (SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters >= mUserData.NextInvadeTime)
        {
            // A raid takes two phases. The first due tick asks AllianceModel.TryInvade; on success
            // it warns the player and sets the raid 8 quarters later. The next due tick, with
            // PrepareInvade set, launches it.
            if (!mUserData.PrepareInvade)
            {
                if (SingletonMonoBehaviour<AllianceModel>.Instance.TryInvade())
                {
                    mUserData.PrepareInvade = true;
                    mUserData.NextInvadeTime =
                        SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + 8;
                    string text = Singleton<LocalizationManager>.Instance.GetText("717");
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.Rumor, text);
                    SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt,
                        new PromptData()
                        {
                            Buttons = PromptButton.Yes,
                            Content = text,
                            Countdown = 10,
                        });
                }
                else
                {
                    // A failed attempt retries after half a random interval. Int Range excludes
                    // the max, and the halving is integer division. For example, min 400 and max
                    // 800 with a roll of 601 retry 300 quarters later.
                    mUserData.NextInvadeTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters +
                                               UnityEngine.Random.Range(
                                                   mGameData.InvadeIntervalMin,
                                                   mGameData.InvadeIntervalMax) / 2;
                }
            }
            else
            {
                // The flag is cleared and the next raid is scheduled before Invade runs, so the
                // timer moves on even if Invade builds no intruders.
                mUserData.PrepareInvade = false;
                mUserData.NextInvadeTime = SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters +
                                           UnityEngine.Random.Range(
                                               mGameData.InvadeIntervalMin,
                                               mGameData.InvadeIntervalMax);
                Invade();
            }
        }
        else if (mUserData.EnableDailyEvent)
        {
            // The chance grows by 0.02 each quarter: 0.02 on the first roll, 0.10 on the fifth,
            // and 1.0 by the fiftieth, when it always fires. Firing disables it until the next day
            // change.
            mUserData.DailyEventChance += 0.02f;
            if (UnityEngine.Random.value < mUserData.DailyEventChance)
            {
                mUserData.EnableDailyEvent = false;
                TriggerSchoolEvent();
            }
        }
    }

    /// <summary>
    /// Stores the raid parameters that Invade, DefendSuccess and DefendFailed read later.
    /// </summary>
    public void SetInvade(string allianceID, int intruderIdx, bool invadeForRevenging = false)
    {
        mUserData.InvadeAllianceID = allianceID;
        mUserData.InvadeIntruderIdx = intruderIdx;
        mUserData.InvadeForRevenging = invadeForRevenging;
    }

    /// <summary>
    /// Creates the raiding characters for the stored alliance and opens the invade panel. Alliances
    /// with their own IntruderList use it; alliances with ModID 0 fall back to the system revenge
    /// or normal tables; any other alliance, or an unknown one, returns without a raid.
    /// </summary>
    public void Invade()
    {
        List<int> intruderList = new List<int>();
        AllianceInfo allianceInfo =
            SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(mUserData.InvadeAllianceID);
        if (allianceInfo == null)
        {
            return;
        }

        if (allianceInfo.IntruderList.Count > 0)
        {
            // Only the upper end is capped, and the capped index is written back. For example,
            // index 5 with 3 entries becomes 2, and DefendSuccess and DefendFailed later read that
            // same entry.
            mUserData.InvadeIntruderIdx = Mathf.Min(mUserData.InvadeIntruderIdx, allianceInfo.IntruderList.Count - 1);
            IntruderInfo intruderInfo = allianceInfo.IntruderList[mUserData.InvadeIntruderIdx];
            foreach (KeyValuePair<string, IntruderData> pair in intruderInfo.IntruderDataMap)
            {
                for (int j = 0; j < pair.Value.Count; j++)
                {
                    Character chr =
                        SingletonMonoBehaviour<CharacterModel>.Instance.AddChrFromInfo(pair.Key);
                    chr.SetAllMartialSkillLevel(pair.Value.Level);
                    intruderList.Add(chr.ID);
                }
            }
        }
        else if (allianceInfo.ModID == 0)
        {
            SystemIntruderInfo systemIntruderInfo;
            if (mUserData.InvadeForRevenging)
            {
                mUserData.InvadeIntruderIdx =
                    Mathf.Min(
                        SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.SystemRevengeIntruderInfos.Count -
                        1, mUserData.InvadeIntruderIdx);
                systemIntruderInfo =
                    SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.SystemRevengeIntruderInfos[
                        mUserData.InvadeIntruderIdx];
            }
            else
            {
                mUserData.InvadeIntruderIdx =
                    Mathf.Min(
                        SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.SystemNormalIntruderInfos.Count -
                        1, mUserData.InvadeIntruderIdx);
                systemIntruderInfo =
                    SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.SystemNormalIntruderInfos[
                        mUserData.InvadeIntruderIdx];
            }

            foreach (KeyValuePair<int, IntruderData> pair in systemIntruderInfo.IntruderDataMap)
            {
                for (int j = 0; j < pair.Value.Count; j++)
                {
                    Character chr =
                        SingletonMonoBehaviour<CharacterModel>.Instance.AddChrFromInfo(allianceInfo.MemberPrestList[pair.Key].TemplateID);
                    // A level of 0 or less keeps the template's own martial skill levels.
                    if (pair.Value.Level > 0)
                    {
                        chr.SetAllMartialSkillLevel(pair.Value.Level);
                    }

                    intruderList.Add(chr.ID);
                }
            }
        }
        else
        {
            return;
        }

        // With no intruders created, nothing is shown and the raid passes unnoticed.
        if (intruderList.Count > 0)
        {
            // The panel's answer: a refusal, or having nobody to dispatch, counts as an undefended
            // loss. Every path that does not reach a battle removes the intruder characters, so
            // they do not stay in CharacterModel.
            Action<bool> callback = confirm =>
            {
                if (confirm)
                {
                    using (ListPool<int>.Block(out var tempChrList))
                    {
                        SingletonMonoBehaviour<CharacterModel>.Instance
                            .GetDispatchableChrList(-1, tempChrList, false);
                        if (tempChrList.Count > 0)
                        {
                            // The chosen defenders are cached as the Defence list, so the next
                            // raid's picker starts with them selected.
                            System.Action<List<int>> onSelected = (List<int> chrList) =>
                            {
                                SingletonMonoBehaviour<CharacterModel>.Instance.CacheCharacterList(
                                    CharacterCacheType.Defence, chrList);
                                if (BattleManager.Instance.TryPrepareBattle(BattleType.Invade, BattleSettings.None,
                                        chrList, intruderList))
                                {
                                    SingletonMonoBehaviour<BattleModel>.Instance.mUserData.DefenderPosList
                                        .Clear();
                                    // Fills the 15 defender positions from the battle layout
                                    // mirrored on the x axis. For example, doubled coordinate (3,
                                    // 2) becomes (-3, 2), which is then converted to axial form.
                                    for (int i = 0; i < 15; i++)
                                    {
                                        var v2 = BattleManager.Instance.mEntityDoublePosList[i];
                                        v2 = new Vector2Int(-v2.x, v2.y);
                                        var v3 = BattleManager.Instance.mGrid.DoubledCoord2Axial(v2);
                                        SingletonMonoBehaviour<BattleModel>.Instance.mUserData.DefenderPosList
                                            .Add(v3);
                                    }
                                }
                                else
                                {
                                    // If the battle could not be prepared, the intruders are
                                    // removed, but DefendFailed is not called on this path.
                                    foreach (int chrID in intruderList)
                                    {
                                        SingletonMonoBehaviour<CharacterModel>.Instance.RemoveChr(chrID);
                                    }
                                }
                            };
                            // Cancel is disabled, so the player must pick defenders once the raid
                            // is accepted. The list is sorted by rank and holds up to 15
                            // defenders.
                            var args = new SelectCharacterArgs()
                            {
                                SortComparison =
                                    SingletonMonoBehaviour<CharacterModel>.Instance.ComparisonRank,
                                Callback = onSelected,
                                CanCancel = false,
                                ChrIDList = tempChrList,
                                DefautSelectedList = SingletonMonoBehaviour<CharacterModel>.Instance
                                    .GetCachedCharacterList(
                                        CharacterCacheType.Defence),
                                MaxCount = 15,
                            };
                            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(
                                PanelEnum.SelectCharacter, args);
                        }
                        else
                        {
                            DefendFailed(false);
                            foreach (int chrID in intruderList)
                            {
                                SingletonMonoBehaviour<CharacterModel>.Instance.RemoveChr(chrID);
                            }
                        }
                    }
                }
                else
                {
                    DefendFailed(false);
                    foreach (int chrID in intruderList)
                    {
                        SingletonMonoBehaviour<CharacterModel>.Instance.RemoveChr(chrID);
                    }
                }
            };
            string description;
            // The robber alliance is named on its own; every other alliance gets its name followed
            // by a fixed suffix.
            if (mUserData.InvadeAllianceID == SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.RobberAllianceID)
            {
                description = allianceInfo.GetName();
            }
            else
            {
                description = allianceInfo.GetName() + "弟子";
            }

            string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.AllianceInvade, description);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Invade, text, intruderList,
                callback);
        }
    }

    /// <summary>
    /// Rolls once per event group and runs at most one event from each group. The roll is walked
    /// down the list, subtracting weights. For example, with weights 30 and 20 and range 100, a
    /// roll of 42 becomes 12 after the first event and fires the second; a roll of 70 fires
    /// nothing.
    /// </summary>
    private void TriggerSchoolEvent()
    {
        foreach (KeyValuePair<string, List<SchoolEvent>> groupPair in mGameData.SchoolEvents)
        {
            // A group missing from the weight map leaves totalWeight at 0, so Range(0, 0) returns
            // 0.
            mEventTotalWeightMap.TryGetValue(groupPair.Key, out int totalWeight);
            int weight = UnityEngine.Random.Range(0, totalWeight);
            foreach (SchoolEvent schoolEvent in groupPair.Value)
            {
                // 检查冷却及可触发性
                if (weight < schoolEvent.Weight && (!mUserData.EventIntervalMap.TryGetValue(schoolEvent.ID, out int interval) || !(interval > SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters)))
                {
                    // A TriggerID takes precedence. The trigger runs inside a pooled context that
                    // is recycled afterwards; only events without one go through the reflected
                    // function map.
                    if (schoolEvent.TriggerID != null)
                    {
                        Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                        SingletonMonoBehaviour<TriggerModel>.Instance.ExecuteIgnoreEvent(schoolEvent.TriggerID,
                            false, context, false);
                        SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
                    }
                    else
                    {
                        SchoolEventFunctionMap[schoolEvent.FunctionName].Invoke();
                    }

                    // The cooldown is stored as an absolute quarter number; events with an
                    // Interval of 0 or less never cool down.
                    if (schoolEvent.Interval > 0)
                    {
                        mUserData.EventIntervalMap[schoolEvent.ID] =
                            SingletonMonoBehaviour<TimeModel>.Instance.TotalQuarters + schoolEvent.Interval;
                    }

                    break;
                }

                weight -= schoolEvent.Weight;
            }
        }
    }

    /// <summary>
    /// Settles a won raid: it reports the result, moves each intruder's equip-slot-0 item into the
    /// vault with a record, and grants the BonusPrestige of the same intruder entry that Invade
    /// used.
    /// </summary>
    private void DefendSuccess()
    {
        AllianceInfo allianceInfo =
            SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(mUserData.InvadeAllianceID);
        string tag;
        if (allianceInfo.ID == SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.RobberAllianceID)
        {
            tag = allianceInfo.GetName();
        }
        else
        {
            tag = allianceInfo.GetName() + "弟子";
        }

        string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.InvadeFailed, tag);
        SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt,
            new PromptData()
            {
                Content = text,
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                Buttons = PromptButton.Yes
            });
        List<int> enemyList = BattleManager.Instance.GetBattleEnemies();
        for (int i = 0; i < enemyList.Count; i++)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(enemyList[i]);
            if (chr.TryGetEquipItem(0, out ItemData weaponData))
            {
                // The item is taken off the character and loses its WearerID before entering the
                // vault, so it is no longer tied to an intruder that OnBattleEnd is about to
                // remove.
                chr.EquipMap.Remove(0);
                weaponData.RemoveProperty(ItemProperty.WearerID);
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, weaponData, 1,
                    MsgShowType.None);
                string itemText =
                    Singleton<LocalizationManager>.Instance.FormatTextID(
                        ConstText.IntruderItem, chr.GetName(), weaponData.GetFullName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, itemText);
            }
        }

        if (allianceInfo != null)
        {
            if (allianceInfo.IntruderList.Count > 0)
            {
                IntruderInfo info = allianceInfo.IntruderList[mUserData.InvadeIntruderIdx];
                if (info.BonusPrestige != 0)
                {
                    ChangePrestige(info.BonusPrestige, MsgShowType.Record);
                }
            }
            else if (allianceInfo.ModID == 0)
            {
                if (mUserData.InvadeForRevenging)
                {
                    SystemIntruderInfo info =
                        SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.SystemRevengeIntruderInfos[
                            mUserData.InvadeIntruderIdx];
                    ChangePrestige(info.BonusPrestige, MsgShowType.Record);
                }
                else
                {
                    SystemIntruderInfo info =
                        SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.SystemNormalIntruderInfos[
                            mUserData.InvadeIntruderIdx];
                    ChangePrestige(info.BonusPrestige, MsgShowType.Record);
                }
            }
        }
    }

    /// <summary>
    /// Settles a lost raid. hasBattle separates a lost fight from an undefended one, which picks
    /// the prompt text and the money ratio. Both then lose money, valuable items and the intruder
    /// entry's BonusPrestige; only a lost fight kills the defenders.
    /// </summary>
    private void DefendFailed(bool hasBattle)
    {
        AllianceInfo allianceInfo =
            SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(mUserData.InvadeAllianceID);

        // 守城失败
        if (hasBattle)
        {
            string text1 = Singleton<LocalizationManager>.Instance.GetText(ConstText.InvadeSuccess);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = text1,
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                Buttons = PromptButton.Yes
            });
        }
        else
        {
            string text1 = Singleton<LocalizationManager>.Instance.GetText(ConstText.NoDefender);
            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Prompt, new PromptData()
            {
                Content = text1,
                YesText = Singleton<LocalizationManager>.Instance.GetText(ConstText.Confirm),
                Buttons = PromptButton.Yes
            });
        }

        int oldMoney = SingletonMonoBehaviour<ItemModel>.Instance.GetMoney();
        float ratio =
            hasBattle ? mGameData.InvadeLoseMoneyRatio : mGameData.NoDefendMoneyRatio;
        // The loss is a fraction of current money, truncated. For example, 1000 money with a ratio
        // of 0.2 loses 200, and 999 with 0.2 loses 199.
        int actualCost = (int)(oldMoney * ratio);
        SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(-actualCost, MsgShowType.None);
        string moneyText = SingletonMonoBehaviour<ItemModel>.Instance.GetMoneyText(actualCost);
        string text = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.InvadeLose, moneyText);
        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);

        // 销毁小偷可以偷走的物品
        using (ListPool<ItemData>.Block(out var itemList))
        {
            // Items are gathered first and consumed afterwards, so the vault is not changed while
            // it is being enumerated. Only salable items with a Value of at least 100 qualify.
            foreach (KeyValuePair<int, InventoryList> pair in SingletonMonoBehaviour<ItemModel>.Instance.Inventory
                         [InventoryType.Vault])
            {
                foreach (int itemID in pair.Value)
                {
                    ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo) &&
                        itemInfo.CheckAttributes(ItemInfoAttributes.Salable) &&
                        itemData.GetProperty(ItemProperty.Value) >= 100)
                    {
                        itemList.Add(itemData);
                    }
                }
            }

            // The most valuable items are taken first, up to 5 units in total. Each item loses a
            // random 1 to the remaining count, capped at its amount. For example, with 5
            // remaining, a roll of 3 on an item of 2 takes 2, leaving 3.
            itemList.Sort(SortItemDataByValue);
            int count = 5;
            foreach (ItemData itemData in itemList)
            {
                int consumeCount = UnityEngine.Random.Range(1, count + 1);
                if (itemData.Amount <= consumeCount)
                {
                    consumeCount = itemData.Amount;
                }

                string itemText = itemData.GetFullName(consumeCount);
                string invadeLog = Singleton<LocalizationManager>.Instance.FormatTextID(
                    ConstText.InvadeLose, itemText);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, invadeLog);
                SingletonMonoBehaviour<ItemModel>.Instance.Inventory
                    .ConsumeItemByDataID(InventoryType.Vault, itemData.ID, consumeCount,
                        MsgShowType.None);
                count -= consumeCount;
                if (count == 0)
                {
                    break;
                }
            }
        }

        if (hasBattle)
        {
            bool haveLeader = false;
            foreach (int chrID in BattleManager.Instance.PlayerChrIDList)
            {
                if (chrID == SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.LeaderChrID)
                {
                    haveLeader = true;
                    break;
                }
            }

            // If the leader fought and lost, the game ends. Otherwise every defender in the battle
            // dies, through its map entity when it has one, and each death is recorded.
            if (haveLeader)
            {
                SingletonMonoBehaviour<GlobalManager>.Instance.EndGame(true);
            }
            else
            {
                foreach (int chrID in BattleManager.Instance.PlayerChrIDList)
                {
                    Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                    string name = chr?.GetName();
                    MapEntityData mapEntity = SingletonMonoBehaviour<MapEntityModel>.Instance
                        .GetEntityByChrID(chr.ID);
                    if (mapEntity != null)
                    {
                        SingletonMonoBehaviour<MapEntityModel>.Instance
                            .DestructEntityImmediate(mapEntity, EntityDestructType.Dead, true);
                    }
                    else
                    {
                        SingletonMonoBehaviour<CharacterModel>.Instance.RemoveChr(chrID, chr, true);
                    }

                    string deadLog = Singleton<LocalizationManager>.Instance.FormatTextID(
                        ConstText.DiscipleDead, name);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, deadLog);
                }
            }
        }

        if (allianceInfo != null)
        {
            if (allianceInfo.IntruderList.Count > 0)
            {
                IntruderInfo info = allianceInfo.IntruderList[mUserData.InvadeIntruderIdx];
                if (info.BonusPrestige != 0)
                {
                    // The same BonusPrestige that a win grants is subtracted here; ChangePrestige
                    // ignores it when it is 0.
                    ChangePrestige(-info.BonusPrestige, MsgShowType.Record);
                }
            }
            else if (allianceInfo.ModID == 0)
            {
                if (mUserData.InvadeForRevenging)
                {
                    SystemIntruderInfo info =
                        SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.SystemRevengeIntruderInfos[
                            mUserData.InvadeIntruderIdx];
                    ChangePrestige(-info.BonusPrestige, MsgShowType.Record);
                }
                else
                {
                    SystemIntruderInfo info =
                        SingletonMonoBehaviour<AllianceModel>.Instance.mGameData.SystemNormalIntruderInfos[
                            mUserData.InvadeIntruderIdx];
                    ChangePrestige(-info.BonusPrestige, MsgShowType.Record);
                }
            }
        }
    }

    /// <summary>
    /// Negating CompareTo sorts items by descending Value. For example, 300 against 100 gives -1,
    /// so 300 comes first.
    /// </summary>
    private int SortItemDataByValue(ItemData itemData1, ItemData itemData2)
    {
        return -itemData1.GetProperty(ItemProperty.Value).CompareTo(itemData2.GetProperty(ItemProperty.Value));
    }

    /// <summary>
    /// Only Invade battles are handled. The success or failure handler runs before the enemies are
    /// removed, because DefendSuccess still reads their equipment.
    /// </summary>
    public void OnBattleEnd(BattleData battleData)
    {
        if (battleData.Type != BattleType.Invade)
        {
            return;
        }

        if (battleData.Result == BattleResult.PlayerWin)
        {
            DefendSuccess();
        }
        else
        {
            DefendFailed(true);
        }

        List<int> enemyList = BattleManager.Instance.GetBattleEnemies();
        foreach (int chrID in enemyList)
        {
            SingletonMonoBehaviour<CharacterModel>.Instance.RemoveChr(chrID);
        }
    }

    /// <summary>
    /// Get-or-create: an existing record is returned unchanged. A new one starts with no dispatch
    /// or schedule, building IDs of -1 and Progress 1.
    /// </summary>
    public WorkData AddWorkData(int chrID)
    {
        if (!mUserData.WorkDataMap.TryGetValue(chrID, out WorkData workData))
        {
            workData = new WorkData()
            {
                ChrID = chrID,
                Dispatch = DispatchType.None,
                Schedule = DispatchType.None,
                DispatchBuildingID = -1,
                ScheduleBuildingID = -1,
                Progress = 1,
            };
            mUserData.WorkDataMap[chrID] = workData;
        }

        return workData;
    }

    /// <summary>
    /// Characters without a work record count as not dispatched.
    /// </summary>
    public bool IsDispatchTo(int chrId, DispatchType dispatchType)
    {
        if (mUserData.WorkDataMap.TryGetValue(chrId, out var workData))
        {
            return workData.Dispatch == dispatchType;
        }

        return false;
    }

    /// <summary>
    /// Returns null when the character has no work record.
    /// </summary>
    public WorkData GetWorkData(int chrID)
    {
        mUserData.WorkDataMap.TryGetValue(chrID, out WorkData workData);
        return workData;
    }

    public void RemoveWorkData(int chrID)
    {
        mUserData.WorkDataMap.Remove(chrID);
    }

      /// <summary>
      /// A zero change returns without a message. Otherwise every dispatched traveller's raw moral
      /// changes by the same amount, and the record shows the size of the change, for example -3 is
      /// shown as 3 under the reduce text.
      /// </summary>
      public void GainMoralFromTravel(int gainMoral)
    {
        if (gainMoral == 0)
        {
            return;
        }

        foreach (int chrID in SingletonMonoBehaviour<MapModel>.Instance.mUserData.DispatchedChrIDList)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            chr.ChangeStatRawValue(CharacterPropertyType.Moral, gainMoral);
        }

        if (gainMoral > 0)
        {
            string text =
                Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.TravelersIncreaseMoral, gainMoral.ToString());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
        }
        else
        {
            string text =
                Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.TravelersReduceMoral, (-gainMoral).ToString());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, text);
        }
    }

    /// <summary>
    /// The integer average of the player characters' current moral, truncated toward zero. For
    /// example, 10, 15 and -4 average 21 / 3 = 7. With no player characters it returns 0.
    /// </summary>
    public int GetPredictedMoral()
    {
        int predict = 0;
        foreach (int id in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
            predict += chr.GetCurrentValue(CharacterPropertyType.Moral);
        }

        if (SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList.Count > 0)
        {
            predict /= SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList.Count;
        }

        return predict;
    }

    /// <summary>
    /// Same average as GetPredictedMoral, but stored in the saved Moral. The broadcast is sent only
    /// when there is at least one player character; with none, Moral is left at 0 without notice.
    /// </summary>
    public void UpdateMoral()
    {
        Moral = 0;
        foreach (int id in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(id);
            Moral += chr.GetCurrentValue(CharacterPropertyType.Moral);
        }

        if (SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList.Count > 0)
        {
            Moral /= SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList.Count;
            EventDispatcher.Broadcast("School.UpdateMoral");
        }
    }

    /// <summary>
    /// Money plus half the Value of each salable vault item times its amount. The halving uses
    /// integer division, so a Value of 15 counts as 7. The total is summed in a long and capped at
    /// int.MaxValue on return.
    /// </summary>
    public int GetAllWealth()
    {
        long wealth = SingletonMonoBehaviour<ItemModel>.Instance.GetMoney();
        foreach (KeyValuePair<int, InventoryList> pair in SingletonMonoBehaviour<ItemModel>.Instance.Inventory
                     [InventoryType.Vault])
        {
            foreach (int itemID in pair.Value)
            {
                ItemData itemData = SingletonMonoBehaviour<ItemModel>.Instance.GetItemDataByID(itemID);
                if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData?.InfoID, out var itemInfo) ||
                    !itemInfo.CheckAttributes(ItemInfoAttributes.Salable))
                {
                    continue;
                }

                int amount = itemData.Amount;
                int item = itemData.GetProperty(ItemProperty.Value) / 2;
                wealth += item * amount;
                // The break leaves only the inner loop; the outer loop continues, and the final
                // comparison still caps the result.
                if (wealth >= Int32.MaxValue)
                {
                    break;
                }
            }
        }

        return wealth > Int32.MaxValue ? Int32.MaxValue : (int)wealth;
    }

    /// <summary>
    /// Picks one random character who is working in school, is not in any of the five resting or
    /// striking dispatches, and lacks characteristic "62". That character gets the sudden-happy
    /// modifier with arguments 1440 and 1, and the event is recorded.
    /// </summary>
    private void HappyEvent()
    {
        using (ListPool<Character>.Block(out var tempChrList))
        {
            foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
            {
                WorkData workData = GetWorkData(chrID);
                if (!workData.WorkingInSchool())
                    continue;
                if (workData.Dispatch == DispatchType.Sleeping || workData.Dispatch == DispatchType.Lying ||
                    workData.Dispatch == DispatchType.Introspection || workData.Dispatch == DispatchType.SeeDoctor ||
                    workData.Dispatch == DispatchType.Strike)
                    continue;
                Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                if (character == null)
                {
                    continue;
                }

                if (character.Characteristics != null && character.Characteristics.Contains("62"))
                {
                    continue;
                }

                tempChrList.Add(character);
            }

            if (tempChrList.Count > 0)
            {
                Character chr = tempChrList.GetRandomValue();
                chr.AddModifier("school-suddenhappy", 1440, 1);
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("2012", chr.GetName(),
                    mUserData.SchoolName);
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
            }
        }
    }

    /// <summary>
    /// Like HappyEvent, but only sleepers are excluded, and the blocking characteristic is "61".
    /// </summary>
    private void SadEvent()
    {
        using (ListPool<Character>.Block(out var tempChrList))
        {
            foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
            {
                WorkData workData = GetWorkData(chrID);
                if (!workData.WorkingInSchool())
                    continue;
                if (workData.Dispatch == DispatchType.Sleeping)
                    continue;
                Character character = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                if (character == null)
                {
                    continue;
                }

                if (character.Characteristics != null && character.Characteristics.Contains("61"))
                {
                    continue;
                }

                tempChrList.Add(character);
            }

            if (tempChrList.Count > 0)
            {
                Character chr = tempChrList.GetRandomValue();
                chr.AddModifier("school-suddensad", 1440, 1);
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("2013", chr.GetName());
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
            }
        }
    }

    /// <summary>
    /// Gives at most one character, the first in PlayerChrIDList order who is mining or exploring
    /// and passes a luck roll, a random item from RandomEquipList with random quality. The loop
    /// stops after the first passing roll, even if the item lookup fails.
    /// </summary>
    private void GainRandomWeapon()
    {
        foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
        {
            WorkData workData = GetWorkData(chrID);
            if (workData.Dispatch == DispatchType.Mine ||
                SingletonMonoBehaviour<ScheduleModel>.Instance.IsScheduleExplore(workData.Dispatch))
            {
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                int luck = chr.GetCurrentValue(CharacterPropertyType.Lucky);
                // The chance starts at 0.05 and rises by 0.05 per started 10 luck above 25, with
                // luck 50 adding a further 0.1. For example, luck 25 gives 0.05, luck 30 gives
                // 0.10, and luck 50 gives 0.05 + 3 × 0.05 + 0.1 = 0.30.
                float chance = 0.05f + Mathf.CeilToInt(Mathf.Clamp(luck - 25, 0, 25) * 0.1f) * 0.05f;
                if (luck == 50)
                {
                    chance += 0.1f;
                }

                if (UnityEngine.Random.value < chance)
                {
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(mGameData.RandomEquipList.GetRandomValue(), out var weaponInfo))
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.Inventory
                            .AddItem(InventoryType.Vault, weaponInfo.ID, 1,
                                SingletonMonoBehaviour<ItemModel>.Instance.RandomQuality(), MsgShowType.None);
                        StringBuilder stringBuilder = Util.GetStringBuilder();
                        // The place name in the message comes from the character's dispatch
                        // building.
                        BuildingData buildingData = SingletonMonoBehaviour<BuildingModel>.Instance
                            .GetBuildingDataByID(workData.DispatchBuildingID);
                        string positionName = SingletonMonoBehaviour<BuildingModel>.Instance
                            .GetBuildingInfoByID(buildingData.InfoID).GetName();
                        stringBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.GainRandomItem),
                            chr.GetName(),
                            positionName,
                            weaponInfo.GetFullName());
                        string text = stringBuilder.ToString();
                        Util.RecycleStringBuiler(stringBuilder);
                        chr.AddModifier("school-lucky", 1440, 1);
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Like GainRandomWeapon, but only explorers qualify and the item comes from
    /// RandomMedicineList.
    /// </summary>
    private void GainRandomMedicine()
    {
        foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
        {
            WorkData workData = GetWorkData(chrID);
            if (SingletonMonoBehaviour<ScheduleModel>.Instance.IsScheduleExplore(workData.Dispatch))
            {
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                int luck = chr.GetCurrentValue(CharacterPropertyType.Lucky);
                // No base chance: it is 0.08 per started 5 luck above 30. For example, luck 30
                // gives 0, luck 31 gives 0.08, luck 40 gives 0.16, and luck 50 gives 0.32 + 0.1 =
                // 0.42.
                float chance = Mathf.CeilToInt(Mathf.Clamp(luck - 30, 0, 20) * 0.2f) * 0.08f;
                if (luck == 50)
                {
                    chance += 0.1f;
                }

                if (UnityEngine.Random.value < chance)
                {
                    if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(mGameData.RandomMedicineList.GetRandomValue(), out var medicineInfo))
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, medicineInfo.ID,
                            1);
                        StringBuilder stringBuilder = Util.GetStringBuilder();
                        BuildingData buildingData = SingletonMonoBehaviour<BuildingModel>.Instance
                            .GetBuildingDataByID(workData.DispatchBuildingID);
                        string positionName = SingletonMonoBehaviour<BuildingModel>.Instance
                            .GetBuildingInfoByID(buildingData.InfoID).GetName();
                        stringBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.GainRandomItem),
                            chr.GetName(), positionName, medicineInfo.GetFullName());
                        string text = stringBuilder.ToString();
                        Util.RecycleStringBuiler(stringBuilder);
                        chr.AddModifier("school-lucky", 1440, 1);
                        SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Gives at most one character 100000 experience in the knowledge its dispatch requires. The
    /// first character in list order whose skill is unlearned or below level 500 and who passes a
    /// 50% roll gets it, learning the skill first if needed.
    /// </summary>
    private void GainSkillExp()
    {
        foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
        {
            WorkData workData = GetWorkData(chrID);
            DispatchInfo dispatchInfo =
                SingletonMonoBehaviour<CharacterModel>.Instance.GetDispatchInfo((int)workData.Dispatch);
            if (dispatchInfo.RequiredKnowledge != null)
            {
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                KnowledgeSkillData knowledgeSkillData = chr.GetKnowledgeData(dispatchInfo.RequiredKnowledge);
                if ((knowledgeSkillData == null || knowledgeSkillData.Lvl < 500) && UnityEngine.Random.value < 0.5f)
                {
                    if (knowledgeSkillData == null)
                    {
                        knowledgeSkillData = chr.LearnKnowledgeSkill(dispatchInfo.RequiredKnowledge);
                    }

                    var info = SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(
                        knowledgeSkillData.ID);
                    knowledgeSkillData.GainExp(chr, 100000, Int32.MaxValue, false, false);
                    StringBuilder stringBuilder = Util.GetStringBuilder();
                    string name = Singleton<LocalizationManager>.Instance.GetText(dispatchInfo.nameID);
                    stringBuilder.AppendFormat(Singleton<LocalizationManager>.Instance.GetText(ConstText.GainSkillExp), chr.GetName(),
                        name,
                        info.GetName());
                    string text = stringBuilder.ToString();
                    Util.RecycleStringBuiler(stringBuilder);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);

                    break;
                }
            }
        }
    }

    /// <summary>
    /// One disease is chosen for the whole event. Each player character who does not already have
    /// it catches it with the chance DiseaseChance gives for that character's rank. Severity is a
    /// random value from 20000 up to 100000 minus rank × 5000, exclusive; for example, rank 2 gives
    /// 20000 to 89999.
    /// </summary>
    private void DiseaseEvent()
    {
        string injuryName = mGameData.DiseaseList.GetRandomValue();
        foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
        {
            Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
            if ((chr.InjuryMap == null || !chr.InjuryMap.ContainsKey(injuryName)) &&
                UnityEngine.Random.value < mGameData.DiseaseChance[chr.GetRank()])
            {
                chr.AddInjury(injuryName, UnityEngine.Random.Range(20000, 100000 - chr.GetRank() * 5000));
            }
        }
    }

    /// <summary>
    /// 弟子进步
    /// </summary>
    private void TalentEvent()
    {
        // Picks one random character whose dispatch is in TalentEventRequiredDispatchMap and
        // raises one stat tied to that dispatch by 1, but only while the stat is below 36. If the
        // chosen stat is already at the cap, the event does nothing.
        using (ListPool<int>.Block(out var tempList))
        {
            foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
            {
                WorkData workData = GetWorkData(chrID);
                if (TalentEventRequiredDispatchMap.Contains((int)workData.Dispatch))
                {
                    tempList.Add(chrID);
                }
            }

            if (tempList.Count > 0)
            {
                string text = string.Empty;
                CharacterPropertyType statType = CharacterPropertyType.None;
                int value = 0;
                Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(tempList.GetRandomValue());
                WorkData workData = GetWorkData(chr.ID);
                switch (workData.Dispatch)
                {
                    case DispatchType.Mine:
                        if (chr.GetCurrentValue(CharacterPropertyType.LvLi) < 36)
                        {
                            statType = CharacterPropertyType.LvLi;
                            value = 1;
                            text = "{0}在挖矿的过程中身体得到了锻炼，膂力提升了一点。";
                        }

                        break;
                    case DispatchType.Alchemy:
                        if (chr.GetCurrentValue(CharacterPropertyType.GenGu) < 36)
                        {
                            statType = CharacterPropertyType.GenGu;
                            value = 1;
                            text = "{0}在炼药时无意中炼出一颗不知名的丹药，服下后根骨提升了一点。";
                        }

                        break;
                    case DispatchType.Train:
                        // The stat follows the type list of the skill being trained. Type 0 splits
                        // 50/50 between WuXing and GenGu; if that fails, type 1 tries ShenFa, and
                        // then type 2 tries LvLi. For example, types {0, 2} with GenGu already at
                        // 36 fall through to LvLi.
                        string martialSkillID = chr.playerData.mTrainingMartialID;
                        MartialSkillInfo skillInfo =
                            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialSkillID);
                        bool success = false;
                        if (skillInfo.TypeList.Contains(0))
                        {
                            if (UnityEngine.Random.value < 0.5f)
                            {
                                if (chr.GetCurrentValue(CharacterPropertyType.WuXing) < 36)
                                {
                                    success = true;
                                    statType = CharacterPropertyType.WuXing;
                                    value = 1;
                                    text = "{0}在修炼过程中对内力的运行有了更深的理解，只觉豁然开朗，悟性提升了一点。";
                                }
                            }
                            else
                            {
                                if (chr.GetCurrentValue(CharacterPropertyType.GenGu) < 36)
                                {
                                    success = true;
                                    statType = CharacterPropertyType.GenGu;
                                    value = 1;
                                    text = "{0}在修炼过程中突然内息紊乱，调息时误打误撞之下竟然冲破了一处经脉的瓶颈，根骨提升了一点。";
                                }
                            }
                        }

                        if (!success && skillInfo.TypeList.Contains(1))
                        {
                            if (chr.GetCurrentValue(CharacterPropertyType.ShenFa) < 36)
                            {
                                success = true;
                                statType = CharacterPropertyType.ShenFa;
                                value = 1;
                                text = "{0}在修炼轻功的过程中身体变得更加灵活，身法提升了一点。";
                            }
                        }

                        if (!success && skillInfo.TypeList.Contains(2))
                        {
                            if (chr.GetCurrentValue(CharacterPropertyType.LvLi) < 36)
                            {
                                statType = CharacterPropertyType.LvLi;
                                value = 1;
                                text = "{0}在修炼的过程中身体得到有效地锻炼，膂力提升了一点。";
                            }
                        }

                        break;
                    case DispatchType.Sleeping:
                        if (chr.GetCurrentValue(CharacterPropertyType.WuXing) < 36)
                        {
                            statType = CharacterPropertyType.WuXing;
                            value = 1;
                            text = "{0}在睡梦中遇到了仙人指点，解开了不少武学上的困惑，悟性提升了一点。";
                        }

                        break;
                    case DispatchType.Writing:
                        if (chr.GetCurrentValue(CharacterPropertyType.WuXing) < 36)
                        {
                            statType = CharacterPropertyType.WuXing;
                            value = 1;
                            text = "{0}在抄写的过程中对武学的理解更上一层楼，悟性提升了一点。";
                        }

                        break;
                    case DispatchType.Cutdown:
                        if (chr.GetCurrentValue(CharacterPropertyType.LvLi) < 36)
                        {
                            statType = CharacterPropertyType.LvLi;
                            value = 1;
                            text = "{0}在砍树时身体得到了锻炼，膂力提升了一点。";
                        }

                        break;
                    case DispatchType.Hunt:
                        if (UnityEngine.Random.value < 0.5f)
                        {
                            if (chr.GetCurrentValue(CharacterPropertyType.LvLi) < 36)
                            {
                                statType = CharacterPropertyType.LvLi;
                                value = 1;
                                text = "{0}通过打猎体魄变得更加强健，膂力提升了一点。";
                            }
                        }
                        else
                        {
                            if (chr.GetCurrentValue(CharacterPropertyType.ShenFa) < 36)
                            {
                                statType = CharacterPropertyType.ShenFa;
                                value = 1;
                                text = "{0}通过打猎身体变得更加灵活，身法提升了一点。";
                            }
                        }

                        break;
                    case DispatchType.Gather:
                        if (UnityEngine.Random.value < 0.5f)
                        {
                            if (chr.GetCurrentValue(CharacterPropertyType.GenGu) < 36)
                            {
                                statType = CharacterPropertyType.GenGu;
                                value = 1;
                                text = "{0}在采集时发现了一颗黄澄澄的果子，吃下后感觉身体一阵舒畅，根骨提升了一点。";
                            }
                        }
                        else
                        {
                            if (chr.GetCurrentValue(CharacterPropertyType.WuXing) < 36)
                            {
                                statType = CharacterPropertyType.WuXing;
                                value = 1;
                                text = "{0}在采集时发现了一颗不知名的果子，吃下后感觉头脑清明，悟性提升了一点。";
                            }
                        }

                        break;
                }

                // Text is set only when a stat was chosen, so an empty text means no change and no
                // record.
                if (text.Length > 0)
                {
                    text = string.Format(text, chr.GetName());
                    chr.GetStat(statType).ChangeCurrentRawValue(value);

                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
                }
            }
        }
    }

    /// <summary>
    /// A random family alliance with a non-negative actual relation asks for items the vault can
    /// cover. Entries of AllianceDemandCountMap are shuffled, and the first one the vault has at
    /// least its base count of becomes the demand. At most one dialog opens per event.
    /// </summary>
    private void AllianceDemand()
    {
        using (ListPool<AllianceData>.Block(out var tempList))
        {
            foreach (KeyValuePair<string, AllianceRelationForSchool> pair in mUserData.RelationMap)
            {
                AllianceInfo allianceInfo =
                    SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(pair.Key);
                if (allianceInfo == null || !allianceInfo.IsFamily)
                {
                    continue;
                }

                if (pair.Value.GetActualValue() < 0)
                {
                    continue;
                }

                AllianceData allianceData =
                    SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceData(pair.Key);
                if (allianceData != null)
                {
                    tempList.Add(allianceData);
                }
            }

            if (tempList.Count > 0)
            {
                AllianceData allianceData = tempList.GetRandomValue();

                using (ListPool<KeyValuePair<string, int>>.Block(out var items))
                {
                    foreach (KeyValuePair<string, int> pair in mGameData.AllianceDemandCountMap)
                    {
                        items.Add(pair);
                    }

                    items.RandomSort();
                    foreach (KeyValuePair<string, int> itemPair in items)
                    {
                        int count =
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory[InventoryType.Vault].GetItemAmount(
                                itemPair.Key);
                        if (count >= itemPair.Value)
                        {
                            AllianceInfo allianceInfo =
                                SingletonMonoBehaviour<AllianceModel>.Instance.GetAllianceInfo(allianceData.ID);
                            //这里用来随机所需的物品数量
                            int needCount = Mathf.Clamp(UnityEngine.Random.Range(itemPair.Value, count),
                                itemPair.Value, itemPair.Value * 3);
                            // The relation bonus scales with the request: 30 × need / base,
                            // rounded up. For example, base 10 with need 25 gives 75, and need 10
                            // gives 30.
                            int bonus = Mathf.CeilToInt(30 * (float)needCount / itemPair.Value);
                            SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemPair.Key, out var itemInfo);

                            string itemName = itemInfo.GetFullName(needCount);
                            string text = Singleton<LocalizationManager>.Instance.FormatTextID("1319",
                                allianceInfo.GetName(), itemName, mUserData.SchoolName);
                            // Button 0 accepts: it consumes the items at that moment and raises
                            // the relation by bonus in Increase mode, which also raises the
                            // alliance's own favor. Any other button only logs a refusal.
                            Action<int> callback = id =>
                            {
                                if (id == 0)
                                {
                                    string acceptText = Singleton<LocalizationManager>.Instance.FormatTextID("1322",
                                        allianceInfo.GetName());
                                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School,
                                        acceptText);
                                    SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByInfoID(
                                        InventoryType.Vault, itemInfo.ID, needCount,
                                        true, MsgShowType.None);

                                    ChangeAllianceRelationValue(allianceData.ID, bonus,
                                        ValueAlterMode.Increase, MsgShowType.Record);
                                }
                                else
                                {
                                    string refuseText = Singleton<LocalizationManager>.Instance.FormatTextID("1323",
                                        allianceInfo.GetName());
                                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School,
                                        refuseText);
                                }
                            };
                            // The dialog defaults to button 1, the refusal, and has a 30-second
                            // countdown. Its two buttons are added afterwards by broadcasts that
                            // use the same DialogID.
                            SingletonMonoBehaviour<UIManager>.Instance.OpenUnique(PanelEnum.Dialog,
                                new DialogData()
                                {
                                    Content = text,
                                    DialogID = "AllianceDemandEvent",
                                    Type = DialogType.Custom,
                                    DefaultBtnID = 1,
                                    Countdown = 30,
                                    Callback = callback
                                });
                            EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", (ulong)0, "AllianceDemandEvent",
                                0, Singleton<LocalizationManager>.Instance.FormatTextID("1320", count.ToString()));
                            EventDispatcher.Broadcast("Dialog.CreateNoTooltipButton", (ulong)0, "AllianceDemandEvent",
                                1, Singleton<LocalizationManager>.Instance.GetText(ConstText.LetItGo));
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A random miner finds an ore. Below school level 2 it comes from SpecialMineTable; otherwise
    /// it is one of three fixed item IDs with equal odds, since Range(0, 3) yields 0, 1 or 2.
    /// </summary>
    private void DiscoverInStope()
    {
        using (ListPool<Character>.Block(out var tempList))
        {
            foreach (int chrID in SingletonMonoBehaviour<CharacterModel>.Instance.mUserData.PlayerChrIDList)
            {
                WorkData workData = GetWorkData(chrID);
                if (workData != null && workData.Dispatch == DispatchType.Mine)
                {
                    Character chr = SingletonMonoBehaviour<CharacterModel>.Instance.GetChrByID(chrID);
                    if (chr != null)
                    {
                        tempList.Add(chr);
                    }
                }
            }

            if (tempList.Count > 0)
            {
                Character chr = tempList.GetRandomValue();
                StopeData stopeData = SingletonMonoBehaviour<StopeModel>.Instance.GetStopeData();
                string itemID;
                if (GetSchoolLevel() < 2)
                {
                    var specialMineTable = SingletonMonoBehaviour<StopeModel>.Instance.mGameData.SpecialMineTable;
                    itemID = specialMineTable[UnityEngine.Random.Range(0, specialMineTable.Length)];
                }
                else
                {
                    itemID = UnityEngine.Random.Range(0, 3) switch
                    {
                        1 => "qixueshi",
                        2 => "xifangyijin",
                        _ => "kunlunyu"
                    };
                }

                int luck = chr.GetCurrentValue(CharacterPropertyType.Lucky);
                int count = 1;
                // Luck gives the chance of a second unit. For example, luck 30 gives 2 units 30%
                // of the time.
                if (UnityEngine.Random.value < luck * 0.01f)
                {
                    count++;
                }

                SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Vault, itemID, count);

                SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemID, out var info);
                string text = Singleton<LocalizationManager>.Instance.FormatTextID("1957", chr.GetName(),
                    count.ToString(), info.GetUnitName(), info.GetText("Name"));
                SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.School, text);
            }
        }
    }

    /// <summary>
    /// Saves the school game tables through GlobalManager rather than the player's save.
    /// </summary>
    public void SaveByEditor()
    {
        SingletonMonoBehaviour<GlobalManager>.Instance.SaveGameData(GameDataType.School);
    }

    /// <summary>
    /// The mod hooks are empty: this model saves no mod data, reports 0 mod files and loads nothing
    /// from mods.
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
