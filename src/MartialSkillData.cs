/*
 * Holds one character's progress in a martial skill (ID, Exp, level and an optional SpecialID) and
 * derives everything else from the skill's static info in MartialSkillModel. Setting Lvl
 * recomputes Rank and Chokepoint, where Chokepoint is the index of the first chokepoint whose max
 * level covers the current level; those max levels are read once per instance and cached.
 * Chokepoint then drives the experience cost, which normal moves are eligible, and which attack
 * and defence effects pass their conditions. Export and Convert round-trip the record, and Convert
 * also accepts a keyed-object layout for older archive versions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class MartialSkillData
{
    public string ID;
    /// <summary>
    /// Experience toward the next level. The points-based GainExp resets it to 0 on each level-up,
    /// while the amount-based one carries the surplus forward.
    /// </summary>
    public int Exp;
    /// <summary>
    /// Key passed to MartialSkillModel.TryGetMartialSpecial. Export writes it only when it is above
    /// 0.
    /// </summary>
    public int SpecialID;

    /// <summary>
    /// Backing field for Lvl. Assigning it directly would skip the 1 to 500 clamp and the Rank and
    /// Chokepoint refresh.
    /// </summary>
    private int lvl;
    /// <summary>
    /// Set as soon as the lookup in InitChokeLevels runs, even when it finds nothing. A missing
    /// skill info therefore leaves chokeLevels null for good on this instance, and a later change
    /// of ID does not refresh the cache.
    /// </summary>
    private bool chokeLevesInited = false;
    /// <summary>
    /// MaxLevel of each chokepoint of the skill, in the skill info's order. It is null when the
    /// skill has no chokepoints.
    /// </summary>
    private int[] chokeLevels = null;

    public int Lvl
    {
        get
        {
            return this.lvl;
        }
        // Rank is refreshed only once ID is set, so ID must be assigned before Lvl. Convert does
        // this, while GetDefaultData sets Lvl with no ID and leaves Rank and Chokepoint at 0.
        set
        {
            this.lvl = Mathf.Clamp(value, 1, 500);
            if (this.ID != null)
            {
                this.UpdateRank();
            }
        }
    }

    /// <summary>
    /// Derived from lvl by UpdateRank and not saved. GetAttainment looks it up in the grade's
    /// AttainmentMap.
    /// </summary>
    [NonSerializedProperty]
    public int Rank { get; private set; }

    /// <summary>
    /// Index of the current chokepoint stage. It is compared with each move's RequiredChoke and
    /// passed to effect conditions, and it is not saved.
    /// </summary>
    [NonSerializedProperty]
    public int Chokepoint { get; private set; }

    /// <summary>
    /// Picks the first chokepoint whose MaxLevel is at least lvl, or 2 if none matches or the skill
    /// has none. For example, chokeLevels {100, 200} gives Chokepoint 0 at level 100, 1 at level
    /// 150 and 2 at level 250.
    /// </summary>
    public void UpdateRank()
    {
        this.Rank = MartialSkillModel.GetSkillRankByLevel(this.lvl);
        this.InitChokeLevels();
        this.Chokepoint = 2;
        if (this.chokeLevels != null)
        {
            for (int i = 0; i < this.chokeLevels.Length; i++)
            {
                if (this.lvl <= chokeLevels[i])
                {
                    this.Chokepoint = i;
                    break;
                }
            }
        }
    }

    private void InitChokeLevels()
    {
        if (!this.chokeLevesInited)
        {
            this.chokeLevesInited = true;

            MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(this.ID);
            if (skillInfo?.ChokepointInfos != null && skillInfo.ChokepointInfos.Count > 0)
            {
                this.chokeLevels = new int[skillInfo.ChokepointInfos.Count];
                for (int i = 0; i < skillInfo.ChokepointInfos.Count; i++)
                {
                    MartialChokepointInfo chokeInfo = skillInfo.ChokepointInfos[i];
                    this.chokeLevels[i] = chokeInfo.MaxLevel;
                }
            }
        }
    }

    /// <summary>
    /// Returns the max level of the current chokepoint stage. It returns 500 when the skill has no
    /// chokepoints or Chokepoint is past the array's end, so below the cap neither the ×15 cost nor
    /// ReachedChokePoint can then apply.
    /// </summary>
    private int GetCurrentChokeLevel()
    {
        this.InitChokeLevels();

        if (this.chokeLevels == null || this.Chokepoint >= this.chokeLevels.Length)
        {
            return 500;
        }
        else
        {
            return this.chokeLevels[this.Chokepoint];
        }
    }

    /// <summary>
    /// Writes a positional array [ID, Exp, lvl] and adds SpecialID only when it is above 0. Convert
    /// relies on this order and reads the fourth slot only when it exists.
    /// </summary>
    public void Export(JsonStreamWriter writer) {
        writer.WriteArrayStart();
        
        writer.Write(this.ID);
        writer.Write(this.Exp);
        writer.Write(this.lvl);
        if (this.SpecialID > 0) {
            writer.Write(this.SpecialID);
        }

        writer.WriteArrayEnd(true);
    }

    public static MartialSkillData Convert(IJsonWrapper input) {
        MartialSkillData data = new MartialSkillData();
        // For archive versions below 3039 the record is read as an object with named keys, and
        // SpecialID is not read. Otherwise it is read as Export's positional array.
        if (GlobalManager.CurrentArchiveVersion < 3039) {
            IJsonWrapper field;
            if (input.TryGetData("ID", out field))
                data.ID = field?.GetString();
            if (input.TryGetData("Exp", out field))
                data.Exp = field.GetInt();
            if (input.TryGetData("Lvl", out field))
                data.Lvl = field.GetInt();
        }
        else {
            var jsonList = input as IList;
            // ID is assigned before Lvl so the Lvl setter can compute Rank and Chokepoint. Exp is
            // taken as stored, without being checked against the level cost.
            data.ID = (jsonList[0] as IJsonWrapper)?.GetString();
            data.Exp = (jsonList[1] as IJsonWrapper).GetInt();
            data.Lvl = (jsonList[2] as IJsonWrapper).GetInt();
            if ((input as ICollection).Count > 3)
                data.SpecialID = (jsonList[3] as IJsonWrapper).GetInt();
        }
        return data;
    }

    /// <summary>
    /// Level 500 record with no ID, so Rank and Chokepoint stay 0 and the experience methods return
    /// 0.
    /// </summary>
    public static MartialSkillData GetDefaultData() {
        MartialSkillData data = new MartialSkillData() { Lvl = 500 };
        return data;
    }

    /// <summary>
    /// Full experience cost of the current level: lvl × 700, multiplied by 15 when lvl equals the
    /// current chokepoint's max level. For example, level 99 costs 69,300, and level 100 with a
    /// chokepoint max of 100 costs 1,050,000. At the 500 cap it returns 0.
    /// </summary>
    public int GetRequireExp()
    {
        if (this.lvl >= 500)
        {
            return 0;
        }

        int result = this.lvl * 700;
        int chokelvl = this.GetCurrentChokeLevel();
        if (this.Lvl == chokelvl)
        {
            result *= 15;
        }

        return result;
    }

    /// <summary>
    /// Same cost as GetRequireExp minus the Exp already held, never below 0. The points-based
    /// GainExp uses it to price the next level.
    /// </summary>
    public int GetRemainingExpForNextLevel()
    {
        if (this.lvl >= 500)
        {
            return 0;
        }

        int result = this.lvl * 700;
        int chokelvl = this.GetCurrentChokeLevel();
        if (this.Lvl == chokelvl)
        {
            result *= 15;
        }

        return Mathf.Max(result - this.Exp, 0);
    }

    /// <summary>
    /// Multiplies Lvl by the grade's factor and the skill's knowledge factor. With no skill info,
    /// grade 0 is used and the knowledge factor stays 0, so the result is 0.
    /// </summary>
    public float GetLevelPoint(Character character)
    {
        MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(this.ID);
        int grade = 0;
        float knowledgeFactor = 0.0f;
        if (skillInfo != null)
        {
            grade = skillInfo.Grade;
            knowledgeFactor = skillInfo.GetKnowledgeFactor(character);
        }
        float gradeFactor = MartialSkillModel.Instance.mGameData.GradeFactorTable[grade];
        return this.Lvl * gradeFactor * knowledgeFactor;
    }

    /// <summary>
    /// Unlike GetLevelPoint, a missing skill info still yields Lvl × the grade 0 rank factor rather
    /// than 0.
    /// </summary>
    public float GetRankPoint()
    {
        MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(this.ID);
        int grade = skillInfo != null ? skillInfo.Grade : 0;
        return this.Lvl * MartialSkillModel.Instance.mGameData.RankFactorTable[grade];
    }

    /// <summary>
    /// True when the level has reached the current stage's max level while still below 500. At
    /// exactly that level the next level-up costs 15 times the usual amount.
    /// </summary>
    public bool ReachedChokePoint()
    {
        if (this.Lvl >= 500)
        {
            return false;
        }

        return this.Lvl >= this.GetCurrentChokeLevel();
    }

    /// <summary>
    /// Appends to result without clearing it and skips moves marked HideInBattle. The skill info
    /// for this ID must exist.
    /// </summary>
    public void GetActiveMoves(int martialType, List<int> result)
    {
        MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(this.ID);
        List<int> sourceList = skillInfo.GetActiveMoves(martialType);

        if (sourceList != null)
        {
            for (int i = 0; i < sourceList.Count; i++)
            {
                int moveId = sourceList[i];
                MartialMoveInfo martialMoveInfo = skillInfo.GetMoveInfo(moveId);
                if (martialMoveInfo.HideInBattle)
                    continue;

                result.Add(moveId);
            }
        }
    }

    /// <summary>
    /// Prefers moves whose RequiredChoke the current Chokepoint satisfies. If none qualifies, it
    /// picks from the whole list, and if this skill has no moves for skillType, it delegates to the
    /// model's default basic skill for that type. The filtered list is borrowed from ListPool only
    /// inside the using block.
    /// </summary>
    public MartialMoveInfo GetRandomNormalMove(int skillType)
    {
        MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(this.ID);
        List<int> moveIdList;
        if (skillInfo?.NormalMovesListMap != null 
            && skillInfo.NormalMovesListMap.TryGetValue(skillType, out moveIdList) 
            && moveIdList.Count > 0)
        {
            using (ListPool<int>.Block(out List<int> filteredIdList))
            {
                foreach (int moveId in moveIdList)
                {
                    MartialMoveInfo moveInfo = skillInfo.GetMoveInfo(moveId);
                    if (moveInfo.RequiredChoke > this.Chokepoint)
                        continue;
                    filteredIdList.Add(moveId);
                }
                if (filteredIdList.Count > 0)
                {
                    MartialMoveInfo moveInfo = skillInfo.GetMoveInfo(filteredIdList.GetRandomValue());
                    return moveInfo;
                }
                else
                {
                    return skillInfo.GetMoveInfo(moveIdList.GetRandomValue());
                }
            }
        }
        else
        {
            MartialSkillData defaultSkillData = MartialSkillModel.Instance.GetDefaultBasicMartialSkill(skillType);
            return defaultSkillData.GetRandomNormalMove(skillType);
        }
    }

    /// <summary>
    /// Same selection as GetRandomNormalMove, but returns only the move ID.
    /// </summary>
    public int GetRandomNormalMoveID(int skillType)
    {
        MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(this.ID);
        List<int> moveIdList;
        if (skillInfo?.NormalMovesListMap != null 
            && skillInfo.NormalMovesListMap.TryGetValue(skillType, out moveIdList) 
            && moveIdList.Count > 0)
        {
            using (ListPool<int>.Block(out List<int> filteredIdList))
            {
                foreach (int moveId in moveIdList)
                {
                    MartialMoveInfo moveInfo = skillInfo.GetMoveInfo(moveId);
                    if (moveInfo.RequiredChoke > this.Chokepoint)
                        continue;
                    filteredIdList.Add(moveId);
                }
                if (filteredIdList.Count > 0)
                {
                    return filteredIdList.GetRandomValue();
                }
                else
                {
                    return moveIdList.GetRandomValue();
                }
            }
        }
        else
        {
            MartialSkillData defaultSkillData = MartialSkillModel.Instance.GetDefaultBasicMartialSkill(skillType);
            return defaultSkillData.GetRandomNormalMoveID(skillType);
        }
    }

    /// <summary>
    /// Reads the attainment for the current Rank from the skill grade's AttainmentMap, giving 0
    /// when Rank has no entry.
    /// </summary>
    public int GetAttainment()
    {
        MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(this.ID);
        MartialGradeInfo gradeInfo = MartialSkillModel.Instance.mGameData.MartialGradeList[skillInfo.Grade];
        int result = 0;
        gradeInfo.AttainmentMap.TryGetValue(this.Rank, out result);
        return result;
    }

    /// <summary>
    /// Gathers this skill's attack effects whose trigger type and flag match, first from the skill
    /// info and then from its special, into one pooled set. The skill sits in the context as
    /// TriggerMartial while conditions are checked against the current Chokepoint, and is removed
    /// afterward. A non-empty set is tagged and added to list; an empty one goes back to
    /// BattleManager's pool.
    /// </summary>
    public void GetMatchedAttackEffects(AttackEffectTriggerType triggerType, CombatEffectTriggerFlag triggerFlag, Context context,
        List<AttackEffectSet> list)
    {
        AttackEffectSet effectSet = BattleManager.Instance.GetAttackEffectSet();
        context.SetObjectArg(ContextArgType.TriggerMartial, this);

        MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(this.ID);

        if (skillInfo.AttackEffectList != null)
        {
            foreach (AttackEffect effect in skillInfo.AttackEffectList)
            {
                if (effect.TriggerType != triggerType || !MartialSkillModel.Instance.IsTriggerFlagMatched(effect.EffectType, triggerFlag))
                {
                    continue;
                }

                if (effect.CheckCondition(context, this.Chokepoint))
                {
                    effectSet.EffectList.Add(effect);
                }
                // Clears values cached by this condition check so they don't carry into the next
                // effect's check.
                context.ClearCache();
            }
        }

        MartialSpecial specialData;
        if (MartialSkillModel.Instance.TryGetMartialSpecial(this.SpecialID, out specialData))
        {
            foreach (AttackEffect effect in specialData.AttackEffects)
            {
                if (effect.TriggerType != triggerType || !MartialSkillModel.Instance.IsTriggerFlagMatched(effect.EffectType, triggerFlag))
                {
                    continue;
                }

                if (effect.CheckCondition(context, this.Chokepoint))
                {
                    effectSet.EffectList.Add(effect);
                }
                context.ClearCache();
            }
        }

        context.RemoveObjectArg(ContextArgType.TriggerMartial);

        if (effectSet.EffectList.Count > 0)
        {
            effectSet.Type = (int)CombatEffectSource.Martial;
            effectSet.MartialSkill = this;
            list.Add(effectSet);
        }
        else
        {
            BattleManager.Instance.RecycleAttackEffectSet(effectSet);
        }
    }

    /// <summary>
    /// Defence counterpart of GetMatchedAttackEffects, with the same order, context handling, cache
    /// clearing and pooling.
    /// </summary>
    public void GetMatchedDefenceEffects(DefenceEffectTriggerType triggerType, CombatEffectTriggerFlag triggerFlag, Context context,
        List<DefenceEffectSet> list)
    {
        DefenceEffectSet effectSet = BattleManager.Instance.GetDefenceEffectSet();
        context.SetObjectArg(ContextArgType.TriggerMartial, this);
        MartialSkillInfo skillInfo = MartialSkillModel.Instance.GetSkillInfoByID(this.ID);

        if (skillInfo.DefenceEffectList != null)
        {
            foreach (DefenceEffect effect in skillInfo.DefenceEffectList)
            {
                if (effect.TriggerType != triggerType || !MartialSkillModel.Instance.IsTriggerFlagMatched(effect.EffectType, triggerFlag))
                {
                    continue;
                }

                if (effect.CheckCondition(context, this.Chokepoint))
                {
                    effectSet.EffectList.Add(effect);
                }
                context.ClearCache();
            }
        }

        MartialSpecial specialData;
        if (MartialSkillModel.Instance.TryGetMartialSpecial(this.SpecialID, out specialData))
        {
            foreach (DefenceEffect effect in specialData.DefenceEffects)
            {
                if (effect.TriggerType != triggerType || !MartialSkillModel.Instance.IsTriggerFlagMatched(effect.EffectType, triggerFlag))
                {
                    continue;
                }

                if (effect.CheckCondition(context, this.Chokepoint))
                {
                    effectSet.EffectList.Add(effect);
                }
                context.ClearCache();
            }
        }

        context.RemoveObjectArg(ContextArgType.TriggerMartial);

        if (effectSet.EffectList.Count > 0)
        {
            effectSet.Type = (int)CombatEffectSource.Martial;
            effectSet.MartialSkill = this;
            list.Add(effectSet);
        }
        else
        {
            BattleManager.Instance.RecycleDefenceEffectSet(effectSet);
        }
    }

    /// <summary>
    /// Spends potential points worth improvePerPoint experience each, for at most maxIncreaseLvl
    /// level-ups, and returns whether any level was gained. For example, with improvePerPoint 10,
    /// level 5, Exp 0, 400 points and no chokepoint, level 5 needs 3,500 exp, so 350 points buy
    /// level 6. Level 6 needs 4,200 exp (420 points), so the remaining 50 points add 500 Exp and
    /// usedPotential ends at 400.
    /// </summary>
    public bool GainExp(int improvePerPoint, int availablePoints, int maxIncreaseLvl, out int usedPotential)
    {
        bool lvlArised = false;
        usedPotential = 0;
        for (int i = 0; i < maxIncreaseLvl; i++)
        {
            if (this.lvl >= 500)
            {
                break;
            }
            int missingExp = this.GetRemainingExpForNextLevel();
            // Rounding up can make a level cost slightly more points than its missing exp is
            // worth. That excess is dropped, because Exp is reset to 0 on level-up.
            int pointsRequired = Mathf.CeilToInt(missingExp / (float)improvePerPoint);

            if (pointsRequired <= availablePoints)
            {
                this.Exp = 0;
                // The setter refreshes Rank and Chokepoint, so the next iteration prices the new
                // level against the updated chokepoint.
                this.Lvl += 1;
                usedPotential += pointsRequired;
                availablePoints -= pointsRequired;
                lvlArised = true;
                if (availablePoints <= 0)
                {
                    break;
                }
            }
            else
            {
                usedPotential += availablePoints;
                this.Exp += availablePoints * improvePerPoint;
                break;
            }
        }
        return lvlArised;
    }

    /// <summary>
    /// Adds all of amount first, then levels up while Exp covers the full cost, carrying the
    /// surplus, for at most maxIncreaseLvl levels. For example, with no chokepoints, level 1 with
    /// 2,200 exp pays 700 to reach level 2, then 1,400 to reach level 3, and keeps 100. Any Exp
    /// left at level 500 is discarded.
    /// </summary>
    public bool GainExp(int amount, int maxIncreaseLvl)
    {
        bool lvlArised = false;
        this.Exp += amount;
        for (int i = 0; i < maxIncreaseLvl; i++)
        {
            if (this.lvl >= 500)
            {
                break;
            }
            int requiredExp = this.GetRequireExp();
            if (this.Exp >= requiredExp)
            {
                this.Exp -= requiredExp;
                this.Lvl += 1;
                lvlArised = true;
            }
            else
            {
                break;
            }
        }

        if (this.Lvl == 500)
        {
            this.Exp = 0;
        }

        return lvlArised;
    }

    /// <summary>
    /// Critical hits are disallowed only when this record's special exists and sets
    /// ForbidCriticalHit.
    /// </summary>
    public bool AllowCriticalHit()
    {
        MartialSpecial specialData;
        if (MartialSkillModel.Instance.TryGetMartialSpecial(this.SpecialID, out specialData))
        {
            return !specialData.ForbidCriticalHit;
        }

        return true;
    }
}

/// <summary>
/// Plain data record with public fields and no behavior of its own.
/// </summary>
public class MartialFeature
{
    public int ID;
    public int NameID;
    public int DamageProperty;
    public Dictionary<int, float> DamageFactorMap;

    public int CounterFeature;
    public int BeCounterFeature;
}
