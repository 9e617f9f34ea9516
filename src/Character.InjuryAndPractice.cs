/*
 * Tracks a character's injuries and poisons, decides whether martial skills and knowledge can be
 * learned, turns practice time or potential into skill experience, and applies item use. Injury
 * state lives in InjuryMap, keyed by injury ID. Adding an injury and removing it are paired: while
 * the character has joined the school, each adds or removes an "Injured" or "Ill" modifier that
 * matches the injury's type. Martial practice paths first ask GetMartialPotentialUpgrades for a
 * level cap, then scale experience through GetMartialImprovePerPotential. Knowledge consultation
 * spends Potential by running PracticeKnowledge repeatedly.
 */
using System;
using System.Collections.Generic;
using ExcelDataReader.Log;
using UnityEngine;

public partial class Character
{
    /// <summary>
    /// Injury IDs with no InjuryInfo are ignored. A new ID creates an entry with status 0 and the
    /// given progress, then broadcasts the addition. An ID already present adds to its progress
    /// instead, so adding 20 to an injury at 30 gives 50, and no modifier or broadcast is repeated.
    /// </summary>
    public void AddInjury(string injuryID, int progress)
    {
        InjuryInfo injury = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(injuryID);
        if (injury == null)
            return;
        // The map is created lazily, so a character with no injuries may still hold a null
        // InjuryMap. Other methods here null-check it before reading.
        InjuryMap ??= new Dictionary<string, InjuryData>();
        if (!InjuryMap.TryGetValue(injuryID, out var injuryData))
        {
            injuryData = new InjuryData()
                { ID = injuryID, Status = 0, Progress = progress };
            InjuryMap[injuryID] = injuryData;
            // Effects are computed only after the entry is stored in the map. UpdateEffect
            // receives this character, so it can read the new entry.
            injuryData.UpdateEffect(injury, this);
            EventDispatcher.Broadcast("Character.AddInjury", ID, injuryData);
            // The Injured or Ill modifier is only attached to school members. RemoveInjury removes
            // the modifier of the same type when the injury ends.
            if (IsJoinedSchool())
            {
                if (injury.Type == (int)InjuryType.Injury)
                {
                    AddModifier(
                        SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Injured"), -1, 1);
                }
                else
                {
                    AddModifier(
                        SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Ill"), -1, 1);
                }
            }
        }
        else
        {
            // Making a treated injury worse reopens it. The status returns to 0 and the treatment
            // effect is cleared, so the injury must be treated again.
            if (injuryData.Status == (int)InjuryStatus.Treated)
            {
                injuryData.Status = 0;
                injuryData.TreatEffect = 0;
            }
            injuryData.Progress += progress;
            injuryData.UpdateEffect(injury, this);
        }
        // The guide is only attempted for school members, and is skipped while the map is in the
        // battle state.
        if (IsJoinedSchool() && !SingletonMonoBehaviour<MapModel>.Instance.HasState(MapPlayerState.Battle))
            SingletonMonoBehaviour<GuideModel>.Instance.TryGuide(0);
    }

    /// <summary>
    /// Builds a multiplier from where the character is resting and lets the injury compute its
    /// speed from the current GenGu value. The factor stays 1 unless the work dispatch is Lying. A
    /// lying character in a building with InjuryRecover 30 gets 1.3, which is then multiplied by
    /// the clinic bonus. Lying without a building (ID below 0) gets only the clinic bonus.
    /// </summary>
    public int GetInjuryRecoverSpeed(InjuryData injuryData)
    {
        float factor = 1.0f;
        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(ID);
        if (workData != null)
        {
            if (workData.Dispatch == DispatchType.Lying)
            {
                if (workData.DispatchBuildingID >= 0)
                {
                    BuildingData buildingData =
                        SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(workData
                            .DispatchBuildingID);
                    int injuryBonus = buildingData.GetProperty(BuildingProperty.InjuryRecover);
                    factor = 1 + injuryBonus * 0.01f;
                }

                factor *= SingletonMonoBehaviour<ClinicModel>.Instance.GetRecoverBonus();
            }
        }

        int recoverSpeed =
            injuryData.GetRecoverSpeed(GetCurrentValue(CharacterPropertyType.GenGu), factor);
        return recoverSpeed;
    }

    /// <summary>
    /// Uses the same bonuses as GetInjuryRecoverSpeed, but applies them to an integer speed and
    /// truncates after each step. For example, base 7 with a building bonus of 30 gives (int)9.1 =
    /// 9; a clinic bonus of 1.5 then gives (int)13.5 = 13.
    /// </summary>
    public int GetPoisonRecoverSpeed(Poison poison)
    {
        int recoverSpeed =
            poison.GetRecoverSpeed(GetCurrentValue(CharacterPropertyType.GenGu));
        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(ID);
        if (workData != null)
        {
            if (workData.Dispatch == DispatchType.Lying)
            {
                if (workData.DispatchBuildingID >= 0)
                {
                    BuildingData buildingData =
                        SingletonMonoBehaviour<BuildingModel>.Instance.GetBuildingDataByID(workData
                            .DispatchBuildingID);
                    int injuryBonus = buildingData.GetProperty(BuildingProperty.InjuryRecover);
                    float factor = 1 + injuryBonus * 0.01f;
                    recoverSpeed = (int)(recoverSpeed * factor);
                }

                recoverSpeed = (int)(recoverSpeed * SingletonMonoBehaviour<ClinicModel>.Instance.GetRecoverBonus());
            }
        }

        return recoverSpeed;
    }

    /// <summary>
    /// Returns true once progress reaches 0 or below. The poison is not removed here, and its
    /// progress is not clamped to 0. The effect value is refreshed only while the poison is still
    /// active.
    /// </summary>
    public bool RecoverPosion(Poison poison, int progress)
    {
        poison.Progress -= progress;
        if (poison.Progress <= 0)
        {
            return true;
        }

        poison.UpdateEffectValue(true);
        return false;
    }

    /// <summary>
    /// 恢复对应的伤病
    /// </summary>
    /// <param name="injuryID"></param>
    /// <param name="progress"></param>
    /// <returns>是否恢复完毕</returns>
    public bool RecoverInjury(string injuryID, int progress)
    {
        // Returns false when the map is missing or the injury is not present. A true result only
        // means the injury is finished: its progress is set to 0, but the entry stays in InjuryMap
        // until RemoveInjury is called.
        bool flag = false;
        if (InjuryMap != null && InjuryMap.TryGetValue(injuryID, out var injuryData))
        {
            injuryData.Progress -= progress;
            if (injuryData.Progress <= 0)
            {
                flag = true;
                injuryData.Progress = 0;
            }
            else
            {
                InjuryInfo injury = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(injuryID);
                // An injury whose InjuryInfo can no longer be found counts as fully recovered,
                // because its effect cannot be recomputed.
                if (injury == null)
                {
                    flag = true;
                    injuryData.Progress = 0;
                }
                else
                    injuryData.UpdateEffect(injury, this);
            }
        }

        return flag;
    }

    /// <summary>
    /// Applies the same progress reduction to every injury. Finished injuries, and those with
    /// missing InjuryInfo, are then removed through RemoveInjury, so their modifiers and clinic
    /// entries are cleared too.
    /// </summary>
    public void RecoverAllInjury(int progress)
    {
        if (InjuryMap != null)
        {
            // IDs are collected into a pooled list and removed after the loop. Removing from a
            // Dictionary while enumerating it would make the enumerator throw. The pooled list is
            // returned when the using block ends.
            using (ListPool<string>.Block(out var removeInjuryIDList))
            {
                foreach (var kv in InjuryMap)
                {
                    InjuryData injuryData = kv.Value;
                    injuryData.Progress -= progress;
                    if (injuryData.Progress <= 0)
                    {
                        removeInjuryIDList.Add(kv.Key);
                        injuryData.Progress = 0;
                    }
                    else
                    {
                        InjuryInfo injury = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(kv.Key);
                        if (injury == null)
                        {
                            removeInjuryIDList.Add(kv.Key);
                            injuryData.Progress = 0;
                        }
                        else
                            injuryData.UpdateEffect(injury, this);
                    }
                }

                foreach (string injuryID in removeInjuryIDList)
                {
                    RemoveInjury(injuryID);
                }
            }
        }
    }

    /// <summary>
    /// Reads InjuryMap without a null check, so callers must only call this when the map exists.
    /// The clinic is told to stop treating the injury before the entry is checked, so this runs
    /// even when the ID is not in the map.
    /// </summary>
    public void RemoveInjury(string injuryID)
    {
        if (IsJoinedSchool())
            SingletonMonoBehaviour<ClinicModel>.Instance.StopPatientInjury(ID, injuryID);
        if (InjuryMap.TryGetValue(injuryID, out var injuryData))
        {
            InjuryMap.Remove(injuryID);
            // The entry is removed from the map before its effect is undone and the removal is
            // broadcast. Listeners therefore no longer find it in InjuryMap.
            injuryData.RemoveEffect(this);
            EventDispatcher.Broadcast("Character.RemoveInjury", ID, injuryID);
            InjuryInfo injuryInfo = SingletonMonoBehaviour<InjuryModel>.Instance.GetInjuryInfoByID(injuryData.ID);
            if (injuryInfo != null)
            {
                // Chooses the Injured or Ill modifier by the injury's type. This mirrors the
                // choice in AddInjury.
                if (injuryInfo.Type == (int)InjuryType.Injury)
                {
                    RemoveModifier(
                        SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Injured"), true);
                }
                else
                {
                    RemoveModifier(
                        SingletonMonoBehaviour<ModifierModel>.Instance.GetStaticModifierID("Ill"), true);
                }
            }
        }
    }

    /// <summary>
    /// Returns true as soon as any injury or any known poison has Untreated status. Poison IDs that
    /// PoisonModel cannot resolve are skipped.
    /// </summary>
    public bool NeedTreat()
    {
        if (InjuryMap != null)
        {
            foreach (var kv in InjuryMap)
            {
                InjuryData injuryData = kv.Value;
                if (injuryData.Status == (int)InjuryStatus.Untreated)
                    return true;
            }
        }

        if (PoisonList != null)
        {
            foreach (int poisonID in PoisonList)
            {
                Poison poison = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(poisonID);
                if (poison != null && poison.Status == (int)InjuryStatus.Untreated)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only untreated poisons count. A poison under treatment is not reported as deadly, even if
    /// its effect is marked Deadly.
    /// </summary>
    public bool HasDeadlyPoison()
    {
        if (PoisonList != null)
        {
            foreach (int poisonID in PoisonList)
            {
                Poison poison = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoison(poisonID);
                if (poison == null || poison.Status != (int)InjuryStatus.Untreated)
                    continue;
                PoisonEffect poisonEffect = SingletonMonoBehaviour<PoisonModel>.Instance.GetPoisonEffect(
                    poison.EffectID);
                if (poisonEffect != null && poisonEffect.Deadly)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Appends to the caller's list without clearing it. A skill is added when its type list
    /// contains the given type and it is not a basic skill. Skills with no SkillInfo are skipped.
    /// </summary>
    public void GetSpecialMartialSkillList(int type, List<MartialSkillData> result)
    {
        foreach (var kv in MartialSkills)
        {
            MartialSkillData data = kv.Value;
            MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance
                .GetSkillInfoByID(data.ID);
            if (skillInfo == null)
                continue;
            if (!skillInfo.TypeList.Contains(type))
                continue;
            if (SingletonMonoBehaviour<MartialSkillModel>.Instance.IsBasicSkill(data.ID))
                continue;
            result.Add(data);
        }
    }

    /// <summary>
    /// Only the "KnowledgeLevel" prerequisite is checked. The first unmet entry is returned through
    /// prerequisiteID; a knowledge the character lacks counts as unmet. The knowledge ID must
    /// resolve to an info object, because the result is dereferenced without a null check.
    /// </summary>
    public bool CanLearnKnowledge(string knowledgeID, out string prerequisiteID)
    {
        KnowledgeSkillInfo knowledgeInfo =
            SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(knowledgeID);
        if (knowledgeInfo.PrerequisiteMap != null)
        {
            if (knowledgeInfo.PrerequisiteMap.TryGetValue("KnowledgeLevel", out var prerequisite))
            {
                foreach (var kv in prerequisite.DataMap)
                {
                    KnowledgeSkillData prerequisiteData = GetKnowledgeData(kv.Key);
                    if (prerequisiteData == null || prerequisiteData.Lvl < kv.Value)
                    {
                        prerequisiteID = kv.Key;
                        return false;
                    }
                }
            }
        }

        prerequisiteID = string.Empty;
        return true;
    }

    /// <summary>
    /// Checks are made in this order, and the first failure returns false: unknown skill, gender,
    /// nature, property requirements, required martial levels, then required knowledge levels.
    /// </summary>
    public bool CanLearnMartial(string martialID)
    {
        MartialSkillInfo skillInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
        if (skillInfo == null)
            return false;
        //性别要求
        if (!skillInfo.GenderFlag.IsMatchGender(GetGender()))
            return false;
        //性格要求
        if (!skillInfo.NatureFlag.IsMatchNature(GetNature()))
            return false;
        //属性条件要求
        if (skillInfo.PropertyRequirements != null)
        {
            foreach (var propertyRequirement in skillInfo.PropertyRequirements)
            {
                if (propertyRequirement.Check(this))
                    continue;
                return false;
            }
        }

        //前置条件
        if (skillInfo.PrerequisiteMap != null)
        {
            if (skillInfo.PrerequisiteMap.TryGetValue("MartialLevel", out SkillPrerequisite martialReq))
            {
                foreach (var kv in martialReq.DataMap)
                {
                    MartialSkillData prerequisiteData = GetMartialSkillDataByID(kv.Key);
                    // A prerequisite skill the character has not learned fails the check, just
                    // like one below the required level.
                    if (prerequisiteData == null || prerequisiteData.Lvl < kv.Value)
                        return false;
                }
            }

            if (skillInfo.PrerequisiteMap.TryGetValue("KnowledgeLevel", out SkillPrerequisite knowledgeReq))
            {
                foreach (var kv in knowledgeReq.DataMap)
                {
                    int knowledgeLvl = GetKnowledgeLevel(kv.Key);
                    if (knowledgeLvl < kv.Value)
                        return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns a multiplier from the character properties tied to the skill's types. Skills with no
    /// types, or with only FreeStyle, use efficiency 100 and attainment 0, which gives 1.0.
    /// Otherwise the related property values are averaged. For example, efficiency values 80 and 60
    /// average to 70; an attainment of 400 is capped at 300; the result is 0.7 + 0.3 = 1.0.
    /// </summary>
    private float GetPracticeEfficiency(MartialSkillInfo martialSkillInfo)
    {
        float efficiency = 0f;
        float attainment = 0f;
        int typeCount = 0;
        int typeArtCount = 0; //已经修过的同类的武功数量
        if (martialSkillInfo.TypeList.Count == 0 ||
            martialSkillInfo.TypeList.Count == 1 && martialSkillInfo.TypeList[0] ==
            (int)MartialSkillType.FreeStyle)
        {
            efficiency = 100;
        }
        else
        {
            for (int i = 0; i < martialSkillInfo.TypeList.Count; i++)
            {
                MartialSkillTypeInfo skillTypeInfo = SingletonMonoBehaviour<MartialSkillModel>.Instance
                    .GetSkillTypeInfo(martialSkillInfo.TypeList[i]);
                // A related property of -1 means the type does not contribute to that average, and
                // it is not counted in the divisor.
                if ((int)skillTypeInfo.RelatedEfficiency != -1)
                {
                    efficiency += GetCurrentValue((CharacterPropertyType)skillTypeInfo.RelatedEfficiency);
                    typeCount++;
                }

                if ((int)skillTypeInfo.RelateAttainment != -1)
                {
                    attainment += GetCurrentValue((CharacterPropertyType)skillTypeInfo.RelateAttainment);
                    typeArtCount++;
                }
            }

            efficiency /= typeCount;
            attainment /= typeArtCount;
        }

        if (attainment > 300)
            attainment = 300;
        return (efficiency * 0.01f + attainment * 0.001f);
    }

    /// <summary>
    /// Practices the player's current training skill on the time-based path. This path does not
    /// consume Potential.
    /// </summary>
    public void Practice(float minute)
    {
        string id = playerData.mTrainingMartialID;
        Practice(id, minute, false);
    }

    /// <summary>
    /// Gives the experience gained from one unit of potential: WuXing × ConversionFactor × practice
    /// efficiency × 40. With WuXing 50, factor 1 and efficiency 1.0, that is 2000. The player then
    /// scales this by the training room summary factor and WorkEfficiency as a percentage. NPCs get
    /// a flat ×5 instead, giving 10000.
    /// </summary>
    public float GetMartialImprovePerPotential(MartialSkillInfo skillInfo, bool isNPC)
    {
        int wuXing = GetCurrentValue(CharacterPropertyType.WuXing);
        float efficiency = GetPracticeEfficiency(skillInfo);
        float levelFactor = wuXing * skillInfo.ConversionFactor * efficiency * 40f;
        if (!isNPC)
        {
            levelFactor *= SingletonMonoBehaviour<TrainingRoomModel>.Instance.GetSummaryFactor(skillInfo.ID) *
                           GetCurrentValue(CharacterPropertyType.WorkEfficiency) * 0.01f;
        }
        else
        {
            levelFactor *= 5f;
        }

        return levelFactor;
    }

    /// <summary>
    /// Time-based practice: experience is DefaultPotentialGain × minutes × the per-potential gain,
    /// rounded up. GainExp caps the levels gained at the allowed upgrades. When no upgrade is
    /// possible, a player switches training to the next skill that can still improve; that result
    /// may be null.
    /// </summary>
    public void Practice(string martialID, float minute, bool isNPC)
    {
        int maxIncreasableLvl = GetMartialPotentialUpgrades(martialID, false, out string failReason);
        if (maxIncreasableLvl <= 0)
        {
            if (!isNPC)
                SetTrainingMartialID(GetNextTrainMartialID());
            return;
        }

        MartialSkillData martialSkillData = GetMartialSkillDataByID(martialID);
        MartialSkillInfo martialSkillInfo =
            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
        float practiceTime = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.DefaultPotentialGain * minute;
        int addExp = Mathf.CeilToInt(practiceTime * GetMartialImprovePerPotential(martialSkillInfo, isNPC));
        bool lvlUp = martialSkillData.GainExp(addExp, maxIncreasableLvl);
        if (lvlUp)
            OnSingleMartialSkillLevelChanged(martialID, martialSkillData.Lvl == 500);
    }

    /// <summary>
    /// Potential-based practice. The requested level count is reduced to the number of upgrades
    /// currently allowed. If no upgrade is possible, the reason is shown as float text when one was
    /// given.
    /// </summary>
    public void Practice(string martialID, int maxIncreaseLvl)
    {
        maxIncreaseLvl = Mathf.Min(GetMartialPotentialUpgrades(martialID, true, out string failReason), maxIncreaseLvl);
        if (maxIncreaseLvl <= 0)
        {
            if (!string.IsNullOrEmpty(failReason))
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(failReason);
            return;
        }

        // Potential is truncated to an integer, so a remaining balance such as 0.6 counts as used
        // up and triggers the PotentialUseUp message.
        int potential = (int)Potential;
        if (potential <= 0)
        {
            string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.PotentialUseUp);
            SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(text);
            return;
        }

        MartialSkillData martialSkillData = GetMartialSkillDataByID(martialID);
        MartialSkillInfo martialSkillInfo =
            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
        // Experience for one potential point. GainExp spends up to `potential` points and reports
        // the points spent.
        int addExp = Mathf.CeilToInt(1 * GetMartialImprovePerPotential(martialSkillInfo, false));
        int prevLvl = martialSkillData.Lvl;
        bool lvlUp = martialSkillData.GainExp(addExp, potential, maxIncreaseLvl, out int lvlIncrease);
        // Potential is charged per point spent, including points that only add experience toward
        // the next level. The record names the levels gained.
        Potential -= lvlIncrease;
        if (lvlUp)
        {
            OnSingleMartialSkillLevelChanged(martialID, martialSkillData.Lvl == 500);
            string str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.PracticeMartial
                , GetName(), (martialSkillData.Lvl - prevLvl).ToString(), martialSkillInfo.GetColorName()
                , martialSkillData.Lvl.ToString());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
        }
    }

    /// <summary>
    /// Returns true if any skill below level 500 matches the character's current attack martial
    /// type and still has at least one allowed upgrade.
    /// </summary>
    public bool CanPracticeInMap()
    {
        int skillType = GetAtkMartialSkillType();
        if (MartialSkills != null)
        {
            foreach (var kv in MartialSkills)
            {
                if (kv.Value.Lvl >= 500)
                    continue;
                MartialSkillInfo martialSkillInfo =
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(kv.Key);
                if (martialSkillInfo == null)
                    continue;
                if (!martialSkillInfo.TypeList.Contains(skillType))
                    continue;
                if (GetMartialPotentialUpgrades(kv.Key, false, out _) <= 0)
                    continue;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Map practice grants 50 times the experience of one potential point, capped by the allowed
    /// upgrades. It does not deduct Potential.
    /// </summary>
    public void PracticeInMap(string martialID)
    {
        int maxIncreaseLvl = GetMartialPotentialUpgrades(martialID, false, out _);
        if (maxIncreaseLvl <= 0)
        {
            return;
        }
        MartialSkillData martialSkillData = GetMartialSkillDataByID(martialID);
        MartialSkillInfo martialSkillInfo =
            SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(martialID);
        int addExp = Mathf.CeilToInt(1 * GetMartialImprovePerPotential(martialSkillInfo, false));
        bool lvlUp = martialSkillData.GainExp(addExp * 50, maxIncreaseLvl);
        if (lvlUp)
        {
            OnSingleMartialSkillLevelChanged(martialID, martialSkillData.Lvl == 500);
            // The record text is built from text ID "1531" with the character name, the skill name
            // and the new level.
            string str = Singleton<LocalizationManager>.Instance.FormatTextID("1531",
                GetName(), martialSkillInfo.GetName(), martialSkillData.Lvl.ToString());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(CustomColor.Normal, str);
        }
    }

    /// <summary>
    /// Picks the first collected knowledge, in the dictionary's enumeration order, that can be
    /// upgraded. If none qualifies, the learning target is cleared with null.
    /// </summary>
    public bool TrySetNextUpgradableKnowledgeID()
    {
        foreach (var kv in SingletonMonoBehaviour<KnowledgeModel>.Instance.mUserData.CollectedKnowledgeMap)
        {
            if (IsKnowledgeUpgradable(kv.Key, true, false))
            {
                SetLearningKnowledgeID(kv.Key);
                return true;
            }
        }

        SetLearningKnowledgeID(null);
        return false;
    }

    /// <summary>
    /// Returns the first known skill, in dictionary order, that has an allowed upgrade, or null if
    /// none does. This overload of GetMartialPotentialUpgrades receives the skill data rather than
    /// its ID.
    /// </summary>
    public string GetNextTrainMartialID()
    {
        foreach (var kv in MartialSkills)
        {
            if (GetMartialPotentialUpgrades(kv.Value, false, out string _) > 0)
            {
                return kv.Key;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first collected skill that the character does not already know and passes
    /// CanLearnMartial, or null if none does.
    /// </summary>
    public string GetNextLearnMartialID()
    {
        foreach (var kv in SingletonMonoBehaviour<MartialSkillModel>.Instance.mUserData.CollectedSkillMap)
        {
            if (MartialSkills.ContainsKey(kv.Key))
                continue;
            if (CanLearnMartial(kv.Key))
                return kv.Key;
        }

        return null;
    }

    /// <summary>
    /// Adds experience to one knowledge and returns whether it levelled up. An unknown knowledge is
    /// learned before the other checks, so a later false return can still leave it learned.
    /// </summary>
    public bool PracticeKnowledge(string knowledgeID, float minute, float expFactor, bool needBook = true)
    {
        if (string.IsNullOrEmpty(knowledgeID))
            return false;
        KnowledgeSkillData knowledgeData = GetKnowledgeData(knowledgeID);
        if (knowledgeData == null)
            knowledgeData = LearnKnowledgeSkill(knowledgeID);
        KnowledgeSkillInfo knowledgeInfo =
            SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeInfoByID(knowledgeID);
        if (knowledgeInfo == null || needBook && knowledgeInfo.KnowledgeBooks == null)
            return false;
        KnowledgeSkillRankData rankData =
            SingletonMonoBehaviour<KnowledgeModel>.Instance.GetKnowledgeRankData(knowledgeData.Rank);
        int level = knowledgeData.Lvl;
        float practiceTime = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.DefaultPotentialGain * minute;
        float progressFactor = 1.0f;
        // The first book whose level range [MinLvl, MaxLvl) contains the current level supplies
        // the progress factor. When books are required, that book must have been collected, and
        // having no matching range at all fails. Without books, the factor stays 1.
        if (knowledgeInfo.KnowledgeBooks != null && knowledgeInfo.KnowledgeBooks.Count > 0)
        {
            bool hasBookEffect = false;
            foreach (var knowledgeBook in knowledgeInfo.KnowledgeBooks)
            {
                if (knowledgeBook.MinLvl <= level && level < knowledgeBook.MaxLvl)
                {
                    hasBookEffect = true;
                    progressFactor = knowledgeBook.Factor;
                    if (needBook && !SingletonMonoBehaviour<KnowledgeModel>.Instance.HasCollectKnowledgeBook(
                            knowledgeBook.InfoID))
                        return false;
                    break;
                }
            }

            if (needBook && !hasBookEffect) //玩家不允许没有可用武功书的情况下自动研读
                return false;
        }

        int wuXing = GetCurrentValue(CharacterPropertyType.WuXing);
        float efficiency = GetCurrentValue(CharacterPropertyType.WorkEfficiency) * 0.01f;
        // The experience formula is practiceTime × WuXing × book factor × WorkEfficiency% × 50 ×
        // rank PracticeFactor × expFactor × (favor flag + 1) × 0.5, truncated to an integer. A
        // favor flag of 0 halves the result and 1 leaves it whole. For example, practiceTime 10,
        // WuXing 50 and every other factor 1 with flag 0 gives 12500.
        int addExp = (int)(practiceTime * wuXing * progressFactor * efficiency * 50 * rankData.PracticeFactor
                           * expFactor * (GetKnowledgeFavorFlag(knowledgeID) + 1) * 0.5f);
        bool lvlUp = knowledgeData.GainExp(this, addExp, int.MaxValue, needBook, false);
        return lvlUp;
    }

    /// <summary>
    /// Each round costs twice DefaultPotentialGain and runs one minute of book-free practice. The
    /// method refuses only when Potential is below a single round's cost. The return value is the
    /// Potential actually spent, truncated to an integer.
    /// </summary>
    public int ConsultKnowledge(string knowledgeID, int maxIncreaseLvl)
    {
        float potential = Potential;
        float comsumePotential = SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.DefaultPotentialGain * 2;
        if (potential < comsumePotential)
        {
            string str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.RejectConsult[6], GetName());
            SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, str);
            return 0;
        }

        KnowledgeSkillData knowledgeData = GetKnowledgeData(knowledgeID);
        if (knowledgeData == null)
            knowledgeData = LearnKnowledgeSkill(knowledgeID);
        // maxIncreaseLvl is a budget of levels, reduced by the levels each round gains. A round
        // can push Potential negative; for example, cost 10 from 25 goes to 15, then 5, then -5,
        // and the loop stops.
        while (maxIncreaseLvl > 0)
        {
            int prevLvl = knowledgeData.Lvl;
            Potential -= comsumePotential;
            PracticeKnowledge(knowledgeID, 1, 1, false);
            maxIncreaseLvl -= knowledgeData.Lvl - prevLvl;
            if (!IsKnowledgeUpgradable(knowledgeID, false, false) || Potential <= 0)
            {
                break;
            }
        }

        // A negative balance is clamped to 0, so in the example above the return value is 25 and
        // not 35.
        if (Potential < 0)
            Potential = 0;
        return (int)(potential - Potential);
    }

    /// <summary>
    /// Refreshes stats that depend on a knowledge level. This includes the literate WuXing bonus,
    /// the equip properties of any equipped martial skill tied to this knowledge, and always HP and
    /// MP.
    /// </summary>
    public void OnKnowledgeLevelChanged(string knowledgeID)
    {
        //刷新角色属性
        if (knowledgeID == SingletonMonoBehaviour<CharacterModel>.Instance.mGameData.LiterateID && IsJoinedSchool())
        {
            // The WuXing stat receives only the change in literate bonus. For example, a bonus
            // that goes from 10 to 15 adds 5 to the Read constant. If WuXing is missing, the
            // method returns before the broadcast and the HP and MP refresh.
            int oldAdd = LiterateAddition;
            SingletonMonoBehaviour<CharacterStatUtility>.Instance.CalcLiterateAddition(this, false);
            var wuXing = GetStat(CharacterPropertyType.WuXing);
            if (wuXing == null)
                return;
            wuXing.ChangeConstant(StatSource.Read, LiterateAddition - oldAdd);
        }

        EventDispatcher.Broadcast("Character.OnKnowlegeChanged", ID, knowledgeID);
        if (EquipMartials != null)
        {
            // EquipMartials maps a skill type (the key) to an equipped skill ID (the value). Only
            // the equip properties of that slot's type are recalculated.
            foreach (var pair in EquipMartials)
            {
                MartialSkillInfo martialInfo =
                    SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillInfoByID(pair.Value);
                if (martialInfo?.ImpactKnowledge?.KnowledgeID == knowledgeID)
                {
                    MartialSkillTypeInfo skillTypeInfo =
                        SingletonMonoBehaviour<MartialSkillModel>.Instance.GetSkillTypeInfo(pair.Key);
                    foreach (var propertyType in skillTypeInfo.EquipProperties)
                    {
                        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(propertyType, this);
                    }
                }
            }
        }

        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(CharacterPropertyType.HP, this);
        SingletonMonoBehaviour<CharacterStatUtility>.Instance.UpdateStat(CharacterPropertyType.MP, this);
    }

    /// <summary>
    /// Uses one unit of an item without messages. The item must match the character's gender, be
    /// under its use limit, and either add properties or modifiers or have something to treat. A
    /// poison cure only needs the character to have any poison at all. The return value reports
    /// whether ApplyItemEffect applied at least one unit.
    /// </summary>
    public bool NPCUseItem(ItemData itemData)
    {
        if (itemData == null)
            return false;
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID,
                out ItemInfo itemInfo))
            return false;
        if (!itemInfo.GenderFlag.IsMatchGender(Gender))
            return false;
        if (itemInfo.Properties.TryGetValue("UseLimitCount", out int limitCount))
        {
            int usedCount = 0;
            ItemUsedCountMap?.TryGetValue(itemInfo.ID, out usedCount);
            if (usedCount >= limitCount)
                return false;
        }

        bool canUse = (itemInfo.AddProperties != null && itemInfo.AddProperties.Count > 0) ||
                      (itemInfo.Modifiers != null && itemInfo.Modifiers.Count > 0);
        if (itemInfo.TreatableInjuries != null || itemInfo.TreatablePoison != null)
        {
            bool hasTarget = false;
            if (itemInfo.TreatableInjuries != null)
            {
                bool canTreatInjury = false;
                if (InjuryMap != null)
                {
                    foreach (var injury in itemInfo.TreatableInjuries.InjuryList)
                    {
                        if (InjuryMap.TryGetValue(injury.InjuryID, out var injuryData))
                        {
                            canTreatInjury = true;
                            break;
                        }
                    }
                }

                if (canTreatInjury)
                    hasTarget = true;
            }

            if (itemInfo.TreatablePoison != null)
            {
                if (PoisonList != null && PoisonList.Count > 0)
                    hasTarget = true;
            }

            if (!hasTarget)
                return false;
            canUse = true;
        }

        if (!canUse)
            return false;
        if (ApplyItemEffect(itemData, 1, false) > 0)
            return true;
        return false;
    }

    /// <summary>
    /// Runs each check in order, and the first failure returns false, with a message when showMsg
    /// is set. ApplyItemEffect then reports how many units actually took effect. That count drives
    /// the gift reward, the ItemUsed event and the inventory consumption.
    /// </summary>
    public bool UseItem(ItemData itemData, int useAmount, bool triggerEvent = true, bool showMsg = false, bool useBeforeBattle = false,
        bool useFromVault = false, bool noChangeAmount = false)
    {
        if (itemData == null)
            return false;
        if (!SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(itemData.InfoID,
                out ItemInfo itemInfo))
            return false;
        WorkData workData = SingletonMonoBehaviour<SchoolModel>.Instance.GetWorkData(ID);
        // A character without work data cannot use items at all.
        if (workData == null)
            return false;
        // Characters on an escort schedule or sleeping cannot use items, unless the item is being
        // used before battle.
        if (!useBeforeBattle)
        {
            if (workData.Schedule == DispatchType.Escort || workData.Dispatch == DispatchType.Sleeping)
            {
                if (showMsg)
                {
                    string str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NotAllowUseItem,
                        GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(str);
                }

                return false;
            }
        }

        // Rest items work only while travelling, and not inside a rest room region. They are
        // limited to one use, and the consumption block below never removes them.
        if (itemInfo.Properties.ContainsKey("RestLevel"))
        {
            if (workData.Dispatch != DispatchType.Travel)
            {
                if (showMsg)
                {
                    string text = Singleton<LocalizationManager>.Instance.GetText(ConstText.OnlyUseInMap);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, text);
                }

                return false;
            }

            RegionInfo regionInfo = SingletonMonoBehaviour<MapModel>.Instance.GetCurRegionInfo();
            if (regionInfo.CheckAttributes(RegionAttributes.RestRoom))
            {
                if (showMsg)
                {
                    string str = Singleton<LocalizationManager>.Instance.GetText(ConstText.NotAllowUseInRestroom);
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord((RecordType.System), str);
                }

                return false;
            }

            useAmount = 1;
        }

        if (!itemInfo.GenderFlag.IsMatchGender(Gender))
        {
            if (showMsg)
            {
                string str = Singleton<LocalizationManager>.Instance.GetText(ConstText.UseNotMatchGender);
                SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(str);
            }

            return false;
        }

        if (itemInfo.Properties.TryGetValue("UseLimitCount", out int limitCount))
        {
            int usedCount = 0;
            ItemUsedCountMap?.TryGetValue(itemInfo.ID, out usedCount);
            if (usedCount >= limitCount)
            {
                if (showMsg)
                {
                    string str = Singleton<LocalizationManager>.Instance.FormatTextID(
                        ConstText.UseCountUpToLimit, itemData.GetName());
                    SingletonMonoBehaviour<RecordModel>.Instance.AddFloatText(str);
                }

                return false;
            }

            // Since usedCount is below limitCount here, the upper bound is at least 1. With a
            // limit of 3, 1 already used and 5 requested, the amount becomes 2; a request of 0
            // becomes 1.
            useAmount = Mathf.Clamp(useAmount, 1, limitCount - usedCount);
        }

        // Items with charges are always used one at a time, and each use spends one charge.
        if (itemInfo.Properties.ContainsKey("AvailableTimes"))
        {
            useAmount = 1;
        }

        // An injury match is looked for first, and any poison on the character only counts when no
        // injury matched.
        if (itemInfo.TreatableInjuries != null || itemInfo.TreatablePoison != null)
        {
            bool hasTarget = false;
            if (itemInfo.TreatableInjuries != null)
            {
                if (InjuryMap != null)
                {
                    foreach (var injury in itemInfo.TreatableInjuries.InjuryList)
                    {
                        if (InjuryMap.TryGetValue(injury.InjuryID, out var injuryData))
                        {
                            hasTarget = true;
                            break;
                        }
                    }
                }
            }

            if (!hasTarget && itemInfo.TreatablePoison != null)
            {
                if (PoisonList != null && PoisonList.Count > 0)
                    hasTarget = true;
            }

            if (!hasTarget)
            {
                if (showMsg)
                {
                    string str = Singleton<LocalizationManager>.Instance.FormatTextID(ConstText.NoMatchInjury,
                        GetName(), itemInfo.GetText("Name"));
                    SingletonMonoBehaviour<RecordModel>.Instance.AddRecord(RecordType.System, str);
                }

                return false;
            }
        }

        useAmount = ApplyItemEffect(itemData, useAmount, showMsg);
        if (useAmount > 0)
        {
            if (itemData.TryGetCustomStringValue(ItemStringValueType.MarryGift, out string giftItemID))
            {
                if (SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(giftItemID,
                        out ItemInfo giftItemInfo))
                {
                    // Unity's integer Random.Range excludes its upper bound, so the money reward
                    // is 250 to 500.
                    SingletonMonoBehaviour<ItemModel>.Instance.AddMoney(UnityEngine.Random.Range(250, 501),
                        MsgShowType.All);
                    if (itemData.TryGetCustomIntValue(ItemIntValueType.MarryGiftAmount, out int giftAmount) &&
                        giftAmount > 0)
                    {
                        if (giftItemInfo.Type == (int)ItemType.Merchandise)
                        {
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack,
                                giftItemInfo.ID, giftAmount, (int)AdvanceItemType.Merchandise,
                                MsgShowType.All);
                        }
                        else
                        {
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.AddItem(InventoryType.Backpack,
                                giftItemInfo.ID, giftAmount, (int)AdvanceItemType.None, MsgShowType.All);
                        }
                    }
                }
            }

            // The shared context is filled, passed to the ItemUsed trigger, and recycled
            // afterwards. It must not be used once Recycle has run.
            if (triggerEvent)
            {
                Context context = SingletonMonoBehaviour<ContextModel>.Instance.GetContext();
                context.SetIntArg(ContextArgType.ManipulatedItem, itemData.ID);
                context.SetIntArg(ContextArgType.ManipulatedItemAmount, useAmount);
                context.SetIntArg(ContextArgType.UsedItemPlace,
                    useFromVault ? (int)InventoryType.Vault : (int)InventoryType.Backpack);
                context.SetIntArg(ContextArgType.TriggerPlayer, ID);
                //Call custom function set event for using item
                SingletonMonoBehaviour<TriggerModel>.Instance.TriggerEvent(
                    CustomFunctionType.ItemUsedEvent, context);
                SingletonMonoBehaviour<ContextModel>.Instance.Recycle(context);
            }

            if (!noChangeAmount && !itemInfo.CheckAttributes(ItemInfoAttributes.NonConsumable)
                && !itemInfo.Properties.ContainsKey("RestLevel"))
            {
                // Subtracts one charge. When no charges remain, one item is consumed; otherwise
                // the lower count is stored back on the item. Items taken from the vault are
                // consumed without a message.
                if (itemInfo.Properties.ContainsKey("AvailableTimes"))
                {
                    int availableTimes = itemData.GetProperty(ItemProperty.AvailableTimes, true) -
                                         1;
                    if (availableTimes <= 0)
                    {
                        if (useFromVault)
                        {
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(
                                InventoryType.Vault, itemData.ID, 1, MsgShowType.None);
                        }
                        else
                        {
                            SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(
                                InventoryType.Backpack, itemData.ID, 1,
                                showMsg ? MsgShowType.Record : MsgShowType.None);
                        }
                    }
                    else
                        itemData.SetProperty(ItemProperty.AvailableTimes, availableTimes);
                }
                else
                {
                    // Other consumables lose exactly the number of units ApplyItemEffect reported,
                    // which can be fewer than requested.
                    if (useFromVault)
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(
                            InventoryType.Vault, itemData.ID, useAmount, MsgShowType.None);
                    }
                    else
                    {
                        SingletonMonoBehaviour<ItemModel>.Instance.Inventory.ConsumeItemByDataID(
                            InventoryType.Backpack, itemData.ID, useAmount,
                            showMsg ? MsgShowType.Record : MsgShowType.None);
                    }
                }
            }

            return true;
        }

        return false;
    }
}
